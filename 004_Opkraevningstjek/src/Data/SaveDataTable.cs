/*
 * Defines two property bags that carry the same selection: nullable SelskabNr, EjendomNr, ValgtAar
 * and ValgtMaaned plus the medtagOld flag. They differ only in their payload, which is a DataTable
 * in SaveDataTable and a list of EjendomDisplayData in SaveData. Neither class has any logic.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using Opkraevningstjek.DisplayClasses;

namespace Opkraevningstjek.Data
{
	public class SaveDataTable
	{
		#region Datafields

		public int? SelskabNr { get; set; }

		public int? EjendomNr { get; set; }

		public int? ValgtAar { get; set; }

		public int? ValgtMaaned { get; set; }

		public bool medtagOld { get; set; }

		public DataTable Data { get; set; }

		#endregion

	}

	public class SaveData 
	{
		#region Datafields

		public int? SelskabNr { get; set; }

		public int? EjendomNr { get; set; }

		public int? ValgtAar { get; set; }

		public int? ValgtMaaned { get; set; }

		public bool medtagOld { get; set; }

		public List<EjendomDisplayData> Data { get; set; }

		#endregion

	}
}
