/*
 * Versions the address of a user identified by initials. It confirms the user through Bruger, then
 * runs one SQL batch in a transaction. The batch finds the user's current Adresse row and checks
 * whether any supplied field differs from it. If so, it closes that row and inserts a copy
 * carrying the new values. Every DTO property is sent as a parameter, with null meaning keep the
 * stored value. Old and new rows share AdresseIdent but get separate AdresseId values, and SQL
 * errors are rolled back and printed via FlattenException.
 */
using KonvBririZaToolbox.Dto.Adresse;
using KonvBririZaToolbox.Sikkerhed;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace KonvBririZaToolbox.Update.Adresse
{
    /// <summary>
    /// Extends the address DTO with the user's initials, so one object carries both the key for
    /// finding the user and the new address values. UpdateUserFromAD reads all of them from its
    /// argument, not from the instance it is called on.
    /// </summary>
    public class UpdateAdresseBruger : AdresseDto
    {
        /// <summary>
        /// Initials matched against Bruger.BrugerInit to find the user whose address is updated;
        /// the empty string stops UpdateUserFromAD before any database work.
        /// </summary>
        public string BrugerInit { get; set; }

        private bool DoesUserExist(UpdateAdresseBruger UAB)
        {
            return true;
        }

        /// <summary>
        /// Returns nothing and reports no outcome: if the user is not accepted, has no matching
        /// address, or nothing changed, the method simply ends. A SqlException is rolled back and
        /// printed to the console instead of being thrown. Other exception types are not caught and
        /// reach the caller. The parameter object supplies both the initials and every address
        /// value.
        /// </summary>
        public void UpdateUserFromAD(UpdateAdresseBruger UAB, string connectionstring)
        {
            // Bruger gets the same connection string and is used here only for the existence check
            // on the initials.
            Bruger bruger = new Bruger(connectionstring);
            // Only the empty string is rejected here. A null BrugerInit still reaches
            // FindesBrugerIValdafen and the query.
            if (UAB.BrugerInit != "")
            {
                
                    // The batch runs only when FindesBrugerIValdafen accepts the initials;
                    // otherwise nothing is written and no connection is opened in this method.
                    if (bruger.FindesBrugerIValdafen(UAB.BrugerInit))
                {
                    // Connection and command are disposed when the blocks end, including when
                    // ExecuteNonQuery throws something other than SqlException; closing a
                    // connection with an uncommitted transaction rolls that transaction back.
                    using (SqlConnection con = new SqlConnection(connectionstring))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // The connection has to be open before BeginTransaction, and the
                            // command must be given that same transaction below, or SqlClient
                            // refuses to run it on a connection with a pending local transaction.
                            con.Open();
                            // The transaction is not wrapped in using: Commit ends it on success,
                            // Rollback on SqlException, and closing the connection in any other
                            // case.
                            SqlTransaction tran = con.BeginTransaction();
                            // Ten seconds for the whole batch: the lookup, the compare, the close
                            // update, the id fetch and the insert. A timeout surfaces as a
                            // SqlException and takes the rollback path.
                            cmd.CommandTimeout = 10;
                            cmd.Connection = con;
                            cmd.Transaction = tran;
                            // Text, because the command is an ad hoc batch with its own DECLAREs
                            // and IF block rather than a procedure name; the @-names it does not
                            // declare come from the parameters below. Its reads of Bruger,
                            // AdrFunk, KODE and Adresse, including the insert's source SELECT, use
                            // NOLOCK, so they can see other sessions' uncommitted rows. Only the
                            // closing UPDATE and the TilDato read after it take normal locks.
                            cmd.CommandType = CommandType.Text;


                            // The batch first finds the user's address: Bruger is joined through
                            // AdrFunk rows with Tabelnavn 'BRUGER' and a Funktion code from KODE
                            // group 45 to Adresse, storing AdresseID and AdresseIdent. With no
                            // match both stay NULL, so @Rettet is NULL and nothing is written.
                            // With several matches the variables hold one row's values, and no
                            // ORDER BY decides which. @Rettet becomes 1 only when that row exists
                            // and some parameter is non-NULL and differs from its column;
                            // COALESCE(@X, X, '') falls back to the column itself, so a NULL
                            // parameter never counts as a change.
                            cmd.CommandText = @"

                                DECLARE @OldAdrId INT
                                DECLARE @AdresseIdent INT
                                DECLARE @ErrorNo INTEGER
                                DECLARE @FraDato DateTime
                                DECLARE @Id INTEGER
                                DECLARE @Rettet INT                                

                                SELECT 
                                @OldAdrId = Ad.AdresseID,
						                        @AdresseIdent = ad.AdresseIdent
                                FROM Bruger b (NOLOCK)
                                join AdrFunk af (NOLOCK) on (b.BrugerId = af.RecordID and af.Tabelnavn = 'BRUGER')
                                join Adresse ad (NOLOCK) on (af.AdresseIdent = ad.AdresseIdent)
                                WHERE b.BrugerInit = @BrugerInit
                                AND AF.Funktion IN (SELECT KODEID FROM KODE (nolock) WHERE KODETABEL  = 'FUNKTION' AND KODETABELGRUPPE = 45)


                                select @Rettet =       
                                (SELECT 1
                                       FROM Adresse(NOLOCK)
                                        WHERE AdresseId = @OldAdrId
                                        AND       (COALESCE(@SogeNavn, SogeNavn,'')                                         <> COALESCE(SogeNavn, '')
                                                OR COALESCE(@Titel,Titel,'')                                                <> COALESCE(Titel,'')
                                                OR COALESCE(@Navn1,Navn1,'')                                                <> COALESCE(Navn1,'')
                                                OR COALESCE(@Navn2,Navn2,'')                                                <> COALESCE(Navn2,'')
                                                OR COALESCE(@Adresse1,Adresse1,'')                                          <> COALESCE(Adresse1,'')
                                                OR COALESCE(@Adresse2,Adresse2,'')                                          <> COALESCE(Adresse2,'')
                                                OR COALESCE(@PostNr,PostNr,'')                                              <> COALESCE(PostNr,'')
                                                OR COALESCE(@TelefonPrivat,TelefonPrivat,'')                                <> COALESCE(TelefonPrivat,'')
                                                OR COALESCE(@TelefonArbejde,TelefonArbejde,'')                              <> COALESCE(TelefonArbejde,'')
                                                OR COALESCE(@TelefaxPrivat,TelefaxPrivat,'')                                <> COALESCE(TelefaxPrivat,'')
                                                OR COALESCE(@TelefaxArbejde,TelefaxArbejde,'')                              <> COALESCE(TelefaxArbejde,'')
                                                OR COALESCE(@TelefonMobil,TelefonMobil,'')                                  <> COALESCE(TelefonMobil,'')
                                                OR COALESCE(@Email,Email,'')                                                <> COALESCE(Email,'')
                                                OR COALESCE(@Fodselsdato,Fodselsdato, -1)                                   <> COALESCE(Fodselsdato,-1)
                                                OR COALESCE(@CPRnrSEnr,CPRnrSEnr,'')                                        <> COALESCE(CPRnrSEnr,'')
                                                OR COALESCE(@FirmaJN,FirmaJN,'')                                            <> COALESCE(FirmaJN,'')
                                                OR COALESCE(@Traeffetid,Traeffetid,'')                                      <> COALESCE(Traeffetid,'')
                                                OR COALESCE(@BeskyttetJN,BeskyttetJN,'')                                    <> COALESCE(BeskyttetJN,'')
                                                OR COALESCE(@Hjemmeside,Hjemmeside,'')                                      <> COALESCE(Hjemmeside,'')
                                                OR COALESCE(@Nationalitet,Nationalitet, -1)                                 <> COALESCE(Nationalitet,-1)
                                                OR COALESCE(@UddannelsesNr,UddannelsesNr,-1)                                <> COALESCE(UddannelsesNr,-1)
                                                OR COALESCE(@AdresseType,AdresseType,-1)                                    <> COALESCE(AdresseType,-1)
                                                OR COALESCE(@KontaktNavn1,KontaktNavn1,'')                                  <> COALESCE(KontaktNavn1,'')
                                                OR COALESCE(@KontaktNavn2,KontaktNavn2,'')                                  <> COALESCE(KontaktNavn2,'')
                                                OR COALESCE(@TelefonDirekte,TelefonDirekte,'')                              <> COALESCE(TelefonDirekte,'')
                                                OR COALESCE(@MasterAdresseIdent,MasterAdresseIdent,-1)                      <> COALESCE(MasterAdresseIdent,-1)
                                                OR COALESCE(@KontaktFraDato,KontaktFraDato, -1)                             <> COALESCE(KontaktFraDato, -1)
                                                OR COALESCE(@KontaktTilDato,KontaktTilDato, -1)                             <> COALESCE(KontaktTilDato, -1)
                                                OR COALESCE(@EmailKorrespondanceJN,EmailKorrespondanceJN,'')                <> COALESCE(EmailKorrespondanceJN,'')
                                                OR COALESCE(@NemKontoUdbetalingJN,NemKontoUdbetalingJN,'')                  <> COALESCE(NemKontoUdbetalingJN,'')
                                                OR COALESCE(@NemKontoStartDato,NemKontoStartDato, -1)                       <> COALESCE(NemKontoStartDato, -1)
                                                OR COALESCE(@NemKontoGodkendtAfModtagerJN,NemKontoGodkendtAfModtagerJN,'')  <> COALESCE(NemKontoGodkendtAfModtagerJN,'')
                                                OR COALESCE(@NemKontoGodkendtDato,NemKontoGodkendtDato, -1)                 <> COALESCE(NemKontoGodkendtDato, -1)
                                                OR COALESCE(@NemKontoBemaerkninger,NemKontoBemaerkninger,'')                <> COALESCE(NemKontoBemaerkninger,'')
                                                OR COALESCE(@PiRegNrAdr,PiRegNrAdr,'')                                      <> COALESCE(PiRegNrAdr,'')
                                                OR COALESCE(@PiKontoNrAdr,PiKontoNrAdr,'')                                  <> COALESCE(PiKontoNrAdr,'')
                                                OR COALESCE(@PaamindelseViaSMSJN,PaamindelseViaSMSJN,'')                    <> COALESCE(PaamindelseViaSMSJN,'')
                                                OR COALESCE(@KontaktFirmaSEnr,KontaktFirmaSEnr,'')                          <> COALESCE(KontaktFirmaSEnr,'')
                                                OR COALESCE(@CprNrValideret,CprNrValideret,-1)                              <> COALESCE(CprNrValideret,-1)
                                                OR COALESCE(@TelefonInternHemmelig,TelefonInternHemmelig,'')                <> COALESCE(TelefonInternHemmelig,'')
                                                OR COALESCE(@AdresseAnonymiseretJN,AdresseAnonymiseretJN,'')                <> COALESCE(AdresseAnonymiseretJN,'')))

                                   IF @Rettet = 1
                                   BEGIN

                                   UPDATE Adresse--Luk oprindelig adresse
                                   SET TilDato = CASE
                                   WHEN FraDato >= DATEADD(""d"", -1, dbo.fn_Dato())

                                   THEN DATEADD(""d"", 1, FraDato)
                                   ELSE DATEADD(""d"", -1, dbo.fn_Dato())
                                   END
                                   WHERE AdresseId = @OldAdrID

                                   Select @FraDato = (SELECT DATEADD(""d"", 1, TilDato) FROM Adresse WHERE AdresseId = @OldAdrID)
                                   EXEC @ErrorNo = sp_GetNextId 'AdresseId',1, @Id OUTPUT

                                   INSERT INTO[dbo].[Adresse]
                                   ([AdresseIdent]
                                            ,[FraDato]
                                            ,[AdresseId]
                                            ,[SogeNavn]
                                            ,[Titel]
                                            ,[Navn1]
                                            ,[Navn2]
                                            ,[Adresse1]
                                            ,[Adresse2]
                                            ,[PostNr]
                                            ,[TelefonPrivat]
                                            ,[TelefonArbejde]
                                            ,[TelefaxPrivat]
                                            ,[TelefaxArbejde]
                                            ,[TelefonMobil]
                                            ,[Email]
                                            ,[Fodselsdato]
                                            ,[CPRnrSEnr]
                                            ,[FirmaJN]
                                            ,[Traeffetid]
                                            ,[BeskyttetJN]
                                            ,[TilDato]
                                            ,[Hjemmeside]
                                            ,[Nationalitet]
                                            ,[UddannelsesNr]
                                            ,[AdresseType]
                                            ,[KontaktNavn1]
                                            ,[KontaktNavn2]
                                            ,[TelefonDirekte]
                                            ,[MasterAdresseIdent]
                                            ,[KontaktFraDato]
                                            ,[KontaktTilDato]
                                            ,[EmailKorrespondanceJN]
                                            ,[NemKontoUdbetalingJN]
                                            ,[NemKontoStartDato]
                                            ,[NemKontoGodkendtAfModtagerJN]
                                            ,[NemKontoGodkendtDato]
                                            ,[NemKontoBemaerkninger]
                                            ,[PiRegNrAdr]
                                            ,[PiKontoNrAdr]
                                            ,[PaamindelseViaSMSJN]
                                            ,[KontaktFirmaSEnr]
                                            ,[CprNrValideret]
                                            ,[TelefonInternHemmelig]
                                            ,[AdresseAnonymiseretJN])

                                     SELECT
                                             @AdresseIdent
                                             ,@FraDato
                                             ,@Id
                                             ,COALESCE(@SogeNavn, [SogeNavn])
                                             ,COALESCE(@Titel, [Titel])
                                             ,COALESCE(@Navn1, [Navn1])
                                             ,COALESCE(@Navn2, [Navn2])
                                             ,COALESCE(@Adresse1, [Adresse1])
                                             ,COALESCE(@Adresse2, [Adresse2])
                                             ,COALESCE(@PostNr, [PostNr])
                                             ,COALESCE(@TelefonPrivat, [TelefonPrivat])
                                             ,COALESCE(@TelefonArbejde, [TelefonArbejde])
                                             ,COALESCE(@TelefaxPrivat, [TelefaxPrivat])
                                             ,COALESCE(@TelefaxArbejde, [TelefaxArbejde])
                                             ,COALESCE(@TelefonMobil, [TelefonMobil])
                                             ,COALESCE(@Email, [Email])
                                             ,COALESCE(@Fodselsdato, [Fodselsdato])
                                             ,COALESCE(@CPRnrSEnr, [CPRnrSEnr])
                                             ,COALESCE(@FirmaJN, [FirmaJN])
                                             ,COALESCE(@Traeffetid, [Traeffetid])
                                             ,COALESCE(@BeskyttetJN, [BeskyttetJN])
                                             ,NULL
                                             ,COALESCE(@Hjemmeside, [Hjemmeside])
                                             ,COALESCE(@Nationalitet, [Nationalitet])
                                             ,COALESCE(@UddannelsesNr, [UddannelsesNr])
                                             ,COALESCE(@AdresseType, [AdresseType])
                                             ,COALESCE(@KontaktNavn1, [KontaktNavn1])
                                             ,COALESCE(@KontaktNavn2, [KontaktNavn2])
                                             ,COALESCE(@TelefonDirekte, [TelefonDirekte])
                                             ,COALESCE(@MasterAdresseIdent, [MasterAdresseIdent])
                                             ,COALESCE(@KontaktFraDato, [KontaktFraDato])
                                             ,COALESCE(@KontaktTilDato, [KontaktTilDato])
                                             ,CASE WHEN COALESCE(@Email, Email,'') <> '' THEN  'J' ELSE 'N' END
                                             ,COALESCE(@NemKontoUdbetalingJN, [NemKontoUdbetalingJN])
                                             ,COALESCE(@NemKontoStartDato, [NemKontoStartDato])
                                             ,COALESCE(@NemKontoGodkendtAfModtagerJN, [NemKontoGodkendtAfModtagerJN])
                                             ,COALESCE(@NemKontoGodkendtDato, [NemKontoGodkendtDato])
                                             ,COALESCE(@NemKontoBemaerkninger, [NemKontoBemaerkninger])
                                             ,COALESCE(@PiRegNrAdr, [PiRegNrAdr])
                                             ,COALESCE(@PiKontoNrAdr, [PiKontoNrAdr])
                                             ,COALESCE(@PaamindelseViaSMSJN, [PaamindelseViaSMSJN])
                                             ,COALESCE(@KontaktFirmaSEnr, [KontaktFirmaSEnr])
                                             ,COALESCE(@CprNrValideret, [CprNrValideret])
                                             ,COALESCE(@TelefonInternHemmelig, [TelefonInternHemmelig])
                                             ,COALESCE(@AdresseAnonymiseretJN, [AdresseAnonymiseretJN])

                                          FROM Adresse(NOLOCK)
                                          WHERE AdresseId = @OldAdrId
                                                  --AND(COALESCE(@SogeNavn,'')                    <> Coalesce(SogeNavn,'')
                                                  -- OR COALESCE(@Titel,'')                       <> COALESCE(Titel,'')
                                                  -- OR COALESCE(@Navn1,'')                       <> COALESCE(Navn1,'')
                                                  -- OR COALESCE(@Navn2,'')                       <> COALESCE(Navn2,'')
                                                  -- OR COALESCE(@Adresse1,'')                    <> COALESCE(Adresse1,'')
                                                  -- OR COALESCE(@Adresse2,'')                    <> COALESCE(Adresse2,'')
                                                  -- OR COALESCE(@PostNr,'')                      <> COALESCE(PostNr,'')
                                                  -- OR COALESCE(@TelefonPrivat,'')               <> COALESCE(TelefonPrivat,'')
                                                  -- OR COALESCE(@TelefonArbejde,'')              <> COALESCE(TelefonArbejde,'')
                                                  -- OR COALESCE(@TelefaxPrivat,'')               <> COALESCE(TelefaxPrivat,'')
                                                  -- OR COALESCE(@TelefaxArbejde,'')              <> COALESCE(TelefaxArbejde,'')
                                                  -- OR COALESCE(@TelefonMobil,'')                <> COALESCE(TelefonMobil,'')
                                                  -- OR COALESCE(@Email,'')                       <> COALESCE(Email,'')
                                                  -- OR COALESCE(@Fodselsdato, -1)                <> COALESCE(Fodselsdato,-1)
                                                  -- OR COALESCE(@CPRnrSEnr,'')                   <> COALESCE(CPRnrSEnr,'')
                                                  -- OR COALESCE(@FirmaJN,'')                     <> COALESCE(FirmaJN,'')
                                                  -- OR COALESCE(@Traeffetid,'')                  <> COALESCE(Traeffetid,'')
                                                  -- OR COALESCE(@BeskyttetJN,'')                 <> COALESCE(BeskyttetJN,'')
                                                  -- OR COALESCE(@TilDato,-1)                     <> COALESCE(TilDato, -1)
                                                  -- OR COALESCE(@Hjemmeside,'')                  <> COALESCE(Hjemmeside,'')
                                                  -- OR COALESCE(@Nationalitet, -1)               <> COALESCE(Nationalitet,-1)
                                                  -- OR COALESCE(@UddannelsesNr,-1)               <> COALESCE(UddannelsesNr,-1)
                                                  -- OR COALESCE(@AdresseType,-1)                 <> COALESCE(AdresseType,-1)
                                                  -- OR COALESCE(@KontaktNavn1,'')                <> COALESCE(KontaktNavn1,'')
                                                  -- OR COALESCE(@KontaktNavn2,'')                <> COALESCE(KontaktNavn2,'')
                                                  -- OR COALESCE(@TelefonDirekte,'')              <> COALESCE(TelefonDirekte,'')
                                                  -- OR COALESCE(@MasterAdresseIdent,-1)          <> COALESCE(MasterAdresseIdent,-1)
                                                  -- OR COALESCE(@KontaktFraDato, -1)             <> COALESCE(KontaktFraDato, -1)
                                                  -- OR COALESCE(@KontaktTilDato, -1)             <> COALESCE(KontaktTilDato, -1)
                                                  -- OR COALESCE(@EmailKorrespondanceJN,'')       <> COALESCE(EmailKorrespondanceJN,'')
                                                  -- OR COALESCE(@NemKontoUdbetalingJN,'')        <> COALESCE(NemKontoUdbetalingJN,'')
                                                  -- OR COALESCE(@NemKontoStartDato, -1)          <> COALESCE(NemKontoStartDato, -1)
                                                  -- OR COALESCE(@NemKontoGodkendtAfModtagerJN,'')<> COALESCE(NemKontoGodkendtAfModtagerJN,'')
                                                  -- OR COALESCE(@NemKontoGodkendtDato, -1)       <> COALESCE(NemKontoGodkendtDato, -1)
                                                  -- OR COALESCE(@NemKontoBemaerkninger,'')       <> COALESCE(NemKontoBemaerkninger,'')
                                                  -- OR COALESCE(@PiRegNrAdr,'')                  <> COALESCE(PiRegNrAdr,'')
                                                  -- OR COALESCE(@PiKontoNrAdr,'')                <> COALESCE(PiKontoNrAdr,'')
                                                  -- OR COALESCE(@PaamindelseViaSMSJN,'')         <> COALESCE(PaamindelseViaSMSJN,'')
                                                  -- OR COALESCE(@KontaktFirmaSEnr,'')            <> COALESCE(KontaktFirmaSEnr,'')
                                                  -- OR COALESCE(@CprNrValideret,-1)              <> COALESCE(CprNrValideret,-1)
                                                  -- OR COALESCE(@TelefonInternHemmelig,'')       <> COALESCE(TelefonInternHemmelig,'')
                                                  -- OR COALESCE(@AdresseAnonymiseretJN,'')       <> COALESCE(AdresseAnonymiseretJN,''))
                               
                                                    END
                                                     ";

                            // Each property becomes a parameter, with C# null mapped to DBNull so
                            // SQL sees NULL, which the batch treats as keep the stored value.
                            // BrugerInit is given no size, so SqlClient sizes it from the value.
                            cmd.Parameters.Add("@BrugerInit", SqlDbType.VarChar).Value = UAB.BrugerInit ?? (object)DBNull.Value;
                            // Example of the compare: stored Navn1 'A' and parameter 'B' give 'B'
                            // <> 'A', a change; a NULL parameter gives 'A' <> 'A', no change. An
                            // empty string against a NULL column compares '' with '' and is not a
                            // change, but an empty string against 'A' is, and the inserted row
                            // then stores the empty string.
                            cmd.Parameters.Add("@SogeNavn", SqlDbType.VarChar, 40).Value = UAB.SogeNavn ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Titel", SqlDbType.VarChar, 40).Value = UAB.Titel ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Navn1", SqlDbType.VarChar, 40).Value = UAB.Navn1 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Navn2", SqlDbType.VarChar, 40).Value = UAB.Navn2 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Adresse1", SqlDbType.VarChar, 40).Value = UAB.Adresse1 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Adresse2", SqlDbType.VarChar, 40).Value = UAB.Adresse2 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@PostNr", SqlDbType.VarChar, 20).Value = UAB.PostNr ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefonPrivat", SqlDbType.VarChar, 20).Value = UAB.TelefonPrivat ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefonArbejde", SqlDbType.VarChar, 20).Value = UAB.TelefonArbejde ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefaxPrivat", SqlDbType.VarChar, 20).Value = UAB.TelefaxPrivat ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefaxArbejde", SqlDbType.VarChar, 20).Value = UAB.TelefaxArbejde ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefonMobil", SqlDbType.VarChar, 20).Value = UAB.TelefonMobil ?? (object)DBNull.Value;
                            // Email also drives EmailKorrespondanceJN in the new row: the insert
                            // writes 'J' when the resulting email, from the parameter or the
                            // stored row, is non-empty, and 'N' otherwise.
                            cmd.Parameters.Add("@Email", SqlDbType.VarChar, 255).Value = UAB.Email ?? (object)DBNull.Value;
                            // Date and integer fields use -1 instead of '' as the compare
                            // fallback, so a NULL on both sides still compares equal. A passed -1
                            // against a NULL column is therefore not seen as a change, though it
                            // is stored if another field triggers the new row.
                            cmd.Parameters.Add("@Fodselsdato", SqlDbType.DateTime).Value = UAB.Fodselsdato ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@CPRnrSEnr", SqlDbType.VarChar, 11).Value = UAB.CPRnrSEnr ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@FirmaJN", SqlDbType.VarChar, 1).Value = UAB.FirmaJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Traeffetid", SqlDbType.VarChar, 250).Value = UAB.Traeffetid ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@BeskyttetJN", SqlDbType.VarChar, 1).Value = UAB.BeskyttetJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TilDato", SqlDbType.DateTime).Value = UAB.TilDato ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Hjemmeside", SqlDbType.VarChar, 250).Value = UAB.Hjemmeside ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@Nationalitet", SqlDbType.Int).Value = UAB.Nationalitet ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@UddannelsesNr", SqlDbType.Int).Value = UAB.UdannelsesNR ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@AdresseType", SqlDbType.Int).Value = UAB.AdresseType ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@KontaktNavn1", SqlDbType.VarChar, 40).Value = UAB.KontaktNavn1 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@KontaktNavn2", SqlDbType.VarChar, 40).Value = UAB.KontaktNavn2 ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefonDirekte", SqlDbType.VarChar, 20).Value = UAB.TelefonDirekte ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@MasterAdresseIdent", SqlDbType.Int).Value = UAB.MasterAdresseIdent ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@KontaktFraDato", SqlDbType.DateTime).Value = UAB.KontaktFraDato ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@KontaktTilDato", SqlDbType.DateTime).Value = UAB.KontaktTilDato ?? (object)DBNull.Value;
                            // In the compare this value counts like any other field, so a
                            // differing flag alone creates a new row. In the inserted row,
                            // however, the column is computed from Email rather than taken from
                            // this parameter.
                            cmd.Parameters.Add("@EmailKorrespondanceJN", SqlDbType.VarChar, 1).Value = UAB.EmailKorrespondanceJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@NemKontoUdbetalingJN", SqlDbType.VarChar, 1).Value = UAB.NemKontoUdbetalingJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@NemKontoStartDato", SqlDbType.DateTime).Value = UAB.NemKontoStartDato ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@NemKontoGodkendtAfModtagerJN", SqlDbType.VarChar, 1).Value = UAB.NemKontoGodkendtAfModtagerJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@NemKontoGodkendtDato", SqlDbType.DateTime).Value = UAB.NemKontoGodkendtDato ?? (object)DBNull.Value;
                            // Size -1 maps to varchar(max), so this value has no length cap, while
                            // the sized parameters send at most their Size in characters.
                            cmd.Parameters.Add("@NemKontoBemaerkninger", SqlDbType.VarChar, -1).Value = UAB.NemKontoBemaerkninger ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@PiRegNrAdr", SqlDbType.VarChar, 5).Value = UAB.PiRegNrAdr ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@PiKontoNrAdr", SqlDbType.VarChar, 15).Value = UAB.PiKontoNrAdr ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@PaamindelseViaSMSJN", SqlDbType.VarChar, 1).Value = UAB.PaamindelseViaSMSJN ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@KontaktFirmaSEnr", SqlDbType.VarChar, 11).Value = UAB.KontaktFirmaSEnr ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@CprNrValideret", SqlDbType.Int).Value = UAB.CprNrValideret ?? (object)DBNull.Value;
                            cmd.Parameters.Add("@TelefonInternHemmelig", SqlDbType.VarChar, 20).Value = UAB.TelefonInternHemmelig ?? (object)DBNull.Value;
                            // Every @-name read by the batch's compare and insert needs a matching
                            // parameter here; adding a column to the SQL without one makes the
                            // batch fail on an undeclared variable.
                            cmd.Parameters.Add("@AdresseAnonymiseretJN", SqlDbType.VarChar, 1).Value = UAB.AdresseAnonymiseretJN ?? (object)DBNull.Value;

                            // When a change is found, the old row is closed first. Its TilDato
                            // becomes the day before dbo.fn_Dato(), unless FraDato is on or after
                            // that day, in which case TilDato is FraDato plus one. Example: with
                            // fn_Dato at day 10 and FraDato day 4, TilDato is day 9; with FraDato
                            // day 12, TilDato is day 13. The new row's FraDato is the closed
                            // TilDato plus one, so day 10 or day 14, and its AdresseId comes from
                            // sp_GetNextId.
                            try
                            {
                                // The whole batch runs as one command inside a transaction. If it
                                // fails partway, the transaction is rolled back so the old row
                                // stays open.
                                cmd.ExecuteNonQuery();
                                // Only after commit are the closed old row and the inserted new
                                // row visible together. The new row copies every column of the old
                                // one under the shared AdresseIdent, replaces those with a
                                // non-NULL parameter, and leaves TilDato NULL as the open period.
                                tran.Commit();
                            }
                            catch (SqlException ex)
                            {
                                // SqlTransaction.Connection is null once the transaction is no
                                // longer usable, for instance after the server has already rolled
                                // it back; calling Rollback then would throw from inside the
                                // catch.
                                if (tran.Connection != null)
                                {
                                    tran.Rollback();
                                }
                                // The error goes only to standard output, after two blank lines
                                // and with the full inner-exception chain; the method then returns
                                // normally.
                                Console.WriteLine(Environment.NewLine + Environment.NewLine +
                                                  FlattenException(ex));
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Joins an exception and all its inner exceptions into one string, outermost first, each
        /// as its message line followed by its stack trace line. Example: an exception A wrapping B
        /// gives A's message, A's stack trace, B's message, then B's stack trace. A null argument
        /// gives an empty string.
        /// </summary>
        public static string FlattenException(Exception exception)
        {
            var stringBuilder = new StringBuilder();

            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                // An exception that was never thrown has a null StackTrace, which AppendLine turns
                // into just a line break.
                stringBuilder.AppendLine(exception.StackTrace);

                // The loop ends at the innermost exception. For an AggregateException only the
                // first inner exception is reached this way, since InnerException exposes just
                // that one.
                exception = exception.InnerException;
            }

            return stringBuilder.ToString();
        }
    }
}
