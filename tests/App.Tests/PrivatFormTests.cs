/*
 * Tests the monthly overview form at property and tenant level: loading, settings that widen or
 * narrow the data, the housing-type filter, the jump from a property row to its tenants, mid-month
 * tenancies, comments and the month pickers. The constructor passes the shared AppHost to Skriv on
 * each fresh test instance. Expected amounts come from the Afstemning constants. Each test opens a
 * PrivatForm through IVindue and drives it in the callback, then reads the grid back through Grid
 * and compares formatted amounts made by Beloeb. IVindue returns the captions of other windows
 * that opened, so tests expecting none assert it is empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using KonvBririZaToolbox.Kode;
using Opkraevningstjek;
using Xunit;
using static App.Tests.Afstemning;
using static App.Tests.Brugeren;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>The monthly overview ("Erhverv"): months back from the chosen one, per property and per tenant.</summary>
    public class PrivatFormTests : IClassFixture<AppHost>
    {
        // The month totals (posted + changed after approval + notified where nothing is posted), December to March.
        private const string December = "Felter - December23 Total", Januar = "Felter - Januar24 Total", Februar = "Felter - Februar24 Total", Marts = "Felter - Marts24 Total";
        private readonly AppHost _app;

        public PrivatFormTests(AppHost app)
        {
            _app = app;
            // xUnit builds a new instance for every test, so Skriv runs before each one against
            // the same class-wide AppHost.
            Skriv(app);
        }

        /// <summary>
        /// Rows of the datagc grid, one dictionary per row keyed by column caption, such as Felter
        /// - Ejendom.
        /// </summary>
        private static List<Dictionary<string, string>> Grid(Form form) => Vist(Felt<Control>(form, "datagc"));

        /// <summary>
        /// Compares the given amounts, in order December, January, February, March, with the row's
        /// formatted month totals; passing more or fewer than four makes the sequences differ and
        /// the assertion fail.
        /// </summary>
        private static void Maaneder(Dictionary<string, string> row, params decimal[] beloeb)
        {
            Assert.Equal(beloeb.Select(Beloeb), new[] { December, Januar, Februar, Marts }.Select(m => row[m]));
        }

        [Fact]
        public void HentDataFillsTheGridPerMonthWithTheSettingsFlags()
        {
            Assert.Empty(IVindue(() => new PrivatForm(AfstemningsLevel.Ejendom), form =>
            {
                Hent(form);
                var rows = Grid(form);
                // Keys are company, property and charge type number joined by dashes and sorted as
                // strings: four rows across companies 1 and 2.
                Assert.Equal(new[] { "1-10-1", "1-10-2", "1-20-1", "2-30-1" }, rows.Select(r => r["Felter - Selskab"] + "-" + r["Felter - Ejendom"] + "-" + r["Felter - Opkrævningstype nummer"]).OrderBy(k => k));
                // Anna's rent is notified until it is posted in February; Bo's quarter is posted in January.
                var leje10 = Raekke(rows, 1, 10, 1);
                Assert.Equal("Leje", leje10["Felter - Opkrævningsgruppe"]);
                // January adds three times Bo's rent to Anna's, since his quarter is posted then;
                // March shows Anna's new rent.
                Maaneder(leje10, AnnaLeje, AnnaLeje + 3 * BoLeje, AnnaLeje, AnnaNyLeje);
                // Difference is the March total less the February one; the percentage divides that
                // by the old rent and multiplies by 100.
                Assert.Equal(Beloeb(AnnaNyLeje - AnnaLeje), leje10["Felter - Difference"]);
                Assert.Equal(Beloeb((AnnaNyLeje - AnnaLeje) / AnnaLeje * 100), leje10["Felter - Difference %"]);
                Maaneder(Raekke(rows, 1, 10, 2), AnnaVarme, AnnaVarme, AnnaVarme, AnnaVarme);
                // Dorte's January correction came after March was approved: it counts as a change.
                Maaneder(Raekke(rows, 2, 30, 1), DorteLeje, DorteLeje + DorteRettelse, DorteLeje, DorteLeje);

                // The setting to show properties outside the administration brings in property 40.
                _app.Run("update DsLejeafstemSetting set VisEjendommeAdministrationJN = 1");
                // The settings object is replaced after changing the row and again in finally
                // after changing it back, so a failed assertion still leaves the flag off for the
                // other tests on the shared database.
                Program.ProgramIndstillinger = new Indstillinger();
                try
                {
                    Hent(form);
                    Maaneder(Raekke(Grid(form), 2, 40, 1), FridaLeje, FridaLeje, FridaLeje, FridaLeje);
                }
                finally
                {
                    _app.Run("update DsLejeafstemSetting set VisEjendommeAdministrationJN = 0");
                    Program.ProgramIndstillinger = new Indstillinger();
                }
            }));
        }

        [Fact]
        public void TheHousingTypeFilterNarrowsTheGrid()
        {
            var dialogs = IVindue(() => new PrivatForm(AfstemningsLevel.Ejendom), form =>
            {
                Felt<BarEditItem>(form, "selskabCb").EditValue = 1;
                // The housing-type picker is the form's only ButtonEdit; pressing its button opens
                // the Boligtyper dialog handled by the second callback.
                var boligtype = Controls(form).OfType<ButtonEdit>().Single();
                Controls(boligtype).OfType<Button>().Single().PerformClick();
                // After the dialog closes, the picker shows how many types were chosen.
                Assert.Equal("1 Valgt", Controls(boligtype).OfType<TextBox>().Single().Text);
                Hent(form);
                // The caption combines level, company, year and month name.
                Assert.Equal("Ejendom 1 2024 marts", form.Text);
                var rows = Grid(form);
                Assert.Equal(2, rows.Count);
                // With the filter only two rows remain, and January no longer includes the
                // quarterly rent seen in the unfiltered grid.
                Maaneder(Raekke(rows, 1, 10, 1), AnnaLeje, AnnaLeje, AnnaLeje, AnnaNyLeje);
            }, dlg =>
            {
                // The dialog's available list offers two housing types; index 1, Ungdomsbolig, is
                // selected and moved across by a double click before OK.
                var available = Field<ListBoxControl>(Controls(dlg).OfType<RennoBex.DoubleListboxGeneric<Kode>>().Single(), "availableItemsListBox");
                Assert.Equal(new[] { "Familiebolig", "Ungdomsbolig" }, available.Items.Cast<Kode>().Select(k => k.KodeTekst));
                available.SetSelected(1, true);
                Raise(available, "OnDoubleClick", System.EventArgs.Empty);
                Controls(dlg).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            });
            Assert.Equal(new[] { "Boligtyper" }, dialogs);
        }

        [Fact]
        public void CtrlDOnARowOpensTheTenantLevelAndTotalsAndAnEmptyMonthShow()
        {
            Assert.Empty(IVindue(() => new PrivatForm(AfstemningsLevel.Ejendom), form =>
            {
                Felt<BarEditItem>(form, "selskabCb").EditValue = 1;
                Hent(form);
                var grid = Controls(Felt<Control>(form, "datagc")).OfType<DataGridView>().First();
                // The current cell goes to the first row whose second cell holds property 10, then
                // Ctrl+D is raised on that grid.
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[1].Value.ToString() == "10").Cells[0];
                Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D));

                // The tenant level opens as a second PrivatForm child of the same MDI parent and
                // is waited for before its grid is read.
                var lejere = form.MdiParent.MdiChildren.OfType<PrivatForm>().Single(f => f != form);
                Vent(lejere);
                // Its caption ends in med forfald, so due dates are on when the tenant level opens
                // this way.
                Assert.Equal("lejemål/Lejer 1-10 2024 martsmed forfald", lejere.Text);
                // With due dates, Bo's quarter is not due in March, so only Anna is listed.
                var rows = Grid(lejere);
                Assert.Equal(2, rows.Count);
                // Both charge types of lease 1 are listed for tenant 2, with the same amounts as
                // at property level except January, which lacks the quarterly rent.
                Maaneder(Raekke(rows, 1, 10, 1, 2, "Leje", 1), AnnaLeje, AnnaLeje, AnnaLeje, AnnaNyLeje);
                Maaneder(Raekke(rows, 1, 10, 1, 2, "", 2), AnnaVarme, AnnaVarme, AnnaVarme, AnnaVarme);

                // Ticking the totals box makes group footers always visible.
                Felt<BarEditItem>(form, "totalchk").EditValue = true;
                Assert.Equal(GroupFooterShowMode.VisibleAlways, Felt<BandedGridView>(form, "datagv").OptionsView.GroupFooterShowMode);
                // June 2019 has no data: the grid is empty and the status bar still reports the
                // load as done.
                Hent(form, 2019, 6);
                Assert.Empty(Grid(form));
                Assert.Equal("Data hentet...", Felt<BarStaticItem>(form, "statuslbl").Caption);
            }));
        }

        [Fact]
        public void ATenantMovingInMidMonthIsNotifiedHisDaysOfTheMonth()
        {
            // Gitte moves in on 16 April 2025 (actual days) on her lease's 4,500 rent: 15 of April's 30 days.
            // Hanne moves in on 16 April and out on 25 April on the same rent: 10 of April's 30 days.
            _app.Selskab(3, "Nordbo");
            _app.Ejendom(3, 50, "Egely");
            _app.Lejemaal(3, 50, 1);
            _app.Lejemaal(3, 50, 2);
            var gitte = _app.Lejer(3, 50, 1, 2, "Gitte Lind", new System.DateTime(2025, 4, 16));
            var hanne = _app.Lejer(3, 50, 2, 2, "Hanne Bech", new System.DateTime(2025, 4, 16), new System.DateTime(2025, 4, 25));
            // Both tenants get the lowest KodeId of the DAGEKONVENTION code table as their day
            // convention.
            _app.Run("update Lejer set DageKonvention = (select min(KodeId) from Kode where KodeTabel = 'DAGEKONVENTION') where LejerID in (@p0, @p1)", gitte, hanne);
            _app.Opkrlin(3, 50, 1, "1", 4500m, new System.DateTime(2020, 1, 1));
            _app.Opkrlin(3, 50, 2, "1", 4500m, new System.DateTime(2020, 1, 1));
            Assert.Empty(IVindue(() => new PrivatForm(AfstemningsLevel.Lejer), form =>
            {
                Felt<BarEditItem>(form, "selskabCb").EditValue = 3;
                Felt<BarEditItem>(form, "ejendomNrcb").EditValue = 50;
                Hent(form, 2025, 4);
                // 4,500 × 15 / 30 = 2,250 for the tenant moving in on the 16th, and 4,500 × 10 /
                // 30 = 1,500 for the one staying 16 to 25 April.
                Assert.Equal(Beloeb(2250m), Raekke(Grid(form), 3, 50, 1, 2)["Felter - April25 Total"]);
                Assert.Equal(Beloeb(1500m), Raekke(Grid(form), 3, 50, 2, 2)["Felter - April25 Total"]);

                // The same with only the tenants' own notifications.
                _app.Run("update DsLejeafstemSetting set VisKunLejersVarslingerJN = 1");
                Program.ProgramIndstillinger = new Indstillinger();
                try
                {
                    Hent(form, 2025, 4);
                    // The shorter tenancy keeps its 1,500 when only the tenants' own notifications
                    // are shown.
                    Assert.Equal(Beloeb(1500m), Raekke(Grid(form), 3, 50, 2, 2)["Felter - April25 Total"]);
                }
                finally
                {
                    _app.Run("update DsLejeafstemSetting set VisKunLejersVarslingerJN = 0");
                    Program.ProgramIndstillinger = new Indstillinger();
                }
            }));
        }

        [Fact]
        public void TheTenantLevelCommentsTheTenantClicked()
        {
            // Without due dates the tenant level of property 10 lists Anna (lease 1) and Bo (lease 2).
            Assert.Equal(new[] { "Kommentar selskab 1,  ejendom 10, lejemaal 2, lejer 2" }, IVindue(() => new PrivatForm(AfstemningsLevel.Ejendom), form =>
            {
                Felt<BarEditItem>(form, "selskabCb").EditValue = 1;
                Hent(form);
                // Ctrl+D on the first grid opens the tenant level, as in the previous test.
                Ctrl(Tabeller(form)[0], Keys.D);
                var lejere = form.MdiParent.MdiChildren.OfType<PrivatForm>().Single(f => f != form);
                Vent(lejere);
                // Due dates are switched off and the data reloaded, so the quarterly tenant on
                // lease 2 is listed as well.
                Felt<BarCheckItem>(lejere, "hentmedforfaldchk").Checked = false;
                Hent(lejere);
                // The row is found by its lease column; the comment button then opens a window
                // whose caption names company 1, property 10, lease 2 and tenant 2.
                Klik(Tabeller(lejere)[0], Grid(lejere).FindIndex(r => r["Felter - Lejemål"] == "2"));
                Felt<BarButtonItem>(lejere, "barButtonItem12").PerformClick();
            }));
        }

        [Fact]
        public void TheMonthAndMonthsBackPickersChooseTheColumns()
        {
            Assert.Empty(IVindue(() => new PrivatForm(AfstemningsLevel.Ejendom), form =>
            {
                Felt<BarEditItem>(form, "selskabCb").EditValue = 1;
                Felt<BarEditItem>(form, "aaredt").EditValue = "2024";
                // February is picked by its title-cased month name in the current culture, so the
                // test does not depend on the language of the month list.
                Vaelg(form, "maanededt", CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[1]));
                // Two months back gives three month columns, December to February, ending with the
                // chosen month.
                Vaelg(form, "bagudedt", "2 måneder");
                Felt<BarButtonItem>(form, "barButtonItem1").PerformClick();
                Vent(form);
                Assert.Equal("Ejendom 1 2024 februar", form.Text);
                var carl = Raekke(Grid(form), 1, 20, 1);
                // Only those three columns end in Total, and property 20's row shows the same rent
                // in each.
                Assert.Equal(new[] { December, Januar, Februar }, carl.Keys.Where(k => k.EndsWith(" Total")));
                Assert.Equal(new[] { CarlLeje, CarlLeje, CarlLeje }.Select(Beloeb), new[] { December, Januar, Februar }.Select(m => carl[m]));
            }));
        }
    }
}
