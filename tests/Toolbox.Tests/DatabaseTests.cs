/*
 * Tests the toolbox's database layer against one shared SQL Server host, which xUnit creates once
 * for the class and hands to each test. Each test opens BririZaDatabase by the host's profile name
 * (DbId), not by a connection string, so the profile the host writes is what connects it. One test
 * writes rows as literal SQL and reads them back through the SafeGet helpers and the list, scalar,
 * exists and table queries. Another checks OLE day numbers, and a third stores a packed object in
 * sysparam and expects service details to be decoded from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using KonvBririZaToolbox.Db;
using Tests.Support;
using Xunit;

namespace Toolbox.Tests
{
    public class DatabaseTests : IClassFixture<SqlServerHost>
    {
        private readonly SqlServerHost _sql;

        public DatabaseTests(SqlServerHost sql)
        {
            _sql = sql;
        }

        private class Row
        {
            public int Id;
            public decimal Amount;
            public DateTime When;
            public string Name;
            public bool Flag;
            public byte[] Data;
        }

        [Fact]
        public void HelpersReadTypedRowsThroughTheProfile()
        {
            var when = new DateTime(2015, 3, 7, 9, 5, 0);
            // Id is an identity column, so the first insert gets Id 1, which the test asserts at
            // 244.
            _sql.Run("create table HelperTest (Id int identity, Amount decimal(12,2), [When] datetime, Name nvarchar(40), Flag bit, Data varbinary(max))");
            var db = new BririZaDatabase(_sql.DbId);
            // The name holds both a single quote and Danish letters, so the assertion at 247 shows
            // that ConvertToSqlString quoted it and that the text came back unchanged.
            BririZaDatabase.DoExecute(db.DbConnection, "insert into HelperTest (Amount, [When], Name, Flag, Data) values (1234.50, " +
                when.ConvertToSqlString() + ", " + SqlHelper.ConvertToSqlString("O'Hara æø") + ", 1, 0x0102FF)", true);
            // This second row is all nulls where possible, so the assertions at 250 to 252 see the
            // fallback values passed to SafeGet instead.
            BririZaDatabase.DoExecute(db.DbConnection, "insert into HelperTest (Amount, [When], Name, Flag, Data) values (-2, null, " + ((string)null).ConvertToSqlString() + ", 0, null)", true);

            // The reader mixes column names and ordinals; the ordinals follow the select list at
            // 242, so Amount is 1, When is 2, Flag is 4 and Data is 5.
            Func<System.Data.SqlClient.SqlDataReader, Row> read = r => new Row
            {
                Id = r.SafeGet<int>("Id"), Amount = r.SafeGet<decimal>(1), When = r.SafeGet(2, DateTime.MinValue),
                Name = r.SafeGet<string>("Name", "-"), Flag = r.SafeGet<bool>(4), Data = r.SafeGet<byte[]>(5)
            };
            var rows = BririZaDatabase.GetData(db.DbConnection, "select Id, Amount, [When], Name, Flag, Data from HelperTest order by Id", read, true);
            Assert.Equal(2, rows.Count);
            Assert.Equal(1, rows[0].Id);
            Assert.Equal(1234.50m, rows[0].Amount);
            Assert.Equal(when, rows[0].When);
            Assert.Equal("O'Hara æø", rows[0].Name);
            Assert.True(rows[0].Flag);
            Assert.Equal(new byte[] { 1, 2, 255 }, rows[0].Data);
            Assert.Equal(DateTime.MinValue, rows[1].When);
            Assert.Equal("-", rows[1].Name);
            Assert.Null(rows[1].Data);

            // The async form takes a connection string rather than a connection, and .Result
            // blocks here until it finishes; only the Flag = 0 row matches.
            var async = BririZaDatabase.GetDataAsync(db.Connectionstring, "select Id, Amount, [When], Name, Flag, Data from HelperTest where Flag = 0", read).Result;
            Assert.Equal(-2m, async.Single().Amount);
            Assert.Equal(2, BririZaDatabase.DoSql<int>(db.DbConnection, "select count(*) from HelperTest", true));
            // The sum covers both rows: 1234.50 + (-2) = 1232.50.
            Assert.Equal(1232.50m, BririZaDatabase.DoSql<decimal>(db.DbConnection, "select sum(Amount) from HelperTest", true));
            // In SQL the doubled quote stands for one quote, so the pattern matches names
            // beginning with O'.
            Assert.True(BririZaDatabase.Exists(db.DbConnection, "select * from HelperTest where Name like 'O''%'", true));
            Assert.False(BririZaDatabase.Exists(db.DbConnection, "select * from HelperTest where Amount > 5000", true));
            var table = db.GetDataTable("select Name, Amount from HelperTest order by Id");
            Assert.Equal(typeof(decimal), table.Columns["Amount"].DataType);
            Assert.Equal("O'Hara æø", table.Rows[0].SafeGet<string>("Name"));
            // A query that fails is expected to give a null table rather than an exception.
            Assert.Null(db.GetDataTable("select NoSuchColumn from HelperTest"));
        }

        [Fact]
        public void DayNumbersAreReadAsOleAutomationDates()
        {
            // OLE day numbers count days from 30 December 1899, so 45366 is 15 March 2024; DBNull
            // gives null.
            Assert.Equal(new DateTime(2024, 3, 15), BririZaDatabase.GetDatetimeValueFromInt(45366));
            Assert.Null(BririZaDatabase.GetDatetimeValueFromInt(DBNull.Value));
        }

        private static byte[] DelphiObject(params string[] strings)
        {
            // A stored Delphi object: signature and object type, then strings each with a 32-bit length.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(230368);
            writer.Write(1);
            foreach (var text in strings)
            {
                // Each length is the byte count in Windows-1252, where each character is one byte,
                // and BinaryWriter writes it as a little-endian 32-bit integer.
                var bytes = Encoding.GetEncoding(1252).GetBytes(text);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            return stream.ToArray();
        }

        [Fact]
        public void ServiceDetailsAreDecodedFromSysparam()
        {
            // The third string is the object text; the assertions expect Debitor from the number
            // after # on its first line, and ServiceNr from the value under System with its spaces
            // trimmed.
            var data = DelphiObject("TKunde", "Kunde", "#10042\r\nobject Kunde\r\n  Caption=Servicenr.\r\n  System\r\n 4711 \r\nend\r\n");
            // Clearing sysparam first leaves this row as its only one; the byte array goes in as
            // parameter @p0.
            _sql.Run("delete from sysparam; insert into sysparam (ParamNr, Paramdata) values (5, @p0)", data);

            var details = new BririZaDatabase(_sql.DbId).FindServiceDetaljer(true);
            Assert.Equal("10042", details.Debitor);
            Assert.Equal("4711", details.ServiceNr);
            // The helper function stays behind, so the next start finds it already there.
            Assert.Equal("4711", new BririZaDatabase(_sql.DbId).FindServiceDetaljer(true).ServiceNr);
        }
    }
}
