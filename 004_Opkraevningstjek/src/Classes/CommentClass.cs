/*
 * Reads and writes rows of the table DsLejeafstemKommentar through the DbConnection of the
 * BririZaDatabase each method is given. Each row is keyed by selskabnr, ejendomnr, lejemaalnr,
 * lejernr, opkrtypenr, Aar and Maaned, and which of those key columns are NULL decides the level a
 * comment belongs to. Every method builds one T-SQL batch in a StringBuilder, opens the
 * connection, binds a parameter for each placeholder it put in the text, executes, and closes the
 * connection in a finally block. The four Save methods run IF EXISTS then UPDATE else INSERT as an
 * upsert, the two Remove methods run a guarded DELETE, and CheckIfOpkrCommentExists reads back a 0
 * or 1 flag.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using KonvBririZaToolbox.Db;

namespace Opkraevningstjek.Classes
{
    /// <summary>
    /// Holds no fields, so nothing is kept between calls; all state lives in the database and in
    /// the connection passed in. Because every method opens db.DbConnection itself, a call made
    /// while that connection is already open fails inside SqlConnection.Open, so calls must not be
    /// nested on one BririZaDatabase.
    /// </summary>
    public class CommentClass
    {
        /// <summary>
        /// Deletes comments for one selskab, ejendom, aar and maaned. A null lejemaal or lejer adds
        /// no condition at all, so it matches every value of that column, NULL included, and there
        /// is no opkrtypenr condition. Example: lejemaal 12 and lejer null removes every row with
        /// lejemaalnr 12 in that month, whatever its lejernr or opkrtypenr. This differs from
        /// RemoveOpkrComment, where a null key matches only NULL columns.
        /// </summary>
        public static void RemoveComment(BririZaDatabase db, int selskab, int ejendom, int? lejemaal, int? lejer, int aar, int maaned)
        {
            StringBuilder sql = new StringBuilder();
            // The EXISTS guard and the delete below are built from the same optional conditions,
            // so both test the same set of rows; when the guard finds nothing, the batch ends
            // without running a statement.
            sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab");
            sql.AppendLine(" AND EjendomNr = @parejendom ");
            // Each optional condition is a whole line of its own starting with AND, so the text
            // stays valid SQL whether or not it is added.
            if (lejemaal != null)
                sql.AppendLine("AND LejemaalNr = @parlejemaal");
            if (lejer != null)
                sql.AppendLine(" AND LejerNr = @parlejr");
            // The two closing parentheses end both the subquery and the EXISTS test that were
            // opened on the first line.
            sql.AppendLine(" and Aar = @paraar and maaned = @parmaaned))");
            sql.AppendLine("   begin");
            //Sletter alle kommentarer i filteret (niveaud herunder)
            sql.AppendLine("   \t\tdelete from DsLejeafstemKommentar");
            // The delete repeats the guard's filter line by line; changing one without the other
            // would let the guard test rows that the delete does not remove.
            sql.AppendLine("\t\t  where selskabnr= @parselskab AND EjendomNr = @parejendom ");
            if (lejemaal != null)
                sql.AppendLine("AND LejemaalNr = @parlejemaal");
            if (lejer != null)
                sql.AppendLine(" AND LejerNr = @parlejr");
            sql.AppendLine(" and Aar = @paraar and maaned = @parmaaned");
            sql.AppendLine("   end");
            // The connection is opened outside the try, so if Open throws, the finally is not
            // reached; once it is open, the finally closes it even when the command throws.
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // Only selskab, ejendom, aar and maaned are bound unconditionally, because only
                // their placeholders are always present in the text.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                // These null checks must mirror those used when building the text: a placeholder
                // with no bound parameter makes execution fail, and the optional conditions are
                // the only ones that come and go.
                if (lejemaal != null)
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                if (lejer != null)
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejr", DbType = System.Data.DbType.Int32, Value = lejer });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                // The count of affected rows is not read, so a caller cannot tell from this method
                // whether anything was deleted.
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }

        /// <summary>
        /// Returns true when a comment exists at exactly the given level for aar and maaned. Every
        /// null argument becomes an IS NULL condition, so null means the column must be NULL, not
        /// "any value". Example: selskab 1, ejendom 5, lejemaal null, lejer null and opkrtypenr "7"
        /// finds only the row for ejendomnr 5 whose lejemaalnr and lejernr are NULL, and ignores
        /// rows for individual lejemaal under it.
        /// </summary>
        public static bool CheckIfOpkrCommentExists(BririZaDatabase db, int? selskab, int? ejendom, int? lejemaal, int? lejer, string opkrtypenr, int aar, int maaned)
        {
            // Stays false unless the query returns exactly 1, so a missing row and a 0 both give
            // false.
            bool answer = false;
            StringBuilder sql = new StringBuilder();
            string selskabStr = "";
            string ejendomStr = "";
            string lejemaalStr = "";
            string lejernrStr = "";
            string opkrtypenrStr = "";
            // Each of these five choices picks either an equality against a placeholder or an IS
            // NULL test; comparing a column with a NULL parameter by = would not match NULL rows,
            // so the IS NULL form is how a null key finds its row.
            if (selskab is null)
            {
                selskabStr = "AND selskabnr is null";
            }
            else
            {
                selskabStr = "AND selskabnr = @parselskab";
            }
            if (ejendom is null)
            {
                ejendomStr = "AND ejendomnr is null";
            }
            else
            {
                ejendomStr = "AND ejendomnr = @parejendom";
            }
            if (lejemaal is null)
            {
                lejemaalStr = "AND lejemaalnr is null";
            }
            else
            {
                lejemaalStr = "AND lejemaalnr = @parlejemaal";
            }
            if (lejer is null)
            {
                lejernrStr = "AND lejernr is null";
            }
            else
            {
                lejernrStr = "AND lejernr = @parlejr";
            }
            if (opkrtypenr is null)
            {
                opkrtypenrStr = "AND opkrtypenr is null";
            }
            else
            {
                opkrtypenrStr = "AND opkrtypenr = @opkrtypenr";
            }
            // MAX(1) over the matching rows is 1 when at least one row matches and NULL when none
            // do; COALESCE turns the NULL into 0, so the query returns a single row holding 0 or
            // 1. The where 1=1 lets every filter that follows begin with AND.
            sql.AppendLine("  select COALESCE(MAX(1), 0) from DsLejeafstemKommentar (NOLOCK) where 1=1");
            // AppendLine puts each filter on its own line, so adjacent conditions never run
            // together in the text.
            sql.AppendLine(selskabStr??"");
            sql.AppendLine(ejendomStr ?? "");
            sql.AppendLine(lejemaalStr ?? "");
            sql.AppendLine(lejernrStr ?? "");
            sql.AppendLine(opkrtypenrStr ?? "");
            // Aar and maaned are always compared by value, so this check never matches rows across
            // months.
            sql.AppendLine(" and Aar = @paraar and maaned = @parmaaned");
            db.DbConnection.Open();
            try
            {
                // The command text is fixed before any parameters are bound; the bindings below
                // must match exactly the placeholders chosen above.
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // A parameter is bound only for a non-null key, mirroring the choice made while
                // building the text; a null key leaves an IS NULL test with no placeholder, so
                // nothing is bound for it.
                if (selskab != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                }
                if (ejendom != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                }
                if (lejemaal != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                }
                if (lejer != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejr", DbType = System.Data.DbType.Int32, Value = lejer });
                }
                if (opkrtypenr != null)
                {
                    // opkrtypenr is a string but is bound with DbType Int32, so its text is
                    // converted to an integer when the command is sent and must hold an integer
                    // value.
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@opkrtypenr", DbType = System.Data.DbType.Int32, Value = opkrtypenr });
                }
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                // The loop keeps the last value read; since the query yields one row, it runs
                // once, and if no row came back ud keeps its starting 0.
                SqlDataReader reader = cmd.ExecuteReader();
                int ud = 0;
                while (reader.Read())
                {
                    ud = reader.GetInt32(0);
                }
                 // The reader is closed before the finally closes the connection, so the
                 // connection is free for the next call.
                 reader.Close();
                if (ud == 1)
                {
                    answer = true;
                }
            }
            finally { db.DbConnection.Close(); }
            // The result is returned after the connection has been closed by the finally block.
            return answer;

        }
        /// <summary>
        /// Deletes the comment for one opkrtypenr at one exact level for aar and maaned. Unlike
        /// RemoveComment, a null selskab, ejendom, lejemaal or lejer becomes an IS NULL test, so
        /// rows beneath that level are kept. Example: ejendom 5 with lejemaal and lejer null
        /// removes only the row whose lejemaalnr and lejernr are NULL for that opkrtypenr, not the
        /// rows for each lejemaal.
        /// </summary>
        public static void RemoveOpkrComment(BririZaDatabase db, int? selskab, int? ejendom, int? lejemaal, int? lejer, string opkrtypenr, int aar, int maaned)
        {
            StringBuilder sql = new StringBuilder();
            string selskabStr = "";
            string ejendomStr = "";
            string lejemaalStr = "";
            string lejernrStr = "";
            // The same null-to-IS NULL choices as in CheckIfOpkrCommentExists, so the delete
            // reaches the row that check reports on; opkrtypenr has no such choice here and is
            // always compared by value.
            if (selskab is null)
            {
                selskabStr = "AND selskabnr is null";
            }
            else
            {
                selskabStr = "AND selskabnr = @parselskab";
            }
            if (ejendom is null)
            {
                ejendomStr = "AND ejendomnr is null";
            }
            else
            {
                ejendomStr = "AND ejendomnr = @parejendom";
            }
            if (lejemaal is null)
            {
                lejemaalStr = "AND lejemaalnr is null";
            }
            else
            {
                lejemaalStr = "AND lejemaalnr = @parlejemaal";
            }
            if (lejer is null)
            {
                lejernrStr = "AND lejernr is null";
            }
            else
            {
                lejernrStr = "AND lejernr = @parlejr";
            }
            // The opkrtypenr condition comes first without AND, so the four key filters, which
            // each begin with AND, can follow it in any order.
            sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where opkrtypenr = @opkrtypenr");
            sql.AppendLine(selskabStr ?? "");
            sql.AppendLine(ejendomStr ?? "");
            sql.AppendLine(lejemaalStr ?? "");
            sql.AppendLine(lejernrStr ?? "");
            sql.AppendLine(" and Aar = @paraar and maaned = @parmaaned))");
            sql.AppendLine("   begin");
            //Sletter alle kommentarer i filteret (niveaud herunder)
            sql.AppendLine("   \t\tdelete from DsLejeafstemKommentar");
            // The delete repeats the guard's filter so both address the same rows; the two lists
            // of appended strings must stay alike.
            sql.AppendLine("\t\t  where opkrtypenr = @opkrtypenr ");
            sql.AppendLine(selskabStr ?? "");
            sql.AppendLine(ejendomStr ?? "");
            sql.AppendLine(lejemaalStr ?? "");
            sql.AppendLine(lejernrStr ?? "");
            sql.AppendLine(" and Aar = @paraar and maaned = @parmaaned");
            sql.AppendLine("   end");
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // @opkrtypenr is bound unconditionally because both the guard and the delete
                // reference it on every call; like in the check, it is sent as Int32.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@opkrtypenr", DbType = System.Data.DbType.Int32, Value = opkrtypenr });
                // Key parameters are bound only when not null, matching the strings chosen above;
                // an IS NULL test has no placeholder to fill.
                if (selskab != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                }
                if (ejendom != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                }
                if (lejemaal != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                }
                if (lejer != null)
                {
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejr", DbType = System.Data.DbType.Int32, Value = lejer });
                }
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                // As in RemoveComment, the affected row count is discarded.
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }

        /// <summary>
        /// Writes the comment with no opkrtypenr for the given keys, aar and maaned in one batch:
        /// an existing row gets its KommentarAf, KommentarDato and KommentarTekst overwritten,
        /// otherwise a new row is inserted. kommentaraf, godkendtDt and Kommentar fill those three
        /// columns in that order of names.
        /// </summary>
        public static void SaveComment(BririZaDatabase db, int selskab, int ejendom, int? lejemaal, int? lejer, string kommentaraf, DateTime godkendtDt, string Kommentar, int aar, int maaned)
        {
            StringBuilder sql = new StringBuilder();
            // Like the update, the exists test only looks at rows where opkrtypenr is null, so a
            // charge-type comment on the same key does not stop the insert.
            sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr = @parlejer and Aar = @paraar and maaned = @parmaaned and opkrtypenr is null))");
            sql.AppendLine("   begin");
            // The update sets only the three comment columns, so the key columns of a matched row
            // are not changed.
            sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
            sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
            sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr = @parlejer and Aar = @paraar and maaned = @parmaaned and opkrtypenr is null");
            sql.AppendLine("   end");
            sql.AppendLine("   else");
            sql.AppendLine("   begin");
            // The insert lists OpkrTypeNr and writes a literal null for it, so the new row meets
            // the opkrtypenr is null test that the guard and the update use on the next save.
            sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
            sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, OpkrTypeNr ,LejerNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst)");
            sql.AppendLine("\t\t  values(@parselskab,@parejendom,@parlejemaal, null ,@parlejer, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar)");
            sql.AppendLine("   end");
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // selskab and ejendom are plain ints here, so they are always bound with a value.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                // A nullable int is turned into DBNull.Value when it has no value, because a
                // SqlParameter whose Value is null counts as not supplied and would make execution
                // fail; DBNull sends SQL NULL.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal ?? (object)DBNull.Value });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejer", DbType = System.Data.DbType.Int32, Value = lejer ?? (object)DBNull.Value });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                // The comment author and text strings are bound as given; KommentarAf and
                // KommentarTekst receive them unchanged.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pargodkendtaf", DbType = System.Data.DbType.String, Value = kommentaraf });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parkommentar", DbType = System.Data.DbType.String, Value = Kommentar });
                // godkendtDt is written to KommentarDato by both the update and the insert.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pardato", DbType = System.Data.DbType.DateTime, Value = godkendtDt });
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }

        /// <summary>
        /// Upserts the comment for one opkrtypenr at the level chosen by kommentarniveau: 2 keeps
        /// lejemaalnr and makes lejernr NULL, 3 keeps both, 4 makes both NULL under selskabnr and
        /// ejendomnr, and any other value makes all four key columns NULL. Arguments a level does
        /// not use are ignored. Example: kommentarniveau 4 with lejemaal 12 stores the row with
        /// lejemaalnr NULL, and 12 is never sent.
        /// </summary>
        public static void SaveOpkrtypeComment(BririZaDatabase db, int selskab, int ejendom, int lejemaal, int lejernr, string opkrtypenr, string kommentaraf, DateTime godkendtDt, string kommentar, int aar, int maaned, int kommentarniveau)
        {
            StringBuilder sql = new StringBuilder();

            // This switch builds the text and the one inside the try binds the parameters; both
            // must list the same case values, since a case added to one only would fall into the
            // other's default.
            switch (kommentarniveau)

            {
                // Level 2: the guard and update test LejerNr is null, and the insert writes a
                // literal null for LejerNr so the stored row matches those tests next time.
                case 2:
                    sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr is null AND OpkrTypeNr = @parOpkrTypeNr and Aar = @paraar and maaned = @parmaaned))");
                    sql.AppendLine("   begin");
                    sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
                    sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr is null and Aar = @paraar and maaned = @parmaaned and OpkrTypeNr = @parOpkrTypeNr");
                    sql.AppendLine("   end");
                    sql.AppendLine("   else");
                    sql.AppendLine("   begin");
                    sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst, OpkrTypeNr)");
                    sql.AppendLine("\t\t  values(@parselskab,@parejendom,@parlejemaal, null, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar, @parOpkrTypeNr)");
                    sql.AppendLine("   end");
                    break;
                // Level 3: all four key columns are compared by value, so this is the only level
                // that uses the lejernr argument.
                case 3:
                    sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr = @parlejernr AND OpkrTypeNr = @parOpkrTypeNr and Aar = @paraar and maaned = @parmaaned))");
                    sql.AppendLine("   begin");
                    sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
                    sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr = @parlejernr and Aar = @paraar and maaned = @parmaaned and OpkrTypeNr = @parOpkrTypeNr");
                    sql.AppendLine("   end");
                    sql.AppendLine("   else");
                    sql.AppendLine("   begin");
                    sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst, OpkrTypeNr)");
                    sql.AppendLine("\t\t  values(@parselskab,@parejendom,@parlejemaal, @parlejernr, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar, @parOpkrTypeNr)");
                    sql.AppendLine("   end");
                    break;
                // Level 4: the guard and update test LejemaalNr and LejerNr with IS NULL, while
                // the insert reuses @parlejemaal and @parlejernr; the binding switch sets both to
                // DBNull for this case, so the inserted row has NULL there and is found again by
                // the IS NULL tests.
                case 4:
                    sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr is null AND LejerNr is null AND OpkrTypeNr = @parOpkrTypeNr and Aar = @paraar and maaned = @parmaaned))");
                    sql.AppendLine("   begin");
                    sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
                    sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr is null AND LejerNr is null and Aar = @paraar and maaned = @parmaaned and OpkrTypeNr = @parOpkrTypeNr");
                    sql.AppendLine("   end");
                    sql.AppendLine("   else");
                    sql.AppendLine("   begin");
                    sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst, OpkrTypeNr)");
                    sql.AppendLine("\t\t  values(@parselskab,@parejendom,@parlejemaal, @parlejernr, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar, @parOpkrTypeNr)");
                    sql.AppendLine("   end");
                    break;
                // Covers every kommentarniveau other than 2, 3 and 4, for example 0, 1 or 5. The
                // guard and update test all four keys with IS NULL, and the insert takes selskab
                // and ejendom from @parselskab and @parejendom, which the binding switch sets to
                // DBNull for this case.
                default:
                    sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr is null AND EjendomNr is null AND LejemaalNr is null AND LejerNr is null AND OpkrTypeNr = @parOpkrTypeNr and Aar = @paraar and maaned = @parmaaned))");
                    sql.AppendLine("   begin");
                    sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
                    sql.AppendLine("\t\t   where selskabnr is null AND EjendomNr is null AND LejemaalNr is null AND LejerNr is null and Aar = @paraar and maaned = @parmaaned and OpkrTypeNr = @parOpkrTypeNr");
                    sql.AppendLine("   end");
                    sql.AppendLine("   else");
                    sql.AppendLine("   begin");
                    sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
                    sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst, OpkrTypeNr)");
                    sql.AppendLine("\t\t  values(@parselskab,@parejendom, null, null, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar, @parOpkrTypeNr)");
                    sql.AppendLine("   end");
                    break;
            }
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };

                // Binds the key parameters for the chosen level; a key the level keeps gets its
                // argument, a key the level makes NULL gets DBNull.Value so it is still sent as
                // SQL NULL rather than left unsupplied.
                switch (kommentarniveau)
                {
                    case 2:
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                        // The level-2 text does not reference @parlejernr; the level-2 insert
                        // writes its null as a literal instead.
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejernr", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                        break;
                    case 3:
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejernr", DbType = System.Data.DbType.Int32, Value = lejernr });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                        break;
                    case 4:
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejernr", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                        break;
                    // All four key parameters become DBNull here, so whatever selskab, ejendom,
                    // lejemaal and lejernr hold, the row is stored at the level with no keys.
                    default:
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejernr", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = DBNull.Value });
                        break;
                }
                // These six parameters are bound for every level because all four branches of the
                // text reference each of them.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parOpkrTypeNr", DbType = System.Data.DbType.String, Value = opkrtypenr });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pargodkendtaf", DbType = System.Data.DbType.String, Value = kommentaraf });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parkommentar", DbType = System.Data.DbType.String, Value = kommentar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pardato", DbType = System.Data.DbType.DateTime, Value = godkendtDt });
                // The whole upsert runs as one batch in a single ExecuteNonQuery call.
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }
        /// <summary>
        /// Upserts the lease-level comment, where the tenant and the charge type are null.
        /// </summary>
        public static void SaveLejemaalComment(BririZaDatabase db, int selskab, int ejendom, int lejemaal, string kommentaraf, DateTime godkendtDt, string kommentar, int aar, int maaned)
        {
            // The insert leaves LejerNr and OpkrTypeNr out of its column list, so the new row
            // takes those columns' defaults; the guard and update find it again on the next save
            // only when those defaults are NULL.
            StringBuilder sql = new StringBuilder();
            // Every key is compared by value except LejerNr and OpkrTypeNr, which must be NULL, so
            // comments for a lejernr or an opkrtypenr under the same lejemaalnr are not
            // overwritten.
            sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr is null AND OpkrTypeNr is null and Aar = @paraar and maaned = @parmaaned))");
            sql.AppendLine("   begin");
            sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
            sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
            sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr = @parlejemaal AND LejerNr is null AND OpkrTypeNr is null and Aar = @paraar and maaned = @parmaaned");
            sql.AppendLine("   end");
            sql.AppendLine("   else");
            sql.AppendLine("   begin");
            sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
            sql.AppendLine("\t\t  (SelskabNr, EjendomNr, LejemaalNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst)");
            sql.AppendLine("\t\t  values(@parselskab,@parejendom,@parlejemaal, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar)");
            sql.AppendLine("   end");
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // All key arguments are plain ints here, so every key parameter is bound with a
                // value and no DBNull handling is needed.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parlejemaal", DbType = System.Data.DbType.Int32, Value = lejemaal });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pargodkendtaf", DbType = System.Data.DbType.String, Value = kommentaraf });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parkommentar", DbType = System.Data.DbType.String, Value = kommentar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pardato", DbType = System.Data.DbType.DateTime, Value = godkendtDt });
                // As in the other save methods, the connection is closed by the finally whether
                // the upsert succeeds or throws.
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }
        
        /// <summary>
        /// Upserts the property-level comment, where lease, tenant and charge type are null.
        /// </summary>
        public static void SaveEjendomComment(BririZaDatabase db, int selskab, int ejendom, string kommentaraf, DateTime godkendtDt, string kommentar, int aar, int maaned)
        {
            // The insert leaves LejemaalNr, LejerNr and OpkrTypeNr out of its column list, so the
            // row relies on those columns' defaults; the IS NULL tests in the guard and update
            // match it later only when those defaults are NULL.
            StringBuilder sql = new StringBuilder();
            // Only selskabnr, ejendomnr, Aar and Maaned are compared by value; the other three
            // keys must be NULL, so rows for a lejemaalnr, lejernr or opkrtypenr under the same
            // ejendomnr are left alone.
            sql.AppendLine("  if (exists  (select * from DsLejeafstemKommentar LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr is null AND LejerNr is null AND OpkrTypeNr is null AND Aar = @paraar and maaned = @parmaaned))");
            sql.AppendLine("   begin");
            sql.AppendLine("   \t\t  Update DsLejeafstemKommentar");
            sql.AppendLine("\t\t  Set KommentarAf = @pargodkendtaf, KommentarDato = @pardato, KommentarTekst = @parkommentar");
            sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom AND LejemaalNr is null AND LejerNr is null AND OpkrTypeNr is null AND Aar = @paraar and maaned = @parmaaned");
            sql.AppendLine("   end");
            sql.AppendLine("   else");
            sql.AppendLine("   begin");
            sql.AppendLine("\t\t  insert into DsLejeafstemKommentar");
            sql.AppendLine("\t\t  (SelskabNr, EjendomNr, Aar, Maaned, KommentarAf, KommentarDato, KommentarTekst)");
            sql.AppendLine("\t\t  values(@parselskab,@parejendom, @paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar)");
            sql.AppendLine("   end");
            db.DbConnection.Open();
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand { CommandText = sql.ToString(), Connection = db.DbConnection };
                // Seven parameters are bound, one for each placeholder used by the guard, the
                // update and the insert.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parselskab", DbType = System.Data.DbType.Int32, Value = selskab });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parejendom", DbType = System.Data.DbType.Int32, Value = ejendom });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@paraar", DbType = System.Data.DbType.Int32, Value = aar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parmaaned", DbType = System.Data.DbType.Int32, Value = maaned });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pargodkendtaf", DbType = System.Data.DbType.String, Value = kommentaraf });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@parkommentar", DbType = System.Data.DbType.String, Value = kommentar });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@pardato", DbType = System.Data.DbType.DateTime, Value = godkendtDt });
                // Runs the guard, the update or the insert in one call; the affected row count is
                // not read.
                cmd.ExecuteNonQuery();
            }
            finally { db.DbConnection.Close(); }
        }

    }
}
