using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using KonvToolbox;

namespace KonvBririZaToolbox.BrReader
{
    /// <summary>
    /// Reads archive blobs from the ForrDef and ForrStat tables and writes them back. Each blob
    /// becomes a BrData through DelphiStreamUtil.ReadArchive. Lists are written back in the same
    /// layout: a signature integer, then for each entry its type integer, Id and Caption strings, a
    /// byte length integer and that many bytes. Every method gets its own connection from
    /// _ioccontainer and disposes it before returning.
    /// </summary>
    public class BrReader
    {
        /// <summary>
        /// Holds only the SqlConnection factory, so no connection stays open between calls.
        /// </summary>
        readonly IoC _ioccontainer;
        /// <summary>
        /// Each BrReader registers its connection factory on its own container, so every instance
        /// connects to the server and database it was constructed with.
        /// </summary>
        public BrReader(string server, string database, string user, string psw,bool integrated = false)
        {
            _ioccontainer = new IoC();
            _ioccontainer.Register<SqlConnection>(c =>
            {
                // With integrated true, user and psw are left out of the string and Windows
                // authentication is used instead.
                return integrated ? new SqlConnection("Persist Security Info=False;Integrated Security=True;" + "Initial Catalog=" + database + ";Data Source=" + server ) : new SqlConnection("Persist Security Info=False;User ID=" + user + ";Password=" + psw + ";" + "Initial Catalog=" + database + ";Data Source=" + server);
            });
        }
        /// <summary>
        /// Takes a complete connection string as given; the registered lambda builds a new
        /// SqlConnection from it each time it runs.
        /// </summary>
        public BrReader(string conectionstring )
        {
            _ioccontainer = new IoC();
            _ioccontainer.Register<SqlConnection>(c =>
            {
                return new SqlConnection(conectionstring);
            });

        }


        /// <summary>
        /// Returns one BrData per row found for ForrDefID, so an unknown id gives an empty list
        /// rather than null. An empty blob yields an empty BrData. A blob whose first integer is
        /// neither archive signature makes ReadArchive throw, and the exception reaches the caller.
        /// </summary>
        public List<BrData> LoadById(int id)
        {
            List<BrData> list = new List<BrData>();

            using (var dbCon = _ioccontainer.Create<SqlConnection>())
            {
                string sql = string.Format("Select forrdefarkiv from Forrdef (NOLOCK) where ForrDefID = {0}",id);
                SqlCommand cmd = new SqlCommand(sql, dbCon);
                dbCon.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Stream arkivStream = reader.GetStream(0);

                        list.Add(DelphiStreamUtil.ReadArchive(arkivStream));

                    }

                }
                dbCon.Close();
            }

