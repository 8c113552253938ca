/*
 * Writes and clears rows of the DsLejeafstemGodkendelse table, with one row per selskabnr,
 * EjendomNr, Aar and Maaned. All three static methods follow the same steps: build a T-SQL batch
 * that first tests whether the row for that key exists, bind every value as a typed parameter,
 * open the caller's connection, run the batch, and close the connection in a finally block.
 * SaveAcceptanceBefore fills the Accept columns, and SaveAcceptance fills the Godkendt columns
 * plus Boligposid on the same row, so either one can create the row and the other later updates
 * it. RemoveAcceptance only nulls the Godkendt columns and Boligposid. The passed connection must
 * be closed on entry, because each method opens it itself.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using Opkraevningstjek.DisplayClasses;

namespace Opkraevningstjek.Classes
{
	/// <summary>
	/// Holds no state, since every member is static, so each call works only through the connection
	/// of the database object it is given.
	/// </summary>
	public class AcceptClass
	{
		/// <summary>
		/// Upserts the Accept columns for the given key. An existing row gets AcceptAf, AcceptDato
		/// and AcceptTekst overwritten and keeps its Godkendt columns and Boligposid. A missing row
		/// is inserted with only the key and Accept columns, and the other columns take their table
		/// defaults.
		/// </summary>
		public static void SaveAcceptanceBefore
		(
			KonvBririZaToolbox.Db.BririZaDatabase unikdb,
			int selskab, int ejendom, string godkendtaf, DateTime? godkendtDt, string dlgKommentar, int aar, int maaned
		)
		{
			var sql = new StringBuilder();
			// The same four-column key appears in the exists test and in the update's where
			// clause, and both must stay identical so the update touches the row that was tested.
			sql.AppendLine("  if (exists  (select * from DsLejeafstemGodkendelse LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned))");
			sql.AppendLine("   begin");
			sql.AppendLine("   \t\t  Update DsLejeafstemGodkendelse");
			sql.AppendLine("\t\t  Set AcceptAf = @pargodkendtaf, AcceptDato = @pardato, AcceptTekst = @parkommentar");
			sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned");
			sql.AppendLine("   end");
			sql.AppendLine("   else");
			sql.AppendLine("   begin");
			sql.AppendLine("\t\t  insert into DsLejeafstemGodkendelse");
			sql.AppendLine("\t\t  (SelskabNr, EjendomNr, Aar, Maaned, AcceptAf, AcceptDato, AcceptTekst)");
			sql.AppendLine("\t\t  values(@parselskab,@parejendom,@paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar)");
			sql.AppendLine("   end");

			// Open sits before the try, so if it throws, Close in the finally block is not
			// reached. Once the connection is open, it is closed even when the command fails.
			unikdb.DbConnection.Open();
			try
			{
				var command = new SqlCommand(sql.ToString(), unikdb.DbConnection);
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parselskab", DbType = DbType.Int32, Value = selskab });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parejendom", DbType = DbType.Int32, Value = ejendom });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@paraar", DbType = DbType.Int32, Value = aar });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parmaaned", DbType = DbType.Int32, Value = maaned });
				// A SqlParameter whose Value is a null reference is not sent, and the batch would
				// then fail on a missing parameter, so DBNull.Value is used to send SQL NULL
				// instead.
				command.Parameters.Add(new SqlParameter() { ParameterName = "@pargodkendtaf", DbType = DbType.String, Value = godkendtaf ?? (object)DBNull.Value });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parkommentar", DbType = DbType.String, Value = dlgKommentar ?? (object)DBNull.Value });
				// Casting the nullable date to object gives null when it has no value, which lets
				// ?? substitute DBNull. For example, a null godkendtDt writes NULL to AcceptDato
				// on both the update path and the insert path.
				command.Parameters.Add(new SqlParameter() { ParameterName = "@pardato", DbType = DbType.DateTime, Value = (object)godkendtDt ?? DBNull.Value });
				command.ExecuteNonQuery();
			}
			finally
			{
				unikdb.DbConnection.Close();
			}
		}

		/// <summary>
		/// Performs the same upsert as SaveAcceptanceBefore, but on GodkendtAf, GodkendtDato,
		/// GodkendtTekst and Boligposid, and leaves the Accept columns of an existing row
		/// untouched. Because the date is not nullable, GodkendtDato is never written as NULL here,
		/// and only godkendtaf and dlgKommentar can become NULL.
		/// </summary>
		public static void SaveAcceptance
		(
			KonvBririZaToolbox.Db.BririZaDatabase unikdb,
			int selskab, int ejendom, string godkendtaf, DateTime godkendtDt, string dlgKommentar, int aar, int maaned, int boligposid
		)
		{
			var sql = new StringBuilder();
			sql.AppendLine("  if (exists  (select * from DsLejeafstemGodkendelse LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned))");
			sql.AppendLine("   begin");
			sql.AppendLine("   \t\t  Update DsLejeafstemGodkendelse");
			// The update overwrites Boligposid along with the approval fields, so a second call
			// for the same key replaces the earlier boligposid.
			sql.AppendLine("\t\t  Set GodkendtAf = @pargodkendtaf, GodkendtDato = @pardato, GodkendtTekst = @parkommentar, Boligposid = @parboligposid");
			sql.AppendLine("\t\t   where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned");
			sql.AppendLine("   end");
			sql.AppendLine("   else");
			sql.AppendLine("   begin");
			sql.AppendLine("\t\t  insert into DsLejeafstemGodkendelse");
			sql.AppendLine("\t\t  (SelskabNr, EjendomNr, Aar, Maaned, GodkendtAf, GodkendtDato, GodkendtTekst, Boligposid)");
			sql.AppendLine("\t\t  values(@parselskab,@parejendom,@paraar,@parmaaned,@pargodkendtaf,@pardato, @parkommentar,  @parboligposid)");
			sql.AppendLine("   end");

			unikdb.DbConnection.Open();
			try
			{
				var command = new SqlCommand(sql.ToString(), unikdb.DbConnection);
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parselskab", DbType = DbType.Int32, Value = selskab });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parejendom", DbType = DbType.Int32, Value = ejendom });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@paraar", DbType = DbType.Int32, Value = aar });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parmaaned", DbType = DbType.Int32, Value = maaned });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parboligposid", DbType = DbType.Int32, Value = boligposid });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@pargodkendtaf", DbType = DbType.String, Value = godkendtaf ?? (object)DBNull.Value });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parkommentar", DbType = DbType.String, Value = dlgKommentar ?? (object)DBNull.Value });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@pardato", DbType = DbType.DateTime, Value = godkendtDt });
				command.ExecuteNonQuery();
			}
			finally
			{
				unikdb.DbConnection.Close();
			}
		}


		/// <summary>
		/// Clears only the approval columns and Boligposid of the row for the year and month, and
		/// leaves the Accept columns untouched. If no row exists, nothing is changed.
		/// </summary>
		public static void RemoveAcceptance(KonvBririZaToolbox.Db.BririZaDatabase unikdb, int selskab, int ejendom, int aar, int maaned)
		{
			var sql = new StringBuilder();
			sql.AppendLine("  if (exists  (select * from DsLejeafstemGodkendelse LG (NOLOCK) where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned))");
			sql.AppendLine("   begin");
			sql.AppendLine("   \t\tUpdate DsLejeafstemGodkendelse");
			sql.AppendLine("\t\t  Set GodkendtAf = NULL, GodkendtDato = NULL, GodkendtTekst = NULL, Boligposid = NULL");
			sql.AppendLine("\t\t  where selskabnr= @parselskab AND EjendomNr = @parejendom and Aar = @paraar and maaned = @parmaaned");
			sql.AppendLine("   end");

			unikdb.DbConnection.Open();
			try
			{
				var command = new SqlCommand(sql.ToString(), unikdb.DbConnection);
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parselskab", DbType = DbType.Int32, Value = selskab });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parejendom", DbType = DbType.Int32, Value = ejendom });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@paraar", DbType = DbType.Int32, Value = aar });
				command.Parameters.Add(new SqlParameter() { ParameterName = "@parmaaned", DbType = DbType.Int32, Value = maaned });
				// Runs even when no row exists for the key, in which case the batch does nothing
				// and raises no error.
				command.ExecuteNonQuery();
			}
			finally
			{
				unikdb.DbConnection.Close();
			}
		}
	}
}
