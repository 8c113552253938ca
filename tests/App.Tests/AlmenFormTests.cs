/*
 * Drives the "almen" reconciliation window at property level on the shared host data. Each test
 * opens the window as an MDI child through IVindue, fetches a month with Hent, reads the pivot's
 * inner DataGridView through Vist, and finds rows by company and property with Raekke. It then
 * compares the cells against the Afstemning constants, formatted as Beloeb formats them. Every
 * test in the class uses the same AppHost, and Skriv writes the data only while Selskab is empty,
 * so the tests never change the data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPivotGrid;
using Opkraevningstjek;
using Xunit;
using static App.Tests.Afstemning;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>The "almen" reconciliation: per property from the installed procedures, and per tenant from a cell.</summary>
    public class AlmenFormTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// These are the header prefixes of the pivot's data columns: joined with Forskel or
        /// ForskelVarslet they give a full header such as "Leje - 1 - Husleje - Forskel februar til
        /// marts".
        /// </summary>
        private const string Leje = "Leje - 1 - Husleje - ", Varme = "2 - Varme - ";
        private const string Forskel = "Forskel februar til marts", ForskelVarslet = "Forskel februar til varslet marts";

        public AlmenFormTests(AppHost app)
        {
            Skriv(app);
        }

        /// <summary>
        /// IVindue closes every dialog by default and returns the dialogs' captions, so
        /// Assert.Empty fails the test if any message box opened during the job.
        /// </summary>
        private static void IAlmenForm(AfstemningsLevel level, System.Action<AlmenForm> job)
        {
            Assert.Empty(IVindue(() => new AlmenForm(level), job));
        }

        private static PivotGridControl Pivot(Form form) => Felt<PivotGridControl>(form, "pivotgrid");

        /// <summary>
        /// This only sets the ribbon editor; the fetch filters take effect at the next Hent, while
        /// totalchk in the last test changes the shown pivot at once.
        /// </summary>
        private static void Set(Form form, string editor, object value) => Felt<BarEditItem>(form, editor).EditValue = value;

        [Fact]
        public void HentDataShowsTheDifferencesPerPropertyForAllCompaniesAndForOne()
        {
            IAlmenForm(AfstemningsLevel.Ejendom, form =>
            {
                Hent(form);
                // The caption is the level, the company (empty for all, hence the two spaces), the
                // year and the month name.
                Assert.Equal("Ejendom  2024 marts", form.Text);
                var rows = Vist(Pivot(form));
                // These are one row per property, a total per company and a grand total; property
                // 40 is missing because it left the administration before the month.
                Assert.Equal(new[] { "1", "1", "1 Total", "2", "2 Total", "Grand Total" }, rows.Select(r => r["Selskabnr"]));
                // Anna's rent rose from 5000 to 5100 and Bo (quarterly) is not yet posted: his notified term is a quarter's rent.
                var ejendom10 = Raekke(rows, 1, 10);
                // The March rent of 5100 less February's 5000 gives 100.00.
                Assert.Equal(Beloeb(AnnaNyLeje - AnnaLeje), ejendom10[Leje + Forskel]);
                // The quarterly term of 3 * 3000 = 9000 less February's rent of 5000 in property
                // 10 gives 4000.00.
                Assert.Equal(Beloeb(3 * BoLeje - AnnaLeje), ejendom10[Leje + ForskelVarslet]);
                // Anna's heating is not posted in March: the notified amount stands in for it.
                Assert.Equal(Beloeb(-AnnaVarme), ejendom10[Varme + Forskel]);
                // The notified March heating of 400 equals February's 400, so the notified
                // difference is 0.00.
                Assert.Equal(Beloeb(0), ejendom10[Varme + ForskelVarslet]);
                // Property 20 is posted in March, so nothing is notified: 0 - 4000 gives -4000.00.
                Assert.Equal(Beloeb(-CarlLeje), Raekke(rows, 1, 20)[Leje + ForskelVarslet]);
                // Erik moves in on 16 March: 16 of March's 31 days of his rent are notified.
                var ejendom30 = Raekke(rows, 2, 30);
                // The back-dated correction is dated January, so March and February both hold 6000
                // and differ by 0.00.
                Assert.Equal(Beloeb(0), ejendom30[Leje + Forskel]);
                // 6000 * 16 / 31 = 3096.77... less February's 6000 gives -2903.23 after rounding
                // to two decimals.
                Assert.Equal(Beloeb(ErikLeje * 16 / 31 - DorteLeje), ejendom30[Leje + ForskelVarslet]);

                // With company 1 chosen, the caption shows it and only company 1's rows come back.
                Set(form, "selskabCb", 1);
                Hent(form);
                Assert.Equal("Ejendom 1 2024 marts", form.Text);
                rows = Vist(Pivot(form));
                Assert.Equal(new[] { "1", "1", "1 Total", "Grand Total" }, rows.Select(r => r["Selskabnr"]));
                // Property 10's figure must not depend on whether the other company is fetched
                // too.
                Assert.Equal(ejendom10[Leje + ForskelVarslet], Raekke(rows, 1, 10)[Leje + ForskelVarslet]);
            });
        }

        /// <summary>
        /// Total rows have an empty Ejendomnr, so this leaves one "company-property" key per
        /// property row.
        /// </summary>
        private static IEnumerable<string> Ejendomme(List<Dictionary<string, string>> rows)
        {
            return rows.Where(r => r["Ejendomnr"] != "").Select(r => r["Selskabnr"] + "-" + r["Ejendomnr"]);
        }

        [Fact]
        public void TheFiltersNarrowTheFigures()
        {
            IAlmenForm(AfstemningsLevel.Ejendom, form =>
            {
                // The first entry is "Alle", followed by one entry per administrator, shown as
                // initials, two spaces and the name.
                Assert.Equal(new[] { "Alle", "ANNE  Anne Berg" }, Felt<RepositoryItemImageComboBox>(form, "administratorcb").Items.Select(i => i.Description));
                Set(form, "administratoredt", "ANNE");
                Hent(form);
                // The administrator looks after properties 10 and 30, so 20 drops out.
                Assert.Equal(new[] { "1-10", "2-30" }, Ejendomme(Vist(Pivot(form))));

                // Only tenants billed monthly: Bo's quarterly rent drops out of property 10.
                Set(form, "administratoredt", null);
                Set(form, "maanedchk", true);
                Hent(form);
                var rows = Vist(Pivot(form));
                Assert.Equal(new[] { "1-10", "1-20", "2-30" }, Ejendomme(rows));
                Assert.Equal(Beloeb(AnnaNyLeje - AnnaLeje), Raekke(rows, 1, 10)[Leje + Forskel]);
                // With the quarterly lease left out, nothing in property 10 is notified: 0 - 5000
                // gives -5000.00.
                Assert.Equal(Beloeb(0 - AnnaLeje), Raekke(rows, 1, 10)[Leje + ForskelVarslet]);
                // Without the old-postings option, the correction is not counted even though it
                // exists.
                Assert.Equal(Beloeb(0), Raekke(rows, 2, 30)[Leje + "Sum gl. Poster"]);

                // Old postings: Dorte's January correction came after March was approved.
                Set(form, "maanedchk", false);
                Set(form, "medtagglchk", true);
                Hent(form);
                Assert.Equal("Ejendom  2024 marts gl. poster", form.Text);
                rows = Vist(Pivot(form));
                // The 150 correction was booked after March was approved for property 30, so it
                // counts as an old posting there and not in property 10.
                Assert.Equal(Beloeb(DorteRettelse), Raekke(rows, 2, 30)[Leje + "Sum gl. Poster"]);
                Assert.Equal(Beloeb(0), Raekke(rows, 1, 10)[Leje + "Sum gl. Poster"]);
            });
        }

        [Fact]
        public void CtrlDOpensTheTenantLevelOfTheFocusedProperty()
        {
            IAlmenForm(AfstemningsLevel.Ejendom, form =>
            {
                Hent(form);
                var grid = Controls(Pivot(form)).OfType<DataGridView>().First();
                // Column 1 holds the property number, so this is the first row of property 10.
                var row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[1].Value?.ToString() == "10");
                grid.CurrentCell = row.Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == Leje + Forskel).Index];
                // Ctrl+D is raised through the pivot's OnKeyDown handler, as a key press would do.
                Raise(Pivot(form), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D));

                // The tenant level opens as a second MDI child of the same main window, and Single
                // requires exactly one.
                var lejere = (AlmenForm)form.MdiParent.MdiChildren.Single(f => f != form);
                Vent(lejere);
                Assert.Equal("lejemål/Lejer 1-10 2024 marts", lejere.Text);
                var rows = Vist(Pivot(lejere));
                // One row per tenant (company-property-lease-tenant) per charge type; the empty
                // entries are total rows.
                Assert.Equal(new[] { "1-10-1-2", "1-10-2-2", "", "1-10-1-2", "", "" }, rows.Select(r => r["Lejer"]));
                // Raekke matches the first columns in order: the charge type, then the tenant.
                var anna = Raekke(rows, "1 Husleje", "1-10-1-2");
                Assert.Equal(Beloeb(AnnaLeje), anna["Boligberegnet februar"]);
                Assert.Equal(Beloeb(AnnaNyLeje), anna["Boligberegnet marts"]);
                Assert.Equal(Beloeb(AnnaNyLeje - AnnaLeje), anna[Forskel]);
                Assert.Equal(Beloeb(-AnnaVarme), Raekke(rows, "2 Varme", "1-10-1-2")[Forskel]);
                Assert.Equal(Beloeb(0), Raekke(rows, "2 Varme", "1-10-1-2")[ForskelVarslet]);
            });
        }

        [Fact]
        public void TotalsTheMonthPickerAndAnEmptyMonth()
        {
            IAlmenForm(AfstemningsLevel.Ejendom, form =>
            {
                // February is fetched, so the differences run from January to February.
                Hent(form, Aar, 2);
                Assert.Equal("Ejendom  2024 februar", form.Text);
                // Carl's February rent has no January posting before it.
                Assert.Equal(Beloeb(CarlLeje), Raekke(Vist(Pivot(form)), 1, 20)["Leje - 1 - Husleje - Forskel januar til februar"]);

                // Switching totals on or off reshapes the shown pivot without a new fetch.
                Set(form, "totalchk", true);
                Assert.Equal("Grand Total", Vist(Pivot(form)).Last()["Selskabnr"]);
                Set(form, "totalchk", false);
                Assert.Equal(new[] { "1", "1", "2" }, Vist(Pivot(form)).Select(r => r["Selskabnr"]));

                // No postings precede 2020, so the pivot is empty, yet the fetch still reports
                // success in the status bar.
                Hent(form, 2019, 6);
                Assert.Empty(Vist(Pivot(form)));
                Assert.Equal("Data hentet...", Felt<BarStaticItem>(form, "statuslbl").Caption);
            });
        }
    }
}
