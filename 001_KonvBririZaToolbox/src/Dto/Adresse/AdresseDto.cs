using System;


namespace KonvBririZaToolbox.Dto.Adresse
{
    /// <summary>
    /// Klasse der indeholder felter for data i Adresse
    /// </summary>
    public class AdresseDto
	{
		/// <summary>
		/// Gets or sets the AdresseIdent
		/// </summary>
		public int? AdresseIdent { get; set; }

		/// <summary>
		/// Gets or sets the FraDato
		/// </summary>
		public DateTime? FraDato { get; set; }

		/// <summary>
		/// Gets or sets the AdresseId.
		/// </summary>
		public int? AdresseId { get; set; }

		/// <summary>
		/// Gets or sets the SogeNavn.	/// </summary>
		public string SogeNavn { get; set; }

		/// <summary>
		/// Gets or sets the Titel	/// </summary>
		public string Titel { get; set; }

		/// <summary>
		/// Gets or sets the Navn1	/// </summary>
		public string Navn1 { get; set; }

		/// <summary>
		/// Gets or sets the Navn2	/// </summary>
		public string Navn2 { get; set; }

		/// <summary>
		/// Gets or sets the Adresse1	/// </summary>
		public string Adresse1 { get; set; }

		/// <summary>
		/// Gets or sets the Adresse2	/// </summary>
		public string Adresse2 { get; set; }

		/// <summary>
		/// Gets or sets the PostNr	/// </summary>
		public string PostNr { get; set; }

		/// <summary>
		/// Gets or sets the TelefonPrivat	/// </summary>
		public string TelefonPrivat { get; set; }

		/// <summary>
		/// Gets or sets the TelefonArbejde	/// </summary>
		public string TelefonArbejde { get; set; }

		/// <summary>
		/// Gets or sets the TelefaxPrivat	/// </summary>
		public string TelefaxPrivat { get; set; }

		/// <summary>
		/// Gets or sets the TelefaxArbejde	/// </summary>
		public string TelefaxArbejde { get; set; }

		/// <summary>
		/// Gets or sets the TelefonMobil	/// </summary>
		public string TelefonMobil { get; set; }

		/// <summary>
		/// Gets or sets the Email	/// </summary>
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the Fodselsdato	/// </summary>
		public DateTime? Fodselsdato { get; set; }

		/// <summary>
		/// Gets or sets the CPRnrSEnr	/// </summary>
		public string CPRnrSEnr { get; set; }

		/// <summary>
		/// Gets or sets the FirmaJN	/// </summary>
		public string FirmaJN { get; set; }

		/// <summary>
		/// Gets or sets the Traeffetid	/// </summary>
		public string Traeffetid { get; set; }

		/// <summary>
		/// Gets or sets the BeskyttetJN	/// </summary>
		public string BeskyttetJN { get; set; }

		/// <summary>
		/// Gets or sets the TilDato	/// </summary>
		public DateTime? TilDato { get; set; }

		/// <summary>
		/// Gets or sets the Hjemmeside	/// </summary>
		public string Hjemmeside { get; set; }

		/// <summary>
		/// Gets or sets the Nationalitet	/// </summary>
		public int? Nationalitet { get; set; }

		/// <summary>
		/// Gets or sets the UdannelsesNR	/// </summary>
		public int? UdannelsesNR { get; set; }

		/// <summary>
		/// Gets or sets the AdresseType	/// </summary>
		public int? AdresseType { get; set; }

		/// <summary>
		/// Gets or sets the KontaktNavn1	/// </summary>
		public string KontaktNavn1 { get; set; }

		/// <summary>
		/// Gets or sets the KontaktNavn2	/// </summary>
		public string KontaktNavn2 { get; set; }

		/// <summary>
		/// Gets or sets the TelefonDirekte	/// </summary>
		public string TelefonDirekte { get; set; }

		/// <summary>
		/// Gets or sets the MasterAdresseIdent	/// </summary>
		public int? MasterAdresseIdent { get; set; }

		/// <summary>
		/// Gets or sets the KontaktFraDato	/// </summary>
		public DateTime? KontaktFraDato { get; set; }

		/// <summary>
		/// Gets or sets the KontaktTilDato	/// </summary>
		public DateTime? KontaktTilDato { get; set; }

		/// <summary>
		/// Gets or sets the EmailKorrespondanceJN	/// </summary>
		public string EmailKorrespondanceJN { get; set; }

		/// <summary>
		/// Gets or sets the NemKontoUdbetalingJN	/// </summary>
		public string NemKontoUdbetalingJN { get; set; }

		/// <summary>
		/// Gets or sets the NemKontoStartDato	/// </summary>
		public DateTime? NemKontoStartDato { get; set; }

		/// <summary>
		/// Gets or sets the NemKontoGodkendtAfModtagerJN	/// </summary>
		public string NemKontoGodkendtAfModtagerJN { get; set; }

		/// <summary>
		/// Gets or sets the NemKontoGodkendtDato	/// </summary>
		public DateTime? NemKontoGodkendtDato { get; set; }

		/// <summary>
		/// Gets or sets the NemKontoBemaerkninger	/// </summary>
		public string NemKontoBemaerkninger { get; set; }

		/// <summary>
		/// Gets or sets the PiRegNrAdr	/// </summary>
		public string PiRegNrAdr { get; set; }

		/// <summary>
		/// Gets or sets the PiKontoNrAdr	/// </summary>
		public string PiKontoNrAdr { get; set; }

		/// <summary>
		/// Gets or sets the PaamindelseViaSMSJN	/// </summary>
		public string PaamindelseViaSMSJN { get; set; }

		/// <summary>
		/// Gets or sets the KontaktFirmaSEnr	/// </summary>
		public string KontaktFirmaSEnr { get; set; }

		/// <summary>
		/// Gets or sets the CprNrValideret	/// </summary>
		public int? CprNrValideret { get; set; }

		/// <summary>
		/// Gets or sets the TelefonInternHemmelig	/// </summary>
		public string TelefonInternHemmelig { get; set; }

		/// <summary>
		/// Gets or sets the ValdafenKonv_NemId	/// </summary>
		public string ValdafenKonv_NemId { get; set; }

		/// <summary>
		/// Gets or sets the ValdafenKonv_BrugerAdresse	/// </summary>
		public int? ValdafenKonv_BrugerAdresse { get; set; }

		/// <summary>
		/// Gets or sets the ValdafenKonv_WebBrugerNavn	/// </summary>
		public string ValdafenKonv_WebBrugerNavn { get; set; }

		/// <summary>
		/// Gets or sets the ValdafenKonv_WebBrugerPW	/// </summary>
		public string ValdafenKonv_WebBrugerPW { get; set; }

		/// <summary>
		/// Gets or sets the AdresseAnonymiseretJN
		/// </summary>
		public string AdresseAnonymiseretJN { get; set; }
	}
}
