/*
 * Defines two property bags. EjendomGodkendelseData holds one ejendom's approval, acceptance and
 * comment fields for an aar and maaned, plus a godkendelsesniveau, a status text and a child list
 * of LejemaalGodkendelseData. LejemaalData holds SelskabNr, EjendomNr, LejemaalNr and Adresse1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
namespace Opkraevningstjek.DisplayClasses
{
	public class EjendomGodkendelseData
	{
		#region Datafields

		/// <summary>
		/// Property initializers run before the constructor body, so the null initializer on
		/// Lejemaal is replaced here. Every new instance therefore starts with an empty list,
		/// although the setter can still assign null later.
		/// </summary>
		public EjendomGodkendelseData()
		{
			Lejemaal = new List<LejemaalGodkendelseData>();
		}

		public List<LejemaalGodkendelseData> Lejemaal { get; set; } = null;

		public int selskab { get; set; }

		public int ejendom { get; set; }

		/// <summary>
		/// Nullable, unlike the lejemaal field on LejemaalGodkendelseData, so a row at this level
		/// can carry no lejemaal number.
		/// </summary>
		public int? lejemaal { get; set; }

		public int? lejer { get; set; }

		public string godkendtaf { get; set; }

		public DateTime? godkendt { get; set; }

		public string godkendttekst { get; set; }

		public string acceptaf { get; set; }

		public DateTime? accept { get; set; }

		public string accepttekst { get; set; }

		public string Kommentaraf { get; set; }

		public DateTime? Kommentardato { get; set; }

		public string Kommentar { get; set; }

		public int aar { get; set; }

		public int maaned { get; set; }

		public string maanedtekst { get; set; }

		public int? boligposid { get; set; }

		public int godkendelsesniveau { get; set; }

		public string godkendelsesstatus { get; set; }

		#endregion

	}

	public class LejemaalData
	{
		#region Datafields

		public int SelskabNr { get; set; }

		public int EjendomNr { get; set; }

		public int LejemaalNr { get; set; }

		public string Adresse1 { get; set; }

		#endregion


	}
}
