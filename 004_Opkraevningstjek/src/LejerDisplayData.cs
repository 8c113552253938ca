/*
 * Holds one tenant row for display: identifiers, charge type and text, amounts, and comments at
 * charge-type, tenancy, tenant and property level. The reader constructor fills a subset of these
 * fields from fixed column positions, and capitalised wrapper properties expose some of the
 * lower-case fields. Opkrtype turns the text code in opkrtype into an int.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Opkraevningstjek {
    public class LejerDisplayData {
        /// <summary>
        /// Leaves both lists null and every number at zero, so callers fill the fields themselves.
        /// </summary>
        public LejerDisplayData() {
        }

        /// <summary>
        /// One row of the installed tenant procedure, as the older loader AlmenForm.GetLejerDisplayData
        /// reads it: the amounts it adds up come as one-entry lists of the row's own amounts.
        /// </summary>
        public LejerDisplayData(SqlDataReader reader) {
            // Columns are read by position 0 to 11, so the query must return them in this order
            // with matching types. GetFieldValue does not convert, so a type mismatch or a NULL in
            // any of these columns makes the read throw.
            selskab = reader.GetFieldValue<int>(0);
            ejendom = reader.GetFieldValue<int>(1);
            lejemaal = reader.GetFieldValue<int>(2);
            lejer = reader.GetFieldValue<int>(3);
            juridisklejer1 = reader.GetFieldValue<string>(4);
            opkrtype = reader.GetFieldValue<string>(5);
            opkrtekst = reader.GetFieldValue<string>(6);
            // Column 8 goes to calculatednow, and column 7 is read last into Calculatednowdata.
            // Opkravetnow, Opkrvaegter and the comment fields are left unset by this constructor.
            calculatednow = reader.GetFieldValue<decimal>(8);
            opkravetlast = reader.GetFieldValue<decimal>(9);
            opkravetinperiode = reader.GetFieldValue<decimal>(10);
            opkrGruppe = reader.GetFieldValue<string>(11);
            // For example, a value of 250.00 in column 7 gives a list holding one Beloeb whose
            // Value and Sum are both 250.00.
            Calculatednowdata = new List<Beloeb> { new Beloeb { Value = reader.GetFieldValue<decimal>(7) } };
        }

        /// <summary>
        /// Sum returns Value unchanged, so totalling a list by Sum gives the same result as
        /// totalling it by Value.
        /// </summary>
        public class Beloeb {
            public decimal Value { get; set; }
            public decimal Sum => Value;
        }

        public List<Beloeb> Opkrvaegter { get; set; }
        public List<Beloeb> Calculatednowdata { get; set; }
        /// <summary>
        /// Opkravetlast and Opkravetnow only pass through to the lower-case fields, so writing
        /// either name changes the other.
        /// </summary>
        public decimal Opkravetlast { get => opkravetlast; set => opkravetlast = value; }
        public decimal Opkravetnow { get => opkravetnow; set => opkravetnow = value; }
        /// <summary>
        /// The text is parsed on every read: "12" gives 12, a null opkrtype gives 0, and
        /// non-numeric text throws FormatException.
        /// </summary>
        public int Opkrtype => Convert.ToInt32(opkrtype);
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
