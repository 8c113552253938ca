/*
 * Covers program start. StartTests runs each test against its own SQL Server host and reaches
 * private static members of Program by reflection through Call. Main with a dbid argument must end
 * in the licence dialog. A first Indstillinger must install the routines and the version row, and
 * AddUserToDB must make the first added user the administrator and ignore a repeat. LoginTests
 * uses the shared AppHost and calls ValidateLogin with a callback that answers each dialog, to
 * check single sign-on and password checks.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KonvBririZaToolbox.Db;
using Opkraevningstjek;
using Opkraevningstjek.Security;
using Tests.Support;
using Xunit;
using static Tests.Support.UiThread;

namespace App.Tests
{
    public class StartTests
    {
        private static object Call(string method, params object[] args)
        {
            // The arguments are passed as given, so they must match the private method's parameter
            // list.
            return typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void MainEndsInTheLicenceMessage()
        {
            using (var sql = new SqlServerHost())
            {
                // A fresh start: the profile comes from the dbid argument alone.
                Program.DbId = "Drift";
                var seen = new System.Collections.Generic.List<string>();
                Run(() => seen = Answering(() => Call("Main", new object[] { new[] { "dbid=" + sql.DbId } }), f => f.Close()));
                Assert.Equal(new[] { "Licensvalidering" }, seen);
            }
        }

        [Fact]
        public void FirstRunInstallsTheProgramsSchemaAndTheFirstUserIsAdmin()
        {
            using (var sql = new SqlServerHost())
            {
                Program.DbId = sql.DbId;
                sql.Run("insert into Bruger (BrugerInit, BrugerNavn) values ('JENS', 'Jens Hansen'), ('ANNE', 'Anne Berg')");
                var indstillinger = new Indstillinger();
                Program.ProgramIndstillinger = indstillinger;

                Assert.NotNull(indstillinger.Data);
                foreach (var routine in new[] { "Spunikkonvprg_GetLejeAfstemningPrejendom", "Spunikkonvprg_GetLejeAfstemningPrLejer", "DSBolig_LejerOrdinaerPrDato", "DsBolig_LejerOrdinaerEngangPrDato", "Dsfn_GetVarling", "DSSenestAutoReg" })
                    Assert.Equal(1, sql.Scalar("select count(*) from sys.objects where name = @p0", routine));
                // The version row for program code 42009 must carry a ProgramVersion element.
                Assert.Contains("<ProgramVersion>", (string)sql.Scalar("select Data from DsVersionData where ProgramCode = 42009"));

                Call("AddUserToDB", "JENS");
                Call("AddUserToDB", "ANNE");
                // Adding the same user again must neither add a row nor change the administrator.
                Call("AddUserToDB", "JENS");
                indstillinger.UpdateBrugere();
                // The users come back ordered by initials. The first user added holds
                // administration (1) and the second does not (0).
                Assert.Equal(new[] { "ANNE:0", "JENS:1" }, indstillinger.Data.Brugere.Select(b => b.BrugerInit + ":" + b.Administration));
                Assert.Equal("Anne Berg", indstillinger.Data.Brugere[0].BrugerNavn);

                // A second start finds everything in place.
                Assert.NotNull(new Indstillinger().Data);
            }
        }
    }

    public class LoginTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public LoginTests(AppHost app)
        {
            _app = app;
        }

        private static int ValidateLogin(string user, string password, Action<Form> answer)
        {
            // Stays -1 if the reflected call never returns a value.
            var result = -1;
            // The asserts below expect 0 when the user gets in and 1 when the dialog is given up.
            Run(() => Answering(() => result = (int)typeof(Program).GetMethod("ValidateLogin", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { user, password }), answer));
            return result;
        }

        private static void TypeInLogin(Form form, string user, string password)
        {
            // The first two text boxes in control order are taken as user and password.
            var fields = form.Controls.OfType<TextBox>().ToList();
            fields[0].Text = user;
            fields[1].Text = password;
            form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            // A dialog still visible after OK means the login was refused. Closing it is how the
            // user gives up, which ends the retries.
            if (form.Visible) form.Close();
        }

        [Fact]
        public void SingleSignOnLetsAKnownWindowsUserIn()
        {
            var windowsUser = Environment.UserName;
            // Auto logon is switched on through the setting, and the Windows account name is added
            // as a known user.
            _app.Run("insert into Bruger (BrugerInit, BrugerNavn) values (@p0, 'Windows-bruger'); insert into OpsaetningProperty values ('SecLogonAutoLogonEnabled', '1')", windowsUser);
            try
            {
                Assert.Equal(0, ValidateLogin(windowsUser, "", f => f.Close()));
                Assert.Equal(windowsUser, Program.Brugernavn);
            }
            finally
            {
                // The cleanup removes the setting and restores the program's user to the host
                // user, because other tests share this database.
                _app.Run("delete from OpsaetningProperty where PropertyNavn = 'SecLogonAutoLogonEnabled'");
                Program.Brugernavn = AppHost.Bruger;
            }
        }

        [Fact]
        public void TheIdentityServerDecidesTheLogin()
        {
            // The right password on the command line signs in without the dialog.
            Assert.Equal(0, ValidateLogin(AppHost.Bruger, AppHost.BrugerPassword, f => f.Close()));
            // A wrong one opens the dialog, where the right password lets the user in.
            Assert.Equal(0, ValidateLogin(AppHost.Bruger, "forkert", f => TypeInLogin(f, AppHost.Bruger, AppHost.BrugerPassword)));
            // A wrong password in the dialog keeps it open until the user gives up.
            Assert.Equal(1, ValidateLogin(AppHost.Bruger, "forkert", f => TypeInLogin(f, AppHost.Bruger, "forkert")));
        }
    }
}
