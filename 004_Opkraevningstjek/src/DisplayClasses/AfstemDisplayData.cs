/*
 * Declares an empty class with no members, so its instances carry no data.
 */
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	#region AfstemDisplayData

	public class AfstemDisplayData
	{
	}

	#endregion
}
