using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraBars;
using KonvBririZaToolbox.Db;
using Opkraevningstjek;
using Opkraevningstjek.Classes;
using PrinterStandIn;
using Xunit;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>Export, print and data files of every screen, on a month with data.</summary>
    public class ExportTests : IClassFixture<AppHost>
    {
        private static readonly Dictionary<string, Func<Form>> Screens = new Dictionary<string, Func<Form>>
        {
            ["AlmenForm"] = () => new AlmenForm(AfstemningsLevel.Ejendom),
            ["PrivatForm"] = () => new PrivatForm(AfstemningsLevel.Ejendom),
            ["PrivatPivotForm"] = () => new PrivatPivotForm(AfstemningsLevel.Ejendom),
            ["AfstemningsListeForm"] = () => new AfstemningsListeForm(),
            ["AfstemningsListeFormTjek"] = () => new AfstemningsListeFormTjek(),
            ["AfstemningsListeFormUdvidet"] = () => new AfstemningsListeFormUdvidet(),
        };

        private static readonly string PrintJobs = Path.Combine(Path.GetTempPath(), "print-jobs-" + Guid.NewGuid().ToString("N"));

        // Mono prints through libcups, which reads CUPS_SERVER at its first call on a thread and keeps it:
        // point it at the printer stand-in before any test prints.
        static ExportTests()
        {
            Environment.SetEnvironmentVariable("CUPS_SERVER", new PrinterServer(PrintJobs).Address);
        }

        public ExportTests(AppHost app)
        {
            if (Convert.ToInt32(app.Scalar("select count(*) from Selskab")) == 0) Data(app);
        }

        /// <summary>Company 1 with property 10, whose one tenant pays the rent (charge type 1) in February and March 2024; March approved and commented.</summary>
        private static void Data(AppHost db)
        {
            var admin = db.Kode("FUNKTION", 1, "Administrator");
            var familie = db.Kode("BOLIGTYPE", 0, "Familiebolig", true);
            db.OpkrType("1", "Husleje", db.Kode("OPKRGRUPPE", 1, "Leje"));
            db.Indstil("1", admin);
            db.Selskab(1, "Østbo");
            db.Administrator("JENS", "Jens Hansen", admin, db.Ejendom(1, 10, "Ågården"));
            var start = new DateTime(2020, 1, 1);
            db.Lejemaal(1, 10, 1, familie);
            var anna = db.Lejer(1, 10, 1, 2, "Anna Holm", start);
            db.Opkrlin(1, 10, 1, "1", 5000m, start);
            db.BoligPos(anna, "1", new DateTime(2024, 2, 1), 5000m);
            db.BoligPos(anna, "1", new DateTime(2024, 3, 1), 5000m);
            var unikdb = new BririZaDatabase(db.DbId);
            AcceptClass.SaveAcceptance(unikdb, 1, 10, "JENS", new DateTime(2024, 3, 5), "Marts ok", 2024, 3, 0);
            CommentClass.SaveOpkrtypeComment(unikdb, 1, 10, 1, 2, "1", "JENS", new DateTime(2024, 3, 5), "Husleje tjekket", 2024, 3, 3);
        }

        /// <summary>The user picks March (or the given month) 2024 and fetches; waits until the screen shows rows.</summary>
        private static void Hent(Form form, int maaned = 3)
        {
            Field<BarEditItem>(form, "aaredt").EditValue = 2024;
            Field<BarEditItem>(form, "maanededt").EditValue = maaned;
            User.Hent(form);
            User.Wait(() => Table(form).Rows.Count > 0);
        }

        /// <summary>The screen's grid (the main one of a master-detail list).</summary>
        private static DataGridView Table(Form form)
        {
            return (DataGridView)User.Find(form, c => c is DataGridView);
        }

        /// <summary>The texts the screen shows, its column headers and its rows' cells, that match.</summary>
        private static List<string> Shown(Form form, Func<string, bool> match)
        {
            var grid = Table(form);
            return grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)
                .Concat(grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => c.Value?.ToString() ?? ""))
                .Where(match).Distinct().ToList();
        }

        /// <summary>The text a file holds, as a reader of its format sees it.</summary>
        private static string Text(string file)
        {
            switch (Path.GetExtension(file))
            {
                case ".html":
                    return WebUtility.HtmlDecode(File.ReadAllText(file));
                case ".rtf":
                    return Regex.Replace(File.ReadAllText(file), @"\\u(-?\d+)\?", m => ((char)short.Parse(m.Groups[1].Value)).ToString());
                case ".pdf":
                    return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(file));
                default:
                    using (var zip = ZipFile.OpenRead(file))
                        return string.Join("|", zip.Entries.Where(e => e.Name.EndsWith(".xml")).Select(e =>
                        {
                            using (var stream = e.Open()) return string.Join("|", XDocument.Load(stream).Descendants().Where(x => !x.HasElements).Select(x => x.Value));
                        }));
            }
        }

        [Theory]
        [InlineData("AlmenForm")]
        [InlineData("PrivatForm")]
        [InlineData("PrivatPivotForm")]
        [InlineData("AfstemningsListeForm")]
        [InlineData("AfstemningsListeFormTjek")]
        [InlineData("AfstemningsListeFormUdvidet")]
        public void TheScreenExportsPreviewsAndPrintsWhatItShows(string screen)
        {
            Run(() =>
            {
                using (var form = Screens[screen]())
                {
                    Show(form);
                    Hent(form);
                    // Words, as a workbook keeps numbers and dates as values.
                    var shown = Shown(form, t => t.Any(char.IsLetter));
                    Assert.Contains(shown, t => t == "Leje" || t == "marts" || t.Contains("Husleje"));

                    // Excel, Pdf, Rtf, Html and Word: each writes a new file holding what the screen shows, then has the
                    // desktop open it; Mono 6.8 on Linux refuses a document, so the user is told where the file is.
                    foreach (var export in new[] { "barButtonItem4:xlsx", "barButtonItem5:pdf", "barButtonItem6:rtf", "barButtonItem9:html", "barButtonItem10:docx" })
                    {
                        var pattern = "*." + export.Split(':')[1];
                        var before = Directory.GetFiles(Path.GetTempPath(), pattern);
                        var told = "";
                        Assert.Equal(new[] { "Eksport" }, Answering(() => User.Click(form, export.Split(':')[0]), f => { told = Field<string>(f, "msgbox_text"); f.Close(); }));
                        var file = Directory.GetFiles(Path.GetTempPath(), pattern).Except(before).Single();
                        Assert.Contains(file, told);
                        var text = Text(file);
                        if (file.EndsWith(".pdf"))
                        {
                            // Every header and cell whole, in columns as wide as their texts; plain streams, as PDFsharp 6.2's
                            // Flate streams lack the zlib checksum that readers check.
                            Assert.Matches(@"^%PDF-[\s\S]*/MediaBox\s*\[0 0 842 595\]", text);
                            Assert.DoesNotContain("/FlateDecode", text);
                            Assert.All(Shown(form, t => t != ""), t => Assert.Contains("(" + t + ") Tj", text));
                        }
                        else Assert.All(shown, t => Assert.Contains(t, text));
                    }

                    // The preview draws A4 landscape pages; printing sends the same pages to the printer as a PostScript job.
                    var previewed = 0;
                    Assert.Equal(new[] { "Preview" }, Answering(() => User.Click(form, "barButtonItem7"), f =>
                    {
                        var pages = User.All(f).OfType<PictureBox>().ToList();
                        Assert.NotEmpty(pages);
                        Assert.All(pages, p => Assert.Equal(new System.Drawing.Size(1169, 827), p.Image.Size));
                        previewed = pages.Count;
                        f.Close();
                    }));
                    var jobs = Directory.GetFiles(PrintJobs);
                    User.Click(form, "barButtonItem8");
                    var job = File.ReadAllText(Directory.GetFiles(PrintJobs).Except(jobs).Single());
                    Assert.Matches($@"^%!PS-Adobe-3\.0\n[\s\S]*%%Pages: {previewed}\n[\s\S]*%%DocumentMedia: 297x210mm 841 595 ", job);
                    // Every header and cell whole: the job spaces a text's letters ("[(1)-20(0)]TJ"), writes "æ" as "\346" and
                    // draws a ligature ("ff", "fi", "fl") from another font.
                    var printed = Regex.Replace(Regex.Replace(job, @"\)\s*-?\d+\s*\(", ""), @"\\([0-7]{3})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 8)).ToString());
                    Assert.All(Shown(form, t => t != "" && !Regex.IsMatch(t, "f[fil]")), t => Assert.Contains("(" + t + ")", printed));
                }
            });
        }

        [Theory]
        [InlineData("AlmenForm")]
        [InlineData("PrivatForm")]
        public void TheScreenSavesTheShownDataToAFileAndLoadsItBack(string screen)
        {
            var fil = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
            Run(() =>
            {
                List<string> saved;
                using (var form = Screens[screen]())
                {
                    Show(form);
                    Hent(form);
                    saved = Rows(form);
                    Assert.Equal(new[] { "Gem data til fil" }, Answering(() => User.Click(form, "barButtonItem18"), f => User.ChooseFile(f, fil)));
                }
                Assert.Contains("<SelskabNr", File.ReadAllText(fil));
                using (var form = Screens[screen]())
                {
                    // February is shown when the saved March is loaded.
                    Show(form);
                    Hent(form, 2);
                    Assert.NotEqual(saved, Rows(form));
                    Assert.Equal(new[] { "Indlæs data fra fil" }, Answering(() => User.Click(form, "barButtonItem19"), f => User.ChooseFile(f, fil)));
                    Application.DoEvents();
                    Assert.Equal(saved, Rows(form));
                }
            });
        }

        private static List<string> Rows(Form form)
        {
            var grid = Table(form);
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
        }
    }
}
