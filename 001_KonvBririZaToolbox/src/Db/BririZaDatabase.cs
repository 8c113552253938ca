/*
 * Builds SQL Server connection strings in an ADO.NET form and an OLE DB form with a Provider
 * entry, either from a named registry profile under HKEY_CURRENT_USER or from explicit values, and
 * hands out one lazily created SqlConnection through DbConnection. ValidateModuleInfo opens that
 * connection and creates the fn_DoReadBytes function. FindServiceDetaljer then parses a binary
 * parameter blob into Debitor and ServiceNr, and ValidateModuleInfo compares their encrypted form
 * with the given string, drops the function and closes. The static helpers run SQL on a passed
 * connection: with openclose true they open and close it, and with false the caller must have it
 * open and it stays open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Win32;
using ModuleHandling;

namespace KonvBririZaToolbox.Db
{
	[Serializable]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class BririZaDatabase
	{
		public string Connectionstring { get; set; }
		public string DelphiConnectionString { get; set; }

		/// <summary>
		/// GetDataTable, UpdateDB and ValidateModuleInfo call Open on this connection themselves,
		/// so it must be closed when they are called.
		/// </summary>
		private SqlConnection _dbConnection = null;

		/// <summary>
		/// Placeholders are {0} server, {1} database, {2} user and {3} password; the integrated
		/// forms use only {0} and {1}.
		/// </summary>
		private const string ConnectionstringUserPassword =
		 "Persist Security Info=False;User ID={2};Password={3};" +
										"Initial Catalog={1};" +
										"Data Source={0}";

		private const string ConnectionstringIntegrated =
		 "Persist Security Info=False;Integrated Security=true;" +
										"Initial Catalog={1};" +
										"Data Source={0}";

		/// <summary>
		/// The OLE DB forms add Provider=SQLOLEDB.1 and write integrated login as SSPI instead of
		/// true.
		/// </summary>
		private const string DelphiConnectionstringUserPassword =
			"Provider=SQLOLEDB.1;Persist Security Info=False;User ID={2};Password={3};" +
												"Initial Catalog={1};" +
												"Data Source={0}";

		private const string DelphiConnectionstringIntegrated =
			"Provider=SQLOLEDB.1;Persist Security Info=False;Integrated Security=SSPI;" +
												"Initial Catalog={1};" +
												"Data Source={0}";

		private const string CreateProcedure = @" 
Create function dbo.fn_DoReadBytes(@input varbinary(MAX), @startindex int, @length int)
RETURNS varbinary(MAX)
as 
Begin

	DECLARE @cnt INT = @startindex
	DECLARE @stopindex INT = @startindex+@length
	declare @integer varbinary(MAX);

	set @integer = substring(@input, @cnt,1)
	set @cnt = @cnt +1

	WHILE @cnt < @stopindex
	BEGIN
	  set @integer =  substring(@input, @cnt,1) + @integer
	  set @cnt = @cnt +1
	END
	return @integer
END
";

		private const string DropProcedure = @" if exists (select * from sys.sysobjects where name = 'fn_DoReadBytes') drop function dbo.fn_DoReadBytes";

		private const string Sql =
			@"	
declare  @iptr varbinary(MAX)
	declare  @index int = 1
	declare  @signature int
	declare  @objektType int
	declare  @integerlength int
	declare  @readlength int
	declare  @string varchar(max)

	select @iptr = convert(varbinary(MAX),  Paramdata)

	from sysparam (NOLOCK)
	where ParamNr = 5

	set @integerlength = 4
	select @signature = Convert(int , dbo.fn_DoReadBytes(@iptr, @index,  @integerlength))
	set @index = @index+@integerlength

	select @objektType = Convert(int ,dbo.fn_DoReadBytes(@iptr, @index,  @integerlength))
	set @index = @index+@integerlength

	
	select @readlength = Convert(int ,dbo.fn_DoReadBytes(@iptr, @index,  @integerlength))
	set @index = @index+@integerlength
	select @string = Cast(substring(@iptr, @index, @readlength) as Varchar(MAX))
	set @index = @index+@readlength
	
	select @readlength = Convert(int ,dbo.fn_DoReadBytes(@iptr, @index,  @integerlength))
	set @index = @index+@integerlength

	select  @string = Cast(substring(@iptr, @index, @readlength) as Varchar(MAX))
	set @index = @index+@readlength
	--select @string as Caption

	select @readlength = Convert(int ,dbo.fn_DoReadBytes(@iptr, @index,  @integerlength))
	set @index = @index+@integerlength

	select  @string = REPLACE(CAST(substring(@iptr, @index, @readlength) as varchar(max)) COLLATE SQL_Danish_Pref_CP1_CI_AS, CHAR(0), '')

	declare @debitor as VarChar(20)
	select @debitor = substring(@string, 2,CHARINDEX (char(0x0D)+char(0x0A),@string) -2)

	declare @RestStr varchar(MAX)

	select @RestStr = substring(@string, CHARINDEX ('Caption=Servicenr.',@string), 50)
	select @RestStr = substring(@RestStr, CHARINDEX ('System'+char(0x0D)+char(0x0A),@RestStr)+9, 6)
  select @RestStr = SUBSTRING(@RestStr, PATINDEX('%[0-9]%', @RestStr), PATINDEX('%[0-9][^0-9]%', @RestStr + 't') - PATINDEX('%[0-9]%', @RestStr) + 1)

	select @debitor Debitor, @RestStr ServiceNr";

		private const string ProductKey = "42001";

		private const string Notassigned = "<na>";

		private const string SqlfindBoligKaldInfo = @"
Create PROCEDURE [dbo].[sp_FindBoligKaldInfo]
    @email     varchar(255),
    @tlf       VARCHAR(255)
AS
BEGIN
    declare @recordid integer
	declare @tabelnavn varchar(40)
	declare @adrInfo  varchar(MAX)

	select top 1 @recordid = f.Recordid, @tabelnavn = f.Tabelnavn, @adrInfo =  (select kodetekst from kode (NOLOCK) where kodeid = f.Funktion) + ': '+ char(13) + char(10) ++   coalesce(a.Navn1,'') + ' ' +  coalesce(a.Navn2,'') 
	from adresse a (NOLOCK)
	   join adrfunk f (NOLOCK) on (a.AdresseIdent = f.AdresseIdent)
	where 1=1
	and (coalesce(email,'dummy') = @email
	or coalesce(TelefonPrivat,'dummy') like @tlf
	or coalesce(TelefonDirekte,'dummy') like @tlf
	or coalesce(TelefonArbejde,'dummy') like @tlf
	or coalesce(TelefonMobil,'dummy') like @tlf
	or coalesce(TelefonInternHemmelig,'dummy') like @tlf	)
	and coalesce(f.FraDato,GetDate()) <= GETDATE()
	and coalesce(f.TilDato,GetDate()) >= GETDATE()
	and coalesce(a.FraDato,GetDate()) <= GETDATE()
	and coalesce(a.TilDato,GetDate()) >= GETDATE()
	order by case tabelnavn when 'LEJER' then 1 when 'ANSOGER' then 2 else 3 end

	if (@tabelnavn = 'LEJER')
	begin
		select top 1 'Lejer' as Tabel, (cast(l.SelskabNr as varchar(40)) + '-' + cast(l.EjendomNr as varchar(40)) + '-' + cast(l.LejemaalNr as varchar(40)) + '-' + cast(l.LejerNr as varchar(40))) as Nogle,
			@adrInfo+ char(13) + char(10) 
			  + coalesce(m.Adresse1,'') + ' ' +  coalesce(m.Adresse2,'') + char(13) + char(10) 
			  + coalesce(e.EjendomNavn,'')

			  as Info

		from  lejer l (NOLOCK) 
		   left join lejemaal m (NOLOCK) on (l.SelskabNr = m.SelskabNr and l.EjendomNr = m.EjendomNr and l.LejemaalNr = m.LejemaalNr)
		   left join ejendom e (NOLOCK) on (l.SelskabNr = e.SelskabNr and l.EjendomNr = e.EjendomNr)
		where 1=1
		and  @recordid = l.lejerid
	end
	else

	if (@tabelnavn = 'ANSOGER')
	begin
       select 'Ansoger' as Tabel,  (cast(l.AnsogerSelskabNr as varchar(40)) + '-' + cast(l.AnsogerNr as varchar(40)) ) as Nogle,
     	  @adrInfo + char(13) + char(10) +
		   coalesce(s.AnsogerSelskabNavn,'')
		  as Info
		from  Ansoger l (NOLOCK) 
	   left join AnsogSel s (NOLOCK) on (l.AnsogerSelskabNr = s.AnsogerSelskabNr)
		where 1=1
		and  @recordid = l.AnsogerID	
	end
	else
	begin
	  if (@tabelnavn is not null)
	     select @tabelnavn as Tabel,  null as Nogle, @adrInfo as Info
	end
END";

		/// <summary>
		/// Replaces DelphiConnectionString and returns it; Connectionstring and any existing
		/// connection are left unchanged.
		/// </summary>
		public string MakeDelphiconnectionString(string connectionString)
		{
			DelphiConnectionString = ConvertDelphiconnectionString(connectionString);
			return DelphiConnectionString;
		}

		/// <summary>
		/// Keeps parts that start exactly with a key name (case-sensitive, no leading space) and
		/// takes the text between the first and second '='; absent keys stay empty. Integrated
		/// Security counts only when its value is "true" in any case, so "SSPI" gives the
		/// user/password form. Example: "Data Source=srv;Initial Catalog=db;Integrated
		/// Security=True" gives the integrated OLE DB string with srv and db.
		/// </summary>
		public static string ConvertDelphiconnectionString(string connectionString)
		{
			var parts = connectionString.Split(';');
			var dataSource = string.Empty;
			var catalog = string.Empty;
			var userId = string.Empty;
			var password = string.Empty;
			var integrated = false;

			foreach (var part in parts)
			{
				if (part.StartsWith("Initial Catalog"))
					catalog = part.Split('=')[1];
				if (part.StartsWith("Integrated Security"))
					integrated = part.Split('=')[1].ToLower().Equals("true");
				if (part.StartsWith("Data Source"))
					dataSource = part.Split('=')[1];
				if (part.StartsWith("User ID"))
					userId = part.Split('=')[1];
				if (part.StartsWith("Password"))
					password = part.Split('=')[1];
			}

			if (integrated)
				return string.Format(DelphiConnectionstringIntegrated, dataSource, catalog);

			return string.Format(DelphiConnectionstringUserPassword, dataSource, catalog, userId, password);
		}

		/// <summary>
		/// With false nothing is loaded and both connection strings stay null, so Connectionstring
		/// must be set before DbConnection is first read.
		/// </summary>
		public BririZaDatabase(bool useDefaultDrift)
		{
		  if (useDefaultDrift)
		    LoadDbId("Drift");
		}
		public BririZaDatabase()
		{
		  LoadDbId("Drift");
		}

		public BririZaDatabase(string dbid)
		{
		  LoadDbId(dbid);
		}

		public string Server { get; set; }
		public string Database { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		public bool Integrated { get; set; }

		/// <summary>
		/// Uses the same formats as LoadDbId; with isIntegrated true the user name and password are
		/// stored but left out of both strings.
		/// </summary>
		public BririZaDatabase(string server, string database, string username, string password,
		                         bool isIntegrated)
		{
			Server = server;
		  Database = database;
		  UserName = username;
		  Password = password;
		  Integrated = isIntegrated;

			if (isIntegrated)
			{
  		  DelphiConnectionString = string.Format(DelphiConnectionstringIntegrated, server, database);
			  Connectionstring = string.Format(ConnectionstringIntegrated, server, database);
			}
			else
			{  
				DelphiConnectionString = string.Format(DelphiConnectionstringUserPassword, server, database, username, password);
				Connectionstring = string.Format(ConnectionstringUserPassword, server, database, username, password);
			}
		}

		/// <summary>
		/// Throws when the profile's key is missing. A missing or empty DBSERVER still counts as
		/// existing, because ReadString returns "" when the key exists but the value does not.
		/// </summary>
		private void LoadDbId(string dbid)
		{
			if (!KeyExists(dbid))
			  throw new Exception("DbId '" + dbid + "' findes ikke, prøv at starte BririZa med en anden DbId");

			var server = ReadString(dbid, "DBSERVER");
			var database = ReadString(dbid, "DBNAME");
			var username = ReadString(dbid, "DBUSERID");
			var password = ReadDecryptString(dbid, "DBPASSWORD");

			Server = server;
			Database = database;
		  UserName = username;
		  Password = password;

			// Integrated only when INTEGRATED_SECURITY is "sspi" in any case; otherwise the
			// user/password forms are built even if DBUSERID or DBPASSWORD is empty.
			if (IsIntegrated(dbid))
			{
			  Integrated = true;
  		  DelphiConnectionString = string.Format(DelphiConnectionstringIntegrated, server, database);
			  Connectionstring = string.Format(ConnectionstringIntegrated, server, database);
			}
			else
			{
	 		  DelphiConnectionString = string.Format(DelphiConnectionstringUserPassword, server, database, username, password);
			  Connectionstring = string.Format(ConnectionstringUserPassword, server, database, username, password);
			}
		}

		/// <summary>
		/// Lists profile subkeys that have a non-empty DBUSERID value, so a profile without one is
		/// not listed; a missing parent key gives an empty list.
		/// </summary>
		public static List<string> LoadDbIds()
		{
			List<string> result = new List<string>();
			var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Valdafen System Design");

			var subKeysNames = key?.GetSubKeyNames();

			if (subKeysNames != null)
				foreach (var keyname in subKeysNames)
				{
					using (var dbKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Valdafen System Design\" + keyname))
  					{
						  var dbUserid = dbKey?.GetValue("DBUSERID")?.ToString();

						  if (!string.IsNullOrEmpty(dbUserid))
						  {
						    result.Add(keyname);
						  }
					}
				}

			return result;
		}

		private static bool KeyExists(string dbid)
		{
		  return Registry.CurrentUser.OpenSubKey(@"Software\Valdafen System Design\" + dbid) != null;
		}

		private static bool IsIntegrated(string dbid)
		{
		  var integratedSecurity = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valdafen System Design\" + dbid, "INTEGRATED_SECURITY", "");
		  if (string.IsNullOrEmpty(integratedSecurity))
		    return false;

		  return integratedSecurity.ToLower().Equals("sspi");
		}

		private static string ReadString(string dbid, string key)
		{
		  return (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valdafen System Design\" + dbid, key, "");
		}

		 /// <summary>
		 /// Treats the value as unpadded Base64: it appends '=' until the length is a multiple of 4
		 /// (a 6-character value gets two) and decodes the bytes as Windows code page 1252. Invalid
		 /// Base64, including a length with remainder 1, throws FormatException out of LoadDbId.
		 /// </summary>
		 private static string ReadDecryptString(string dbid, string key)
		{
		  var encryptString = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valdafen System Design\" + dbid, key, "");
			if (string.IsNullOrWhiteSpace(encryptString))
				return string.Empty;

    		var encoding = Encoding.GetEncoding(1252);
		    var decoder = encoding.GetDecoder();

		    var encodedString = encryptString;

		    while (encodedString.Length % 4 != 0)
		    {
			    encodedString += "=";
		    }

		    var bytes = Convert.FromBase64String(encodedString);

		    var numChars = decoder.GetCharCount(bytes, 0, bytes.Length);

		    var chars = new char[numChars];

		    decoder.GetChars(bytes, 0, bytes.Length, chars, 0);

		    return new string(chars);
		}
		/// <summary>
		/// Open is called directly, so the shared connection must be closed on entry. Any error
		/// from creating the function is ignored, for instance when it already exists;
		/// FindServiceDetaljer then finds the connection open and leaves it open. The result is
		/// false when the query returns no row, otherwise the ordinal comparison of
		/// KeyValidator.EnCryptString's output with encrypted.
		/// </summary>
		public bool ValidateModuleInfo(string encrypted)
		{
			var result = false;

			DbConnection.Open();
			
			try
			{
		      try
		      {
		        SqlCommand cmdDrce = new SqlCommand(CreateProcedure, DbConnection);
		        cmdDrce.ExecuteNonQuery();
			    } 
			    catch
			    {
			
			    }

			    ServiceDetaljer serviceDetaljer = FindServiceDetaljer();

				  if (serviceDetaljer != null)
				  {
				    var encrpytstr = KeyValidator.EnCryptString(serviceDetaljer.Debitor, serviceDetaljer.ServiceNr, ProductKey);

				    result = encrpytstr.Equals(encrypted);

				  }

		      SqlCommand cmdDrop = new SqlCommand(DropProcedure, DbConnection);

		      cmdDrop.ExecuteNonQuery();

		      return result;
			}
			finally
			{
			  DbConnection.Close();
			}
		}

		public ServiceDetaljer FindServiceDetaljer(bool validatesp = false)
		{
		  // Remembers whether this call opened the connection, so it closes it in finally only
		  // then, and a caller such as ValidateModuleInfo keeps its connection open.
		  var isClosed = (DbConnection.State != ConnectionState.Open);

		  if (DbConnection.State != ConnectionState.Open)
			  DbConnection.Open();
		  try
		  {

			// Without validatesp the query relies on fn_DoReadBytes already existing, as it does
			// inside ValidateModuleInfo.
			if (validatesp)
			{
		      try
		      {
		        SqlCommand cmdDrce = new SqlCommand(CreateProcedure, DbConnection);
		        cmdDrce.ExecuteNonQuery();
			    } 
			    catch
			    {
			
			    }
			}

		      SqlCommand cmdDri = new SqlCommand(Sql, DbConnection);

		      using (SqlDataReader sqlreader = cmdDri.ExecuteReader())
		      {
		        // Only the first row is used and null is returned when there is none; a NULL
		        // column becomes "" through DBNull.ToString.
		        if (sqlreader.Read())
		        {
		          return new ServiceDetaljer()
                              {
                                Debitor = sqlreader["Debitor"].ToString(),
                                ServiceNr = sqlreader["ServiceNr"].ToString()
                              };
				}
			  }
			  
			if (validatesp)
			{     
		      SqlCommand cmdDrop = new SqlCommand(DropProcedure, DbConnection);
		      cmdDrop.ExecuteNonQuery();
			}
			
		  }
		  finally
		  {
		    if (isClosed)
		      DbConnection.Close();
		  }

		  return null;
		}

				
		/// <summary>
		/// Needs DbConnection to be open already; any error, such as the procedure already
		/// existing, gives false.
		/// </summary>
		private bool CreateStoredProcedure()
		{
			try
			{
		      SqlCommand cmdDrci = new SqlCommand(SqlfindBoligKaldInfo, DbConnection);
		      cmdDrci.ExecuteNonQuery();
				return true;

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// DBNull and any failed conversion, such as "abc", give null, while a plain null gives 0
		/// as Convert.ToInt32 does.
		/// </summary>
		public static int? GetIntValue(object value)
		{
			try
			{
			  return Convert.IsDBNull(value) ? (int?)null : Convert.ToInt32(value);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Strings are parsed with en-US rules, so "1,234.5" becomes 1234.5 on any machine culture;
		/// unlike GetIntValue, a failed conversion throws.
		/// </summary>
		public static decimal? GetDecimalValue(object value)
        {
			var ci = new CultureInfo("en-US");

			return Convert.IsDBNull(value) ? (decimal?) null : Convert.ToDecimal(value, ci);
		}
		
		public static DateTime? GetDatetimeValue(object value)
		{
			return Convert.IsDBNull(value) ? (DateTime?)null : Convert.ToDateTime(value);
		}
		
		/// <summary>
		/// The host stores such dates as a day number, read as an OLE Automation date like the
		/// archive dates (45366 is 15-03-2024).
		/// </summary>
		public static DateTime? GetDatetimeValueFromInt(object value)
		{		
			return Convert.IsDBNull(value) ? (DateTime?)null : DateTime.FromOADate(Convert.ToInt32(value));
		}
		
		/// <summary>
		/// DBNull or any failed Convert.ChangeType gives defaultValue: GetValue("12", 0) is 12 and
		/// GetValue("x", 5) is 5.
		/// </summary>
		public static T GetValue<T>(object value, T defaultValue)
		{
			try
			{
				if (Convert.IsDBNull(value))
				return defaultValue;

				return (T)Convert.ChangeType(value, typeof(T));	
			}
			catch
			{
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Falls back to default(T) in the same cases, so GetValue&lt;int&gt;("x") is 0 and
		/// GetValue&lt;string&gt;(DBNull.Value) is null.
		/// </summary>
		public static T GetValue<T>(object value)
		{
			try
			{
				if (Convert.IsDBNull(value))
				return default(T);
				
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch
			{
				return default(T);
			}
		}

		/// <summary>
		/// Built once from Connectionstring on first read; setting Connectionstring afterwards does
		/// not change this connection.
		/// </summary>
		public SqlConnection DbConnection
		{
		  get
		  { 
				if (_dbConnection == null)
				  _dbConnection = new SqlConnection(Connectionstring);

				return _dbConnection;
		  }
		}

		/// <summary>
		/// Returns the first column of the first row converted to T, for example an int from a
		/// count(*) query. It gives default(T) when there are no rows or the conversion fails,
		/// while errors from running the SQL propagate.
		/// </summary>
		public static T DoSql<T>(SqlConnection connection, string sql, bool openclose)
		{
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = query.ExecuteReader())
					{
						if (reader.Read())
						{
							try
							{
								return (T) Convert.ChangeType(reader[0], typeof(T));							
							}
							catch
							{

							} 
						}
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return default(T);
		}
		
		/// <summary>
		/// Errors propagate; with openclose true the connection is still closed in finally.
		/// </summary>
		public static void DoExecute(SqlConnection connection, string sql, bool openclose)
		{
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;				
				if (openclose)
					connection.Open();				
				
				try
				{
					query.ExecuteNonQuery();										
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
		}
		
		/// <summary>
		/// The sql is wrapped as "select 1 where exists (...)", so it must be a query valid inside
		/// EXISTS; the result is true exactly when the wrapper returns a row.
		/// </summary>
		public static bool Exists(SqlConnection connection, string sql, bool openclose)
		{
			using (var query = connection.CreateCommand())
            {
				query.CommandText = "select 1 where exists (" + sql + ")";
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = query.ExecuteReader())
					{
						if (reader.Read())
						{
							try
							{
								return true;							
							}
							catch
							{

							} 
						}
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return false;
		}

    /// <summary>
    /// Calls readerfunction once per row and skips a row whose mapping throws, so the list can be
    /// shorter than the result set; no rows give an empty list.
    /// </summary>
    public static List<T> GetData<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> readerfunction, bool openclose = true)
		{
			var result = new List<T>();
			
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = query.ExecuteReader())
					{
	              while (reader.Read())
	              {
               		try
					        {
							  result.Add(readerfunction.Invoke(reader));

							  
                        }
					    catch
					    {
        
					    }
	              }
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return result;
		}

    public static List<T> GetData<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> readerfunction, bool openclose, int timeout)
		{
			var result = new List<T>();
			
			using (var query = connection.CreateCommand())
            {
				query.CommandTimeout = timeout;
				query.CommandText = sql;
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = query.ExecuteReader())
					{
	              while (reader.Read())
	              {
               		try
					        {
							  result.Add(readerfunction.Invoke(reader));							  
                        }
					    catch 
					    {
        
					    }
	              }
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return result;
		}

		/// <summary>
		/// The reader is opened asynchronously, but Open and the row-by-row Read run synchronously.
		/// </summary>
		public static async Task<List<T>> GetDataAsync<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> readerfunction, bool openclose, int timeout)
		{
			var result = new List<T>();
			
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;
				query.CommandTimeout = timeout;
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = await query.ExecuteReaderAsync())
					{
	              while (reader.Read())
	              {
               		try
					        {
							  result.Add(readerfunction.Invoke(reader));							  
                        }
					    catch 
					    {
        
					    }
	              }
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return result;
		}
		/// <summary>
		/// No timeout is set here, so the SqlCommand default of 30 seconds applies.
		/// </summary>
		public static async Task<List<T>> GetDataAsync<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> readerfunction, bool openclose)
		{
			var result = new List<T>();
			
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;
				
				if (openclose)
					connection.Open();
				
				try
				{
					using (var reader = await query.ExecuteReaderAsync())
					{
	              while (reader.Read())
	              {
               		try
					        {
							  result.Add(readerfunction.Invoke(reader));							  
                        }
					    catch 
					    {
        
					    }
	              }
					}	
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
			}
			
			return result;
		}
		
    /// <summary>
    /// The same as GetData and GetDataAsync on a connection of their own, opened and closed here.
    /// </summary>
    public static List<T> GetData<T>(string connectionString, string sql, Func<SqlDataReader, T> readerfunction)
		{
			using (var connection = new SqlConnection(connectionString))
				return GetData(connection, sql, readerfunction, true);
		}

		public static async Task<List<T>> GetDataAsync<T>(string connectionString, string sql, Func<SqlDataReader, T> readerfunction)
		{
			using (var connection = new SqlConnection(connectionString))
				return await GetDataAsync(connection, sql, readerfunction, true);
		}

    /// <summary>
    /// A SqlDataAdapter built from sql and connection fills a DataSet table named "SqlData", and
    /// GetXml yields one SqlData element per row under the DataSet's root. With openclose false and
    /// a closed connection, Fill opens and closes it itself.
    /// </summary>
    public static XmlDocument GetDataAsXml(SqlConnection connection, string sql, bool openclose)
		{
			using (var query = connection.CreateCommand())
            {
				query.CommandText = sql;

				if (openclose)
					connection.Open();

				XmlDocument xmlResult;
				try
				{
					var da = new SqlDataAdapter(sql, connection);
					var ds = new DataSet();
					da.Fill(ds, "SqlData");

					xmlResult = new XmlDocument();
					xmlResult.LoadXml(ds.GetXml());
				}
				finally
				{
					if (openclose)
						connection.Close();					
				}	
				
				return xmlResult;					
			}
			
		}
		
		
		/// <summary>
		/// Open sits outside the try, so a failed Open throws, while an error during execution or
		/// loading returns null; the timeout is 480 seconds.
		/// </summary>
		public DataTable GetDataTable(string sql)
		{
			var cn = DbConnection;
			
			using (var cmd = new SqlCommand(sql, cn))
		    {
				cn.Open();
				
				try
				{
					cmd.CommandTimeout = 480;
						
					SqlDataReader dr = cmd.ExecuteReader();
					
					var result = new DataTable();
			
					result.Load(dr);
					return result;					
				}
				catch(Exception)
				{
					return null;
				}
				finally
				{
					cn.Close();
				}
		    
		    }
		}        
		
	    /// <summary>
	    /// The connection is closed again even if ExecuteNonQuery throws, so a later Open on it
	    /// still works.
	    /// </summary>
	    public int UpdateDB(string sql)
	    {
			// Returns ExecuteNonQuery's affected-row count, which is -1 for statements other than
			// UPDATE, INSERT and DELETE; the timeout is 480 seconds.
			var cn = DbConnection;
			
			using (var sc = new SqlCommand(sql, cn))
		    {
				cn.Open();
				
				sc.CommandTimeout = 480;
					
				sc.CommandType = CommandType.Text;
				try
				{
					return sc.ExecuteNonQuery();
				}
				finally
				{
					cn.Close();
				}
		    }
	    }

	}
}
