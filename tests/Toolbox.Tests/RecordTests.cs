using System;
using System.Data;
using System.IO;
using System.Threading;
using KonvBririZaToolbox.Finans;
using KonvBririZaToolbox.Note;
using KonvBririZaToolbox.Db;
using Tests.Support;
using Xunit;
using static Toolbox.Tests.HostData;

namespace Toolbox.Tests
{
    /// <summary>Finance figures, notes and background queries on the host database.</summary>
    public class RecordTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server, database,
        /// profile and folder.
        /// </summary>
        private readonly SqlServerHost _sql = new SqlServerHost();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "Toolbox.Tests." + Guid.NewGuid().ToString("N"));

        public RecordTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _sql.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void BalancesSumPostingsFromTheFiscalYearOrFromTheStart()
        {
            // Art 1000 is a balance account (type group 3): all earlier postings count. Art 3000 is an
            // operating account (group 1): only postings from the start of the fiscal year count.
            _sql.Run(@"
SET IDENTITY_INSERT Kode ON
INSERT INTO Kode (KodeId, KodeTabel, KodeTabelGruppe, KodeTekst) VALUES (30, 'KONTOTYPE', 3, 'Status'), (31, 'KONTOTYPE', 1, 'Drift')
SET IDENTITY_INSERT Kode OFF
INSERT INTO FinKtoPlanArter (Art, Kontotype) VALUES ('1000', 30), ('3000', 31)
INSERT INTO FinRegnskabsAar (FinSelskabNr, DatoFra, DatoTil) VALUES (7, '2023-01-01', '2023-12-31'), (7, '2024-01-01', '2024-12-31')
INSERT INTO FinPos (FinSelskabNr, FinKtoPlanArterId, Art, BogforingsDato, Belob) VALUES
 (7, 1, '1000', '2022-06-01', 100), (7, 1, '1000', '2023-05-01', 250.50), (7, 1, '1000', '2024-02-10', -50.25), (7, 1, '1000', '2024-03-01', 999),
 (8, 1, '1000', '2023-01-01', 1000), (7, 1, '1000', '2024-04-01', 5),
 (7, 2, '3000', '2023-11-01', 500), (7, 2, '3000', '2024-01-15', 120.10), (7, 2, '3000', '2024-02-20', 30.05), (7, 2, '3000', '2024-03-05', NULL),
 (7, 2, '3000', '2024-03-31', 10)");
            var march = new DateTime(2024, 3, 1);

            // Opening balances count postings before 1 March 2024, with the day itself excluded.
            // For 1000 that is 100 + 250.50 - 50.25 = 300.25, leaving out the 999 on 1 March, the
            // 5 in April and company 8's posting. For 3000 only the 2024 fiscal year counts,
            // giving 120.10 + 30.05 = 150.15 without the 500 from 2023.
            Assert.Equal(300.25m, FinansCalc.FetchPrimoSaldo(_sql.ConnectionString, 7, "1000", march));
            Assert.Equal(150.15m, FinansCalc.FetchPrimoSaldo(_sql.ConnectionString, 7, "3000", march));
            // Closing balances add the period up to and including 31 March. That gives 300.25 +
            // 999 = 1299.25 for 1000, and 150.15 + 10 = 160.15 for 3000, where the NULL amount
            // adds nothing.
            Assert.Equal(1299.25m, FinansCalc.FetchUltimoSaldo(_sql.ConnectionString, 7, "1000", march, new DateTime(2024, 3, 31)));
            Assert.Equal(160.15m, FinansCalc.FetchUltimoSaldo(_sql.ConnectionString, 7, "3000", march, new DateTime(2024, 3, 31)));
            // With no account art the result is zero rather than an error.
            Assert.Equal(0m, FinansCalc.FetchPrimoSaldo(_sql.ConnectionString, 7, null, march));
        }

        [Fact]
        public void ImportedNoteIsExportedToAFileAndAStream()
        {
            var content = new byte[] { 37, 80, 68, 70, 0, 255 };
            var note = new Note
            {
                NoteId = 17, TabelNavn = "LEJER", RecordId = 50, Dato = new DateTime(2024, 3, 1), BrugerInit = "ABC", NoteType = 2, NoteRTF = content,
                NoteFoersteLinie = "Lejekontrakt", Filnavn = "Kontrakt 1-1-1.pdf", Type = 4, AttachmentJN = true, OprettetDato = new DateTime(2024, 3, 1),
                OprettetAf = "ABC", RettetDato = new DateTime(2024, 3, 2), RettetAf = "DEF"
            };

            // The note carries no extension or MIME type of its own; the check below expects
            // import to fill in pdf and application/pdf, matching Filnavn.
            new NoteImport(_sql.ConnectionString, note).Import();

            Assert.Equal("pdf application/pdf N J", _sql.Scalar("select concat(FilExt, ' ', MIMEType, ' ', OLEObjectJN, ' ', AttachmentJN) from Note where NoteId = 17 and ScanId is null"));
            var export = new NoteExport(_sql.ConnectionString);
            // Exporting to a folder writes the bytes under the note's Filnavn and returns the full
            // path. Exporting without a folder gives a pair of that name and a stream of the same
            // bytes.
            var file = export.Export(17, _folder);
            Assert.Equal(Path.Combine(_folder, "Kontrakt 1-1-1.pdf"), file);
            Assert.Equal(content, File.ReadAllBytes(file));
            var stream = export.Export(17);
            Assert.Equal("Kontrakt 1-1-1.pdf", stream.Key);
            Assert.Equal(content, stream.Value.ToArray());
        }

        [Fact]
        public void ReferencedAndExternalNotesAreExported()
        {
            // The external notes' images lie in a second database, named by the archive workflow
            // (code group 53).
            var image = new byte[] { 1, 2, 3, 250 };
            var db = new BririZaDatabase(_sql.DbId);
            _sql.Engine.CreateDatabase("Billeder");
            // Document 55 holds the same four bytes as image, and 56 has no image.
            _sql.Engine.RunScript("Billeder", "CREATE TABLE IMAGES (doc_id int NOT NULL PRIMARY KEY, imagetext image NULL, format varchar(10) NULL)\n" +
                "INSERT INTO IMAGES (doc_id, imagetext, format) VALUES (55, 0x010203FA, 'png'), (56, NULL, 'png')");
            var linked = Path.Combine(_folder, "brev.txt");
            File.WriteAllText(linked, "Kære lejer");
            var target = Directory.CreateDirectory(Path.Combine(_folder, "ud")).FullName;
            // Note 1 points at an existing file, note 2 at image document 55, note 3 has neither a
            // file nor a reference, and note 4 points at a file that does not exist. @p0 is the
            // archive naming the Billeder database, and @p1 and @p2 are the two paths.
            _sql.Run(Codes + @"
INSERT INTO ForrDef (ForrDefID, Navn, ForretningsGang, ForrDefArkiv) VALUES (900, 'Billedarkiv', 253, @p0)
INSERT INTO Note (NoteId, Type, Filnavn, Henvisning, ExternReferenceID) VALUES
 (1, 3, 'brev.txt', @p1, NULL), (2, 5, NULL, NULL, 55), (3, 7, NULL, NULL, NULL), (4, 3, 'væk.txt', @p2, NULL)",
                Archive(Settings("Indstillinger", $"DatabaseServer={db.Server}\r\nDatabase=Billeder\r\nBrugernavn={db.UserName}\r\nKodeord={db.Password}\r\n")), linked, linked + ".væk");

            Assert.Equal(Path.Combine(target, "brev.txt"), new NoteExport(_sql.ConnectionString).Export(1, target));
            Assert.Equal("Kære lejer", File.ReadAllText(Path.Combine(target, "brev.txt")));
            Assert.Equal(Path.Combine(target, "2."), new NoteExport(_sql.ConnectionString).Export(2, target));
            // The image file takes the format column as its extension.
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(target, "2.png")));
            var stream = new NoteExport(_sql.ConnectionString).Export(2);
            Assert.Equal("2.png", stream.Key);
            Assert.Equal(image, stream.Value.ToArray());
            // A note with neither a file nor a reference still exports, named by its id with .txt.
            Assert.Equal("3.txt", new NoteExport(_sql.ConnectionString).Export(3).Key);
            // A missing referenced file raises an exception naming the note and the path.
            var e = Assert.Throws<Exception>(() => new NoteExport(_sql.ConnectionString).Export(4, target));
            Assert.Equal($"Fil til henvisning ikke fundet, noteid='4', Filnavn='{linked}.væk'", e.Message);
        }

        [Fact]
        public void BackgroundQueryReportsItsResultAndItsError()
        {
            _sql.Run("INSERT INTO Selskab (SelskabNr, SelskabNavn) VALUES (1, 'Boligselskabet'), (2, 'Afdeling Nord')");
            // Rows are ordered descending, so the first row is company 2.
            var query = new QueryThread { SqlConnectionString = _sql.ConnectionString, SqlString = "select SelskabNr, SelskabNavn from Selskab order by SelskabNr desc", SqlTimeOut = 30 };
            var done = new AutoResetEvent(false);
            int status = -1, dataSetStatus = -1;
            string debug = null;
            DataSet filled = null;
            // OnDone(0) comes before OnDSDone, so a success is waited for on the data set.
            query.OnDSDone += (s, ds) => { dataSetStatus = s; filled = ds; done.Set(); };
            query.OnDone += s => { status = s; if (s != 0) done.Set(); };
            query.QtDebug += m => debug = m;

            query.DoWork("Selskab", new DataSet());
            Assert.True(done.WaitOne(10000));

            Assert.Equal(0, status);
            Assert.Equal(0, dataSetStatus);
            Assert.Equal("Afdeling Nord", filled.Tables["Selskab"].Rows[0]["SelskabNavn"]);
            Assert.Equal(typeof(int), filled.Tables["Selskab"].Columns["SelskabNr"].DataType);

            query.SqlString = "select SelskabNr from Selskaber";
            // The AutoResetEvent cleared itself on the first wait, so this wait is released by
            // OnDone with status 1.
            query.DoWork("Selskab", new DataSet());
            Assert.True(done.WaitOne(10000));

            Assert.Equal(1, status);
            // The server's error text reaches Message, and QtDebug receives the same text with a
            // prefix.
            Assert.StartsWith("Invalid object name 'Selskaber'.", query.Message);
            Assert.StartsWith("ThreadMethod Exception: Invalid object name 'Selskaber'.", debug);
        }
    }
}
