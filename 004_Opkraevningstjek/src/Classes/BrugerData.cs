/*
 * Holds a user's name, initials and an integer Administration value as plain settable properties.
 */
using DevExpress.XtraEditors;
#pragma warning disable CS1591

namespace Opkraevningstjek.Classes
{
	public class BrugerData
	{
		public string BrugerNavn { get; set; }
		public string BrugerInit { get; set; }
		public int Administration { get; set; }
	}
}
#pragma warning restore CS1591
