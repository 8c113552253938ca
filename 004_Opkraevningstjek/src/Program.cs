/*
 * The program's entry point and shared state. Main reads the dbid, admin, username and password
 * arguments, checks the license, then logs the user in; only on success does it record the user
 * and run the main window. The static fields are process-wide: every BririZaDatabase here is built
 * from DbId, and ServiceDetaljer and UsdServerHandler must be set before ValidateLogin runs, which
 * is why the license check comes first.
 */
#region Using

using System;
using System.Linq;
using System.Windows.Forms;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.Security;
using DevExpress.UserSkins;
using ModuleHandling;
using KonvToolbox;
using KonvBririZaToolbox;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Login;
using KonvUiToolbox;
using System.Data.SqlClient;
using System.Data;
using System.Text;

#endregion

namespace Opkraevningstjek
{
  internal static class Program
  {
    public static ServiceDetaljer ServiceDetaljer;
    public static Indstillinger ProgramIndstillinger { get; set; }
    /// <summary>
    /// Defaults to "Drift" unless the dbid argument replaces it.
    /// </summary>
    public static string DbId { get; set; } = "Drift";
    /// <summary>
    /// Starts as the Windows user name; the username argument or the login dialog can replace it.
    /// </summary>
    public static string Brugernavn = Environment.UserName;

    /// <summary>
    /// A '|' separated list of licensed level numbers, read by ShowButton.
    /// </summary>
    public static string LicenseData;
    public static bool IsAdmin { get; set; } = false;

    public static UsdServer UsdServerHandler;

    public static UserSettings Settings;

    private const string ApiKey = "<API_KEY>";
    private const string ClientKey = "<CLIENT_KEY>";
    private const string ClientSecret = "<CLIENT_SECRET>";

    [STAThread]
    private static void Main(string[] vargs)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      BonusSkins.Register();
      
      var cmdArgs = new Params(vargs);
      // Must be set before any database object is built, as each one takes DbId.
      if (cmdArgs.ValueExists("dbid")) DbId = cmdArgs.Value("dbid");

      var unikdb = new BririZaDatabase(DbId);

      var userHandler = new UserHandler(unikdb);
      if (cmdArgs.ValueExists("admin")) IsAdmin = true;

      var password = string.Empty;
      if (cmdArgs.ValueExists("username")) Brugernavn = cmdArgs.Value("username");
      if (cmdArgs.ValueExists("password")) password = cmdArgs.Value("password");
      if (CheckLicense())
      {
        UsdServerHandler = new UsdServer(DbId);
        ProgramIndstillinger = new Indstillinger();

        var login = ValidateLogin(Brugernavn, password);
        // 0 means logged in; 1 means the login dialog was not confirmed; any other value shows a
        // generic error.
        switch (login)
        {
          case 0:
            AddUserToDB(Brugernavn);
            ProgramIndstillinger.UpdateBrugere();
            Application.Run(new AfstemMain());
            break;
          case 1:
            Dialogs.ErrorBox("Kunne ikke logge på", "Logon");
            break;
          case 2:
            Dialogs.ErrorBox("Kunne ikke logge på", "Logon");
            break;
          default:
            Dialogs.ErrorBox("Kunne ikke checke password", "Fejl");
            break;
        }
      }
      else Dialogs.ErrorBox("Du har ikke licens til Opkrævningstjek, kontakt venligst Eksempel Systemhus A/S", "Licensvalidering");
    }

    /// <summary>
    /// With no license data every button is shown. Otherwise the level's numeric value must appear
    /// among the '|' parts: with "1|3", level 3 returns true and level 2 false.
    /// </summary>
    public static bool ShowButton(LicensLevel buttonLevel)
    {
      if (!string.IsNullOrEmpty(LicenseData))
      {
        var licList = LicenseData.Split('|');
        if (licList.Contains(((int)buttonLevel).ToString())) return true;
        else return false;
      }
      else return true;
    }

