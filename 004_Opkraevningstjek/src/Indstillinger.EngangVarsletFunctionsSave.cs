/*
 * Builds the T-SQL text for two scalar SQL functions and writes the form's settings and per-user
 * admin flags to the database. The two Get...FunkSql methods return CREATE FUNCTION scripts that
 * share the same branching on move-in and move-out dates. Apart from whitespace, they differ in
 * the version marker, the name of the created function and the per-date amount function they call.
 * Save sends one parameterised UPDATE built from properties of Data, and SaveUserSettings runs one
 * update-or-insert for each entry in Data.Brugere. Both save methods open and close the shared
 * _unikdb.DbConnection themselves, so it must be closed when either of them is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Opkraevningstjek.Classes;
using SqlClient = System.Data.SqlClient;


namespace Opkraevningstjek {
    public partial class Indstillinger {

        private string GetEngangLejerVarsletFunkSql() {
            var sql = new StringBuilder();
            // A SQL line comment carrying a version marker, so it changes nothing in what the
            // script creates; the other builder carries its own marker.
            sql.AppendLine("--Version001");
            sql.AppendLine(
                "CREATE FUNCTION [dbo].[Dsfn_GetKunLejerEngangVarling](");
            sql.AppendLine(
                "                                @SelskabNr            INT, ");
            sql.AppendLine(
                "                                @EjendomNr            INT, ");
            sql.AppendLine(
                "                                @LejemaalNr           INT, ");
            sql.AppendLine(
                "                                @LejerNr              INT, ");
            sql.AppendLine(
                "                                @DageKonv             INT, ");
            sql.AppendLine(
                "                                @OpkrStdAntalTerminer INT, ");
            sql.AppendLine(
                "                                @Opkrstdstartdato     DATETIME, ");
            sql.AppendLine(
                "                                @IndflytDato          DATETIME, ");
            sql.AppendLine(
                "                                @FraFlytFrigordato    DATETIME, ");
            sql.AppendLine(
                "                                @fradato              DATETIME, ");
            sql.AppendLine(
                "                                @tildato              DATETIME, ");
            // @periodefradato is passed on as the sixth argument of the amount function, right
            // after @fradato.
            sql.AppendLine(
                "                                @periodefradato              DATETIME, ");
            sql.AppendLine(
                "                                @periodetildato              DATETIME, ");
            sql.AppendLine(
                "                                @OpkrTypeNr           VARCHAR(MAX),");
            sql.AppendLine(
                "                                @RealiseretJn           VARCHAR(5))");
            sql.AppendLine("RETURNS DECIMAL(9, 2)");
            sql.AppendLine("AS");
            sql.AppendLine("     BEGIN");
            sql.AppendLine("         DECLARE @result DECIMAL(9, 2);");
            sql.AppendLine("\t\t begin");
            sql.AppendLine(
                "\t\t\t SET @result =  CASE --IndflytDato");
            sql.AppendLine("");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato >= COALESCE(@FraFlytFrigordato, @tildato)");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t THEN 0 --fraflyttet før indflyttet");
            sql.AppendLine("");
            // The tenant was already in place at @fradato, so the inner CASE only asks whether the
            // tenancy lasts to @tildato.
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato <= @fradato");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet før måned start");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t CASE");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t THEN --udflyttet efter måned slut");
            sql.AppendLine("");
            // The tenancy lasts through @tildato, so the full amount is used. A NULL
            // @OpkrStdAntalTerminer is passed on as 12.
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t dbo.DsBolig_KunLejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            // The tenant leaves before @tildato, so the same amount is multiplied by a factor
            // taken from the Kode row whose kodeid equals @DageKonv.
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t ELSE dbo.DsBolig_KunLejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
            sql.AppendLine(
                "\t\t\t (");
            sql.AppendLine(
                "        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sql.AppendLine(
                "\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sql.AppendLine("\t\t\t ), 0)");
            sql.AppendLine("\t\t\t\t\tWHEN 1");
            sql.AppendLine("\t\t\t\t\tTHEN 0.5");
            sql.AppendLine("\t\t\t\t\tWHEN 2");
            sql.AppendLine("\t\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\t\tWHEN 8");
            sql.AppendLine("\t\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\t\tELSE 1");
            sql.AppendLine("\t\t\t\t\tEND)");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t END");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato > @fradato");
            sql.AppendLine(
                "\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet efter måned start");
            sql.AppendLine("");
            sql.AppendLine("\t\t\t CASE");
            sql.AppendLine(
                "\t\t\t\t WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
            sql.AppendLine(
                "\t\t\t\t THEN --udflyttet efter måned slut");
            sql.AppendLine("");
            // This uses the same Kode factor as the branch above, including 0.5 when no row
            // matches.
            sql.AppendLine(
                "\t\t\t dbo.DsBolig_KunLejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
            sql.AppendLine("\t\t\t (");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine(
                "\t\t\t\t FROM Kode(NOLOCK)");
            sql.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sql.AppendLine("\t\t\t ), 0)");
            sql.AppendLine("\t\t\t\tWHEN 1");
            sql.AppendLine("\t\t\t\tTHEN 0.5");
            sql.AppendLine("\t\t\t\tWHEN 2");
            sql.AppendLine("\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\tWHEN 8");
            sql.AppendLine("\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\tELSE 1");
            sql.AppendLine("\t\t\tEND)");
            // A tenant who both moves in and moves out inside the period gets 0 here rather than a
            // scaled amount.
            sql.AppendLine(
                "\t\t\t\t ELSE 0");
            sql.AppendLine("\t\t\t END");
            // The second and third WHEN together cover every non-NULL pair of @IndflytDato and
            // @fradato. This ELSE is therefore reached only when one of those two is NULL, and it
            // returns the amount unscaled.
            sql.AppendLine("\t\t\t\tELSE dbo.DsBolig_KunLejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            sql.AppendLine("\t\t\t\tEND");
            sql.AppendLine("");
            sql.AppendLine("     END ");
            sql.AppendLine("\t");
            sql.AppendLine("    RETURN @result;");
            sql.AppendLine("END");
            return sql.ToString();
        }

        /// <summary>
        /// Returns the CREATE FUNCTION script for Dsfn_GetEngangVarling. It has the same date
        /// branches and Kode factor as GetEngangLejerVarsletFunkSql, but every amount comes from
        /// dbo.DSBolig_LejerOrdinaerEngangPrDato. A change to the branching made in one builder is
        /// not carried over to the other.
        /// </summary>
        private string GetEngangVarsletFunkSql() {
            var sql = new StringBuilder();
            sql.AppendLine("--Version008");
            sql.AppendLine("CREATE FUNCTION [dbo].[Dsfn_GetEngangVarling](@SelskabNr            INT, ");
            sql.AppendLine("                                @EjendomNr            INT, ");
            sql.AppendLine("                                @LejemaalNr           INT, ");
            sql.AppendLine("                                @LejerNr              INT, ");
            sql.AppendLine("                                @DageKonv             INT, ");
            sql.AppendLine("                                @OpkrStdAntalTerminer INT, ");
            sql.AppendLine("                                @Opkrstdstartdato     DATETIME, ");
            sql.AppendLine("                                @IndflytDato          DATETIME, ");
            sql.AppendLine("                                @FraFlytFrigordato    DATETIME, ");
            sql.AppendLine("                                @fradato              DATETIME, ");
            sql.AppendLine("                                @tildato              DATETIME, ");
            sql.AppendLine("                                @periodefradato              DATETIME, ");
            sql.AppendLine("                                @periodetildato              DATETIME, ");
            sql.AppendLine("                                @OpkrTypeNr           VARCHAR(MAX),");
            sql.AppendLine("                                @RealiseretJn           VARCHAR(5))");
            sql.AppendLine("RETURNS DECIMAL(9, 2)");
            sql.AppendLine("AS");
            sql.AppendLine("     BEGIN");
            sql.AppendLine("         DECLARE @result DECIMAL(9, 2);");
            sql.AppendLine("\t\t begin");
            sql.AppendLine("\t\t\t SET @result =  CASE --IndflytDato");
            sql.AppendLine("");
            // If @FraFlytFrigordato and @tildato are both NULL, COALESCE yields NULL, the
            // comparison is unknown, and this branch cannot match.
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato >= COALESCE(@FraFlytFrigordato, @tildato)");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN 0 --fraflyttet før indflyttet");
            sql.AppendLine("");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato <= @fradato");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet før måned start");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t CASE");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN --udflyttet efter måned slut");
            sql.AppendLine("");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t dbo.DSBolig_LejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            // The arguments must line up with the parameter list of
            // DSBolig_LejerOrdinaerEngangPrDato in the database. In every call in this script the
            // ninth argument is NULL and the seventh defaults to 12.
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t ELSE dbo.DSBolig_LejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
            sql.AppendLine("\t\t\t (");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sql.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sql.AppendLine("\t\t\t ), 0)");
            sql.AppendLine("\t\t\t\t\tWHEN 1");
            sql.AppendLine("\t\t\t\t\tTHEN 0.5");
            sql.AppendLine("\t\t\t\t\tWHEN 2");
            sql.AppendLine("\t\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\t\tWHEN 8");
            sql.AppendLine("\t\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\t\tELSE 1");
            sql.AppendLine("\t\t\t\t\tEND)");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t END");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato > @fradato");
            sql.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet efter måned start");
            sql.AppendLine("");
            sql.AppendLine("\t\t\t CASE");
            sql.AppendLine("\t\t\t\t WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
            sql.AppendLine("\t\t\t\t THEN --udflyttet efter måned slut");
            sql.AppendLine("");
            sql.AppendLine("\t\t\t dbo.DSBolig_LejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
            sql.AppendLine("\t\t\t (");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sql.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sql.AppendLine("\t\t\t ), 0)");
            sql.AppendLine("\t\t\t\tWHEN 1");
            sql.AppendLine("\t\t\t\tTHEN 0.5");
            sql.AppendLine("\t\t\t\tWHEN 2");
            sql.AppendLine("\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\tWHEN 8");
            sql.AppendLine("\t\t\t\tTHEN 1");
            sql.AppendLine("\t\t\t\tELSE 1");
            sql.AppendLine("\t\t\tEND)");
            sql.AppendLine("\t\t\t\t ELSE 0");
            sql.AppendLine("\t\t\t END");
            // This is the same fallback as in the other builder: it is reached when @IndflytDato
            // or @fradato is NULL, and it returns the unscaled amount.
            sql.AppendLine("\t\t\t\tELSE dbo.DSBolig_LejerOrdinaerEngangPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            sql.AppendLine("\t\t\t\tEND");
            sql.AppendLine("");
            sql.AppendLine("     END ");
            sql.AppendLine("\t");
            sql.AppendLine("    RETURN @result;");
            sql.AppendLine("END");
            return sql.ToString();
        }

        /// <summary>
        /// Writes the settings from Data to DsLejeafstemSetting with one UPDATE. The statement has
        /// no WHERE clause, so the same values are set on every row of that table.
        /// </summary>
        public void Save() {
            var sql = new StringBuilder();
            sql.AppendLine("   \t\tUpdate DsLejeafstemSetting");
            sql.AppendLine("\t\t  Set OpkrTyper= @parOpkrTyper");
            sql.AppendLine("\t\t  , OpkrTyper2= @parOpkrTyper2");
            sql.AppendLine("\t\t  , Konti= @parKonti");
            sql.AppendLine("\t\t  , AdminAdrFunk= @parAdminAdrFunk");
            sql.AppendLine("\t\t  , UiSetting = @parUiSetting");
            sql.AppendLine("\t\t  , MedtagIkkeBoligposterUdenfor = @parMedtagIkkeBoligposterUdenfor");
            sql.AppendLine("\t\t  , MedtagEngangopkraevninger = @parMedtagEngangopkraevninger");
            // OpkrFoersteDatoJN and MedtagAutoreguleringer take placeholders prefixed @pa rather
            // than @par. SqlClient binds parameters by name, so each placeholder must match a
            // ParameterName character for character, while the order of the Add calls below does
            // not matter.
            sql.AppendLine("\t\t  , OpkrFoersteDatoJN = @paOpkrFoersteDato");
            sql.AppendLine("\t\t  , MedtagAutoreguleringer = @paMedtagAutoreguleringer");
            sql.AppendLine("\t\t  , MedtagLaan = @parMedtagLaan");
            sql.AppendLine("\t\t  , TomgangJN = @parTomgangJN");
            sql.AppendLine("\t\t  , VisKunGodkendteVarslinger = @parVisKunGodkendteVarslinger");
            sql.AppendLine("\t\t  , BenytEnhedsgruppeopsaetningJN = @parBenytEnhedsgruppeopsaetning");
            sql.AppendLine("\t\t  , VisKunLejersVarslingerJN = @parVisKunLejersVarslinger");
            sql.AppendLine("\t\t  , BoligMomsJN = @parBoligMomsJN");
            sql.AppendLine("\t\t  , VisEjendommeAdministrationJN = @parVisEjendommeAdm");

            // SqlConnection.Open throws if the connection is already open. The finally block
            // closes it again even when building the command or ExecuteNonQuery fails.
            _unikdb.DbConnection.Open();
            try {
               
                var updatecmd2 = new SqlClient.SqlCommand(sql.ToString(), _unikdb.DbConnection);

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parOpkrTyper",
                    DbType = DbType.String,
                    Value = Data.OpkrTyper
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parOpkrTyper2",
                    DbType = DbType.String,
                    Value = Data.OpkrTyper2
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parKonti",
                    DbType = DbType.String,
                    Value = Data.Konti
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parUiSetting",
                    DbType = DbType.String,
                    Value = Data.UiSetting
                });

                // AdminAdrFunk is an int. The flags that follow are bool properties, and they are
                // all bound with DbType.Int32 as well.
                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parAdminAdrFunk",
                    DbType = DbType.Int32,
                    Value = Data.AdminAdrFunk
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parMedtagIkkeBoligposterUdenfor",
                    DbType = DbType.Int32,
                    Value = Data.MedtagIkkeBoligposterUdenfor
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parMedtagEngangopkraevninger",
                    DbType = DbType.Int32,
                    Value = Data.MedtagEngangopkraevninger
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@paMedtagAutoreguleringer",
                    DbType = DbType.Int32,
                    Value = Data.MedtagAutoreguleringer
                });

                // Here the property name and the column name differ: Data.BenytOpkrFoersteDato
                // feeds OpkrFoersteDatoJN. Likewise, BoligMoms feeds BoligMomsJN and
                // VisEjendommeAdministration feeds VisEjendommeAdministrationJN further down.
                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@paOpkrFoersteDato",
                    DbType = DbType.Int32,
                    Value = Data.BenytOpkrFoersteDato
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parMedtagLaan",
                    DbType = DbType.Int32,
                    Value = Data.MedtagLaan
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parTomgangJN",
                    DbType = DbType.Int32,
                    Value = Data.TomgangJN
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parVisKunGodkendteVarslinger",
                    DbType = DbType.Int32,
                    Value = Data.VisKunGodkendteVarslinger
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parVisKunLejersVarslinger",
                    DbType = DbType.Int32,
                    Value = Data.VisKunLejersVarslinger
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parBenytEnhedsgruppeopsaetning",
                    DbType = DbType.Int32,
                    Value = Data.BenytEnhedsgruppeopsaetning
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parBoligMomsJN",
                    DbType = DbType.Int32,
                    Value = Data.BoligMoms
                });

                updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                    ParameterName = "@parVisEjendommeAdm",
                    DbType = DbType.Int32,
                    Value = Data.VisEjendommeAdministration
                });

                // The affected-row count is discarded, so an UPDATE against an empty table
                // finishes without any error and saves nothing.
                updatecmd2.ExecuteNonQuery();
            }
            finally {
                _unikdb.DbConnection.Close();
            }
        }

        /// <summary>
        /// Upserts one DsBrugerOpsaetning row for each entry in Data.Brugere, keyed on the pair
        /// BrugerInit and BrugerNavn. Each user gets its own command and its own open and close of
        /// the connection. A failure partway through therefore leaves earlier users saved and later
        /// ones untouched, and a null Brugere list throws before anything is written.
        /// </summary>
        public void SaveUserSettings() {
            foreach (var brugerData in Data.Brugere) {
                var sql = new StringBuilder();
                // The existence test compares only initials and name, so for an existing row just
                // its Admin value is replaced.
                sql.AppendLine("  if (exists  (select * from DsBrugerOpsaetning dsb2 (NOLOCK) where dsb2.BrugerInit = @parBrugerInit and dsb2.BrugerNavn = @parBrugerNavn))");
                sql.AppendLine("   begin");
                sql.AppendLine("   \t\t  Update DsBrugerOpsaetning");
                sql.AppendLine("\t\t  Set Admin = @parAdmin");
                sql.AppendLine("\t\t   where BrugerInit = @parBrugerInit and BrugerNavn = @parBrugerNavn");
                sql.AppendLine("   end");
                sql.AppendLine("   else");
                sql.AppendLine("   begin");
                // The INSERT has no column list, so the table's columns must accept exactly these
                // three values in this order: initials, name, Admin.
                sql.AppendLine("   \t\tINSERT INTO DsBrugerOpsaetning");
                sql.AppendLine("\t\t  SELECT @parBrugerInit, @parBrugerNavn, @parAdmin");
                sql.AppendLine("\t\t  where not exists (select * from DsBrugerOpsaetning dsb2 (NOLOCK) where dsb2.BrugerInit = @parBrugerInit and dsb2.BrugerNavn = @parBrugerNavn and dsb2.Admin = @parAdmin)");
                sql.AppendLine("   end");
                _unikdb.DbConnection.Open();
                try {
                    var updatecmd2 = new SqlClient.SqlCommand(sql.ToString(), _unikdb.DbConnection);

                    updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                        ParameterName = "@parBrugerInit",
                        DbType = DbType.String,
                        Value = brugerData.BrugerInit
                    });
                    updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                        ParameterName = "@parBrugerNavn",
                        DbType = DbType.String,
                        Value = brugerData.BrugerNavn
                    });
                    // Admin is bound with DbType.String, unlike the Int32 flags in Save.
                    updatecmd2.Parameters.Add(new SqlClient.SqlParameter() {
                        ParameterName = "@parAdmin",
                        DbType = DbType.String,
                        Value = brugerData.Administration
                    });
                    updatecmd2.ExecuteNonQuery();
                }
                finally {
                    _unikdb.DbConnection.Close();
                }
            }
        }

        private enum ProcedureHandlingType {
            DoNothing,
            Create,
            Recreate
        }

        /// <summary>
        /// The values of this enum are the keys of IndstillingerData.SikkerhedsAfgraensning, which
        /// maps each level to a string.
        /// </summary>
        public enum SikkerhedsNiveau {
            Selskab,
            Ejendom
        }
    }
/// <summary>
/// Plain holder for settings values. The string properties start non-null, with empty text or a
/// theme name in UiSetting. SikkerhedsAfgraensning and Brugere have no initializer, so they stay
/// null until assigned and must be set before anything enumerates them.
/// </summary>
public class IndstillingerData {
            public string OpkrTyper { get; set; } = string.Empty;
            public string OpkrTyper2 { get; set; } = string.Empty;
            public string Konti { get; set; } = string.Empty;
            public int AdminAdrFunk { get; set; }
            public bool MedtagEngangopkraevninger { get; set; }
            public bool MedtagAutoreguleringer { get; set; }
            public bool BoligMoms { get; set; }
            public bool VisKunLejersVarslinger { get; set; }
            public bool IndflytperiodeJN { get; set; }
            public bool MedtagLaan { get; set; }
            public bool BenytOpkrFoersteDato { get; set; }
            public bool MedtagIkkeBoligposterUdenfor { get; set; }
            public bool TomgangJN { get; set; }
            public bool VisKunGodkendteVarslinger { get; set; }
            public bool BenytEnhedsgruppeopsaetning { get; set; }
            public string UiSetting { get; set; } = "Office 2016 Colorful";
            public Dictionary<Indstillinger.SikkerhedsNiveau, string> SikkerhedsAfgraensning { get; set; }
            public bool VisEjendommeAdministration { get; set; }
            public List<BrugerData> Brugere { get; set; }
        }
    }
