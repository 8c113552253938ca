/*
 * Holds approval and acceptance fields for a selskab, ejendom and lejemaalnr in an aar and maaned.
 * Unlike the similar classes, it has no constructor, so Lejemaal stays null until a caller assigns
 * a list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	public class UdvidetGodkendelsesDisplayData
	{
		#region Datafields

		public List<LejemaalGodkendelseData> Lejemaal { get; set; } = null;

		public int selskab { get; set; }

		public int ejendom { get; set; }

		public int lejemaalnr { get; set; }

		public string godkendtaf { get; set; }

		public DateTime? godkendt { get; set; }

		public string godkendttekst { get; set; }

		public string acceptaf { get; set; }

		public DateTime? accept { get; set; }

		public string accepttekst { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }

		public int boligposid { get; set; }

		public int godkendelsesniveau { get; set; }

		#endregion

	}
}
