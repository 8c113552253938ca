using System;
using Opkraevningstjek;
using Tests.Support;

namespace App.Tests
{
    /// <summary>
    /// Writes host data as the host application keeps it: companies, properties, leases, tenants (with
    /// their legal tenant's name), charge types, codes, billing lines, postings and administrators.
    /// Each helper runs one compact batch and returns the new row's id where the host gives one.
    /// </summary>
    public static class HostData
    {
        /// <summary>A code (Kode row) of a code table such as BOLIGTYPE, OPKRGRUPPE or FUNKTION; returns its KodeId.</summary>
        public static int Kode(this SqlServerHost db, string tabel, int gruppe, string tekst, bool standard = false)
        {
            return Id(db, "insert into Kode (KodeTabel, KodeTabelGruppe, KodeTekst, KodeDefault) values (@p0, @p1, @p2, @p3); select scope_identity()", tabel, gruppe, tekst, standard ? 1 : 0);
        }

        /// <summary>
        /// The program's settings (DsLejeafstemSetting): the charge types reconciled (';'-separated, for the
        /// property procedures and the monthly overview alike) and the administrators' address function;
        /// then loads them as the program does at start.
        /// </summary>
        public static void Indstil(this SqlServerHost db, string opkrTyper, int adminAdrFunk = 0)
        {
            db.Run("update DsLejeafstemSetting set OpkrTyper = @p0, OpkrTyper2 = @p0, AdminAdrFunk = @p1", opkrTyper, adminAdrFunk);
            Program.ProgramIndstillinger = new Indstillinger();
        }

        public static void Selskab(this SqlServerHost db, int selskabNr, string navn)
        {
            db.Run("insert into Selskab (SelskabNr, SelskabNavn) values (@p0, @p1)", selskabNr, navn);
        }

        /// <summary>A property under administration; returns its EjendomID.</summary>
        public static int Ejendom(this SqlServerHost db, int selskabNr, int ejendomNr, string navn)
        {
            return Id(db, "insert into Ejendom (SelskabNr, EjendomNr, EjendomNavn) values (@p0, @p1, @p2); select scope_identity()", selskabNr, ejendomNr, navn);
        }

        /// <summary>A lease, optionally of a housing type (a BOLIGTYPE code).</summary>
        public static void Lejemaal(this SqlServerHost db, int selskabNr, int ejendomNr, int lejemaalNr, int? boligType = null)
        {
            db.Run("insert into Lejemaal (SelskabNr, EjendomNr, LejemaalNr, BoligType) values (@p0, @p1, @p2, @p3)", selskabNr, ejendomNr, lejemaalNr, boligType);
        }

        /// <summary>
        /// A tenant of a lease (even tenant numbers are tenants, odd ones vacancy), billed terminer times a
        /// year from indflyt, with the legal tenant's name (address function FUNKTION group 3); returns its LejerID.
        /// </summary>
        public static int Lejer(this SqlServerHost db, int selskabNr, int ejendomNr, int lejemaalNr, int lejerNr, string navn,
            DateTime indflyt, DateTime? fraflyt = null, int terminer = 12)
        {
            return Id(db, @"insert into Lejer (SelskabNr, EjendomNr, LejemaalNr, LejerNr, IndflytDato, FraflytFrigorDato, OpkrStdAntalTerminer, OpkrStdStartDato, OpkrForsteDato)
values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p4, @p4)
declare @lejer int = scope_identity(), @adr int = (select coalesce(max(AdresseIdent), 0) + 1 from Adresse)
if not exists (select * from Kode where KodeTabel = 'FUNKTION' and KodeTabelGruppe = 3)
    insert into Kode (KodeTabel, KodeTabelGruppe, KodeTekst) values ('FUNKTION', 3, 'Lejer')
insert into Adresse (AdresseId, AdresseIdent, FraDato, Navn1) values (@adr, @adr, @p4, @p7)
insert into AdrFunk (TabelNavn, RecordId, AdresseIdent, Funktion, FraDato)
select 'LEJER', @lejer, @adr, min(KodeId), @p4 from Kode where KodeTabel = 'FUNKTION' and KodeTabelGruppe = 3
select @lejer", selskabNr, ejendomNr, lejemaalNr, lejerNr, indflyt, fraflyt, terminer, navn);
        }

