/*
 * Tests the guide, message and format helpers on their own, and checks that the archive readers
 * use the database they were given. Only the last test starts database hosts: two of them, each
 * with its own server and profile.
 */
using System;
using System.Linq;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.ForretningsgangStatus;
using KonvBririZaToolbox.Generel;
using Tests.Support;
using Xunit;
using static Toolbox.Tests.HostData;

namespace Toolbox.Tests
{
    public class GuideTests
    {
        [Fact]
        public void MoveOutGuideReportsInputErrorsAsMessages()
        {
            var guide = new FraflytningsGuideClass("srv", "db", "user", "pw", false);

            // LejerId 0 fails the tenant check; LejerId 5 passes it but has no move-out date, so
            // it fails the date check instead.
            var noTenant = guide.StartGuide(new Fraflytningsdata { LejerId = 0 });
            var noDate = guide.StartGuide(new Fraflytningsdata { LejerId = 5 });

            Assert.True(noTenant.HasError());
            // Both calls give their messages back as a list rather than throwing, and the first
            // message carries the error.
            Assert.Equal("Lejerid and Lejerkey cannot be empty", noTenant[0].Message);
            Assert.Equal(InfoMessageType.ImtError, noDate[0].InfoType);
            Assert.Equal("Create Error fraflytningsdato skal udfyldes", noDate[0].Title);
        }

        [Fact]
        public void MessagesKeepTheNumberTheyAreGiven()
        {
            var messages = new InfoMessages();
            messages.AddError("Fejl", "a", 4);
            messages.AddWarning("Advarsel", "b", 5);
            messages.AddInformation("Info", "c", 9);

            // Each message keeps the number it was added with, whatever its type, in the order it
            // was added.
            Assert.Equal(new[] { 4, 5, 9 }, messages.Select(m => m.MessageInt));
        }

        [Fact]
        public void BoligFormatsUseDanishStyle()
        {
            // A dot groups thousands, a comma marks decimals and two decimals are always shown;
            // null gives an empty string.
            Assert.Equal("1.234,50", StringHelper.ToBoligBelobString(1234.5));
            Assert.Equal(string.Empty, StringHelper.ToBoligBelobString(null));
            Assert.Equal("15-03-2024", StringHelper.ToBoligDatoString(new DateTime(2024, 3, 15)));
        }

        [Fact]
        public void EachReaderKeepsItsOwnConnection()
        {
            using (var first = new SqlServerHost())
            using (var second = new SqlServerHost())
            {
                // Both databases use the same ids but different text, so a reader that used the
                // other database would return the other letter; ForrDef and ForrStat get the same
                // archive through @p0.
                foreach (var (sql, text) in new[] { (first, "Emne=A\r\n"), (second, "Emne=B\r\n") })
                    sql.Run("INSERT INTO ForrDef (ForrDefID, Navn, ForretningsGang, ForrDefArkiv) VALUES (1, 'Def', 235, @p0)\r\n" +
                        "INSERT INTO ForrStat (ForrStatID, ForrDefId, ForretningsGang, TabelNavn, RecordId, ForrStatArkiv) VALUES (1, 1, 235, 'LEJER', 1, @p0)",
                        Archive(Settings("Indstillinger", text)));

                var firstReader = new BrReader(first.ConnectionString);
                var secondReader = new BrReader(second.ConnectionString);
                var firstForrStat = new ForrStat(first.ConnectionString);
                var secondForrStat = new ForrStat(second.ConnectionString);

                // The Data text of the first object in the single record read.
                Assert.Equal("Emne=A\r\n", firstReader.LoadById(1).Single()[0].Data);
                Assert.Equal("Emne=B\r\n", secondReader.LoadById(1).Single()[0].Data);
                // The archive comes back as raw bytes, equal to the same archive built again.
                Assert.Equal(Archive(Settings("Indstillinger", "Emne=A\r\n")), firstForrStat.LoadArchiveById(1));
                Assert.Equal(Archive(Settings("Indstillinger", "Emne=B\r\n")), secondForrStat.LoadArchiveById(1));
            }
        }
    }
}
