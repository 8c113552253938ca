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
	#region AfstemDisplayData

	/// <summary>
	/// Holds no members, so any code that takes an instance of it gets no data from it.
	/// </summary>
	public class AfstemDisplayData
	{
	}

	#endregion
}
