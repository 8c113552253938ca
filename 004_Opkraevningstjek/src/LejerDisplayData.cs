using System;

namespace Opkraevningstjek {
    /// <summary>
    /// This is one display row of a tenant's charge result for a single charge type. Selskab,
    /// ejendom, lejemaal and lejer together identify the tenant.
    /// </summary>
    public class LejerDisplayData {
        public int selskab { get; set; }
        public int ejendom { get; set; }
        public int lejemaal { get; set; }
        public int lejer { get; set; }
        public string juridisklejer1 { get; set; }
        public string lejemaalstreng { get; set; }
        public string lejerstreng { get; set; }
        public string opkrGruppe { get; set; }
        public string opkrtype { get; set; }
        public string opkrtekst { get; set; }
        public string opkrtypedisplayTekst { get; set; }
        public decimal opkravetlast { get; set; }
        public decimal opkravetinperiode { get; set; }
        public decimal opkravetnow { get; set; }
        public decimal calculatednow { get; set; }
        public decimal difference1 { get; set; }
        public decimal difference2 { get; set; }
        /// <summary>
        /// Comments come in groups of text, author and date for each level: tenant, lease, charge
        /// type per lease, tenant and property, and property. The dates are nullable so that a
        /// level with no comment shows no date.
        /// </summary>
        public string kommentaraf { get; set; }
        public DateTime? kommentardato { get; set; }
        public string kommentartekst { get; set; }
        public string lmlkommentaraf { get; set; }
        public DateTime? lmlkommentardato { get; set; }
        public string lmlkommentartekst { get; set; }
        public decimal oldersum { get; set; }
        public string OpkrtypenrKommentar { get; set; }
        public string OpkrtypenrKommentarAf { get; set; }
        public DateTime? OpkrtypenrKommentarDato { get; set; }
        public string OpkrtypeLejemaalKommentar { get; set; }
        public string OpkrtypeLejemaalKommentarAf { get; set; }
        public DateTime? OpkrtypeLejemaalKommentarDato { get; set; }
        public string OpkrtypeLejerKommentar { get; set; }
        public string OpkrtypeLejerKommentarAf { get; set; }
        public DateTime? OpkrtypeLejerKommentarDato { get; set; }
        public string OpkrtypeEjendomKommentar { get; set; }
        public string OpkrtypeEjendomKommentarAf { get; set; }
        public DateTime? OpkrtypeEjendomKommentarDato { get; set; }
        public string EjendomKommentar { get; set; }
        public string EjendomKommentarAf { get; set; }
        public DateTime? EjendomKommentarDato { get; set; }
    }
}
