/*
 * Exports a note's content, found by note id, either to a file in a folder or to an in-memory
 * stream paired with its file name. Both overloads run the same query, then take content from one
 * of three places. When ExternReferenceID is positive, it comes from an external image database
 * reached through connection details in a business-process definition; when Type is 3, from a file
 * on disk named by Henvisning; otherwise from the NoteRtf column. Any failure is rethrown as a
 * plain Exception carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Forretningsgang;


namespace KonvBririZaToolbox.Note
{
	public class NoteExport : DbAware
	{
		public NoteExport(string server, string database, string user, string psw, bool integrated = false) : base(server, database, user, psw, integrated)
		{
		}

		public NoteExport(string connectionString) : base(connectionString)
		{
		}

		/// <summary>
		/// Returns the target path, or an empty string when no note matches; nothing is written
		/// then.
		/// </summary>
		public string Export(int noteid, string path)
		{
			var ret = string.Empty;

			var sql = GetNoteExportSql(noteid);

			using (var conn = GetConnection())
			{
				try
				{
					conn.Open();

					var cmd = new SqlCommand(sql, conn);
					var reader = cmd.ExecuteReader();

					if (reader.Read())
					{
						var type = reader.SafeGet<int>("type");

						// Cleanup keeps the name usable as a file name; the query never yields a
						// null name.
						ret = Path.Combine(path, Cleanup(reader.SafeGet<string>("filnavn")));

						var erefid = reader.SafeGet<int>("ExternReferenceID", 0);
						var forrdefid = reader.SafeGet<int>("forrdefid", 0);
						string henvisning = null;
						henvisning = reader.SafeGet("Henvisning", string.Empty);

						// An external reference takes priority over Type; type 3 is checked only
						// when there is none.
						if (erefid > 0)
						{
							var fdef = new ForretningsgangDefinition(ConnectionString);
							// Connection details come from the first definition row of the process
							// found by the query's forrdefid.
							fdef.LoadById(forrdefid);

							var dbServer = fdef.DefinitionData[0].GetValue("DatabaseServer", "");
							var db = fdef.DefinitionData[0].GetValue("Database", "");
							var user = fdef.DefinitionData[0].GetValue("Brugernavn", "");
							var psw = fdef.DefinitionData[0].GetValue("Kodeord", "");

							var newconnectionstring = $"Persist Security Info=False;User ID={user};Password={psw};Initial Catalog={db};Data Source={dbServer}";

							using (var secConn = new SqlConnection(newconnectionstring))
							{
								secConn.Open();
								var command = new SqlCommand($"select imagetext, format as filExt from IMAGES (nolock) where doc_id = {erefid}", secConn);
								var res = command.ExecuteReader();
								if (res.Read())
								{
									// The file goes to the returned path with the image's format
									// value appended, so the written file's name can differ from
									// the returned one.
									if (!res.IsDBNull(res.GetOrdinal("imagetext")))
										File.WriteAllBytes(ret + res.SafeGet<string>("filExt"), (byte[])res["imagetext"]);
								}
							}
						}
						else if (type == 3)
						{
							if (!string.IsNullOrEmpty(henvisning))
							{
								// File.Copy does not overwrite, so an existing target file raises
								// an error.
								if (File.Exists(henvisning))
									File.Copy(henvisning,ret);
								else
									throw new Exception($"Fil til henvisning ikke fundet, noteid='{noteid}', Filnavn='{henvisning}'");
							}
							else
								throw new Exception($"Fil til henvisning ikke fundet, noteid='{noteid}'");
						}
						else
						{
							// A null data column writes no file, yet the path is still returned.
							if (!reader.IsDBNull(reader.GetOrdinal("data")))
								File.WriteAllBytes(ret, (byte[]) reader["data"]);
						}
					}
				}
				catch (Exception e)
				{
					throw new Exception(e.Message);
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the name and content; the stream is null when no row, external image or data
		/// exists, and this name is not passed through Cleanup.
		/// </summary>
		public KeyValuePair<string, MemoryStream> Export(int noteid)
		{
			var ret = string.Empty;
			MemoryStream ms = null;
		
			var sql = GetNoteExportSql(noteid);
		
			using (var conn = GetConnection())
			{
				try
				{
					conn.Open();
		
					var cmd = new SqlCommand(sql, conn);
					var reader = cmd.ExecuteReader();
		
					if (reader.Read())
					{
						var type = reader.SafeGet<int>("type");
		
						ret = reader.SafeGet<string>("filnavn");
						
						var erefid = reader.SafeGet<int>("ExternReferenceID", 0);
						var forrdefid = reader.SafeGet<int>("forrdefid", 0);
						string henvisning = null;
						henvisning = reader.SafeGet("Henvisning", string.Empty);
						
						if (erefid > 0)
						{
							var fdef = new ForretningsgangDefinition(ConnectionString);
							fdef.LoadById(forrdefid);
							
							var dbServer = fdef.DefinitionData[0].GetValue("DatabaseServer", "");
							var db = fdef.DefinitionData[0].GetValue("Database", "");
							var user = fdef.DefinitionData[0].GetValue("Brugernavn", "");
							var psw = fdef.DefinitionData[0].GetValue("Kodeord", "");
							
							var newconnectionstring = $"Persist Security Info=False;User ID={user};Password={psw};Initial Catalog={db};Data Source={dbServer}";
							
							using (var secConn = new SqlConnection(newconnectionstring))
							{
								secConn.Open();
								var command = new SqlCommand($"select imagetext, format as filExt from IMAGES (nolock) where doc_id = {erefid}", secConn);
								var res = command.ExecuteReader();
								if (res.Read())
								{
									if (!res.IsDBNull(res.GetOrdinal("imagetext")))
									{
										var binarydata = (byte[])res["imagetext"];
										ret = ret + res.SafeGet<string>("filExt");
										ms = new MemoryStream(binarydata);
									}
								}
							}
						}
						else if (type == 3)
						{
							if (!string.IsNullOrEmpty(henvisning))
							{
								if (File.Exists(henvisning))
								{
									if (File.Exists(henvisning))
									{
										// The stream's buffer is sized to the file length and
										// filled by one Read call.
										using (FileStream fs = File.OpenRead(henvisning))
										{
											ms = new MemoryStream();
											ms.SetLength(fs.Length);
											fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
										}
									}
								}
								else
									throw new Exception($"Fil til henvisning ikke fundet, noteid='{noteid}', Filnavn='{henvisning}'");
							}
							else
								throw new Exception($"Fil til henvisning ikke fundet, noteid='{noteid}'");
						}
						else
						{
							if (!reader.IsDBNull(reader.GetOrdinal("data")))
							{
								byte[] binaryData = (byte[])reader["data"];
								ms = new MemoryStream(binaryData);
							}
						}
					}
				}
				catch (Exception e)
				{
					throw new Exception(e.Message);
				}
			}

			return new KeyValuePair<string, MemoryStream>(ret, ms);
		}

		/// <summary>
		/// Throws when a field number is zero or negative, naming param as the argument.
		/// </summary>
		private void TjekFieldDefined(int fieldnoType, string param)
		{
			if (fieldnoType <= 0)
				throw new ArgumentNullException(param, "Feltnavn skal være defineret i export SQL ");
		}

		/// <summary>
		/// Swaps each character not allowed in file names for an underscore, e.g. a/b.txt becomes
		/// a_b.txt.
		/// </summary>
		private string Cleanup(string input)
		{
			return Path.GetInvalidFileNameChars().Aggregate(input, (current, c) => current.Replace(c, '_'));
		}

		/// <summary>
		/// When filnavn is null, the name becomes the note id, a dot and an extension by Type: 1
		/// rtf, 2 ole, 7 txt, else FilExt or nothing. For example, note 42 of type 2 gives 42.ole,
		/// and type 5 with no FilExt gives '42.'.
		/// </summary>
		public string GetNoteExportSql(int noteid)
		{
			var strsql = new StringBuilder();

			strsql.AppendLine("SELECT NoteID, ");
			strsql.AppendLine("       Type, ");
			strsql.AppendLine("       coalesce(filnavn,(CAST(Noteid AS VARCHAR(MAX))  + '.' + CASE Type");
			strsql.AppendLine("                                                                              WHEN 1");
			strsql.AppendLine("                                                                              THEN 'rtf'");
			strsql.AppendLine("                                                                              WHEN 2");
			strsql.AppendLine("                                                                              THEN 'ole'");
			strsql.AppendLine("                                                                              WHEN 7");
			strsql.AppendLine("                                                                              THEN 'txt'");
			strsql.AppendLine("                                                                              ELSE COALESCE(Filext, '')");
			strsql.AppendLine("                                                                          END)) AS filnavn, ");
			strsql.AppendLine("    Henvisning, NoteRtf as data, ExternReferenceID, ");
			// forrdefid is the first definition whose process code lies in code group 53 of the
			// Forretningsgang code table, or 0 when none exists.
			strsql.AppendLine(" coalesce((select top 1 forrdefid from forrdef (NOLOCK) where ForretningsGang in (select kodeid from kode (NOLOCK) where kodetabel = 'Forretningsgang' and kodetabelgruppe in (53))),0) as forrdefid");
			strsql.AppendLine("FROM Note (NOLOCK)");
			strsql.AppendLine($"Where noteid = {noteid} ");

			return strsql.ToString();
		}
	}
}
