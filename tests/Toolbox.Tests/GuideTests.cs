using System;
using System.Data.SqlClient;
using System.Linq;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.ForretningsgangStatus;
using KonvBririZaToolbox.Generel;
using KonvToolbox;
using Xunit;

namespace Toolbox.Tests
{
    public class GuideTests
    {
        [Fact]
        public void MoveOutGuideReportsInputErrorsAsMessages()
        {
            var guide = new FraflytningsGuideClass("srv", "db", "user", "pw", false);

            // A tenant id of 0 counts as missing.
            var noTenant = guide.StartGuide(new Fraflytningsdata { LejerId = 0 });
            // The tenant is given but the move-out date is not, so the date error is reported.
            var noDate = guide.StartGuide(new Fraflytningsdata { LejerId = 5 });

            Assert.True(noTenant.HasError());
            Assert.Equal("Lejerid and Lejerkey cannot be empty", noTenant[0].Message);
            Assert.Equal(InfoMessageType.ImtError, noDate[0].InfoType);
            // The title joins "Create Error" with the Danish message.
            Assert.Equal("Create Error fraflytningsdato skal udfyldes", noDate[0].Title);
        }

        [Fact]
        public void MessagesKeepTheNumberTheyAreGiven()
        {
            var messages = new InfoMessages();
            messages.AddError("Fejl", "a", 4);
            messages.AddWarning("Advarsel", "b", 5);
            messages.AddInformation("Info", "c", 9);

            // Each message keeps the number it was given, not a running count.
            Assert.Equal(new[] { 4, 5, 9 }, messages.Select(m => m.MessageInt));
        }

        [Fact]
        public void BoligFormatsUseDanishStyle()
        {
            // Danish style uses '.' for thousands and ',' for decimals, with two decimals. Null
            // gives an empty string.
            Assert.Equal("1.234,50", StringHelper.ToBoligBelobString(1234.5));
            Assert.Equal(string.Empty, StringHelper.ToBoligBelobString(null));
            Assert.Equal("15-03-2024", StringHelper.ToBoligDatoString(new DateTime(2024, 3, 15)));
        }

        [Fact]
        public void EachNewReaderDecidesTheSharedConnection()
        {
            new BrReader("Data Source=a;Initial Catalog=x");
            new BrReader("Data Source=b;Initial Catalog=x");
            new ForrStat("Data Source=c;Initial Catalog=x");
            new ForrStat("Data Source=d;Initial Catalog=x");

            // The last reader created decides the shared connection: b for BrReader under
            // "BrReaderDB", and d for ForrStat under "DB".
            Assert.Equal("Data Source=b;Initial Catalog=x", IocHandler.Instance.GetIoC("BrReaderDB").Create<SqlConnection>().ConnectionString);
            Assert.Equal("Data Source=d;Initial Catalog=x", IocHandler.Instance.GetIoC("DB").Create<SqlConnection>().ConnectionString);
        }
    }
}
