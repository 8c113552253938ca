/*
 * Writes two database profiles to the current user's registry, one with a SQL login and one with
 * integrated security. The tests then check the connection strings BririZaDatabase builds from
 * them, which profiles LoadDbIds lists, and the error for a name with no profile. Dispose removes
 * both keys and does not fail if they are already gone.
 */
using System;
using System.Linq;
using System.Text;
using KonvBririZaToolbox.Db;
using Microsoft.Win32;
using Xunit;

namespace Toolbox.Tests
{
    public class ProfileTests : IDisposable
    {
        private const string Root = @"Software\Valdafen System Design\";

        public ProfileTests()
        {
            // The password is stored as base64 of its Windows-1252 bytes with the padding trimmed.
            // pwø12 is five bytes, which is eight base64 characters ending in one '=', so seven
            // are stored, and the reader must restore the padding and decode ø from its single
            // byte.
            var password = Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes("pwø12")).TrimEnd('=');
            using (var key = Registry.CurrentUser.CreateSubKey(Root + "ToolboxTestSql"))
            {
                key.SetValue("DBSERVER", "srv");
                key.SetValue("DBNAME", "Bolig");
                key.SetValue("DBUSERID", "konv");
                key.SetValue("DBPASSWORD", password);
            }
            using (var key = Registry.CurrentUser.CreateSubKey(Root + "ToolboxTestSspi"))
            {
                key.SetValue("DBSERVER", "srv");
                key.SetValue("DBNAME", "Bolig");
                key.SetValue("INTEGRATED_SECURITY", "SSPI");
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Root + "ToolboxTestSql", false);
            Registry.CurrentUser.DeleteSubKeyTree(Root + "ToolboxTestSspi", false);
        }

        [Fact]
        public void ProfileFromRegistryGivesConnectionStrings()
        {
            var sql = new BririZaDatabase("ToolboxTestSql");
            var sspi = new BririZaDatabase("ToolboxTestSspi");

            Assert.Equal("pwø12", sql.Password);
            Assert.False(sql.Integrated);
            Assert.Equal("Persist Security Info=False;User ID=konv;Password=pwø12;Initial Catalog=Bolig;Data Source=srv", sql.Connectionstring);
            // The Delphi form is the same string with the OLE DB provider in front.
            Assert.Equal("Provider=SQLOLEDB.1;Persist Security Info=False;User ID=konv;Password=pwø12;Initial Catalog=Bolig;Data Source=srv", sql.DelphiConnectionString);
            Assert.True(sspi.Integrated);
            Assert.Equal("Persist Security Info=False;Integrated Security=true;Initial Catalog=Bolig;Data Source=srv", sspi.Connectionstring);
            // Mono's registry gives subkey names in lower case.
            var dbIds = BririZaDatabase.LoadDbIds().Select(id => id.ToLowerInvariant()).ToList();
            Assert.Contains("toolboxtestsql", dbIds);
            // The SSPI profile is left out of the list even though its key exists.
            Assert.DoesNotContain("toolboxtestsspi", dbIds);
        }

        [Fact]
        public void UnknownProfileIsRefused()
        {
            var e = Assert.Throws<Exception>(() => new BririZaDatabase("ToolboxTestMissing"));
            Assert.Equal("DbId 'ToolboxTestMissing' findes ikke, prøv at starte BririZa med en anden DbId", e.Message);
        }
    }
}
