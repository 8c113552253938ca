/*
 * Answers whether a user with given initials exists, through a stored procedure that the
 * constructors create on first use when sys.objects lacks it.
 */
using System.Linq;
using System.Data.SqlClient;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.Sikkerhed
{
	public class Bruger : DbAware
	{
		public Bruger(string server, string database, string user, string psw, bool integrated = false) : base(server, database, user, psw, integrated)
		{
			if (!_storedProcedureExist)
				EnsureStoredProcedureExists();
		}

		public Bruger(string connectionString) : base(connectionString)
		{
			if (!_storedProcedureExist)
				EnsureStoredProcedureExists();
		}


		/// <summary>
		/// Static, so it is shared by all instances: after the first check, instances for any other
		/// database skip it.
		/// </summary>
		private static bool _storedProcedureExist = false;
		
		private readonly string _createSpFindesBruger = @"
CREATE PROCEDURE [dbo].[spValdafenKonvPrg_FindesBruger] 
	@BrugerInit varchar(10),
	@result bit OUTPUT
AS
BEGIN
	SET NOCOUNT ON;
	IF EXISTS (SELECT BrugerInit FROM Bruger b WHERE BrugerInit = @BrugerInit)
		BEGIN
			SET @result = 1
		END
	ELSE
		BEGIN
	
		SET @result = 0
		END
		SET NOCOUNT OFF;
SELECT @result as Result
END";

		private void EnsureStoredProcedureExists()
		{
			const string spName = "spValdafenKonvPrg_FindesBruger";
			
			var spCheckSql = $"SELECT 1 WHERE EXISTS (SELECT * FROM sys.objects WHERE Name = '{spName}' AND TYPE = 'P')";
			
			var res = DoSql<int>(spCheckSql);
			
			// A zero result is taken to mean the procedure is absent.
			if (res == 0)
				DoSql<string>(_createSpFindesBruger);

			_storedProcedureExist = true;
		}

		private int LaesBruger(SqlDataReader dataReader)
		{
			return GetValue<int>(dataReader["Result"], 0);
		}

		public bool FindesBrugerIValdafen(string valdafenInit)
		{
			byte ret = 0;
			// The output argument is passed as the literal 0; the answer comes from the Result
			// column the procedure selects.
			var getFromSql = string.Format("dbo.spValdafenKonvPrg_FindesBruger {0},{1}", SqlHelper.ConvertToSqlString(valdafenInit), ret);
			
			var bruger = GetData<int>(getFromSql, LaesBruger);
			// No row gives 0 and false; more than one row makes SingleOrDefault throw.
			return bruger.SingleOrDefault() == 1;
		}
	}
}
