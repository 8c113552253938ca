/*
 * Looks up, creates, copies and updates ForrStat rows in SQL Server, each tied to a Lejer row
 * through RecordId and addressed by a FaellesOpdateringLeases id, a Lejemaal or Lejer id, or the
 * SelskabNr/EjendomNr/LejemaalNr(/LejerNr) number tuple. Public entry points turn their input into
 * that tuple with a small query, then pass it to a worker overload. Template lookups chain
 * GetForrDefId, which captures sp_AktForrDef output in a table variable, into GetLatestArchive or
 * GetLatestArchiveId on one open connection. The create and copy workers write the Lejer and
 * ForrStat rows inside one transaction and return the new ForrStatId. Every method gets its
 * connection from the per-instance container, whose factory reads _connectionString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using KonvBririZaToolbox.Kode;
using KonvToolbox;

namespace KonvBririZaToolbox.BrReader
{
	/// <summary>
	/// Summary description for ForrStat.
	/// </summary>
	public class ForrStat
	{
		/// <summary>
		/// Builds the connection string from its parts, then sets up a container whose factory
		/// builds connections from that string.
		/// </summary>
		public ForrStat(string server, string database, string user, string psw, bool integrated = false)
		{
			// Sets _connectionString. The factory registered below reads the field when it builds
			// a connection, not when it is registered.
			DoconnectionString(server, database, user, psw, integrated);
			// Each instance has its own container and connection string, so it connects to the
			// database it was constructed with.
			_ioccontainer = new IoC();
			// The lambda captures this, so each connection it builds uses the value
			// _connectionString holds at that moment.
			_ioccontainer.Register(c => new SqlConnection(_connectionString));
		}

		/// <summary>
		/// Takes a complete connection string and uses it unchanged. Nothing checks it until the
		/// first connection is opened.
		/// </summary>
		public ForrStat(string connectionstring)
		{
			_connectionString = connectionstring;
			_ioccontainer = new IoC();
			_ioccontainer.Register(c => new SqlConnection(_connectionString));
		}

		/// <summary>
		/// Per-instance container. Each public method asks it for a SqlConnection and disposes that
		/// connection through a using block when the method ends.
		/// </summary>
		private readonly IoC _ioccontainer;

		/// <summary>
		/// Concatenates the parts into one of two connection string shapes. Example: integrated
		/// true, server "S", database "D" gives "Persist Security Info=False;Integrated
		/// Security=True;Initial Catalog=D;Data Source=S", and user and psw are ignored.
		/// </summary>
		private void  DoconnectionString(string server, string database, string user, string psw, bool integrated = false)
	    {
	        if (integrated)
	        {
	            _connectionString = "Persist Security Info=False;Integrated Security=True" +
	                                ";Initial Catalog=" + database + ";Data Source=" + server;

            }
            else
            {
                // SQL login form. With user "U" and psw "P" the string carries ";User
                // ID=U;Password=P" between the Persist Security Info key and the catalog and
                // server keys.
                _connectionString = "Persist Security Info=False" +
                                    ";User ID=" + user + ";Password=" + psw +
                                    ";Initial Catalog=" + database + ";Data Source=" + server;
            }
        }


	    /// <summary>
	    /// This instance's connection string, also given to the Koder instances created here.
	    /// </summary>
	    private string _connectionString = string.Empty;

	    /// <summary>
		/// Finder seneste skabelon for givet lejemål/lejer
		/// </summary>
		/// <param name="faellesOpdateringsLeasesId"></param>
		/// <returns></returns>
		public int? GetTemplateId(int faellesOpdateringsLeasesId)
		{
			// Turns a FaellesOpdateringLeases row into its Sel, Afd and Lejemaal numbers and hands
			// them to the three-number GetTemplateId. That overload gets its own connection from
			// the container while this reader is still open.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				using (var cmd = connection.CreateCommand())
				{
                    cmd.Parameters.AddWithValue("FaellesOpdateringLeasesId", faellesOpdateringsLeasesId);

					cmd.CommandText = @"
                    SELECT
                        Sel,
                        Afd,
                        Lejemaal
                    FROM FaellesOpdateringLeases (NOLOCK)
                    WHERE FaellesOpdateringLeasesId = @FaellesOpdateringLeasesId
                ";
					connection.Open();
					try
					{
						using (var reader = cmd.ExecuteReader())
						{
						    // No matching row gives null. CreateIndflytGuideCopy passes that null
						    // on as the id to copy from.
						    if (!reader.Read())
                            {
                                return null;
                            }


                            // GetInt32 throws if any of the three columns is NULL, so each must
                            // hold a value for the lookup to proceed.
                            return GetTemplateId(reader.GetInt32(0),
						        reader.GetInt32(1), reader.GetInt32(2));
						    
						}
					}
					finally
					{
						// The finally block closes the connection even when the nested lookup
						// throws, before the using blocks dispose the command and connection.
						connection.Close();
					}
				}
			}
		}

        /// <summary>
        /// Finder seneste skabelon for givet lejemål/lejer
        /// </summary>
        /// <param name="faellesOpdateringsLeasesId"></param>
        /// <returns></returns>
        public byte[] GetTemplate(int faellesOpdateringsLeasesId)
        {
			// Same lookup as GetTemplateId above, but it returns the archive bytes from the
			// three-number GetTemplate instead of an id. It returns null when the
			// FaellesOpdateringLeases row is missing.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("FaellesOpdateringLeasesId", faellesOpdateringsLeasesId);

                    cmd.CommandText = @"
                    SELECT
                        Sel,
                        Afd,
                        Lejemaal
                    FROM FaellesOpdateringLeases (NOLOCK)
                    WHERE FaellesOpdateringLeasesId = @FaellesOpdateringLeasesId
                ";
                    connection.Open();
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (!reader.Read())
                            {
                                return null;
                            }

                            // The extra semicolon after the call is an empty statement and changes
                            // nothing.
                            return GetTemplate(reader.GetInt32(0),
                                reader.GetInt32(1), reader.GetInt32(2)); ;
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }


		/// <summary>
		/// Finder seneste skabelon for givet lejemål
		/// </summary>
		/// <param name="selskabNr"></param>
		/// <param name="ejendomNr"></param>
        /// <param name="lejemaalNr"></param>
		public byte[] GetTemplate(int selskabNr, int ejendomNr, int lejemaalNr)
		{
			// One connection is opened here and shared by both helpers, which return early (null
			// from GetLatestArchive) when it is not open. The ForrDefId comes from the
			// Lejemaal-level lookup, and the archive is the newest matching ForrStat among Lejer
			// rows of the same lease.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				// Throws when sp_AktForrDef yields no row, because the helper unboxes a null
				// scalar to int.
				int forrDefId = GetForrDefId(connection, selskabNr, ejendomNr, lejemaalNr);

				var template = GetLatestArchive(connection, forrDefId, selskabNr, ejendomNr, lejemaalNr);

				// Closing here is followed by disposal at the end of the using block, so the
				// connection is released on both the normal and the exception path.
				connection.Close();

				return template;
			}
		}

        /// <summary>
        /// Finder seneste skabelon for givet lejemål og lejer
        /// </summary>
        /// <param name="selskabNr"></param>
        /// <param name="ejendomNr"></param>
        /// <param name="lejemaalNr"></param>
        /// <param name="lejerNr"></param>
        public byte[] GetTemplate(int selskabNr, int ejendomNr, int lejemaalNr, int lejerNr)
        {
			// lejerNr only decides which ForrDefId is used, through the Lejer-level lookup. The
			// archive search that follows filters by the three lease numbers and group 1 codes,
			// exactly as in the three-number overload.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
            {
                connection.Open();

                int forrDefId = GetForrDefId(connection, selskabNr, ejendomNr, lejemaalNr, lejerNr);

                var template = GetLatestArchive(connection, forrDefId, selskabNr, ejendomNr, lejemaalNr);

                connection.Close();

                return template;
            }
        }

        /// <summary>
        /// Finder seneste skabelon for givet lejemål og lejer
        /// </summary>
        /// <param name="selskabNr"></param>
        /// <param name="ejendomNr"></param>
        /// <param name="lejemaalNr"></param>
        /// <param name="lejerNr"></param>
        public int? GetTemplateId(int selskabNr, int ejendomNr, int lejemaalNr, int lejerNr)
        {
			// Same ForrDefId lookup as the four-number GetTemplate, but it returns the ranked
			// ForrStatId from GetLatestArchiveId and passes KodeTabelGruppe 2 to filter
			// ForretningsGang codes.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
            {
                connection.Open();

                int forrDefId = GetForrDefId(connection, selskabNr, ejendomNr, lejemaalNr, lejerNr);

                // 2 selects the FORRETNINGSGANG codes of group 2. The three-number overload below
                // passes 1.
                var template = GetLatestArchiveId(connection, forrDefId, selskabNr, ejendomNr, lejemaalNr,2);

                connection.Close();

                return template;
            }
        }


        /// <summary>
        /// Finder seneste skabelon for givet lejemål
        /// </summary>
        /// <param name="selskabNr"></param>
        /// <param name="ejendomNr"></param>
        /// <param name="lejemaalNr"></param>
        public int? GetTemplateId(int selskabNr, int ejendomNr, int lejemaalNr)
        {
			// Lease-level counterpart: it uses the group 1 ForrDefId lookup and passes
			// KodeTabelGruppe 1 to the ranked search. It returns null when no candidate exists at
			// any rank.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
            {
                connection.Open();

                int forrDefId = GetForrDefId(connection, selskabNr, ejendomNr, lejemaalNr);

                var template = GetLatestArchiveId(connection, forrDefId, selskabNr, ejendomNr, lejemaalNr,1);

                connection.Close();

                return template;
            }
        }

		/// <summary>
		/// Opretter ny indflytningsguide for det givene lejemål/lejer
		/// </summary>
		/// <param name="faellesOpdateringsLeasesId"></param>
		/// <param name="bruger"></param>
		public int CreateIndflytGuide(int faellesOpdateringsLeasesId, string bruger)
		{
			// GetTemplate runs first, on its own connection, and its bytes (null when nothing is
			// found) become ForrStatArkiv of the new row. CreateGuide stores a null archive as
			// DBNull.
			return this.CreateGuide(faellesOpdateringsLeasesId, bruger, GetTemplate(faellesOpdateringsLeasesId));
		}


        /// <summary>
        /// Opretter ny indflytningsguide for det givene lejemål/lejer
        /// </summary>
        /// <param name="faellesOpdateringsLeasesId"></param>
        /// <param name="bruger"></param>
		public int CreateIndflytGuideCopy(int faellesOpdateringsLeasesId, string bruger, bool onlyCreateGuide = false)
        {
            // The template id from GetTemplateId is null when no FaellesOpdateringLeases row or no
            // candidate is found, and it is passed on unchanged as the id to copy from.
            return this.CreateGuideCopy(faellesOpdateringsLeasesId, bruger, GetTemplateId(faellesOpdateringsLeasesId), onlyCreateGuide);
        }

        /// <summary>
        /// Opretter ny indflytningsguide for det givene lejemål/lejer
        /// </summary>
        /// <param name="lejemaalId"></param>
        /// <param name="bruger"></param>
        public int CreateIndflytGuideCopy(int? lejemaalId,  DateTime inflyt,string bruger, int? forrstatcopyfromid ,bool onlyCreateGuide=false)
        {
	        // A null lejemaalId becomes 0. When no Lejemaal row matches, GetLejemaal returns zero
	        // for every number, and those zeros are passed on unchanged.
	        var lejemaal = GetLejemaal(lejemaalId??0);

			return this.CreateIndflytGuideCopy(lejemaal.SelskabNr,lejemaal.EjendomNr,lejemaal.LejemaalNr, inflyt, bruger,forrstatcopyfromid
                ,onlyCreateGuide);
        }

	    /// <summary>
	    /// Reads the three numbers for one Lejemaal id. Only the first row is read, and the
	    /// returned LejerData keeps its default zeros when there is none. LejerNr is never set
	    /// here.
	    /// </summary>
	    private LejerData GetLejemaal(int lejemaalId)
	    {
			var data= new LejerData();
		    using (SqlConnection connection = this._ioccontainer.Create<SqlConnection>())
		    {
				using (var cmd = connection.CreateCommand())
				{
					cmd.CommandText =
						"select selskabNr, EjendomNr, LejemaalNr " +
						"from lejemaal (NOLOCK) where lejemaalid = @LejemaalId";
					cmd.Parameters.AddWithValue("LejemaalId", lejemaalId);
					connection.Open();
					// The reader is not in its own using block. It is released when the connection
					// is disposed at the end of the using block.
					var reader = cmd.ExecuteReader();
				    if (reader.Read())
				    {
					    data.SelskabNr = reader.GetInt32(0);
						data.EjendomNr = reader.GetInt32(1);
						data.LejemaalNr = reader.GetInt32(2);
				    }

				}
			}
		    return data;
	    }

        /// <summary>
        /// Opretter ny fraflytningsguide for det givene lejer
        /// </summary>
        /// <param name="lejerId"></param>
        /// <param name="bruger"></param>
        public int CreateFraflytGuideCopy(int? lejerId, DateTime indflytDato, string bruger, int? forrstatcopyfromid, bool onlyCreateGuide = false)
        {
	        // A null lejerId becomes 0. An unmatched id yields all-zero numbers, and those go on
	        // to the numeric overload.
	        var lejer = GetLejer(lejerId??0);

			return this.CreateFraflytGuideCopy(lejer.SelskabNr, lejer.EjendomNr,lejer.LejemaalNr,lejer.LejerNr,  indflytDato, bruger, forrstatcopyfromid, onlyCreateGuide);
        }

	    /// <summary>
	    /// Like GetLejemaal but against the Lejer table, so all four numbers, LejerNr included, are
	    /// filled from the first matching row.
	    /// </summary>
	    private LejerData GetLejer(int lejerId)
	    {
		    var data = new LejerData();
		    using (SqlConnection connection = this._ioccontainer.Create<SqlConnection>())
		    {
			    using (var cmd = connection.CreateCommand())
			    {
				    cmd.CommandText =
					    "select selskabNr, EjendomNr, LejemaalNr, " +
					    " LejerNr " +
					    "from lejer (NOLOCK) where lejerid = @LejerId";
				    cmd.Parameters.AddWithValue("LejerId", lejerId);
				    connection.Open();
				    var reader = cmd.ExecuteReader();
				    if (reader.Read())
				    {
					    data.SelskabNr = reader.GetInt32(0);
					    data.EjendomNr = reader.GetInt32(1);
					    data.LejemaalNr = reader.GetInt32(2);
					    data.LejerNr = reader.GetInt32(3);
				    }

			    }
		    }

		    return data;
	    }


        /// <summary>
        /// Plain holder for the number tuple read by GetLejemaal and GetLejer. Its properties
        /// default to 0 when no row was read.
        /// </summary>
        private class LejerData
	    {
			public int SelskabNr { get; set; }
			public int EjendomNr { get; set; }
			public int LejemaalNr { get; set; }
			public int LejerNr { get; set; }
        }

		/// <summary>
		/// Move-out path. It resolves a template id when none is given and delegates to the
		/// CopyGuide overload that checks the current Lejer.
		/// </summary>
		public int CreateFraflytGuideCopy(int selskabNr, int ejendomNr, int lejemaalNr, int lejerNr, DateTime indflytDato, string bruger, int? forrstatcopyfromid, bool onlyCreateGuide = false)
        {
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				try
				{
					// An explicit forrstatcopyfromid takes precedence. Otherwise the newest guide
					// id for this Lejer is used, ranked by GetLatestArchiveId with group 2.
					var templateId = forrstatcopyfromid ?? GetTemplateId(selskabNr, ejendomNr, lejemaalNr, lejerNr);
					// Because an int (lejerNr) follows the DateTime, this call binds to the second
					// CopyGuide overload, not the one whose DateTime is followed by the string
					// bruger.
					return this.CopyGuide(
						selskabNr,
						ejendomNr,
						lejemaalNr,
						indflytDato,
						lejerNr,
						bruger, templateId
						,1, onlyCreateGuide);
				}
				finally
				{
					connection.Close();
				}
			}
        }

        /// <summary>
        /// Move-in path. The template id comes from the lease-level group 1 lookup unless one is
        /// given, and CopyGuide receives lejerstatus 2, which becomes LejerStatusGruppe for the
        /// inserted Lejer row.
        /// </summary>
        public int CreateIndflytGuideCopy(int selskabNr, int ejendomNr, int lejemaalNr, DateTime inflyt, string bruger, int? forrstatcopyfromid, bool onlyCreateGuide = false)
        {
            using (var connection = this._ioccontainer.Create<SqlConnection>())
            {
                connection.Open();

                try
                {
                    // ?? only calls GetTemplateId when forrstatcopyfromid is null, so no lookup
                    // query runs when an id is given.
                    var templateId = forrstatcopyfromid ?? GetTemplateId(selskabNr, ejendomNr, lejemaalNr);
                    return this.CopyGuide(
                        selskabNr,
                        ejendomNr,
                        lejemaalNr,
                        inflyt,
                        bruger, templateId
                      ,2,onlyCreateGuide);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

		/// <summary>
		/// Opretter ny indflytningsguide for det givene lejemål/lejer
		/// </summary>
		/// <param name="faellesOpdateringsLeasesId"></param>
		/// <param name="bruger"></param>
        public int CreateGuideCopy(int faellesOpdateringsLeasesId, string bruger, int? forrstatcopyfromid,bool onlyCreateGuide=false)
        {
			// Reads Sel, Afd, Lejemaal and Indflyt for the FaellesOpdateringLeases row and passes
			// them to the first CopyGuide overload with status group 2. That overload gets its own
			// connection while this reader stays open.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				try
				{
					using (var cmd = connection.CreateCommand())
					{
						cmd.Parameters.AddWithValue("FaellesOpdateringLeasesId", faellesOpdateringsLeasesId);

						cmd.CommandText = @"
                            SELECT 
                                Sel,
                                Afd,
                                Lejemaal,
                                Indflyt
                            FROM FaellesOpdateringLeases (NOLOCK)
                            WHERE FaellesOpdateringLeasesId = @FaellesOpdateringLeasesId;
                        ";

						using (var reader = cmd.ExecuteReader())
						{
						    // When no row matches, this block does nothing, and the GetInt32 and
						    // GetDateTime calls below throw because the reader has no current row.
						    if (!reader.Read())
						    {
						        
						    }

							return this.CopyGuide(
						            reader.GetInt32(0),
						            reader.GetInt32(1),
						            reader.GetInt32(2),
						            reader.GetDateTime(3),
						            bruger, forrstatcopyfromid
                                  , 2,onlyCreateGuide);
                        }
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Opretter ny indflytningsguide for det givene lejemål/lejer
		/// </summary>
		/// <param name="faellesOpdateringsLeasesId"></param>
		/// <param name="bruger"></param>
		/// <param name="arkiv"></param>
		public int CreateGuide(int faellesOpdateringsLeasesId, string bruger, byte[] arkiv)
		{
			// Reads the same four columns as CreateGuideCopy and hands them, with the given
			// archive bytes, to the numeric CreateGuide overload.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				try
				{
					using (var cmd = connection.CreateCommand())
					{
						cmd.Parameters.AddWithValue("FaellesOpdateringLeasesId", faellesOpdateringsLeasesId);

						cmd.CommandText = @"
                            SELECT 
                                Sel,
                                Afd,
                                Lejemaal,
                                Indflyt
                            FROM FaellesOpdateringLeases (NOLOCK)
                            WHERE FaellesOpdateringLeasesId = @FaellesOpdateringLeasesId;
                        ";

						using (var reader = cmd.ExecuteReader())
						{
						    // As in CreateGuideCopy, a missing row surfaces as an exception from
						    // the column reads below, not as a return value.
						    if (!reader.Read())
						    {
						        
						    }

							return this.CreateGuide(
								reader.GetInt32(0),
								reader.GetInt32(1),
								reader.GetInt32(2),
								reader.GetDateTime(3),
								bruger,
								arkiv);
						}
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}


		/// <summary>
		/// Kopiere indflytningsguide for det givene lejemål/lejer
		/// </summary>
		/// <param name="bruger"></param>
		/// <param name="forrstatcopyfromid"></param>
        public int CopyGuide(int selskabNr, int ejendomNr, int lejemaalNr, DateTime indflytDato, string bruger, int? forrstatcopyfromid, int lejerstatus = 2, bool onlyCreateGuide = false)
        {
			// Unless onlyCreateGuide is set, inserts a new Lejer with the next number after the
			// vacancy Lejer. It then inserts a ForrStat row copied from forrstatcopyfromid. Both
			// writes share one transaction, and the method returns the new ForrStatId.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				try
				{
					// Once BeginTransaction has run, SqlClient refuses to execute a command on
					// this connection unless that command's Transaction is set. Each command used
					// below is therefore assigned the transaction first.
					using (var transaction = connection.BeginTransaction())
					using (var insertCmd = connection.CreateCommand())
					using (var findLejerCmd = connection.CreateCommand())
					using (var cmd = connection.CreateCommand())
					{
                       
						cmd.Transaction = transaction;


						// Both stay 0 when onlyCreateGuide is true. In that case neither the Lejer
						// lookup nor the insert runs.
						var lejerId = 0;
						var nyLejerNr = 0;
						if (!onlyCreateGuide)
						{
						findLejerCmd.Transaction = transaction;
						// Picks the Lejer row with the highest LejerNr on the lease. Its number
						// and LejerStatus decide whether a new Lejer may follow.
						findLejerCmd.CommandText =
							"select top 1 lejernr, lejerStatus from Lejer (NOLOCK) WHERE SelskabNr = @SelskabNr AND EjendomNr = @EjendomNr AND LejemaalNr = @LejemaalNr order by LejerNr desc";
						findLejerCmd.Parameters.AddWithValue("SelskabNr", selskabNr);
						findLejerCmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
						findLejerCmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);

						var reader = findLejerCmd.ExecuteReader();
						if (reader.Read())
							{
								int tomgangsleajernr = reader.GetInt32(0);
                                int tomgangsleajerstatus = reader.GetInt32(1);
								// The reader is closed before any other command runs, because a
								// connection without multiple active result sets allows only one
								// open reader.
								reader.Close();
								// The newest LejerNr must be odd and its status code must be in
								// KodeTabelGruppe 1. Example: newest 7 with a group 1 status gives
								// nyLejerNr 8. An even newest number such as 8 throws.
								if (tomgangsleajernr % 2 == 1)
								{
									// Koder receives the same connection string, and the result is
									// used only to read KodeTabelGruppe and KodeTekst for the
									// current status id.
									var koder=new Kode.Koder(_connectionString);
									var kode=koder.GetKoderByKodeId(tomgangsleajerstatus);
									if (kode.KodeTabelGruppe == 1)
										nyLejerNr = tomgangsleajernr + 1;
									else
										throw new Exception($"Aktuelle Lejer '{selskabNr}-{ejendomNr}-{lejemaalNr}-{tomgangsleajernr}{Environment.NewLine}'skal være tomgang, aktuelt '{kode.KodeTekst}'");
                                }
								else
								{
									reader.Close();
									throw new Exception($"Aktuelle Lejer har ikke et tomgangslejernr.: '{selskabNr}-{ejendomNr}-{lejemaalNr}-{tomgangsleajernr}'");
								}

							}
							else
								throw new Exception($"Der mangler en lejer på lejemål '{selskabNr}-{ejendomNr}-{lejemaalNr}'");


                        // The insert joins the transaction, so a failure in the ForrStat step
                        // below also removes the new Lejer row.
                        insertCmd.Transaction = transaction;

						insertCmd.Parameters.AddWithValue("SelskabNr", selskabNr);
						insertCmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
						insertCmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);
						insertCmd.Parameters.AddWithValue("LejerNr", nyLejerNr);
						insertCmd.Parameters.AddWithValue("IndflytDato", indflytDato);
						// lejerstatus picks the KodeTabelGruppe whose first LejerStatus KodeId
						// becomes the new row's LejerStatus. Callers pass 2.
						insertCmd.Parameters.AddWithValue("LejerStatusGruppe", lejerstatus);

						// INSERT ... SELECT fills LejerStatus and OpkrMomsJN from subqueries,
						// taking the first Kode row of the group and the lease's Momspligtig
						// value. SCOPE_IDENTITY then returns the identity created by this insert.
						insertCmd.CommandText = @"
                            INSERT INTO Lejer (SelskabNr, EjendomNr, LejemaalNr, IndflytDato, LejerNr, LejerStatus, OpkrMomsJN)
                            SELECT
                                @SelskabNr,
                                @EjendomNr,
                                @LejemaalNr,
                                @IndflytDato,
	                             @LejerNr,
	                            (
                                    SELECT top 1 KodeId
                                    FROM Kode (NOLOCK)
                                    WHERE KodeTabel = 'LejerStatus' AND KodeTabelGruppe = @LejerStatusGruppe
	                            ) LejerStatus,
	                            (
                                    SELECT top 1 Momspligtig
                                    FROM Lejemaal (NOLOCK)
                                    WHERE SelskabNr = @SelskabNr AND EjendomNr = @EjendomNr AND LejemaalNr = @LejemaalNr
	                            ) OpkrMomsJN;

                            SELECT SCOPE_IDENTITY();
                        ";

						// SCOPE_IDENTITY returns a numeric value that arrives as decimal, so
						// Convert.ToInt32 is used rather than a direct cast.
						lejerId = Convert.ToInt32(insertCmd.ExecuteScalar());
						}

						
						cmd.Parameters.AddWithValue("Bruger", bruger);
						// With onlyCreateGuide no Lejer row was inserted, so RecordId gets the
						// fixed value -42 instead of a Lejer id.
						if (onlyCreateGuide)
							cmd.Parameters.AddWithValue("LejerId", -42);
						else
							cmd.Parameters.AddWithValue("LejerId", lejerId);
						// One timestamp in local time fills both DatoOprettet and DatoRettet of
						// the new row.
						cmd.Parameters.AddWithValue("Dato", DateTime.Now);
                        cmd.Parameters.AddWithValue("forrstatcopyfromid", forrstatcopyfromid);

						// sp_GetNextId supplies the new ForrStatId through its output parameter.
						// ForrDefId, ForretningsGang and ForrStatArkiv are copied from the source
						// row. sp_AktForrDef's result set is captured in @forrDef, which must
						// match its columns. TabelNavn is 'LEJER', and AktFaseNr starts at 0.
						cmd.CommandText = @"
                            DECLARE @ForrStatId ForrStatId;
                            EXEC sp_GetNextId 'FORRSTAT', 1, @ForrStatId OUT;
                            DECLARE @ForrDefID int = (select forrdefid from forrstat (NOLOCK) where forrstatid = @forrstatcopyfromid);

                            -- This might break in the future, since the sp_AktForrDef uses SELECT *
                            DECLARE @forrDef TABLE (
	                            ForrDefId Nummerator,
	                            Navn Tekst,
	                            ForretningsGang KodeId,
	                            BeskrivelseStartRTF RTF,
	                            BeskrivelseSlutRTF RTF,
	                            ForrDefArkiv Arkiv,
	                            ForrDefXml XML
                            );

                            INSERT @forrDef
                            EXEC sp_AktForrDef @ForrDefID, 'LEJEMAAL', 2;

                            INSERT INTO ForrStat (
	                            ForrStatID, 
	                            BrugerOprettet, 
	                            ForretningsGang, 
	                            TabelNavn, 
	                            RecordId, 
	                            DatoOprettet, 
	                            DatoRettet, 
	                            AktFaseNr, 
	                            ForrStatArkiv, 
	                            ForrDefId, 
	                            BrugerRettet
                            ) 
                            VALUES (
	                            @ForrStatId,
	                            @Bruger,
	                            (select ForretningsGang from ForrStat (NOLOCK) where ForrStatId = @forrstatcopyfromid ),
	                            'LEJER',
	                            @LejerId,
	                            @Dato,
	                            @Dato,
	                            0, -- Skal saettes dynamisk senere
	                            (select ForrStatArkiv from ForrStat (NOLOCK) where ForrStatId = @forrstatcopyfromid ),
	                            @ForrDefID, 
	                            @Bruger
                            );

                            SELECT @ForrStatId;
                        ";

						// ExecuteScalar returns the first column of the first row, here the id
						// from the final SELECT @ForrStatId.
						var forrStatId = (int) cmd.ExecuteScalar();

						// Commit runs only after both writes succeed. If an exception occurs
						// first, disposing the uncommitted transaction rolls it back.
						transaction.Commit();

						return forrStatId;
					}
				}
				finally
				{
					connection.Close();
				}
			}
        }



        /// <summary>
        /// Opretter ny guide for det givene lejemål/lejer
        /// </summary>
        /// <param name="lejerNr"></param>
        /// <param name="bruger"></param>
        /// <param name="forrstatcopyfromid"></param>
        public int CopyGuide(int selskabNr, int ejendomNr, int lejemaalNr, DateTime indflytDato,  int lejerNr, string bruger, int? forrstatcopyfromid, int lejerstatus=1, bool onlyCreateGuide = false)
		{
		    // Checks that the newest Lejer on the lease is the one given, or is an odd-numbered
		    // Lejer, then inserts only a ForrStat row in a transaction. In both accepted cases
		    // RecordId is tomgangslerid, the LejerID of that newest Lejer row.
		    using (var connection = this._ioccontainer.Create<SqlConnection>())
		    {
		        connection.Open();

		        var lejerId = 0;
		        var tomgangslerid = 0;
		        var nyLejerNr = 0;
		        // This lookup runs before BeginTransaction, so it needs no Transaction assignment.
		        using (var findLejerCmd = connection.CreateCommand())
		        {
		            findLejerCmd.CommandText =
		                "select top 1 lejerid, lejernr, lejerStatus from Lejer (NOLOCK) WHERE SelskabNr = @SelskabNr AND EjendomNr = @EjendomNr AND LejemaalNr = @LejemaalNr order by LejerNr desc";
		            findLejerCmd.Parameters.AddWithValue("SelskabNr", selskabNr);
		            findLejerCmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
		            findLejerCmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);

		            var reader = findLejerCmd.ExecuteReader();
		            if (reader.Read())
		            {
		                int oldlejernr = reader.GetInt32(1);
		                int oldlejerststus = reader.GetInt32(2);
		                tomgangslerid=reader.GetInt32(0);
		                // The reader is closed here so the guide insert can run later on the same
		                // connection.
		                reader.Close();
		                // Even newest number: it must equal lejerNr, and its status must be in
		                // group 2 or 3. Example: lejerNr 4 with newest 4 in group 2 passes. Newest
		                // 5 takes the odd branch, which does not compare it with lejerNr.
		                if (oldlejernr%2 == 0)
		                {
		                    if (oldlejernr != lejerNr)
		                        throw new Exception(
		                            $"Input Lejer er ikke den boende.: '{selskabNr}-{ejendomNr}-{lejemaalNr}-{oldlejernr}'");

		                    // Koder is given this instance's connection string, so it runs on its
		                    // own connection, outside this method's transaction.
		                    var koder = new Kode.Koder(_connectionString);
		                    var kode = koder.GetKoderByKodeId(oldlejerststus);
		                    // Statuses outside groups 2 and 3 throw, and the message includes the
		                    // current KodeTekst.
		                    if (!new[] {2, 3}.Contains(kode.KodeTabelGruppe))
		                        throw new Exception(
		                            $"Aktuelle Lejer '{selskabNr}-{ejendomNr}-{lejemaalNr}-{oldlejernr}{Environment.NewLine}'skal være boende, aktuelt '{kode.KodeTekst}'");
		                    // nyLejerNr is computed here but never inserted in this overload. Only
		                    // the guide row below is written.
		                    nyLejerNr = oldlejernr + 1;
		                    lejerId = 0;
		                }
		                else
		                {
		                    // Odd newest number: the branch accepts it without a status check.
		                    lejerId = tomgangslerid;
		                }
		            }
		            else
		                throw new Exception($"Der mangler en lejer på lejemål '{selskabNr}-{ejendomNr}-{lejemaalNr}'");
		        }

		   

		        try
		        {
		            // Only the ForrStat insert runs inside this transaction. The Lejer checks
		            // above have already finished on the same connection.
		            using (var transaction = connection.BeginTransaction())
		            using (var cmd = connection.CreateCommand())
		            using (var insertCmd = connection.CreateCommand())
		            {
		          

		                cmd.Transaction = transaction;
		                cmd.Parameters.AddWithValue("Bruger", bruger);
		                // As in the other overload, onlyCreateGuide replaces the Lejer id with -42
		                // for RecordId.
		                if (onlyCreateGuide)
		                    cmd.Parameters.AddWithValue("LejerId", -42);
		                else
		                    cmd.Parameters.AddWithValue("LejerId", tomgangslerid);
		                cmd.Parameters.AddWithValue("Dato", DateTime.Now);
		                cmd.Parameters.AddWithValue("forrstatcopyfromid", forrstatcopyfromid);

		                // Same copy batch as the first overload: the new id comes from
		                // sp_GetNextId, and ForrDefId, ForretningsGang and ForrStatArkiv are taken
		                // from forrstatcopyfromid.
		                cmd.CommandText = @"
                            DECLARE @ForrStatId ForrStatId;
                            EXEC sp_GetNextId 'FORRSTAT', 1, @ForrStatId OUT;
                            DECLARE @ForrDefID int = (select forrdefid from forrstat (NOLOCK) where forrstatid = @forrstatcopyfromid);

                            -- This might break in the future, since the sp_AktForrDef uses SELECT *
                            DECLARE @forrDef TABLE (
	                            ForrDefId Nummerator,
	                            Navn Tekst,
	                            ForretningsGang KodeId,
	                            BeskrivelseStartRTF RTF,
	                            BeskrivelseSlutRTF RTF,
	                            ForrDefArkiv Arkiv,
	                            ForrDefXml XML
                            );

                            INSERT @forrDef
                            EXEC sp_AktForrDef @ForrDefID, 'LEJEMAAL', 2;

                            INSERT INTO ForrStat (
	                            ForrStatID, 
	                            BrugerOprettet, 
	                            ForretningsGang, 
	                            TabelNavn, 
	                            RecordId, 
	                            DatoOprettet, 
	                            DatoRettet, 
	                            AktFaseNr, 
	                            ForrStatArkiv, 
	                            ForrDefId, 
	                            BrugerRettet
                            ) 
                            VALUES (
	                            @ForrStatId,
	                            @Bruger,
	                            (select ForretningsGang from ForrStat (NOLOCK) where ForrStatId = @forrstatcopyfromid ),
	                            'LEJER',
	                            @LejerId,
	                            @Dato,
	                            @Dato,
	                            0, -- Skal saettes dynamisk senere
	                            (select ForrStatArkiv from ForrStat (NOLOCK) where ForrStatId = @forrstatcopyfromid ),
	                            @ForrDefID, 
	                            @Bruger
                            );

                            SELECT @ForrStatId;
                        ";

		                // Returns the id chosen by sp_GetNextId, committed together with the
		                // insert.
		                var forrStatId = (int) cmd.ExecuteScalar();

		                transaction.Commit();

		                return forrStatId;
		            }
		        }
		        finally
		        {
		            connection.Close();
		        }
		    }
		}






        /// <summary>
        /// Opretter ny indflytningsguide for det givene lejemål/lejer
        /// </summary>
        /// <param name="selskabNr"></param>
        /// <param name="ejendomNr"></param>
        /// <param name="lejemaalNr"></param>
        /// <param name="indflytDato"></param>
        /// <param name="bruger"></param>
        /// <param name="arkiv"></param>
        public int CreateGuide(int selskabNr, int ejendomNr, int lejemaalNr, DateTime indflytDato, string bruger, byte[] arkiv)
		{
			// Inserts a new Lejer with status group 2, then a ForrStat row holding the given
			// archive, both in one transaction. The ForretningsGang and the sp_AktForrDef argument
			// are the literal 235, and ForrDefId comes from the procedure's result.
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				connection.Open();

				try
				{
					using (var transaction = connection.BeginTransaction())
					using (var lejerCmd = connection.CreateCommand())
					using (var forrStatCmd = connection.CreateCommand())
					{
						lejerCmd.Transaction = transaction;
						forrStatCmd.Transaction = transaction;

						lejerCmd.Parameters.AddWithValue("SelskabNr", selskabNr);
						lejerCmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
						lejerCmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);
						// No LejerNr parameter is given. The new number is derived in SQL from the
						// existing rows on the lease.
						lejerCmd.Parameters.AddWithValue("IndflytDato", indflytDato);

						// LejerNr is MAX(LejerNr) + 1 with no parity check, so rows 1 through 5
						// give 6. With no Lejer rows, MAX is NULL and so is the computed LejerNr.
						// A LejerStatus or Momspligtig subquery that returns more than one row
						// raises an error.
						lejerCmd.CommandText = @"
                            INSERT INTO Lejer (SelskabNr, EjendomNr, LejemaalNr, IndflytDato, LejerNr, LejerStatus, OpkrMomsJN)
                            SELECT
                                @SelskabNr,
                                @EjendomNr,
                                @LejemaalNr,
                                @IndflytDato,
	                            (
                                    SELECT MAX(LejerNr) + 1
                                    FROM Lejer (NOLOCK)
                                    WHERE SelskabNr = @SelskabNr AND EjendomNr = @EjendomNr AND LejemaalNr = @LejemaalNr
	                            ) LejerNr,
	                            (
                                    SELECT KodeId
                                    FROM Kode (NOLOCK)
                                    WHERE KodeTabel = 'LejerStatus' AND KodeTabelGruppe = 2
	                            ) LejerStatus,
	                            (
                                    SELECT Momspligtig
                                    FROM Lejemaal (NOLOCK)
                                    WHERE SelskabNr = @SelskabNr AND EjendomNr = @EjendomNr AND LejemaalNr = @LejemaalNr
	                            ) OpkrMomsJN;

                            SELECT SCOPE_IDENTITY();
                        ";

						// SCOPE_IDENTITY arrives as decimal, and Convert.ToInt32 turns it into the
						// Lejer id used as RecordId below.
						var lejerId = Convert.ToInt32(lejerCmd.ExecuteScalar());

						forrStatCmd.Parameters.AddWithValue("Bruger", bruger);
						forrStatCmd.Parameters.AddWithValue("LejerId", lejerId);
						forrStatCmd.Parameters.AddWithValue("Dato", DateTime.Now);
						// A null arkiv is sent as DBNull. An explicit VarBinary type is set so the
						// parameter is typed even when its value is null.
						forrStatCmd.Parameters.Add("Arkiv", SqlDbType.VarBinary).Value = (object) arkiv ?? DBNull.Value;

						// (SELECT ForrDefId FROM @forrDef) is a scalar subquery. It is NULL when
						// the procedure returned no row and raises an error when it returned more
						// than one.
						forrStatCmd.CommandText = @"
                            DECLARE @ForrStatId ForrStatId;
                            EXEC sp_GetNextId 'FORRSTAT', 1, @ForrStatId OUT;

                            -- This might break in the future, since the sp_AktForrDef uses SELECT *
                            DECLARE @forrDef TABLE (
	                            ForrDefId Nummerator,
	                            Navn Tekst,
	                            ForretningsGang KodeId,
	                            BeskrivelseStartRTF RTF,
	                            BeskrivelseSlutRTF RTF,
	                            ForrDefArkiv Arkiv,
	                            ForrDefXml XML
                            );

                            INSERT @forrDef
                            EXEC sp_AktForrDef 235, 'LEJEMAAL', 2;

                            INSERT INTO ForrStat (
	                            ForrStatID, 
	                            BrugerOprettet, 
	                            ForretningsGang, 
	                            TabelNavn, 
	                            RecordId, 
	                            DatoOprettet, 
	                            DatoRettet, 
	                            AktFaseNr, 
	                            ForrStatArkiv, 
	                            ForrDefId, 
	                            BrugerRettet
                            ) 
                            VALUES (
	                            @ForrStatId,
	                            @Bruger,
	                            235,
	                            'LEJER',
	                            @LejerId,
	                            @Dato,
	                            @Dato,
	                            0, -- Skal saettes dynamisk senere
	                            @Arkiv,
	                            (SELECT ForrDefId FROM @forrDef), 
	                            @Bruger
                            );

                            SELECT @ForrStatId;
                        ";

						// The cast expects the final SELECT to yield the id as an int.
						var forrStatId = (int) forrStatCmd.ExecuteScalar();

						transaction.Commit();

						return forrStatId;
					}
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Overwrites ForrStatArkiv of one row with the bytes from archive.ToBytes(). A null
		/// archive throws before the database is touched, and an unknown forrStatId updates no row
		/// without raising an error.
		/// </summary>
		public void UpdateGuide(int forrStatId, BrData archive)
		{
			using (var connection = this._ioccontainer.Create<SqlConnection>())
			{
				using (var cmd = connection.CreateCommand())
				{
					cmd.Parameters.AddWithValue("Archive", archive.ToBytes());
					cmd.Parameters.AddWithValue("ForrStatId", forrStatId);

					cmd.CommandText = @"
                    UPDATE ForrStat 
                    SET ForrStatArkiv = @Archive
                    WHERE ForrStatId = @ForrStatId
                ";

					connection.Open();
					try
					{
						// The affected-row count returned by ExecuteNonQuery is not used.
						cmd.ExecuteNonQuery();
					}
					finally
					{
						connection.Close();
					}
				}
			}
		}


		/// <summary>
		/// Returns the raw archive bytes, or null when the id has no row. A NULL ForrStatArkiv
		/// throws on the cast, because the reader returns DBNull.
		/// </summary>
		public byte[] LoadArchiveById(int forrStatId)
		{
            using (SqlConnection connection = this._ioccontainer.Create<SqlConnection>())
            {
				using (var cmd = connection.CreateCommand())
				{
					cmd.Parameters.AddWithValue("ForrStatId", forrStatId);
					cmd.CommandText = "SELECT ForrStatArkiv FROM ForrStat (NOLOCK) WHERE ForrStatId = @ForrStatId";
					connection.Open();
					try
					{
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							if (!reader.Read())
							{
								return null;
							}
							return (byte[])reader["ForrStatArkiv"];
						}
					}
					finally
					{
						connection.Close();
					}
				}
			}
		}




		/// <summary>
		/// Same query as LoadArchiveById, but it streams the column into a new ForrstatData instead
		/// of returning the bytes. It returns null when the id has no row.
		/// </summary>
		public ForrstatData LoadForrStatById(int forrStatId)
		{
            using (SqlConnection connection = this._ioccontainer.Create<SqlConnection>())
            {
				using (var cmd = connection.CreateCommand())
				{
					cmd.Parameters.AddWithValue("ForrStatId", forrStatId);
					cmd.CommandText = "SELECT ForrStatArkiv FROM ForrStat (NOLOCK) WHERE ForrStatId = @ForrStatId";
					connection.Open();
					try
					{
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							if (!reader.Read())
							{
								return null;
							}
							ForrstatData forrstatdat = new ForrstatData();
							// GetStream reads from the open reader, so LoadFromStream must finish
							// before the reader is disposed at the end of its using block.
							forrstatdat.LoadFromStream(reader.GetStream(0));
							return forrstatdat;
						}
					}
					finally
					{
						connection.Close();
					}
				}
			}
        }




        /// <summary>
        /// Resolves the Lejer's LejerID from the four numbers and picks the lowest group 2
        /// FORRETNINGSGANG KodeId. It runs sp_AktForrDef with 'LEJER' and returns the ForrDefId it
        /// yields. Callers open the connection first.
        /// </summary>
        private int GetForrDefId(SqlConnection connection, int selskabNr, int ejendomNr, int lejemaalNr, int lejerNr)
		{
			if (connection.State != ConnectionState.Open)
			{
			}

			using (var cmd = connection.CreateCommand())
			{
				cmd.Parameters.AddWithValue("SelskabNr", selskabNr);
				cmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
				cmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);
				cmd.Parameters.AddWithValue("LejerNr", lejerNr);

				// @Lejerid is NULL when no Lejer matches, and the assignment raises an error when
				// several match. The Kode pick is ordered by kodeid, so the lowest id in group 2
				// wins.
				cmd.CommandText = @"
                    DECLARE @ForrDef TABLE (
	                    ForrDefId Nummerator,
	                    Navn Tekst,
	                    ForretningsGang KodeId,
	                    BeskrivelseStartRTF RTF,
	                    BeskrivelseSlutRTF RTF,
	                    ForrDefArkiv Arkiv,
	                    ForrDefXml XML
                    );
                    declare @Lejerid int = (select Lejerid from lejer where Selskabnr = @SelskabNr and ejendomNr = @EjendomNr and lejemaalNr = @LejemaalNr and lejerNr = @LejerNr)

                    DECLARE @kodeid int
                    select top 1  @Kodeid = kodeid from Kode (NOLOCK) 
                                   where KodeTabelGruppe = 2
                                   and kodetabel = 'FORRETNINGSGANG'
                                   order by kodeid


                    INSERT @forrDef
                    EXEC sp_AktForrDef @Kodeid, 'LEJER', @Lejerid;

                    SELECT ForrDefId FROM @ForrDef;
                ";

				// ExecuteScalar returns null when @ForrDef is empty, and unboxing null to int then
				// throws. When the table has several rows, the first is used.
				return (int) cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Lease-level counterpart of the Lejer lookup. It resolves the Lejemaalid, takes the
		/// lowest group 1 FORRETNINGSGANG KodeId, and calls sp_AktForrDef with 'LEJEMAAL'.
		/// </summary>
		private int GetForrDefId(SqlConnection connection, int selskabNr, int ejendomNr, int lejemaalNr)
		{
			if (connection.State != ConnectionState.Open)
			{
			}

			using (var cmd = connection.CreateCommand())
			{
				cmd.Parameters.AddWithValue("SelskabNr", selskabNr);
				cmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
				cmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);

				cmd.CommandText = @"
                    DECLARE @ForrDef TABLE (
	                    ForrDefId Nummerator,
	                    Navn Tekst,
	                    ForretningsGang KodeId,
	                    BeskrivelseStartRTF RTF,
	                    BeskrivelseSlutRTF RTF,
	                    ForrDefArkiv Arkiv,
	                    ForrDefXml XML
                    );
                    declare @Lejemaalid int = (select Lejemaalid from lejemaal where Selskabnr = @SelskabNr and ejendomNr = @EjendomNr and lejemaalNr = @LejemaalNr)

                    DECLARE @kodeid int
                    select top 1  @Kodeid = kodeid from Kode (NOLOCK) 
                                   where KodeTabelGruppe = 1
                                   and kodetabel = 'FORRETNINGSGANG'
                                   order by kodeid


                    INSERT @forrDef
                    EXEC sp_AktForrDef @Kodeid, 'LEJEMAAL', @Lejemaalid;

                    SELECT ForrDefId FROM @ForrDef;
                ";

				// Same unboxing rule as the Lejer overload: no row from the procedure means a
				// thrown exception, not 0.
				return (int) cmd.ExecuteScalar();
			}
		}


		/// <summary>
		/// Company-wide search: the newest ForrStat, by ForrStatId, with this ForrDefId and a group
		/// 1 ForretningsGang whose RecordId matches a Lejer on the company. It returns null when
		/// the connection is closed or nothing matches.
		/// </summary>
		private byte[] GetLatestArchive(SqlConnection connection, int forrDefId, int selskabNr)
		{
			if (connection.State != ConnectionState.Open)
			{
				return null;
			}

			using (var cmd = connection.CreateCommand())
			{
				cmd.Parameters.AddWithValue("ForrDefId", forrDefId);
				cmd.Parameters.AddWithValue("SelskabNr", selskabNr);

				cmd.CommandText = $@"
                    SELECT TOP 1 fs.ForrStatArkiv
                    FROM Lejer l (NOLOCK)
                    JOIN ForrStat fs (NOLOCK) ON fs.RecordId = l.LejerID
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = 1
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
                    ORDER BY fs.ForrStatId DESC;
                ";

				using (var reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
					{
						return null;
					}

					// A NULL ForrStatArkiv makes this cast throw, because the reader returns
					// DBNull.
					return (byte[]) reader["ForrStatArkiv"];
				}
			}
		}

		/// <summary>
		/// Same search as the company-wide overload, narrowed to one EjendomNr.
		/// </summary>
		private byte[] GetLatestArchive(SqlConnection connection, int forrDefId, int selskabNr, int ejendomNr)
		{
			if (connection.State != ConnectionState.Open)
			{
				return null;
			}

			using (var cmd = connection.CreateCommand())
			{
				cmd.Parameters.AddWithValue("ForrDefId", forrDefId);
				cmd.Parameters.AddWithValue("SelskabNr", selskabNr);
				cmd.Parameters.AddWithValue("EjendomNr", ejendomNr);

				cmd.CommandText = $@"
                    SELECT TOP 1 fs.ForrStatArkiv
                    FROM Lejer l (NOLOCK)
                    JOIN ForrStat fs (NOLOCK) ON fs.RecordId = l.LejerID
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = 1
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
                      AND l.EjendomNr = @EjendomNr
                    ORDER BY fs.ForrStatId DESC;
                ";

				using (var reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
					{
						return null;
					}

					return (byte[]) reader["ForrStatArkiv"];
				}
			}
		}

        /// <summary>
        /// Ranked fallback search. Each branch takes its newest ForrStatId. Sort 0 matches the
        /// lease, 1 the EjendomNr, 2 the company, and 3 any row with this ForrDefId and code group.
        /// The outer TOP 1 ORDER BY Sort returns the most specific hit.
        /// </summary>
        private int? GetLatestArchiveId(SqlConnection connection, int forrDefId, int selskabNr, int ejendomNr, int lejemaalNr,int kodetabelgruppe=1)
        {
			if (connection.State != ConnectionState.Open)
            {
                return null;
            }

            using (var cmd = connection.CreateCommand())
            {
                cmd.Parameters.AddWithValue("ForrDefId", forrDefId);
                cmd.Parameters.AddWithValue("SelskabNr", selskabNr);
                cmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
				cmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);
				cmd.Parameters.AddWithValue("KodeTabelGruppe", kodetabelgruppe);

                // The WHERE filters on l.* columns discard the NULL rows of the LEFT JOIN, so
                // branches 0 to 2 keep only LEJER rows. Example: no lease match, an EjendomNr
                // match of 900 and a company match of 950 returns 900. Rows with different Sort
                // values are never merged by UNION.
                cmd.CommandText = @"
select top 1 * from
( select * from  (SELECT top  1 0 as Sort, fs.ForrStatId
                    FROM ForrStat fs  (NOLOCK)
                      LEFT JOIN Lejer l (NOLOCK) ON (fs.RecordId = l.LejerID and fs.TabelNavn = 'LEJER')
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = @KodeTabelGruppe
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
                      AND l.EjendomNr = @EjendomNr
                      AND l.LejemaalNr =  @LejemaalNr
                    ORDER BY  fs.ForrStatId DESC) as tmp
					union
					select * from  (SELECT top  1 1 as Sort, fs.ForrStatId
                    FROM ForrStat fs  (NOLOCK)
                      LEFT JOIN Lejer l (NOLOCK) ON (fs.RecordId = l.LejerID and fs.TabelNavn = 'LEJER')
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = @KodeTabelGruppe
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
                      AND l.EjendomNr = @EjendomNr
					    ORDER BY  fs.ForrStatId DESC) as tmp
					  union
					select * from  (SELECT top  1 2 as Sort,  fs.ForrStatId
                    FROM ForrStat fs  (NOLOCK)
                      LEFT JOIN Lejer l (NOLOCK) ON (fs.RecordId = l.LejerID and fs.TabelNavn = 'LEJER')
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = @KodeTabelGruppe
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
					    ORDER BY  fs.ForrStatId DESC) as tmp 
						union
					select * from  (SELECT top  1 3 as Sort,  fs.ForrStatId
                    FROM ForrStat fs  (NOLOCK)
                      LEFT JOIN Lejer l (NOLOCK) ON (fs.RecordId = l.LejerID and fs.TabelNavn = 'LEJER')
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe =@KodeTabelGruppe
                                                and kodetabel = 'FORRETNINGSGANG')
					    ORDER BY  fs.ForrStatId DESC) as tmp) as mdl
						order by Sort;
                ";

                using (var reader = cmd.ExecuteReader())
                {
					// Only the first row, the lowest Sort present, is read. An empty result falls
					// through to return null.
					if (reader.Read())
					{
						if (!Convert.IsDBNull(reader["ForrStatId"]))
							return Convert.ToInt32(reader["ForrStatId"]);
					}

                }
            }

            return null;
        }


        /// <summary>
        /// Lease-level search used by both GetTemplate overloads: the newest group 1 ForrStat with
        /// this ForrDefId on a Lejer of the given lease. It returns null when the connection is
        /// closed or nothing matches.
        /// </summary>
        private byte[] GetLatestArchive(SqlConnection connection, int forrDefId, int selskabNr, int ejendomNr, int lejemaalNr)
		{
			if (connection.State != ConnectionState.Open)
			{
				return null;
			}

			using (var cmd = connection.CreateCommand())
			{
				cmd.Parameters.AddWithValue("ForrDefId", forrDefId);
				cmd.Parameters.AddWithValue("SelskabNr", selskabNr);
				cmd.Parameters.AddWithValue("EjendomNr", ejendomNr);
				cmd.Parameters.AddWithValue("LejemaalNr", lejemaalNr);

				cmd.CommandText = $@"
                    SELECT TOP 1 fs.ForrStatArkiv
                    FROM Lejer l (NOLOCK)
                    JOIN ForrStat fs (NOLOCK) ON fs.RecordId = l.LejerID
                    WHERE fs.ForrDefId = @ForrDefId
                      AND fs.ForretningsGang in ( select kodeid from Kode (NOLOCK)
                                                where KodeTabelGruppe = 1
                                                and kodetabel = 'FORRETNINGSGANG')
                      AND l.SelskabNr = @SelskabNr
                      AND l.EjendomNr = @EjendomNr
                      AND l.LejemaalNr = @LejemaalNr
                    ORDER BY fs.ForrStatId DESC;
                ";

				using (var reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
					{
						return null;
					}

					// As in the other archive searches, a NULL ForrStatArkiv makes this cast throw
					// rather than return null.
					return (byte[]) reader["ForrStatArkiv"];
				}
			}
		}



    }
}
