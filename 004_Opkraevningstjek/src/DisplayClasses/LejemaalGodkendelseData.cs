/*
 * Holds comment fields for one lejemaal in an aar and maaned, plus a status and a child list of
 * LejerGodkendelseData that the constructor creates empty.
 */
using System;
using System.Collections.Generic;


namespace Opkraevningstjek.DisplayClasses
{
	public class LejemaalGodkendelseData
	{
		public LejemaalGodkendelseData()
		{
			Lejer = new List<LejerGodkendelseData>();
		}

		public string godkendelsesstatus { get; set; } = null;

		public int selskab { get; set; }

		public int ejendom { get; set; }

		public int lejemaal { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }

		public List<LejerGodkendelseData> Lejer { get; set; }
	}
}