    /// <summary>
    /// Reads service details from the database, then asks the module service whether this program
    /// code is licensed for the debitor and service number. An empty service number is sent as 0.
    /// An exception or null result leaves the answer false, and LicenseData changes only when a
    /// result comes back.
    /// </summary>
    private static bool CheckLicense()
    {
      var db = new BririZaDatabase(DbId);
      ServiceDetaljer = db.FindServiceDetaljer(true);

      var valid = false;
      try
      {

        var licenseResult = ModuleHandling.ModulHandler.IsLicenseValid(ApiKey, ClientKey, ClientSecret, ServiceDetaljer.Debitor, Convert.ToInt32(string.IsNullOrEmpty(ServiceDetaljer.ServiceNr) ? "0" : ServiceDetaljer.ServiceNr), ProgramCode, false, System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version.ToString());
        if (licenseResult != null)
        {
          valid = licenseResult.IsValid;
          LicenseData = licenseResult.LicensData;
        }
      }
      catch (Exception)
      {
      }
      return valid;
      
    }
    /// <summary>
    /// Finds the full user name for the given initials, taking the first match.
    /// </summary>
    private static string GetBrugerNavnFromInit(string username)
    {
      var unikdb = new BririZaDatabase(DbId);

      var brugerNavn = BririZaDatabase.DoSql<string>(unikdb.DbConnection, "select top 1 Brugernavn from Bruger B (NOLOCK)  WHERE BrugerInit = " + username.ConvertToSqlString(), true);

      return brugerNavn;
    }
    /// <summary>
    /// Records the user in DsBrugerOpsaetning unless the name is sysop, in any letter case. The
    /// first user in an empty table gets flag 1, later new users get 0, and initials already
    /// present are left as they are. The insert gives three values with no column list, so it
    /// depends on the table's column order.
    /// </summary>
    private static void AddUserToDB(string username)
    {
      var unikdb = new BririZaDatabase(DbId);

      var sqlBrugerinit = new StringBuilder();
      if (!username.ToLower().Equals("sysop"))
      {
        

        var brugerNavn = GetBrugerNavnFromInit(username);

        sqlBrugerinit.AppendLine("if (not exists (select * from DsBrugerOpsaetning BO (NOLOCK)))");
        sqlBrugerinit.AppendLine("begin");
        sqlBrugerinit.AppendLine("insert into DsBrugerOpsaetning");
        sqlBrugerinit.AppendLine("values(@parBrugerInit, @parBrugerNavn, 1)");
        sqlBrugerinit.AppendLine("end");
        sqlBrugerinit.AppendLine("else");
        sqlBrugerinit.AppendLine("begin");
        sqlBrugerinit.AppendLine("if (not exists (select * from DsBrugerOpsaetning BO (NOLOCK) where BrugerInit= @parBrugerInit))");
        sqlBrugerinit.AppendLine("begin");
        sqlBrugerinit.AppendLine("insert into DsBrugerOpsaetning");
        sqlBrugerinit.AppendLine("values(@parBrugerInit, @parBrugerNavn, 0)");
        sqlBrugerinit.AppendLine("end");
        sqlBrugerinit.AppendLine("end");

        

        unikdb.DbConnection.Open();
        try
        {
          var sqlcommand = new SqlCommand(sqlBrugerinit.ToString(), unikdb.DbConnection);
          sqlcommand.Parameters.Add(new SqlParameter { ParameterName = "@parBrugerInit", DbType = DbType.String, Value = username });
          sqlcommand.Parameters.Add(new SqlParameter { ParameterName = "@parBrugerNavn", DbType = DbType.String, Value = brugerNavn });
          sqlcommand.ExecuteNonQuery();
        }
        finally
        {
          unikdb.DbConnection.Close();
        }
      }
    }


    /// <summary>
    /// Auto logon applies when the SecLogonAutoLogonEnabled setting is 1, the name matches the
    /// Windows user ignoring case, and a user with the lower-cased Windows name exists; this
    /// returns 0 without checking a password. Otherwise the server login is tried with the current
    /// name and password, and if it fails the login dialog is shown; OK adopts the dialog's user
    /// name. The dialog is created in every path and disposed by the using block.
    /// </summary>
    private static int ValidateLogin(string username, string password)
    {
      var unikdb = new BririZaDatabase(DbId);
      var userHandler = new UserHandler(unikdb);

      var sso = BririZaDatabase.DoSql<int>(unikdb.DbConnection, "select PropertyValue from OpsaetningProperty o (NOLOCK) where o.PropertyNavn like 'SecLogonAutoLogonEnabled'", true);

      if (!string.IsNullOrEmpty(username) && sso == 1 && string.Equals(username, Environment.UserName, StringComparison.OrdinalIgnoreCase))
      {
        if (userHandler.BoligUserExists(Environment.UserName.ToLower()))
        {
          Brugernavn = username;
          return 0;
        }
      }
      using (var loginDlg = new LoginDlg(Brugernavn, password))
      {
        if (!UsdServerHandler.Login(ServiceDetaljer.ServiceNr, Brugernavn, password))
        {
          if (loginDlg.ShowDialog() == DialogResult.OK)
          {
            Brugernavn = loginDlg.UserName;
            return 0;
          }
          return 1;
        }
        return 0;

      }

    }


    /// <summary>
    /// Runs the same server check as ValidateLogin for a user name and password supplied by the
    /// caller.
    /// </summary>
    public static bool UsdServerLogin(string dlgUser, string dlgPassword)
    {
      return UsdServerHandler.Login(ServiceDetaljer.ServiceNr, dlgUser, dlgPassword);
    }

    /// <summary>
    /// Program code sent with the license check.
    /// </summary>
    private static int ProgramCode
    {
      get { return 42009; }
    }
  }
}