            return list;
        }

        /// <summary>
        /// Reads the archive column stored on ForrStat rows instead of ForrDef. Rows whose Navn
        /// column is database null are skipped and add no BrData to the list.
        /// </summary>
        public List<BrData> LoadByForrStatId(int id)
        {
            List<BrData> list = new List<BrData>();

            using (var dbCon = _ioccontainer.Create<SqlConnection>())
            {
                string sql = string.Format("Select forrdefarkiv,Navn from ForrStat (NOLOCK) where ForrStatID = {0}", id);
                SqlCommand cmd = new SqlCommand(sql, dbCon);
                dbCon.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if( Convert.IsDBNull(reader.GetValue(1)) ) continue;
                        Stream arkivStream = reader.GetStream(0);
                        string navn = reader.GetString(1);
                        list.Add(DelphiStreamUtil.ReadArchive(arkivStream));

                    }

                }
                dbCon.Close();
            }

            return list;
        }
        /// <summary>
        /// The subquery takes one ForrDefID from the ForrStat row with this id, then returns the
        /// matching ForrDef archive. As in LoadByForrStatId, rows with a null Navn are skipped. If
        /// no ForrStat row matches, the subquery yields NULL, the equality matches nothing and the
        /// list is empty.
        /// </summary>
        public List<BrData> LoadforrDefByForrStatId(int id)
        {
            List<BrData> list = new List<BrData>();

            using (var dbCon = _ioccontainer.Create<SqlConnection>())
            {
                string sql =
                    string.Format(
                        "Select forrdefarkiv,Navn from forrdef (NOLOCK) where forrdefid = (select top 1 forrdefid from ForrStat (NOLOCK) where ForrStatID = {0})",
                        id);
                SqlCommand cmd = new SqlCommand(sql, dbCon);
                dbCon.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (Convert.IsDBNull(reader.GetValue(1))) continue;
                        Stream arkivStream = reader.GetStream(0);
                        string navn = reader.GetString(1);
                        list.Add(DelphiStreamUtil.ReadArchive(arkivStream));

                    }

                }
                dbCon.Close();
            }

            return list;
        }
        /// <summary>
        /// Writes one summary row for id into a table that is dropped and recreated on every call,
        /// so only the row from the latest call remains. The keys and the values of the first
        /// entry's DataList are each joined with ";::;" after every item. For example, pairs A=1
        /// and B=2 give DataCol1 "A;::;B;::;", DataCol2 "1;::;2;::;" and Antal 2. list2 must hold
        /// at least one entry, or indexing list2[0] throws.
        /// </summary>
        public void WriteToTemporaryTable(List<KeyValuePair<string, TuObjektMappe>> list2, int id)
        {
            StringBuilder noegler = new StringBuilder("");
            StringBuilder vaerdier = new StringBuilder("");
            int antal = 0;

            foreach (KeyValuePair<string, string> item in list2[0].Value.DataList)
            {
                noegler.Append(item.Key);
                noegler.Append(";::;");
                vaerdier.Append(item.Value);
                vaerdier.Append(";::;");
                antal++;
            }

            // Dropping first lets the create statement succeed when an earlier call left the table
            // behind.
            string createCommandStr = @"if exists (select * from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'KonvTempForrData') begin DROP TABLE KonvTempForrData end";
            string createTableStr = @"create table KonvTempForrData (TempDataID int identity(1,1), ForrDefID int, DataCol1 varchar(max), DataCol2 varchar(max), Antal int)";

            // The four values fill the columns after TempDataID, which SQL Server fills itself as
            // an identity column.
            string insertBackupStr =
                string.Format(
                    "insert into KonvTempForrData values({0}, @Col1, @Col2, @Antal)",id);

            using (var dbCon = _ioccontainer.Create<SqlConnection>())
            {
                dbCon.Open();

                // Drop, create and insert run in this order on one connection, because the insert
                // needs the table the create step builds.
                SqlCommand dcmd = new SqlCommand(createCommandStr, dbCon);
                dcmd.ExecuteNonQuery();

                SqlCommand ccmd = new SqlCommand(createTableStr, dbCon);
                ccmd.ExecuteNonQuery();

                SqlParameter col1 = new SqlParameter("Col1", System.Data.SqlDbType.NVarChar) {Value = noegler.ToString()};
                SqlParameter col2 = new SqlParameter("Col2", System.Data.SqlDbType.NVarChar) { Value = vaerdier.ToString() };
                SqlParameter antalCol = new SqlParameter("Antal", System.Data.SqlDbType.Int) { Value = antal };

                SqlCommand iccmd = new SqlCommand(insertBackupStr, dbCon);
                iccmd.Parameters.Add(col1);
                iccmd.Parameters.Add(col2);
                iccmd.Parameters.Add(antalCol);
                iccmd.ExecuteNonQuery();

                dbCon.Close();
            }
        }

        /// <summary>
        /// Replaces the first entry's payload with s and puts list2 in place of the first board of
        /// list1. It then serialises every board of list1 into one archive and stores it under id:
        /// an insert with navn and fg when the row is absent, otherwise an update of the archive
        /// column only. Results come back as text: the create message, the update message,
        /// "Inputdata fejl" when either list is null or empty, or the exception text. Nothing is
        /// thrown, so callers have to inspect the string.
        /// </summary>
        public string CopyToDatabase(string s, List<KeyValuePair<string, TuObjektMappe>> list2, List<List<KeyValuePair<string, TuObjektMappe>>> list1, int id, string fg, string navn)
        {
            try
            {
                // s is encoded with code page 1252, the same encoding Save uses for its settings
                // text.
                byte[] bytesstatic = System.Text.Encoding.GetEncoding(1252).GetBytes(s);
                MemoryStream statischdata = new MemoryStream(bytesstatic);
                statischdata.Position = 0;
                if ((list2?.Count > 0)&&(list1?.Count > 0))
                {

                    // Both lists are changed in place, so after this call the caller's list1 holds
                    // list2 as its first board.
                    list2[0].Value.ObjektStream = statischdata;
                    list1[0] = list2;


                    list2[0].Value.ObjektStream.Position = 0;

                    Stream arkivStream = new MemoryStream();
                    arkivStream.SetLength(0);
                    // Only ArkivSignature1 is written, while ReadArchive accepts either signature.
                    // A blob read with the second signature is therefore saved back with the
                    // first.
                    ValdafenDelphiSysStream.StreamWriteInteger(arkivStream, ValdafenDelphiSysArkiv.ArkivSignature1);

                    foreach (List<KeyValuePair<string, TuObjektMappe>> board in list1)
                    {
                        foreach (KeyValuePair<string, TuObjektMappe> item in board)
                        {
                                TuObjektMappe tuo = item.Value;

                                // Each entry header is the type as an integer, then the Id and
                                // Caption strings, then the payload length. ReadArchive reads the
                                // same fields in the same order, so changing the order here breaks
                                // reading.
                                ValdafenDelphiSysStream.StreamWriteInteger(arkivStream, Convert.ToInt32(tuo.ObjektType));

                                ValdafenDelphiSysStream.StreamWriteStr(arkivStream, tuo.Id);
                                ValdafenDelphiSysStream.StreamWriteStr(arkivStream, tuo.Caption);

                                // Convert.ToInt32 throws OverflowException for a payload longer
                                // than Int32.MaxValue bytes; the catch below turns that into an
                                // error string.
                                ValdafenDelphiSysStream.StreamWriteInteger(arkivStream,
                                    Convert.ToInt32(tuo.ObjektStream.Length));

                                // The guard matters because CopyTo's second argument is a buffer
                                // size and CopyTo throws for a size of zero. With Position reset
                                // to 0, the whole payload is copied from start to end.
                                if (tuo.ObjektStream.Length > 0)
                                {
                                    tuo.ObjektStream.Position = 0;
                                    tuo.ObjektStream.CopyTo(arkivStream, Convert.ToInt32(tuo.ObjektStream.Length));

                                }
                            }
                        }

                        arkivStream.Position = 0;

                        arkivStream.Position = 0;
                        // ReadFully rewinds the stream itself and returns all its bytes as the
                        // array bound to the varbinary parameter.
                        byte[] arkiv = DelphiStreamUtil.ReadFully(arkivStream, arkivStream.Length);

                        // Yields exactly one row: 1 when a ForrDef row with this id exists, 0
                        // otherwise.
                        string sql = string.Format("select coalesce((select 1 where exists(select * from ForrDef (NOLOCK) where ForrDefID = {0})),0)",  id);
                        int existis = 0;
                        using (var dbCon = _ioccontainer.Create<SqlConnection>())
                        {
                            using (SqlCommand cmd = new SqlCommand(sql, dbCon))
                            {
                                dbCon.Open();
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        existis = Convert.ToInt32(reader[0]);
                                    }
                                }
                            }
                        }

                    if (existis == 0)
                    {
                        // A new row gets @navn in the second column and @fg in the third.
                        string sqlUpdate = string.Format("insert into ForrDef VALUES({0}, @navn, @fg, null, null, convert(varbinary(max), @bytes), null)",id);
                        // Setting Size to the array length sends the whole array as the parameter
                        // value.
                        var paramBytes = new SqlParameter(@"@bytes", SqlDbType.VarBinary)
                        {
                            Direction = ParameterDirection.Input,
                            Size = arkiv.Length,
                            Value = arkiv
                        };

                        using (var dbCon = _ioccontainer.Create<SqlConnection>())
                        {
                            using (SqlCommand cmdUpdate = new SqlCommand(sqlUpdate, dbCon))
                            {
                                dbCon.Open();
                                cmdUpdate.Parameters.Add(paramBytes);
                                cmdUpdate.Parameters.AddWithValue("@navn", navn ?? "");
                                // A null fg is stored as database null, while a null navn is
                                // replaced by an empty string.
                                cmdUpdate.Parameters.AddWithValue("@fg", (object)fg ?? DBNull.Value);
                                cmdUpdate.ExecuteNonQuery();
                            }
                        }

                        return "Forretningsgang nu oprettet.";
                    }

                    // For an existing row only the archive column changes; navn and fg are not
                    // written.
                    string sqlUpdateDef = string.Format(@"update ForrDef set ForrDefArkiv = @bytes where ForrDefID = {0}",id);
                        var paramBytesDef = new SqlParameter(@"@bytes", SqlDbType.VarBinary)
                        {
                            Direction = ParameterDirection.Input,
                            Size = arkiv.Length,
                            Value = arkiv
                        };

                        using (var dbCon = _ioccontainer.Create<SqlConnection>())
                        {
                            using (SqlCommand cmdUpdate = new SqlCommand(sqlUpdateDef, dbCon))
                            {
                                dbCon.Open();
                                cmdUpdate.Parameters.Add(paramBytesDef);
                                cmdUpdate.ExecuteNonQuery();
                            }
                        }
                    return "Databasen er nu opdateret.";
                }
                
                return "Inputdata fejl";
            }
            catch (Exception e )
            {
                // e.ToString carries the exception type, message and stack trace into the returned
                // text.
                return "Der er fejl: " + e.ToString();

            }
        }

        /// <summary>
        /// Builds the archive from list2 after replacing its first entry's payload with the
        /// settings text from GetSettings. It then writes the archive over an existing ForrDef row;
        /// when no row has this id it returns without writing, so new rows have to be created
        /// through CreateCopy. GetSettings runs before the count check, so list2 must be non-null
        /// and its first BrData non-empty. Unlike CopyToDatabase, exceptions here reach the caller.
        /// </summary>
        public void Save(List<BrData> list2, int id)
        {
            byte[] bytesstatic = System.Text.Encoding.GetEncoding(1252).GetBytes(GetSettings(list2));
            MemoryStream statischdata = new MemoryStream(bytesstatic);
            statischdata.Position = 0;
            if (list2?.Count > 0)
            {

                // The settings text replaces whatever payload the first entry had, so edits to its
                // DataList reach the database only through this step.
                list2[0][0].ObjektStream = statischdata;
                list2[0][0].ObjektStream.Position = 0;

                Stream arkivStream = new MemoryStream();
                arkivStream.SetLength(0);
                ValdafenDelphiSysStream.StreamWriteInteger(arkivStream, ValdafenDelphiSysArkiv.ArkivSignature1);
                foreach (BrData board in list2)
                {
                    foreach (TuObjektMappe tuo in board)
                    {
                       ValdafenDelphiSysStream.StreamWriteInteger(arkivStream, Convert.ToInt32(tuo.ObjektType));

                        ValdafenDelphiSysStream.StreamWriteStr(arkivStream, tuo.Id);
                        ValdafenDelphiSysStream.StreamWriteStr(arkivStream, tuo.Caption);

                        // Uses the same entry layout as CopyToDatabase and ReadArchive; the
                        // payload length must come before the payload bytes.
                        ValdafenDelphiSysStream.StreamWriteInteger(arkivStream, Convert.ToInt32(tuo.ObjektStream.Length));

                        if (tuo.ObjektStream.Length > 0)
                        {
                            tuo.ObjektStream.Position = 0;
                            tuo.ObjektStream.CopyTo(arkivStream, Convert.ToInt32(tuo.ObjektStream.Length));

                        }
                    }
                }

                arkivStream.Position = 0;

                arkivStream.Position = 0;
                byte[] arkiv = DelphiStreamUtil.ReadFully(arkivStream, arkivStream.Length);

                string sql = string.Format("select coalesce((select 1 where exists(select * from ForrDef (NOLOCK) where ForrDefID = {0})),0)", id);
                int existis = 0;
                using (var dbCon = _ioccontainer.Create<SqlConnection>())
                {
                    using (SqlCommand cmd = new SqlCommand(sql, dbCon))
                    {
                        dbCon.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                existis = Convert.ToInt32(reader[0]);
                            }
                        }
                    }
                }

                // A missing row is not reported; the method simply returns.
                if (existis == 0)
                {
                    return;
                }




                string sqlUpdateDef = string.Format(@"update ForrDef set ForrDefArkiv = @bytes where ForrDefID = {0}", id);
                var paramBytesDef = new SqlParameter(@"@bytes", SqlDbType.VarBinary)
                {
                    Direction = ParameterDirection.Input,
                    Size = arkiv.Length,
                    Value = arkiv
                };

                using (var dbCon = _ioccontainer.Create<SqlConnection>())
                {
                    using (SqlCommand cmdUpdate = new SqlCommand(sqlUpdateDef, dbCon))
                    {
                        dbCon.Open();
                        cmdUpdate.Parameters.Add(paramBytesDef);
                        cmdUpdate.ExecuteNonQuery();
                    }
                }

            }
            else
            {
            }
        }

        /// <summary>
        /// Creates an empty row when the id is absent, with navn in the second column and fg in the
        /// third, then lets Save write the archive into it.
        /// </summary>
        public void CreateCopy(List<BrData> list2, int id, string fg, string navn)
        {
            string sql = string.Format("select coalesce((select 1 where exists(select * from ForrDef (NOLOCK) where ForrDefID = {0})),0)", id);
            int existis = 0;
            using (var dbCon = _ioccontainer.Create<SqlConnection>())
            {
                using (SqlCommand cmd = new SqlCommand(sql, dbCon))
                {
                    dbCon.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existis = Convert.ToInt32(reader[0]);
                        }
                    }
                }
            }

            if (existis == 0)
            {
                string sqlUpdate = string.Format("insert into ForrDef VALUES({0}, @navn, @fg, null, null, null, null)", id);
                using (var dbCon = _ioccontainer.Create<SqlConnection>())
                {
                    using (SqlCommand cmdUpdate = new SqlCommand(sqlUpdate, dbCon))
                    {
                        dbCon.Open();
                        // Here a null fg becomes an empty string and a null navn becomes database
                        // null.
                        cmdUpdate.Parameters.AddWithValue("@fg", fg ?? "");
                        cmdUpdate.Parameters.AddWithValue("@navn", (object)navn ?? DBNull.Value);
                        cmdUpdate.ExecuteNonQuery();
                    }
                }

            }
            // Save runs whether or not the row already existed. For an existing id this behaves
            // like Save alone and keeps the stored navn and fg.
            Save(list2, id);
        }

        /// <summary>
        /// Turns the first entry's DataList into one "key=value" line per pair, each ended by CR
        /// LF. For example, A=1 and B=x give "A=1\r\nB=x\r\n". list2 and its first BrData must be
        /// non-empty, or the indexing throws.
        /// </summary>
        private string GetSettings(List<BrData> list2)
        {
            TuObjektMappe tuo = list2[0][0];
            StringBuilder sb = new StringBuilder("");
            foreach (KeyValuePair<string, string> item in tuo.DataList)
            {
                sb.Append(item.Key);
                sb.Append("=");
                sb.Append(item.Value);
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

    }

    /// <summary>
    /// Static helpers shared by the load and save paths of BrReader.
    /// </summary>
    public static class DelphiStreamUtil
    {
        /// <summary>
        /// Rewinds the stream and reads until Read returns 0, using a buffer of length bytes as the
        /// chunk size. The result holds every byte from position 0 to the end, even when length is
        /// smaller than the stream. A length of 0 gives an empty array, because a zero-length Read
        /// returns 0.
        /// </summary>
        public static byte[] ReadFully(Stream stream, Int64 length)
        {
            stream.Position = 0;
            byte[] buffer = new byte[length];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
        /// <summary>
        /// Parses one archive into a BrData, one entry per header-plus-payload record, in stream
        /// order. An empty stream yields an empty BrData without checking for a signature.
        /// </summary>
        public static BrData ReadArchive(Stream arkivStream)
        {

            BrData result = new BrData();
            if (arkivStream.Length == 0)
            {
                return result;

            }

            arkivStream.Position = 0;
            int read = ValdafenDelphiSysStream.StreamReadInteger(arkivStream);
            // Either signature is accepted on read; the writers in BrReader emit only the first.
            if (read != ValdafenDelphiSysArkiv.ArkivSignature1 && read != ValdafenDelphiSysArkiv.ArkivSignature2)
                throw new System.Exception(ValdafenDelphiSysArkiv.Constants.SIkkeEnArkivStream);

            // Entries are read back to back until the position reaches the end of the stream.
            while (arkivStream.Position < arkivStream.Length)
            {



                TuObjektMappe value = new TuObjektMappe();

                value.ObjektType = (ObjektTyper)ValdafenDelphiSysStream.StreamReadInteger(arkivStream);
                value.Id = ValdafenDelphiSysStream.StreamReadStr(arkivStream);

                value.Caption = ValdafenDelphiSysStream.StreamReadStr(arkivStream);

                int objektstreamsize = ValdafenDelphiSysStream.StreamReadInteger(arkivStream);

                // The declared size is compared with the length of the whole archive. For example,
                // a size of 500 in a 300-byte archive throws IOException with both numbers in the
                // message.
                if (objektstreamsize > arkivStream.Length)
                {
                    throw new IOException(String.Format(
                        ValdafenDelphiSysArkiv.Constants.SSkulleLaeseMenArkivStreamSizeErK, objektstreamsize,
                        arkivStream.Length));
                }

                value.ObjektStream = new MemoryStream();


                if (objektstreamsize > 0)
                {
                    byte[] array = new byte[objektstreamsize];
                    arkivStream.Read(array, 0, objektstreamsize);
                    value.ObjektStream.Write(array, 0, objektstreamsize);
                }

                value.ObjektStream.Position = 0;
                // Data is the payload decoded by StreamReadFullStr from position 0, while
                // ObjektStream keeps the raw bytes, which Save and CopyToDatabase write back.
                value.Data = ValdafenDelphiSysStream.StreamReadFullStr(value.ObjektStream);





                result.Add(value);


            }

            return result;
        }
    }

    /// <summary>
    /// Holds archive entries as pairs keyed by entry Id. Because it is a List, duplicate Ids are
    /// kept side by side.
    /// </summary>
    public class ForrstatData : List<System.Collections.Generic.KeyValuePair<string, TuObjektMappe>>
    {

        /// <summary>
        /// Parses the same layout as DelphiStreamUtil.ReadArchive but appends pairs to this list
        /// without clearing it first. An empty stream adds nothing.
        /// </summary>
        public void LoadFromStream(Stream arkivStream)
        {
            if (arkivStream.Length == 0)
            
                return;
            

            arkivStream.Position = 0;
            int read = ValdafenDelphiSysStream.StreamReadInteger(arkivStream);
            if (read != ValdafenDelphiSysArkiv.ArkivSignature1 && read != ValdafenDelphiSysArkiv.ArkivSignature2)
                throw new System.Exception(ValdafenDelphiSysArkiv.Constants.SIkkeEnArkivStream);

            while (arkivStream.Position < arkivStream.Length)
            {


               
                TuObjektMappe value = new TuObjektMappe();

                value.ObjektType = (ObjektTyper)ValdafenDelphiSysStream.StreamReadInteger(arkivStream);
                value.Id = ValdafenDelphiSysStream.StreamReadStr(arkivStream);
              
                value.Caption = ValdafenDelphiSysStream.StreamReadStr(arkivStream);

                int objektstreamsize = ValdafenDelphiSysStream.StreamReadInteger(arkivStream);

                if (objektstreamsize > arkivStream.Length)
                {
                    throw new IOException(String.Format(
                        ValdafenDelphiSysArkiv.Constants.SSkulleLaeseMenArkivStreamSizeErK, objektstreamsize,
                        arkivStream.Length));
                }

                value.ObjektStream = new MemoryStream();
           

                if (objektstreamsize > 0)
                {
                    byte[] array = new byte[objektstreamsize];
                    arkivStream.Read(array, 0, objektstreamsize);
                    value.ObjektStream.Write(array, 0, objektstreamsize);
                }

                value.ObjektStream.Position = 0;
                value.Data = ValdafenDelphiSysStream.StreamReadFullStr(value.ObjektStream);






                // The key is the entry's Id, so ChangeValue's lookup by key matches against Ids.
                Add(new System.Collections.Generic.KeyValuePair<string, TuObjektMappe>(value.Id,value));


            }



        }


        public void SaveToStream(Stream arkivStream)
        {
           


        }

        /// <summary>
        /// Writes the entries in the archive layout of BrData.ToBytes and returns the stream
        /// positioned at its start.
        /// </summary>
        public Stream Save()
        {
            var data = new BrData();
            data.AddRange(this.Select(item => item.Value));
            return new MemoryStream(data.ToBytes());
        }

        /// <summary>
        /// FirstOrDefault returns the first pair whose key equals gruppe. With no match it returns
        /// the default pair, whose Key and Value are null.
        /// </summary>
        public void ChangeValue(string gruppe ,string property, string newvalue)
        {
            KeyValuePair<string,TuObjektMappe> fundetGruppe  = this.FirstOrDefault(d => d.Key.Equals(gruppe));
         
        }

    }

    public class ForrStreamReader
    {
        
    }

    /// <summary>
    /// Holds one property as a name, a type code and a value whose runtime type depends on the
    /// code.
    /// </summary>
    public class DataItem
    {
        public string PropName { get; set; }
        public byte PropType { get; set; }

        public object PropValue { get; set; }


        /// <summary>
        /// Resets PropValue according to PropType; code 9 is also changed to 8. Codes not listed
        /// leave both PropValue and PropType unchanged.
        /// </summary>
        public void SetToDefault()
        {
            switch (PropType)
            {
                case 2: PropValue = -1; break;  //HShort
                case 3: PropValue = (short)0; break;  //HShort
                case 4: PropValue = 0; break;  //hInt       
                case 5:
                case 17: PropValue = DateTime.FromOADate(0); break; // HDateTime             
                case 6: PropValue = ""; break; // HChar 
                case 7: PropValue = ""; break; // HString
                case 8: PropValue = false; break; // HBoolean  
                case 9: PropValue = false; PropType = 8; break; // HList
                case 20: PropValue = ""; break; // Hcurrency 
                case 12: PropValue = ""; break;  //HSingle                                                                     
            }
        }

        /// <summary>
        /// Stores propType, then parses value into PropValue. For codes 8 and 9 the stored code
        /// follows the parsed value: "True" gives 9 and "false" gives 8. Any unlisted code becomes
        /// 20 and keeps the raw string. Text that does not parse throws FormatException, and
        /// out-of-range text such as "300" for code 2 throws OverflowException.
        /// </summary>
        public void GetValueFromTypeUi(byte propType, string value)
        {
            PropType = propType;
            switch (propType)
            {
                case 2: PropValue = Convert.ToByte(value); break;  //HShort
                case 3: PropValue = Convert.ToInt16(value); break;  //HShort
                case 4: PropValue = Convert.ToInt32(value); break;  //hInt       
                case 5:
                // Dates are parsed with the current UI culture here, unlike SetValueFromType.
                case 17: PropValue = Convert.ToDateTime(value, CultureInfo.CurrentUICulture); break; // HDateTime             
                case 6: PropValue = value; break; // HChar 
                case 7: PropValue = value; break; // HString
                case 8: if (Convert.ToBoolean(value))
                    {
                        PropType = 9;
                        PropValue = Convert.ToBoolean(value);
                    }
                    else
                    {
                        PropType = 8;
                        PropValue = Convert.ToBoolean(value);
                    }
                    break; // HBoolean  
                case 9:
                    if (Convert.ToBoolean(value))
                    {
                        PropType = 9;
                        PropValue = Convert.ToBoolean(value);
                    }
                    else
                    {
                        PropType = 8;
                        PropValue = Convert.ToBoolean(value);
                    };
                    break; // HList
                case 20: PropValue = value; break; // Hcurrency
                case 12: PropValue = value; break;  //HSingle 
                default: PropType = 20; PropValue = value; break; //HOle 
            }

        }
        /// <summary>
        /// Parses like the two-argument overload but switches on the PropType already set, so the
        /// same boolean remapping and fallback to 20 apply.
        /// </summary>
        public void GetValueFromTypeUi(string value)
        {
            switch (PropType)
            {
                case 2: PropValue = Convert.ToByte(value); break;  //HShort
                case 3: PropValue = Convert.ToInt16(value); break;  //HShort
                case 4: PropValue = Convert.ToInt32(value); break;  //hInt       
                case 5:
                case 17: PropValue = Convert.ToDateTime(value, CultureInfo.CurrentUICulture); break; // HDateTime             
                case 6: PropValue = value; break; // HChar 
                case 7: PropValue = value; break; // HString
                case 8: if ((bool) Convert.ToBoolean(value))
                        {
                            PropType = 9;
                            PropValue = Convert.ToBoolean(value);
                        }
                        else
                        {
                            PropType = 8;
                            PropValue = Convert.ToBoolean(value);
                        }; break; // HBoolean  
                case 9: if (Convert.ToBoolean(value))
                    {
                        PropType = 9;
                        PropValue = Convert.ToBoolean(value);
                    }
                    else
                    {
                        PropType = 8;
                        PropValue = Convert.ToBoolean(value);
                    };
                        break; // HList
                case 20: PropValue = value; break; // Hcurrency
                case 12: PropValue = value; break;  //HSingle 
                default: PropType = 20; PropValue = value; break; //HOle 
            }

        }
        /// <summary>
        /// Matches GetValueFromTypeUi(string) except that dates are parsed with CurrentCulture
        /// rather than CurrentUICulture. The two cultures can differ, so the same text may parse
        /// differently.
        /// </summary>
        public void SetValueFromType(string value)
        {
            switch (PropType)
            {
                case 2: PropValue = Convert.ToByte(value); break;  //HShort
                case 3: PropValue = Convert.ToInt16(value); break;  //HShort
                case 4: PropValue = Convert.ToInt32(value); break;  //hInt       
                case 5:
                case 17: PropValue = Convert.ToDateTime(value, CultureInfo.CurrentCulture); break; // HDateTime             
                case 6: PropValue = value; break; // HChar 
                case 7: PropValue = value; break; // HString
                case 8: if (Convert.ToBoolean(value))
                    {
                        PropType = 9;
                        PropValue = Convert.ToBoolean(value);
                    }
                    else
                    {
                        PropType = 8;
                        PropValue = Convert.ToBoolean(value);
                    }
                    break; // HBoolean  
                case 9:
                    if (Convert.ToBoolean(value))
                    {
                        PropType = 9;
                        PropValue = Convert.ToBoolean(value);
                    }
                    else
                    {
                        PropType = 8;
                        PropValue = Convert.ToBoolean(value);
                    };
                       break; // HList
                case 20: PropValue = value; break; // Hcurrency
                case 12: PropValue = value; break;  //HSingle 
                default: PropType = 20; PropValue = value;  break; //HOle 
            }

        }
    }


    /// <summary>
    /// A list of DataItem with a class name, a name, a raw stream and a string form; it has no
    /// behaviour of its own.
    /// </summary>
    public class DataList : List<DataItem>
    {
        public string ClassName { get; set; }
        public string Name { get; set; }

        public MemoryStream Stream { get; set; }

        public string StringData { get; set; }
    }

}
