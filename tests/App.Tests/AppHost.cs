using System;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Login;
using Microsoft.Win32;
using Opkraevningstjek;
using Opkraevningstjek.Security;
using SignInStandIn;
using Tests.Support;

namespace App.Tests
{
    /// <summary>
    /// The program as Main leaves it behind the licence check and the login: the SQL Server and
    /// sign-in stand-ins, a database profile pointing at them, a staff user, the program's schema and
    /// settings installed by Indstillinger, and the user's own settings.
    /// </summary>
    public class AppHost : SqlServerHost
    {
        public const string Bruger = "JENS";
        public const string BrugerPassword = "hemmelig";

        public AppHost()
        {
            SignIn = new SignInServer(Bruger, BrugerPassword);
            using (var key = Registry.CurrentUser.OpenSubKey(ProfileKey, true))
                key.SetValue("SERVERADDRESS", SignIn.Address);
            Run("insert into Bruger (BrugerInit, BrugerNavn) values ('JENS', 'Jens Hansen')");
            Program.DbId = DbId;
            Program.Brugernavn = Bruger;
            Program.ServiceDetaljer = new BririZaDatabase(DbId).FindServiceDetaljer(true);
            Program.UsdServerHandler = new UsdServer(DbId);
            Program.ProgramIndstillinger = new Indstillinger();
            Program.Settings = new UserSettings(DbId, Bruger);
        }

        public SignInServer SignIn { get; }

        public override void Dispose()
        {
            SignIn.Dispose();
            base.Dispose();
        }
    }
}
