/*
 * Checks the pivot form of the monthly overview against the reconciliation data that Skriv writes
 * in the constructor. It covers the month totals per property, the difference column, the grand
 * total switch, and drilling from one cell into a tenant-level pivot window. Expected amounts are
 * built from the Afstemning constants and formatted with Beloeb, so the test follows changes in
 * that data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Opkraevningstjek;
using Xunit;
using static App.Tests.Afstemning;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>The monthly overview as a pivot: the same month totals per property, and per tenant from a cell.</summary>
    public class PrivatPivotFormTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// Captions of the pivot's month total columns, December 2023 through March 2024.
        /// </summary>
        private const string December = "December23 Total", Januar = "Januar24 Total", Februar = "Februar24 Total", Marts = "Marts24 Total";

        public PrivatPivotFormTests(AppHost app)
        {
            Skriv(app);
        }

        private static List<Dictionary<string, string>> Pivot(Form form) => Vist(Felt<Control>(form, "pivotgrid"));

        /// <summary>
        /// Formats the given amounts and compares them, in order, with the row's four month cells.
        /// </summary>
        private static void Maaneder(Dictionary<string, string> row, params decimal[] beloeb)
        {
            Assert.Equal(beloeb.Select(Beloeb), new[] { December, Januar, Februar, Marts }.Select(m => row[m]));
        }

        [Fact]
        public void HentDataShowsTheMonthTotalsAndCtrlDOnACellOpensTheTenantLevel()
        {
            Assert.Empty(IVindue(() => new PrivatPivotForm(AfstemningsLevel.Ejendom), form =>
            {
                Hent(form);
                var rows = Pivot(form);
                // Four property-level rows, three in company 1 and one in company 2.
                Assert.Equal(new[] { "1", "1", "1", "2" }, rows.Select(r => r["Selskab"]));
                var leje10 = Raekke(rows, 1, 10, 1, "Leje");
                Maaneder(leje10, AnnaLeje, AnnaLeje + 3 * BoLeje, AnnaLeje, AnnaNyLeje);
                // The pivot adds up the differences of Anna's housing type (from February) and Bo's quarterly terms (from January).
                Assert.Equal(Beloeb(AnnaNyLeje - AnnaLeje - 3 * BoLeje), leje10["Difference"]);
                Maaneder(Raekke(rows, 1, 10, 2, ""), AnnaVarme, AnnaVarme, AnnaVarme, AnnaVarme);
                Maaneder(Raekke(rows, 2, 30, 1, "Leje"), DorteLeje, DorteLeje + DorteRettelse, DorteLeje, DorteLeje);

                // Switching totals on adds a grand total as the last row. Switching it off must
                // give back the original row count.
                Felt<BarEditItem>(form, "totalchk").EditValue = true;
                var grandTotal = Pivot(form).Last();
                Assert.Equal("Grand Total", grandTotal["Selskab"]);
                Assert.Equal(Beloeb(AnnaLeje + 3 * BoLeje + AnnaVarme + CarlLeje + DorteLeje + DorteRettelse), grandTotal[Januar]);
                Felt<BarEditItem>(form, "totalchk").EditValue = false;
                Assert.Equal(rows.Count, Pivot(form).Count);

                var grid = Controls(Felt<Control>(form, "pivotgrid")).OfType<DataGridView>().First();
                // Puts the cursor on the first row's March cell, so Ctrl+D drills into that row
                // and month. The new window's caption below names 1-10 and March 2024.
                grid.CurrentCell = grid.Rows[0].Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == Marts).Index];
                Raise(Felt<Control>(form, "pivotgrid"), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D));
                // The drill-down opens as a second pivot window under the same MDI parent, found
                // as the one that is not the current form.
                var lejere = form.MdiParent.MdiChildren.OfType<PrivatPivotForm>().Single(f => f != form);
                Vent(lejere);
                Assert.Equal("lejemål/Lejer 1-10 2024 marts", lejere.Text);
                rows = Pivot(lejere);
                Assert.Equal(3, rows.Count);
                Maaneder(Raekke(rows, 1, 10, 1, 2, "Leje", 1), AnnaLeje, AnnaLeje, AnnaLeje, AnnaNyLeje);
                var bo = Raekke(rows, 1, 10, 2, 2, "Leje", 1);
                // The quarterly tenant is charged only in January, three terms at once, so its
                // difference is minus that amount.
                Maaneder(bo, 0, 3 * BoLeje, 0, 0);
                Assert.Equal(Beloeb(-3 * BoLeje), bo["Difference"]);
            }));
        }
    }
}
