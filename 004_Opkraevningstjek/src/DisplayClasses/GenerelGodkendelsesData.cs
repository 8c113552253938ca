/*
 * Holds approval and acceptance fields for one selskab, ejendom, aar and maaned, together with an
 * administrator text, a status text and a child list of LejemaalGodkendelseData. It has no logic.
 */
using System;
using System.Collections.Generic;


namespace Opkraevningstjek.DisplayClasses
{
	public class GenerelGodkendelsesData
	{
		#region Datafields

		/// <summary>
		/// Replaces the null initializer of Lejemaal, so new instances start with an empty list.
		/// </summary>
		public GenerelGodkendelsesData()
		{
			Lejemaal = new List<LejemaalGodkendelseData>();
		}

		public List<LejemaalGodkendelseData> Lejemaal { get; set; } = null;

		public string godkendelsesstatus { get; set; }

		public int selskab { get; set; }

		public int ejendom { get; set; }

		public int? lejemaal { get; set; }

		public int? lejer { get; set; }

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

		public string administrator { get; set; }

		#endregion


	}
}
