using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;

using KonvToolbox.Data;
using KonvToolbox.LayoutControls;
using KonvToolbox.Charts;
using KonvToolbox.Dialogs;
using KonvToolbox.Bars;
using KonvToolbox.Docking;
using KonvToolbox.Grid;
using KonvToolbox.Excel;
using KonvUiToolbox.Charts;

using RennoBex.App;
using RennoBex.Data.Dtos;
using RennoBex.Docking;
using RennoBex.Forms;
using RennoBex.Forms.Generic;
using RennoBex.Forms.Dialogs;

namespace Opkraevningstjek.DisplayClasses
{
	/// <summary>
	/// A property in the list, keyed by company number and property number, with a display name.
	/// </summary>
	public class EjendomData
	{
		#region Datafields

		/// <summary>
		/// Together with EjendomNr this identifies the property, so neither number is unique by
		/// itself.
		/// </summary>
		public int SelskabNr { get; set; }

		public int EjendomNr { get; set; }

		public string EjendomNavn { get; set; }

		#endregion

	}
}
