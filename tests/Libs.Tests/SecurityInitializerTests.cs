/*
 * Loads a user's rights from the database through SecurityInitializer and checks the filters they
 * become. The Rights fixture is one SQL Server host shared by the class. It is seeded with the
 * module switches, security rows, relations that carry encoded rights, and a finance unit tree.
 * Both tests read it through its connection string.
 */
using System;
using System.Text;
using BririZa.Legacy.Security.SqlInitializer;
using Tests.Support;
using Xunit;

namespace Libs.Tests
{
    public class SecurityInitializerTests : IClassFixture<SecurityInitializerTests.Rights>
    {
        private readonly SqlServerHost _sql;

        public SecurityInitializerTests(Rights sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Base64 of Windows-1252 text with the padding stripped, the same form SecurityTests
        /// builds.
        /// </summary>
        private static string Encoded(string rights) => Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes(rights)).TrimEnd('=');

        /// <summary>
        /// JENS is in "Gruppe A" (the newest of its two versions), which grants properties 5 and 7 of
        /// company 1 and, cascading, finance unit 3 with the units below it.
        /// </summary>
        public sealed class Rights : SqlServerHost
        {
            public Rights()
            {
                // The relations refer to the security rows by position. The user is linked to both
                // versions of the group, each granting rights through its own relations. Only the
                // newer version's rights appear in the expected filters. The account module is
                // switched off, and the finance unit right is cascading.
                Run(@"
                insert into OpsaetningProperty values ('SecEjendomActive', '1'), ('SecFinansenhedActive', '1'), ('SecEnhedsKontoActive', '0')
                insert into Security (Name, Type, Changed) values
                    ('JENS', 1, '2024-01-01'), ('Gruppe A', 12, '2024-02-01'), ('Ejd', 121, '2024-01-01'), ('C', 122, '2024-01-01'), ('Gruppe A', 12, '2020-01-01')
                insert into SecurityRel values (1, 2, null), (2, 3, @p0), (2, 4, @p1), (1, 5, null), (5, 3, @p2)
                insert into FinSelskab (FinSelskabNr, FinSelskabNavn, MellemregningFinSelskabNr, FinSumSelskabNJ) values
                    (1, 'Hoved', null, 'N'), (3, 'Afdeling', 1, 'N'), (4, 'Underafdeling', 3, 'N'), (2, 'Anden', 1, 'N'), (9, 'Sum', null, 'J')",
                    Encoded("\"1,\"\"5,7\"\"\""), Encoded("3"), Encoded("\"*,*\""));
            }
        }

        [Fact]
        public void AUsersRightsBecomeTheFilters()
        {
            // The user name is given in lower case, yet the rights of the upper-case row are
            // found.
            var security = new SecurityInitializer(_sql.ConnectionString, "jens").SecurityModule;

            Assert.Equal("(( Selskabnr = 1 and EjendomNr in (5,7)) )", SecurityTests.Flat(security.EjendomSecurity.GetEjendomSql()));
            Assert.Equal("((e.Selskabnr = 1) )", SecurityTests.Flat(security.EjendomSecurity.GetSelskabSql("e")));
            Assert.Equal("( FinselskabNr in (3,4))", security.FinansEnhedSecurity.GetAsSql().Trim());
            Assert.False(security.KontoSecurity.IsActive);
            // Company 2 has no right, so property 5 there is hidden.
            Assert.False(security.EjendomSecurity.IsVisible(2, 5));
        }

        [Fact]
        public void LoadingTheSameUserAgainKeepsTheRights()
        {
            var initializer = new SecurityInitializer(_sql.ConnectionString, "jens");
            // Loading the same user again, first synchronously and then asynchronously, must leave
            // the property filter unchanged.
            initializer.Initialize("JENS");
            Assert.Equal("(( Selskabnr = 1 and EjendomNr in (5,7)) )", SecurityTests.Flat(initializer.SecurityModule.EjendomSecurity.GetEjendomSql()));

            initializer.InitializeAsync("JENS").Wait();
            Assert.Equal("(( Selskabnr = 1 and EjendomNr in (5,7)) )", SecurityTests.Flat(initializer.SecurityModule.EjendomSecurity.GetEjendomSql()));
        }
    }
}
