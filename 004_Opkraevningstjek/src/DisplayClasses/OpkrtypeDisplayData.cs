/*
 * Holds one flat row of approval and acceptance fields for a given OpkrtypeNr, with nullable
 * selskab, ejendom, lejemaal and lejer, plus aar, maaned, boligposid and a GodkendtStatus text. It
 * has no child list and no logic.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	public class OpkrtypeDisplayData
	{
		#region Datafields

		public int? selskab { get; set; }

		public int? ejendom { get; set; }

		public int? lejemaal { get; set; }

		public int? lejer { get; set; }

		public string OpkrtypeNr { get; set; }

		public string godkendtaf { get; set; }

		public DateTime? godkendt { get; set; }

		public string godkendttekst { get; set; }

		public string acceptaf { get; set; }

		public DateTime? accept { get; set; }

		public string accepttekst { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }

		public int? boligposid { get; set; }

		public string GodkendtStatus { get; set; }

		#endregion
	}
}
