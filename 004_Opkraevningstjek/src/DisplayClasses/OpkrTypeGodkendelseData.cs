/*
 * Builds a three-level tree of approval data keyed by opkrtypenr. OpkrTypeGodkendelseData holds
 * the approval, acceptance and comment fields and a list of OpkrTypeLejemaalGodkendelseData. Each
 * of those holds a list of OpkrTypeLejerGodkendelseData. The two parent levels create their child
 * list empty in their constructors.
 */
using System;
using System.Collections.Generic;


namespace Opkraevningstjek.DisplayClasses
{
	public class OpkrTypeGodkendelseData
	{
		/// <summary>
		/// Runs after the property initializers, so opkrtypelejemaal ends up as an empty list
		/// rather than the null it is declared with.
		/// </summary>
		public OpkrTypeGodkendelseData()
		{
			opkrtypelejemaal = new List<OpkrTypeLejemaalGodkendelseData>();
		}

		public List<OpkrTypeLejemaalGodkendelseData> opkrtypelejemaal { get; set; } = null;

		public string godkendelsesstatus { get; set; }

		/// <summary>
		/// Here selskab and ejendom are nullable, while boligposid below is a plain int that
		/// defaults to 0 when unset.
		/// </summary>
		public int? selskab { get; set; }

		public int? ejendom { get; set; }

		public string opkrtypenr { get; set; }

		public string godkendtaf { get; set; }

		public DateTime? godkendt { get; set; }

		public string godkendttekst { get; set; }

		public string acceptaf { get; set; }

		public DateTime? accept { get; set; }

		public string accepttekst { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }

		public int boligposid { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int godkendelsesniveau { get; set; }

		public string administrator { get; set; }
	}

	public class OpkrTypeLejemaalGodkendelseData
	{
		/// <summary>
		/// Creates Lejere as an empty list, overriding its null initializer, so code that adds
		/// children needs no null check on a fresh instance.
		/// </summary>
		public OpkrTypeLejemaalGodkendelseData()
		{
			Lejere = new List<OpkrTypeLejerGodkendelseData>();
		}

		public List<OpkrTypeLejerGodkendelseData> Lejere { get; set; } = null;

		public int selskab { get; set; }

		public int ejendom { get; set; }

		/// <summary>
		/// Spelled with å, both here and in OpkrTypeLejerGodkendelseData, unlike the lejemaal
		/// fields in the other classes.
		/// </summary>
		public int lejemål { get; set; }

		public string opkrtypenr { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }
	}

	public class OpkrTypeLejerGodkendelseData
	{
		public int selskab { get; set; }

		public int ejendom { get; set; }

		public int lejemål { get; set; }

		public int lejer { get; set; }

		public string opkrtypenr { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }
	}
}
