/*
 * Holds the comment fields for one lejer within a lejemaal, ejendom and selskab for an aar and
 * maaned. It is the leaf level below LejemaalGodkendelseData and has no list of its own.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	public class LejerGodkendelseData
	{
		public int selskab { get; set; }

		public int ejendom { get; set; }

		public int lejemaal { get; set; }

		public int lejer { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }
	}
}
