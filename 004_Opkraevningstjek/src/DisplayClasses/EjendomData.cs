/*
 * Holds SelskabNr, EjendomNr and EjendomNavn as plain settable properties with no logic.
 */
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	public class EjendomData
	{
		#region Datafields

		public int SelskabNr { get; set; }

		public int EjendomNr { get; set; }

		public string EjendomNavn { get; set; }

		#endregion

	}
}