        /// <summary>A charge type, counted in the host's rent calculation, optionally in a charge group (an OPKRGRUPPE code).</summary>
        public static void OpkrType(this SqlServerHost db, string opkrTypeNr, string navn, int? opkrGruppe = null)
        {
            db.Run("insert into OpkrType (OpkrTypeNr, OpkrTypeNavn, OpkrGruppe, MedtagOpkrTypeILejeberegningJN) values (@p0, @p1, @p2, 'J')", opkrTypeNr, navn, opkrGruppe);
        }

        /// <summary>
        /// A recurring billing line of a lease (or of one tenant) booked at tenant level: belob a month from
        /// start to slut (open when null); returns its OpkrLinId.
        /// </summary>
        public static int Opkrlin(this SqlServerHost db, int selskabNr, int ejendomNr, int lejemaalNr, string opkrTypeNr, decimal belob,
            DateTime start, DateTime? slut = null, int? lejerNr = null)
        {
            return Id(db, @"insert into Opkrlin (OpkrTypeNr, OpkrTekst, SelskabNr, EjendomNr, LejemaalNr, LejerNr, BogforingsNiveau, TilknytNiveau, DefinitionsNiveau,
 StartDato, SlutDato, Belob, MaanederPrBelob, TerminerPrAar, EngangsOpkrJN, RealiseretJN)
values (@p0, @p0, @p1, @p2, @p3, @p4, 14, 14, 14, @p5, @p6, @p7, 1, 12, 'N', 'N'); select scope_identity()", opkrTypeNr, selskabNr, ejendomNr, lejemaalNr, lejerNr, start, slut, belob);
        }

        /// <summary>A posting (charge) of a tenant booked on a date, due the same day; returns its BoligPosId.</summary>
        public static int BoligPos(this SqlServerHost db, int lejerId, string opkrTypeNr, DateTime bogfoert, decimal belob)
        {
            return Id(db, @"insert into BoligPos (TabelNavn, RecordId, SelskabNr, EjendomNr, LejemaalNr, LejerNr, OpkrTypeNr, BogforingsDato, PeriodeFraDato, PeriodeTilDato,
 ForfaldsDato, Belob, Enhed, OpkraevesJN, EngangsOpkrJN, AnnulleretJN)
select 'LEJER', LejerID, SelskabNr, EjendomNr, LejemaalNr, LejerNr, @p0, @p1, @p1, @p2, @p1, @p3, 1, 'J', 'N', 'N' from Lejer where LejerID = @p4; select scope_identity()",
                opkrTypeNr, bogfoert, bogfoert.AddMonths(1).AddDays(-1), belob, lejerId);
        }

        /// <summary>
        /// A staff user who administers the given properties: the user's address holds the address function
        /// (a FUNKTION code) on each property; returns the BrugerId.
        /// </summary>
        public static int Administrator(this SqlServerHost db, string brugerInit, string navn, int funktion, params int[] ejendomIds)
        {
            return Id(db, @"declare @adr int = (select coalesce(max(AdresseIdent), 0) + 1 from Adresse)
if not exists (select * from Bruger where BrugerInit = @p0)
    insert into Bruger (BrugerInit, BrugerNavn) values (@p0, @p1)
declare @bruger int = (select BrugerId from Bruger where BrugerInit = @p0)
insert into Adresse (AdresseId, AdresseIdent, Navn1) values (@adr, @adr, @p1)
insert into AdrFunk (TabelNavn, RecordId, AdresseIdent) values ('BRUGER', @bruger, @adr)
insert into AdrFunk (TabelNavn, RecordId, AdresseIdent, Funktion) select 'EJENDOM', EjendomID, @adr, @p2 from Ejendom where EjendomID in (select string from dbo.StrListToTable(@p3, ','))
select @bruger", brugerInit, navn, funktion, string.Join(",", ejendomIds));
        }

        private static int Id(SqlServerHost db, string sql, params object[] values) => Convert.ToInt32(db.Scalar(sql, values));
    }
}
