/*
 * Inserts one Note row from the Note object given to the constructor. Import builds a fixed INSERT
 * with named placeholders, and MapNoteToParams binds each Note property to the placeholder of the
 * same name. The insert must report exactly one affected row. The caller supplies NoteId, since
 * the statement writes the noteid column itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.Note
{
	public class NoteImport : DbAware
	{
		private readonly Note _note;

		public NoteImport(string server, string database, string user, string psw, Note note, bool integrated = false) : base(server, database, user, psw, integrated)
		{
			_note = note;
		}

		public NoteImport(string connectionString, Note note) : base(connectionString)
		{
			_note = note;
		}

		public void Import()
		{
			var sql = GetNoteInsertSql();

			using (var conn = GetConnection())
			{
				try
				{
					conn.Open();

					var cmd = new SqlCommand(sql, conn);
					MapNoteToParams(_note, cmd);

					// Any affected-row count other than one is treated as failure.
					if (cmd.ExecuteNonQuery() != 1)
						throw new Exception("Error: Note blev ikke gemt.");
				}
				catch (Exception e)
				{
					// Rethrown as a plain Exception with only the message, so the original type
					// and stack trace are not kept.
					throw new Exception(e.Message);
				}
			}
		}


		/// <summary>
		/// Adds one parameter per placeholder in GetNoteInsertSql; a name missing or misspelled
		/// here makes the insert fail on execution.
		/// </summary>
		public void MapNoteToParams(Note note, SqlCommand cmd)
		{
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@noteid",
				DbType = DbType.Int32,
				Value = note.NoteId
			});
			// Null strings become DBNull so the column gets SQL NULL.
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@tabelnavn",
				DbType = DbType.String,
				Value = note.TabelNavn ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@recordid",
				DbType = DbType.Int32,
				Value = note.RecordId
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@dato",
				DbType = DbType.DateTime,
				Value = note.Dato
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@brugerinit",
				DbType = DbType.String,
				Value = note.BrugerInit ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@notetype",
				DbType = DbType.Int32,
				Value = note.NoteType
			});
			// The note body goes as raw bytes through a VarBinary parameter.
			cmd.Parameters.Add(new SqlParameter("@NoteRTF", SqlDbType.VarBinary));
			cmd.Parameters["@NoteRTF"].Value = note.NoteRTF;
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@NoteFoersteLinie",
				DbType = DbType.String,
				Value = note.NoteFoersteLinie ?? (object) DBNull.Value
			});
			// Booleans are stored as J or N text, e.g. true gives J.
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@OLEObjectJN",
				DbType = DbType.String,
				Value = note.OLEObjectJN ? "J" : "N"
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@Skrivebeskyttet",
				DbType = DbType.String,
				Value = note.Skrivebeskyttet ? "J" : "N"
			});
			// A null ScanId becomes SQL NULL; a value passes as an int.
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@ScanId",
				DbType = DbType.Int32,
				Value = note.ScanId ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@Bemaerkning",
				DbType = DbType.String,
				Value = note.Bemaerkning ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@Filnavn",
				DbType = DbType.String,
				Value = note.Filnavn ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@Type",
				DbType = DbType.Int32,
				Value = note.Type
			});
			// Both this and FilExt come from the Filnavn setter: report.pdf gives FilExt pdf and
			// its mapped type, while a null Filnavn gives a null FilExt, stored as SQL NULL, and
			// text/richtext.
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@MIMEType",
				DbType = DbType.String,
				Value = note.MIMEType ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@FilExt",
				DbType = DbType.String,
				Value = note.FilExt ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@AttachmentJN",
				DbType = DbType.String,
				Value = note.AttachmentJN ? "J" : "N"
			});
			// These dates are not nullable; left at the DateTime default, they fall below the SQL
			// datetime range and the insert fails.
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@OprettetDato",
				DbType = DbType.DateTime,
				Value = note.OprettetDato
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@OprettetAf",
				DbType = DbType.String,
				Value = note.OprettetAf ?? (object) DBNull.Value
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@RettetDato",
				DbType = DbType.DateTime,
				Value = note.RettetDato
			});
			cmd.Parameters.Add(new SqlParameter
			{
				ParameterName = "@RettetAf",
				DbType = DbType.String,
				Value = note.RettetAf ?? (object) DBNull.Value
			});
		}

		/// <summary>
		/// Column list and value placeholders are in the same order; adding a column needs an entry
		/// in both lists and a parameter in MapNoteToParams.
		/// </summary>
		public string GetNoteInsertSql()
		{
			var sql = "INSERT INTO " +
			          "Note (noteid, tabelnavn, recordid, dato, brugerinit, notetype,         " +
			          " NoteRTF, NoteFoersteLinie, OLEObjectJN, Skrivebeskyttet, ScanId,        " +
			          " Bemaerkning, Filnavn, Type, MIMEType, FilExt, AttachmentJN,        " +
			          " OprettetDato, OprettetAf, RettetDato, RettetAf) " +
			          " VALUES" +
			          " (@noteid, @tabelnavn, @recordid, @dato, @brugerinit, @notetype,         " +
			          " @NoteRTF, @NoteFoersteLinie, @OLEObjectJN, @Skrivebeskyttet, @ScanId,        " +
			          " @Bemaerkning, @Filnavn, @Type, @MIMEType, @FilExt, @AttachmentJN,        " +
			          " @OprettetDato, @OprettetAf, @RettetDato, @RettetAf) ";
			return sql;
		}
	}
}
