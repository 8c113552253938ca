/*
 * Brings a set of SQL Server procedures and scalar functions up to date in the database reached
 * through _unikdb. ReCreateStoredProcedures first asks GetProcedureHandling about each routine,
 * giving its name, its object type code ("P" or "FN") and its expected version marker. Only after
 * every answer is known does it open the shared connection, drop and create the routines that need
 * it in a fixed order, and close the connection again. The private builders assemble each
 * routine's CREATE text line by line in a StringBuilder, and each text starts with a
 * "--VersionNNN" comment line ahead of CREATE.
 */
using System;
using System.Data.SqlClient;
using KonvBririZaToolbox.Kode;
using KonvBririZaToolbox.Db;
using BririZa.Legacy.Security.SqlInitializer;
namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        /// <summary>
        /// Brings every routine up to its expected version. Each GetProcedureHandling call returns
        /// DoNothing, Create or Recreate for one routine. The connection is opened only when at
        /// least one routine needs work. The statements run one by one with no transaction around
        /// them, so if one fails, the routines already created stay in place.
        /// </summary>
        public void ReCreateStoredProcedures()
        {
            // All fifteen decisions are taken before the connection is opened below. "P" and "FN"
            // are the SQL Server object type codes for a stored procedure and a scalar function,
            // and every function built in this file returns a single value.
            var ejendomProcedureHandling =   GetProcedureHandling(Ejendomstoredprocedurename, "P", "--Version012");
            var lejerProcedureHandling = GetProcedureHandling(Lejerstoredprocedurename, "P", LejerstoredprocedurenameVersion);
            var valdafenBeforeProcedureHandling = GetProcedureHandling(LejerSaldoBefore, "FN", "--Version003");
            var varsletFunkProcedureHandling = GetProcedureHandling(VarsletFunk, "FN", "--Version013");
            var engangVarsletFunkProcedureHandling = GetProcedureHandling(VarsletEngangFunk, "FN", VarsletEngangFunkVersion);
            var varsletLejerFunkProcedureHandling = GetProcedureHandling(VarsletLejerFunk, "FN", "--Version003");
            var varsletLejerEngangFunkProcedureHandling = GetProcedureHandling(VarsletLejerEngangFunk, "FN", VarsletLejerEngangFunkVersion);
            var engangFunkProcedureHandling = GetProcedureHandling(EngangFunk, "FN", "--Version009");
            var engangLejerFunkProcedureHandling = GetProcedureHandling(LejerEngangFunk, "FN", "--Version002");
            var ordinaerFunkProcedureHandling = GetProcedureHandling(OrdinaerFunk, "FN", "--Version011");
            var lejerOrdinaerFunkProcedureHandling = GetProcedureHandling(LejerOrdinaerFunk, "FN", "--Version002");
            var autoreguleringFunkProcedureHandling = GetProcedureHandling(AutoreguleringFunk, "FN", AutoreguleringFunkVersion);
            var godkendJaNejFunkProcedureHandling = GetProcedureHandling(GodkendJaNejFunk, "FN", GodkendJaNejFunkVersion);
            var laanYdelseProcedureHandling = GetProcedureHandling(GetYdelseFromLaanFunk, "FN", GetYdelseFromLaanVersion);
            var senesteAutoRegProcedureHandling = GetProcedureHandling(GetSenesteAutoRegFunk, "FN", GetSenesteAutoRegVersion);

            // This test must list every result gathered above. A routine added above but left out
            // here would be skipped on any run where it is the only one that needs work.
            if ((ejendomProcedureHandling       != ProcedureHandlingType.DoNothing) ||
                (lejerProcedureHandling         != ProcedureHandlingType.DoNothing) ||
                (valdafenBeforeProcedureHandling    != ProcedureHandlingType.DoNothing) ||
                (varsletFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (engangVarsletFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (varsletLejerFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (varsletLejerEngangFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (engangFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (ordinaerFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (engangLejerFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (lejerOrdinaerFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (autoreguleringFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (godkendJaNejFunkProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (laanYdelseProcedureHandling != ProcedureHandlingType.DoNothing) ||
                (senesteAutoRegProcedureHandling != ProcedureHandlingType.DoNothing))
            {
                // Open sits outside the try, so if opening throws, the finally block below does
                // not run and ValidateVersion is not called.
                _unikdb.DbConnection.Open();
                try
                {
                    // Every routine follows the same pattern: Recreate drops and then creates,
                    // Create only creates, and DoNothing does neither. The drop has to come first
                    // because CREATE FUNCTION or CREATE PROCEDURE fails while an object with that
                    // name still exists.
                    if (valdafenBeforeProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // This literal name must be the same as the name in the text from
                        // GetValdafenBeforeSql. Otherwise the drop fails or removes a different
                        // object, and the CREATE that follows meets the old one.
                        var sqlCommand = new SqlCommand("Drop function dbo.ValdafenKonvPrg_LejerSaldoBeforeDato", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((valdafenBeforeProcedureHandling == ProcedureHandlingType.Recreate) || (valdafenBeforeProcedureHandling == ProcedureHandlingType.Create))
                    {
                        // Each statement runs on its own as soon as it is reached. If one throws,
                        // every step after it is skipped, while the steps already run stay in
                        // effect.
                        var sqlCommand = new SqlCommand(GetValdafenBeforeSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if (ejendomProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop procedure dbo.Spunikkonvprg_GetLejeAfstemningPrejendom", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((ejendomProcedureHandling == ProcedureHandlingType.Recreate) || (ejendomProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetPrejdSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if (lejerProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop procedure dbo.Spunikkonvprg_GetLejeAfstemningPrLejer", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((lejerProcedureHandling == ProcedureHandlingType.Recreate) || (lejerProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetPrLejerSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (engangFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.DsBolig_LejerOrdinaerEngangPrDato", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((engangFunkProcedureHandling == ProcedureHandlingType.Recreate) || (engangFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetEngangOrdinaerPrDato(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (engangLejerFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // The name is interpolated from the same field passed to
                        // GetProcedureHandling, so the drop always targets the routine that was
                        // checked.
                        var sqlCommand = new SqlCommand($"Drop function dbo.{LejerEngangFunk}", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((engangLejerFunkProcedureHandling == ProcedureHandlingType.Recreate) || (engangLejerFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetEngangLejerOrdinaerPrDato(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    // The procedures and functions are processed in a fixed order that differs
                    // from the order of the checks above. Moving a pair changes which routines are
                    // already in place if a later step fails.
                    if (ordinaerFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.DSBolig_LejerOrdinaerPrDato", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((ordinaerFunkProcedureHandling == ProcedureHandlingType.Recreate) || (ordinaerFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetOrdinaerPrDato(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }


                    if (lejerOrdinaerFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // Like the LejerEngangFunk drop, this takes its name from the field that
                        // was checked rather than from a literal.
                        var sqlCommand = new SqlCommand($"Drop function dbo.{LejerOrdinaerFunk}", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((lejerOrdinaerFunkProcedureHandling == ProcedureHandlingType.Recreate) || (lejerOrdinaerFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetLejerOrdinaerPrDato(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (godkendJaNejFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // The name here comes from GodkendJaNejFunk. The CREATE text from
                        // GetGodkendJaNejSql writes a literal function name, so the two must stay
                        // equal for Recreate to work.
                        var sqlCommand = new SqlCommand($"Drop function dbo.{GodkendJaNejFunk}", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((godkendJaNejFunkProcedureHandling == ProcedureHandlingType.Recreate) || (godkendJaNejFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetGodkendJaNejSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (varsletFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.Dsfn_GetVarling", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((varsletFunkProcedureHandling == ProcedureHandlingType.Recreate) || (varsletFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetVarsletFunkSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (engangVarsletFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.Dsfn_GetEngangVarling", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((engangVarsletFunkProcedureHandling == ProcedureHandlingType.Recreate) || (engangVarsletFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetEngangVarsletFunkSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (varsletLejerFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.Dsfn_GetKunLejerVarling", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((varsletLejerFunkProcedureHandling == ProcedureHandlingType.Recreate) ||  (varsletLejerFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetVarsletLejerFunkSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (varsletLejerEngangFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.Dsfn_GetKunLejerEngangVarling", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((varsletLejerEngangFunkProcedureHandling == ProcedureHandlingType.Recreate) || (varsletLejerEngangFunkProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetEngangLejerVarsletFunkSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (autoreguleringFunkProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        var sqlCommand = new SqlCommand("Drop function dbo.Dsfn_GetAutoregulering", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((autoreguleringFunkProcedureHandling == ProcedureHandlingType.Recreate) || (autoreguleringFunkProcedureHandling== ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetAutoreguleringFunkSql(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (laanYdelseProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // The literal matches the name in the CREATE text from
                        // GetYdelseFromLaanSQL, so this drop removes the function that the next
                        // step creates again.
                        var sqlCommand = new SqlCommand("Drop function dbo.DSBolig_LaanPrDato", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((laanYdelseProcedureHandling == ProcedureHandlingType.Recreate) || (laanYdelseProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetYdelseFromLaanSQL(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (senesteAutoRegProcedureHandling == ProcedureHandlingType.Recreate)
                    {
                        // This is the last pair in the sequence. The literal matches the name in
                        // the CREATE text from GetSenestAutoregSQL.
                        var sqlCommand = new SqlCommand("Drop function dbo.DSSenestAutoReg", _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }
                    if ((senesteAutoRegProcedureHandling == ProcedureHandlingType.Recreate) ||
                        (senesteAutoRegProcedureHandling == ProcedureHandlingType.Create))
                    {
                        var sqlCommand = new SqlCommand(GetSenestAutoregSQL(), _unikdb.DbConnection);
                        sqlCommand.ExecuteNonQuery();
                    }

                }
                finally
                {
                    // The finally runs whether the statements succeeded or threw. ValidateVersion
                    // is called while the connection is still open, and Close follows. Any
                    // exception carries on to the caller afterwards.
                    ValidateVersionUtil.ValidateVersion(_unikdb, true);
                    _unikdb.DbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Builds a scalar function that returns 1 when an automatic regulation applies to a
        /// tenant, or to a lease, for one charge type within a date range, and returns 0 otherwise.
        /// </summary>
        private string GetAutoreguleringFunkSql()
        {
            var sql = new System.Text.StringBuilder();
            // This marker is fixed here, while ReCreateStoredProcedures passes
            // AutoreguleringFunkVersion as the expected version. Check both whenever the text
            // below changes.
            sql.AppendLine("--Version001");
            sql.AppendLine("CREATE FUNCTION [dbo].[Dsfn_GetAutoregulering](@SelskabNr            INT, ");
            sql.AppendLine("                                @EjendomNr            INT, ");
            sql.AppendLine("                                @LejemaalNr           INT, ");
            sql.AppendLine("                                @LejerId              INT, ");
            sql.AppendLine("								@OpkrTypeNr           VARCHAR(MAX),");
            sql.AppendLine("                                @fradato              DATETIME, ");
            sql.AppendLine("                                @tildato              DATETIME ");
            sql.AppendLine("");
            sql.AppendLine("                                )");
            sql.AppendLine("RETURNS INT");
            sql.AppendLine("AS");
            sql.AppendLine("BEGIN");
            sql.AppendLine("    DECLARE @result INT");
            // "select 1 where exists(...)" gives no row when neither test holds. The subquery is
            // then NULL, and coalesce turns it into 0, so the function returns only 0 or 1.
            sql.AppendLine("    Set @result = coalesce((select 1 ");
            // First test: a BoligPos posting for table LEJER whose RecordId is @LejerId, with the
            // given charge type. Its charge definition's ParGenberegnFormel must contain
            // AutoRegulering, and it must be posted between @fradato and @tildato, both dates
            // included. This test does not use @SelskabNr, @EjendomNr or @LejemaalNr.
            sql.AppendLine("	where exists(select * from BoligPos BP (NOLOCK) ");
            sql.AppendLine("	                  join OpkrLin ol (NOLOCK) on (ol.Opkrlinid = bp.OpkrLinid)");
            sql.AppendLine("					  join OpkrDef od (NOLOCK) on (od.OpkrDefid = ol.OpkrDefid)");
            sql.AppendLine("	                where BP.OpkrTypeNr = @OpkrTypeNr and BP.TabelNavn = 'LEJER' ");
            sql.AppendLine("					 and od. ParGenberegnFormel like '%AutoRegulering%'");
            sql.AppendLine("					and BP.RecordId = @LejerId  ");
            sql.AppendLine("					AND BP.BogforingsDato <= @tildato ");
            sql.AppendLine("					AND BP.BogforingsDato >= @fradato)");
            // Second test: a charge line at BogforingsNiveau 14 on the given company, property and
            // lease, with the same charge type and the same formula condition. This test does not
            // use @LejerId.
            sql.AppendLine("       or exists(select * from Opkrlin OL (NOLOCK) ");
            sql.AppendLine("					  join OpkrDef od (NOLOCK) on (od.OpkrDefid = ol.OpkrDefid)");
            sql.AppendLine("	   where OL.OpkrTypeNr = @OpkrTypeNr");
            sql.AppendLine("	     and od. ParGenberegnFormel like '%AutoRegulering%'");
            sql.AppendLine("	    and OL.BogforingsNiveau = 14 and OL.SelskabNr = @SelskabNr and OL.EjendomNr = @EjendomNr and OL.LejemaalNr = @LejemaalNr");
            // Overlap test. With the range 1 Jan–31 Mar, a line starting 15 Feb with no SlutDato
            // gives coalesce(NULL, 1 Jan) >= 1 Jan, so it counts as open-ended. A line that ended
            // 31 Dec of the year before fails the test.
            sql.AppendLine("		and OL.StartDato <=  @tildato  and coalesce(OL.SlutDato, @fradato) >=  @fradato");
            sql.AppendLine("		)),0)");
            sql.AppendLine("");
            sql.AppendLine("    RETURN @result;");
            sql.AppendLine("END");
            return sql.ToString();
        }

        private string GetGodkendJaNejSql()
        {
            var sql = new System.Text.StringBuilder();
            // The first line is the same constant that ReCreateStoredProcedures passes as this
            // routine's expected version, so the marker and the check cannot drift apart.
            sql.AppendLine(GodkendJaNejFunkVersion);
            sql.AppendLine("");
            sql.AppendLine("CREATE function [dbo].[Dsfn_GetGodkendFromOpkraevning] ( @opkrlinid int, @lejerdate Date) ");
            sql.AppendLine("returns varchar(50)");
            sql.AppendLine("as ");
            sql.AppendLine("begin");
            // This default is always overwritten by the select below. When neither branch returns
            // a row, the COALESCE fallback sets the result to 'Ja', for example when the line id
            // is unknown or its OpkrDef has RealiseretJn other than 'J'.
            sql.AppendLine("declare @godkendJaNej as varchar(50) = 'Nej'");
            sql.AppendLine("");
            sql.AppendLine("select @godkendJaNej = COALESCE((select top 1 Godkendt from (");
            // Branch 1 applies only to lines with a LejerNr and finds the tenant by it.
            sql.AppendLine("select 1 as Sort, ");
            // The WHEN clauses are tested in order. Example: a line with IndflyttetEfterDato 1 May
            // for a tenant who moved in on 1 Apr gives 'Afventer Indflytning', even if the line is
            // realised. Otherwise an excluded charge type gives 'Lejeberegnes ikke', then a
            // realised line gives 'Ja', and anything else gives 'Nej'.
            sql.AppendLine("\t\t   CASE ");
            sql.AppendLine("           WHEN OL.IndflyttetEfterDato > L.IndflytDato THEN 'Afventer Indflytning'");
            sql.AppendLine("           WHEN T.MedtagOpkrTypeILejeberegningJN = 'N' THEN 'Lejeberegnes ikke'");
            sql.AppendLine("           WHEN OL.RealiseretJN = 'J'                  THEN 'Ja'");
            sql.AppendLine("\t\t   WHEN OL.RealiseretJN = null or T.MedtagOpkrTypeILejeberegningJN = null " +
                           "\t\t\t\t   THEN 'Nej'");
            sql.AppendLine("\t\t   Else\t\t\t\t\t\t\t\t\t\t   'Nej'");
            sql.AppendLine("         END AS 'Godkendt'");
            // The inner join keeps only lines whose charge definition is marked as realised. Lines
            // of any other definition fall through to the 'Ja' fallback.
            sql.AppendLine(
                "\t\t  from Opkrlin OL   (NOLOCK) JOIN OpkrDef OD (NOLOCK) ON (OL.OpkrDefId = OD.OpkrDefId and OD.RealiseretJn = 'J') ");
            // The charge type matches only when both its number and its name agree with the line.
            // Without a match the T columns are NULL, the 'N' test is not true, and evaluation
            // moves on to RealiseretJN.
            sql.AppendLine(
                "\t\t    LEFT JOIN OpkrType t  (NOLOCK)  on (t.opkrtypenr = ol.OpkrTypeNr and OL.OpkrTekst = t.OpkrTypeNavn)");
            sql.AppendLine(
                "\t\t\t LEFT JOIN Lejer l  (NOLOCK)  ON (l.SelskabNr = OL.SelskabNr and l.EjendomNr = OL.EjendomNr and l.LejemaalNr = OL.LejemaalNr and l.LejerNr = coalesce(OL.LejerNr,-1))");
            sql.AppendLine("\t\t\t where OL.OpkrLinId = @opkrlinid and OL.LejerNr is not null");
            sql.AppendLine("union all");
            // Branch 2 produces a row for every line, because the Lejer join is a LEFT JOIN. For
            // lines that carry a LejerNr, the join condition "OL.LejerNr is null" matches no
            // tenant, so the L columns are NULL. Branch 1's Sort 1 row then wins the ordering.
            sql.AppendLine("select 2 Sort, ");
            sql.AppendLine("\t\t   CASE ");
            sql.AppendLine("           WHEN OL.IndflyttetEfterDato > L.IndflytDato THEN 'Afventer Indflytning'");
            sql.AppendLine("           WHEN T.MedtagOpkrTypeILejeberegningJN = 'N' THEN 'Lejeberegnes ikke'");
            sql.AppendLine("           WHEN OL.RealiseretJN = 'J'                  THEN 'Ja'");
            sql.AppendLine("\t\t   WHEN OL.RealiseretJN = null or T.MedtagOpkrTypeILejeberegningJN = null " +
                           "\t\t\t\t   THEN 'Nej'");
            sql.AppendLine("\t\t   Else\t\t\t\t\t\t\t\t\t\t   'Nej'");
            sql.AppendLine("         END AS 'Godkendt'");
            sql.AppendLine(
                "\t\t  from Opkrlin OL   (NOLOCK) JOIN OpkrDef OD (NOLOCK) ON (OL.OpkrDefId = OD.OpkrDefId and OD.RealiseretJn = 'J') ");
            sql.AppendLine(
                "\t\t    LEFT JOIN OpkrType t  (NOLOCK)  on (t.opkrtypenr = ol.OpkrTypeNr and OL.OpkrTekst = t.OpkrTypeNavn)");
            // For lines without a LejerNr, the tenant is the one in the same lease who had moved
            // in by @lejerdate and had not yet left. The move-out date is FraflytFrigorDatoNy,
            // then fraflytfrigordato, then dbo.fn_dato() when both are NULL. The WHERE keyword
            // ends this text line and its condition follows on the next, so the two must move
            // together.
            sql.AppendLine(
                "LEFT JOIN Lejer l  (NOLOCK)  ON (l.SelskabNr = OL.SelskabNr and l.EjendomNr = OL.EjendomNr and l.LejemaalNr = OL.LejemaalNr and OL.LejerNr is null and l.IndflytDato <= @lejerdate and coalesce(l.FraflytFrigorDatoNy, fraflytfrigordato, dbo.fn_dato()) >= @lejerdate)\t\t  where ");
            // "top 1 ... order by Sort" picks the branch 1 row when there is one, and the branch 2
            // row otherwise.
            sql.AppendLine(
                "\t\t\tOL.OpkrLinId = @opkrlinid ) tmp order by Sort), 'Ja')");
            sql.AppendLine("return  @godkendJaNej");
            sql.AppendLine("end");
            return sql.ToString();
        }

        /// <summary>
        /// Builds a scalar function that sums the instalment amounts (LaanTermin.Ydelse) of a
        /// tenant's loans for one repayment charge type, counting only instalments that fall inside
        /// a period. It returns 0.00 when nothing qualifies.
        /// </summary>
        private string GetYdelseFromLaanSQL()
        {
            var sql = new System.Text.StringBuilder();
            // This marker is fixed here, while ReCreateStoredProcedures passes
            // GetYdelseFromLaanVersion. Check both whenever the text changes.
            sql.AppendLine("--Version001");
            sql.AppendLine("CREATE FUNCTION [dbo].[DSBolig_LaanPrDato](");
            sql.AppendLine(" @SelskabNr INT,");
            sql.AppendLine("  @EjendomNr INT,");
            sql.AppendLine("  @LejemaalNr INT,");
            sql.AppendLine("  @LejerNr INT,");
            sql.AppendLine("  @Dato DateTime, --StartdatoOrdinaer/StartdatoSkaev");
            sql.AppendLine("  @OpkrTypeNr VARCHAR(40),");
            sql.AppendLine("  @OpkrTypeGruppe INT,");
            sql.AppendLine("  @PeriodeFraDato Datetime,");
            sql.AppendLine("  @PeriodeTilDato Datetime");
            sql.AppendLine("  )");
            sql.AppendLine("  RETURNS Decimal(18,2)");
            sql.AppendLine("AS BEGIN");
            sql.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            sql.AppendLine("");
            // SUM over no rows gives NULL, which COALESCE turns into 0.00.
            sql.AppendLine("  SET @Res = COALESCE((select SUM(lt.Ydelse)");
            sql.AppendLine("          FROM Laan OL");
            sql.AppendLine("		  JOIN LaanTermin LT (NOLOCK) on OL.LaanId = LT.LaanId ");
            sql.AppendLine("");
            // A loan is tied to a tenant through Laan.RecordId = Lejer.LejerID. The lease is
            // joined so that its VarslingsGruppe can be used in the group filter further down.
            sql.AppendLine("		  JOIN Lejer L (NOLOCK) ON L.LejerID = OL.RecordId");
            sql.AppendLine("		  JOIN Lejemaal LM (NOLOCK) ON ( L.SelskabNr  = LM.SelskabNr");
            sql.AppendLine("                                               AND  L.EjendomNr  = LM.EjendomNr");
            sql.AppendLine("                                               AND  L.LejemaalNr = LM.LejemaalNr )");
            sql.AppendLine("		  JOIN OpkrType OT (NOLOCK) ON ( OL.OpkrtypeAfdrag = OT.OpkrTypeNr )    ");
            // A NULL key parameter acts as a wildcard. With @LejerNr NULL the test becomes
            // L.LejerNr = L.LejerNr, which is true for every tenant whose LejerNr is not NULL.
            sql.AppendLine("          WHERE    L.SelskabNr = COALESCE(@SelskabNr   , L.SelskabNr)");
            sql.AppendLine("                   AND L.EjendomNr = COALESCE( @EjendomNr    , L.EjendomNr)  ");
            sql.AppendLine("                   AND L.LejemaalNr = COALESCE(@LejemaalNr   , L.LejemaalNr)");
            sql.AppendLine("                   AND L.LejerNr = COALESCE(@LejerNr      , L.LejerNr)  ");
            sql.AppendLine("				  AND Ol.Restgaeld >= 0");
            sql.AppendLine("				  AND OL.RestLobetid >= 0");
            // A loan with no Stopdato always passes. One with Stopdato 30 Jun passes for @Dato 1
            // Jun and fails for @Dato 1 Jul.
            sql.AppendLine("				 AND  @Dato <= COALESCE(OL.Stopdato, @Dato)");
            // An instalment counts only when its whole period lies inside the given range. With a
            // range of 1 Jan–31 Dec, an instalment running 1 Dec–31 Jan of the next year is left
            // out.
            sql.AppendLine("				  AND( LT.PeriodeFra >= @PeriodeFraDato");
            sql.AppendLine("				  AND LT.PeriodeTil <= @PeriodeTilDato)");
            sql.AppendLine("				  AND ot.OpkrTypeNr = @OpkrTypeNr");
            // Loan types are limited to Kode rows in the LAANTYPE table with KodeTabelGruppe 1 or
            // 5.
            sql.AppendLine("				  AND OL.LaanType IN (select KodeId from Kode where KodeTabel = 'LAANTYPE' and KodeTabelGruppe IN (1,5))");
            sql.AppendLine("          AND  OT.MedtagOpkrTypeILejeberegningJN = 'J'");
            // When @OpkrTypeGruppe is NULL the group filter is skipped. Otherwise a group rule G
            // must exist for the repayment charge type and the group. Each of its scope columns
            // must be NULL or equal to the tenant's value, and its VarslingsType must be NULL or
            // linked from the lease's VarslingsGruppe through KodeKrydsRef.
            sql.AppendLine("		  AND  ( @OpkrTypeGruppe IS NULL");
            sql.AppendLine("                   OR");
            sql.AppendLine("                   EXISTS (SELECT *");
            sql.AppendLine("                           FROM   OpkrTypeGruppe G (NOLOCK)");
            sql.AppendLine("                           WHERE  G.OpkrTypeNr                            = OL.OpkrtypeAfdrag");
            sql.AppendLine("                             AND  G.OpkrTypeGruppe                        = @OpkrTypeGruppe");
            sql.AppendLine("                             AND  COALESCE(G.SelskabNr    , L.SelskabNr)  = L.SelskabNr");
            sql.AppendLine("                             AND  COALESCE(G.EjendomNr    , L.EjendomNr)  = L.EjendomNr");
            sql.AppendLine("                             AND  COALESCE(G.LejemaalNr   , L.LejemaalNr) = L.LejemaalNr");
            sql.AppendLine("                             AND  COALESCE(G.LejerNr      , L.LejerNr)    = L.LejerNr");
            sql.AppendLine("                             AND  ( G.VarslingsType IS NULL");
            sql.AppendLine("                                    OR");
            sql.AppendLine("                                    EXISTS (SELECT *");
            sql.AppendLine("                                            FROM   KodeKrydsRef (NOLOCK)");
            sql.AppendLine("                                            WHERE  KodeIdFra =  LM.VarslingsGruppe");
            sql.AppendLine("                                              AND  KodeIdTil =  G.VarslingsType))");
            // The chosen rule must also have MedtagJN = 'J'.
            sql.AppendLine("                             AND  MedtagJN                                = 'J'");
            // No other matching rule for the same type and group may have a higher Niveau, so the
            // highest-level match decides. The inner query does not check MedtagJN. Example: a
            // Niveau 1 rule with 'J' and a Niveau 3 rule with 'N' exclude the loan, because the
            // Niveau 1 rule fails this test and the Niveau 3 rule fails the MedtagJN test.
            sql.AppendLine("                             AND  NOT EXISTS (SELECT *");
            sql.AppendLine("                                              FROM   OpkrTypeGruppe (NOLOCK)");
            sql.AppendLine("                                              WHERE  OpkrTypeNr                         = G.OpkrTypeNr");
            sql.AppendLine("                                                AND  OpkrTypeGruppe                     = G.OpkrTypeGruppe");
            sql.AppendLine("                                                AND  COALESCE(SelskabNr , L.SelskabNr)  = L.SelskabNr");
            sql.AppendLine("                                                AND  COALESCE(EjendomNr , L.EjendomNr)  = L.EjendomNr");
            sql.AppendLine("                                                AND  COALESCE(LejemaalNr, L.LejemaalNr) = L.LejemaalNr");
            sql.AppendLine("                                                AND  COALESCE(LejerNr   , L.LejerNr)    = L.LejerNr");
            sql.AppendLine("                                                AND  ( VarslingsType IS NULL");
            sql.AppendLine("                                                       OR");
            sql.AppendLine("                                                       EXISTS (SELECT *");
            sql.AppendLine("                                                               FROM   KodeKrydsRef (NOLOCK)");
            sql.AppendLine("                                                               WHERE  KodeIdFra =  LM.VarslingsGruppe");
            sql.AppendLine("                                                                 AND  KodeIdTil =  VarslingsType))");
            sql.AppendLine("                                                AND  Niveau                             > G.Niveau)))");
            sql.AppendLine("		 ), 0.00)");
            sql.AppendLine("		 ");
            sql.AppendLine("  RETURN @Res");
            sql.AppendLine("END");
            return sql.ToString();
        }

        private string GetSenestAutoregSQL()
        {
            var sql = new System.Text.StringBuilder();
            // This marker is fixed here, while ReCreateStoredProcedures passes
            // GetSenesteAutoRegVersion. Check both whenever the text changes.
            sql.AppendLine("--Version002");
            sql.AppendLine("CREATE FUNCTION [dbo].[DSSenestAutoReg](");
            sql.AppendLine("  @SelskabNr INT,");
            sql.AppendLine("  @EjendomNr INT,");
            sql.AppendLine("  @LejemaalNr INT,");
            sql.AppendLine("  @LejerNr INT,");
            sql.AppendLine("  @Opkrtype int,");
            sql.AppendLine("  @Dato DateTime");
            sql.AppendLine("  )");
            sql.AppendLine("  RETURNS DATETIME");
            sql.AppendLine("AS BEGIN");
            sql.AppendLine(" DECLARE @Res DATETIME");
            sql.AppendLine("");
            // A record matches when it belongs to the given tenant or has no LejerNr at all, so
            // lease-wide records also count for every tenant in the lease. When no row matches,
            // the select assigns nothing and @Res stays NULL.
            sql.AppendLine(
                " select top 1 @Res = GenberegnNaesteDato from OpkrAutoReg OAR (NOLOCK) JOIN OpkrAutoRegOpkrType OARO (NOLOCK) ON (OAR.OpkrAutoRegId = OARO.OpkrAutoRegId) ");
            sql.AppendLine(
                " where OAR.SelskabNr = @SelskabNr AND OAR.EjendomNr = @EjendomNr AND OAR.LejemaalNr = @LejemaalNr AND (OAR.LejerNr is null OR OAR.LejerNr = @LejerNr) and OARO.Opkrtypenr = @Opkrtype and OAR.GenberegnNaesteDato <= @Dato");
            // The record is chosen by the highest OpkrAutoRegId, not by the latest date. Example:
            // Id 7 dated 1 Mar beats Id 5 dated 1 Apr, and 1 Mar is returned.
            sql.AppendLine(" ORDER BY OAR.OpkrAutoRegId DESC");
            sql.AppendLine(" ");
            sql.AppendLine("  RETURN @Res");
            sql.AppendLine("END");
            return sql.ToString();
        }
    }
}
