/*
 * Checks how comments on one month's figures are added and removed in three reconciliation
 * windows, and who they are saved under. Each test seeds tenant data, opens a window at tenant
 * level on the UI thread, fetches March 2024 for company 1 and property 10, and focuses a grid
 * row. It then clicks the window's bar buttons with scripted dialog answers and reads
 * DsLejeafstemKommentar back as '|'-joined rows, with an empty field for each null column. The
 * tests also check which comment buttons the window offers before and after each change.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraPivotGrid;
using Opkraevningstjek;
using Xunit;
using static App.Tests.Brugeren;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>Comments on a month's figures at tenant, lease, property and charge-type level in the reconciliation windows.</summary>
    public class CommentTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The AppHost fixture is shared by every test in this class, because xUnit passes the same
        /// instance through IClassFixture.
        /// </summary>
        private readonly AppHost _app;

        public CommentTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>
        /// Ordering by the three key columns puts broader comments first, because SQL Server sorts
        /// nulls lowest: the property row "|||JENS|…" comes before the lease row "1|||…" and the
        /// tenant row "1|2||…".
        /// </summary>
        private const string Kommentarer = "select LejemaalNr, LejerNr, OpkrTypeNr, KommentarAf, KommentarTekst from DsLejeafstemKommentar order by LejemaalNr, LejerNr, OpkrTypeNr";

        [Fact]
        public void PrivatFormCommentsOnTenantLeaseAndPropertyAndRemovesThem()
        {
            // Seeds the data before Run, so the rows exist when the window fetches.
            Godkendelsesdata.Lejerdata(_app);
            Run(() =>
            {
                using (var form = new PrivatForm(AfstemningsLevel.Lejer))
                {
                    Show(form);
                    // The arguments match the inserted comment rows further down: Aar 2024, Maaned
                    // 3, SelskabNr 1 and EjendomNr 10.
                    Hent(form, 2024, 3, 1, 10);
                    var tabel = Tabeller(form)[0];
                    // Moving to row 1 and back leaves row 0, the tenant 2 of lease 1, focused
                    // before the buttons are read.
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    // The expected string gives each asked button's name in order, with '-' where
                    // it is not offered. With no comments yet, only the add buttons for tenant
                    // (12) and lease (14) are offered.
                    Assert.Equal("barButtonItem12|-|barButtonItem14|-", Knapper(form, "barButtonItem12", "barButtonItem13", "barButtonItem14", "barButtonItem20"));
                    Klik(form, "barButtonItem26", Svar("Ejendom-note"));
                    // The tenant's own comment starts empty, whatever the property's says.
                    string forudfyldt = null;
                    Klik(form, "barButtonItem12", f => { forudfyldt = f.Controls.OfType<TextBox>().Single().Text; Svar("Lejer-note")(f); });
                    Assert.Equal("", forudfyldt);
                    // An empty comment is saved as it is.
                    Klik(form, "barButtonItem14", Svar(""));
                    // Button 26 saved the property row (all keys empty), button 14 the lease row
                    // and button 12 the tenant row, all under JENS.
                    Assert.Equal(new[] { "|||JENS|Ejendom-note", "1|||JENS|", "1|2||JENS|Lejer-note" }, _app.Rows(Kommentarer));
                    Assert.Equal("Kommentar opdateret", Field<BarItem>(form, "statuslbl").Caption);

                    Klik(tabel, 1);
                    // With tenant and lease comments in place, the remove buttons 13 and 20
                    // replace the add buttons.
                    Assert.Equal("-|barButtonItem13|-|barButtonItem20", Knapper(form, "barButtonItem12", "barButtonItem13", "barButtonItem14", "barButtonItem20"));
                    Klik(form, "barButtonItem13", Svar());
                    Assert.Equal(new[] { "|||JENS|Ejendom-note", "1|||JENS|" }, _app.Rows(Kommentarer));
                    Klik(form, "barButtonItem20", Svar());
                    Assert.Equal(new[] { "|||JENS|Ejendom-note" }, _app.Rows(Kommentarer));
                    // Button 27 removes the property comment, which leaves the table empty.
                    Klik(form, "barButtonItem27", Svar());
                    Assert.Empty(_app.Rows(Kommentarer));

                    // The comment on the focused tenant's charge type is the user's, beside another user's tenant comment; and its removal.
                    _app.Run("insert into DsLejeafstemKommentar (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarTekst) values (1, 10, 1, 2, 2024, 3, 'ANNE', 'Anne-note')");
                    // Fetched again, so the window sees the row inserted outside it.
                    Hent(form, 2024, 3, 1, 10);
                    Klik(Tabeller(form)[0], 0);
                    Klik(form, "barButtonItem24", Svar("Husleje-note"));
                    // The charge-type row carries OpkrTypeNr 1 under JENS, while ANNE's tenant row
                    // stays as it was.
                    Assert.Equal(new[] { "1|2||ANNE|Anne-note", "1|2|1|JENS|Husleje-note" }, _app.Rows(Kommentarer));
                    Klik(form, "barButtonItem25", Svar());
                    Assert.Equal(new[] { "1|2||ANNE|Anne-note" }, _app.Rows(Kommentarer));
                }
            });
        }
        }

    /// <summary>Comments at every level, with the warning before a second comment, in the pivot reconciliation window.</summary>
    public class PrivatPivotFormKommentarTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public PrivatPivotFormKommentarTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void PrivatPivotFormCommentsOnEveryLevelWarnsOfASecondCommentAndRemovesThem()
        {
            Godkendelsesdata.Lejerdata(_app);
            // Unlike Kommentarer, this query includes SelskabNr, so the general comment with no
            // company shows as a row with empty keys.
            const string kommentarer = "select SelskabNr, LejemaalNr, LejerNr, OpkrTypeNr, KommentarTekst from DsLejeafstemKommentar order by SelskabNr, LejemaalNr, LejerNr, OpkrTypeNr";
            Run(() =>
            {
                using (var form = new PrivatPivotForm(AfstemningsLevel.Lejer))
                {
                    Show(form);
                    Hent(form, 2024, 3, 1, 10);
                    var tabel = Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0];
                    Klik(tabel, 0);
                    // The first tenant comment is saved without a confirmation.
                    Klik(form, "barButtonItem12", Svar("Lejer-note"));
                    // A second tenant comment asks first, then replaces the first one.
                    Assert.Equal("Bekræft", Answering(() => Field<BarItem>(form, "barButtonItem12").PerformClick(), Svar("Ny lejer-note"))[0]);
                    Klik(form, "barButtonItem14", Svar("Lejemål-note"));
                    Klik(form, "barButtonItem26", Svar("Ejendom-note"));
                    // The second argument picks the level. The expected rows show 3 as tenant
                    // ("1|1|2|1"), 4 as property ("1|||1") and 1 as general ("|||1", no company).
                    Klik(form, "barButtonItem24", Svar("Husleje for lejeren", 3));
                    Klik(form, "barButtonItem24", Svar("Husleje for ejendommen", 4));
                    Klik(form, "barButtonItem24", Svar("Husleje generelt", 1));
                    // Closing the confirmation instead of answering it keeps the existing "Husleje
                    // generelt" row, as the next assertion shows.
                    Assert.Equal("Bekræft", Answering(() => Field<BarItem>(form, "barButtonItem24").PerformClick(), f => f.Close())[0]);
                    // Only "Ny lejer-note" remains at tenant level, so the second comment replaced
                    // the first.
                    Assert.Equal(new[] { "|||1|Husleje generelt", "1||||Ejendom-note", "1|||1|Husleje for ejendommen", "1|1|||Lejemål-note", "1|1|2||Ny lejer-note", "1|1|2|1|Husleje for lejeren" },
                        _app.Rows(kommentarer));
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    // With comments at every level, only the remove buttons 13, 20 and 27 are
                    // offered. Buttons 24 and 25 are both offered, since charge-type comments
                    // exist while more can still be added.
                    Assert.Equal("-|barButtonItem13|-|barButtonItem20|-|barButtonItem27|barButtonItem24|barButtonItem25",
                        Knapper(form, "barButtonItem12", "barButtonItem13", "barButtonItem14", "barButtonItem20", "barButtonItem26", "barButtonItem27", "barButtonItem24", "barButtonItem25"));

                    // Level 3 removes only the tenant's charge-type comment; the property and
                    // general ones stay.
                    Klik(form, "barButtonItem25", Svar(niveau: 3));
                    Assert.Equal(new[] { "|||1|Husleje generelt", "1||||Ejendom-note", "1|||1|Husleje for ejendommen", "1|1|||Lejemål-note", "1|1|2||Ny lejer-note" }, _app.Rows(kommentarer));
                    Klik(form, "barButtonItem13", Svar());
                    Klik(form, "barButtonItem20", Svar());
                    Assert.Equal(new[] { "|||1|Husleje generelt", "1||||Ejendom-note", "1|||1|Husleje for ejendommen" }, _app.Rows(kommentarer));
                    Klik(form, "barButtonItem27", Svar());
                    Assert.Equal(new[] { "|||1|Husleje generelt" }, _app.Rows(kommentarer));
                    // Beside another user's tenant comment, the charge-type comment is the user's.
                    _app.Run("insert into DsLejeafstemKommentar (SelskabNr, EjendomNr, LejemaalNr, LejerNr, Aar, Maaned, KommentarAf, KommentarTekst) values (1, 10, 1, 2, 2024, 3, 'ANNE', 'Anne-note')");
                    Hent(form, 2024, 3, 1, 10);
                    Klik(Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0], 0);
                    Klik(form, "barButtonItem24", Svar("Husleje for lejeren", 3));
                    // ANNE sorts first because her row's null OpkrTypeNr sorts lowest. JENS's
                    // charge-type comment is saved under the user, not under ANNE.
                    Assert.Equal(new[] { "ANNE", "JENS" }, _app.Rows("select KommentarAf from DsLejeafstemKommentar where LejerNr = 2 order by OpkrTypeNr"));
                }
            });
        }
    }

    /// <summary>Comments at every level in the pivot window over the "almen" procedures, at tenant level.</summary>
    public class AlmenFormKommentarTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public AlmenFormKommentarTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void AlmenFormCommentsOnEveryLevelAndRemovesThem()
        {
            Godkendelsesdata.Lejerdata(_app);
            // Without SelskabNr, the general charge-type comment shows as "||1|…", like the
            // property-level one; a later query tells them apart by SelskabNr.
            const string kommentarer = "select LejemaalNr, LejerNr, OpkrTypeNr, KommentarTekst from DsLejeafstemKommentar order by LejemaalNr, LejerNr, OpkrTypeNr";
            var knapper = new[] { "barButtonItem12", "barButtonItem13", "barButtonItem14", "barButtonItem20", "barButtonItem26", "barButtonItem27" };
            Run(() =>
            {
                using (var form = new AlmenForm(AfstemningsLevel.Lejer))
                {
                    Show(form);
                    Hent(form, 2024, 3, 1, 10);
                    var tabel = Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0];
                    // Captures every column of every row before any comment, to compare after the
                    // refetch.
                    var tal = Raekker(tabel, Enumerable.Range(0, tabel.ColumnCount).ToArray());
                    // Moving focus to row 2 and back to row 0 re-focuses the same tenant. It is
                    // repeated after each change whose effect on the buttons is read.
                    Action fokus = () => { Klik(tabel, 2); Klik(tabel, 0); };
                    fokus();
                    Klik(form, "barButtonItem26", Svar("Ejendom-note"));
                    fokus();
                    // The property's comment leaves the tenant and the lease without one.
                    Assert.Equal("barButtonItem12|-|barButtonItem14|-|-|barButtonItem27", Knapper(form, knapper));
                    // The charge-type comments come first: the tenant's and the lease's own comments are saved beside them.
                    Klik(form, "barButtonItem24", Svar("Husleje for lejeren", 3));
                    // Level 2 is the lease level here: the row is "1||1" (lease 1, no tenant).
                    Klik(form, "barButtonItem24", Svar("Husleje for lejemålet", 2));
                    Klik(form, "barButtonItem24", Svar("Husleje for ejendommen", 4));
                    Klik(form, "barButtonItem12", Svar("Lejer-note"));
                    Klik(form, "barButtonItem14", Svar("Lejemål-note"));
                    Assert.Equal(new[] { "|||Ejendom-note", "||1|Husleje for ejendommen", "1|||Lejemål-note", "1||1|Husleje for lejemålet", "1|2||Lejer-note", "1|2|1|Husleje for lejeren" }, _app.Rows(kommentarer));
                    // Fetched again, with a comment on the same lease number in another property, the figures are unchanged.
                    _app.Run("insert into DsLejeafstemKommentar (SelskabNr, EjendomNr, LejemaalNr, OpkrTypeNr, Aar, Maaned, KommentarAf, KommentarTekst) values (1, 20, 1, '1', 2024, 3, 'JENS', 'Birkely')");
                    // Only the property comment has both LejemaalNr and OpkrTypeNr null, so only
                    // "Ejendom-note" is moved to ANNE.
                    _app.Run("update DsLejeafstemKommentar set KommentarAf = 'ANNE' where LejemaalNr is null and OpkrTypeNr is null");
                    Hent(form, 2024, 3, 1, 10);
                    tabel = Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0];
                    // The figures must match those taken before any comment. That holds even with
                    // a comment for lease 1 and charge type 1 in property 20.
                    Assert.Equal(tal, Raekker(tabel, Enumerable.Range(0, tabel.ColumnCount).ToArray()));
                    // Removed before the focus check, so only property 10's comments remain.
                    _app.Run("delete from DsLejeafstemKommentar where EjendomNr = 20");
                    fokus();
                    // Now the tenant and lease have comments, so 13 and 20 are offered. The
                    // property add button (26) is not offered while 27 is.
                    Assert.Equal("-|barButtonItem13|-|barButtonItem20|-|barButtonItem27", Knapper(form, knapper));
                    // A charge-type comment is written by the user, not by the author of the property's comment.
                    Klik(form, "barButtonItem24", Svar("Husleje generelt", 1));
                    // SelskabNr null marks the general comment, saved under JENS although the
                    // property comment is now ANNE's.
                    Assert.Equal(new[] { "JENS|Husleje generelt" }, _app.Rows("select KommentarAf, KommentarTekst from DsLejeafstemKommentar where SelskabNr is null"));

                    // Each click removes the charge-type comment of the given level: general,
                    // tenant, lease, then property.
                    Klik(form, "barButtonItem25", Svar(niveau: 1));
                    Klik(form, "barButtonItem25", Svar(niveau: 3));
                    Klik(form, "barButtonItem25", Svar(niveau: 2));
                    Klik(form, "barButtonItem25", Svar(niveau: 4));
                    Assert.Equal(new[] { "|||Ejendom-note", "1|||Lejemål-note", "1|2||Lejer-note" }, _app.Rows(kommentarer));
                    Klik(form, "barButtonItem13", Svar());
                    Klik(form, "barButtonItem20", Svar());
                    Assert.Equal(new[] { "|||Ejendom-note" }, _app.Rows(kommentarer));
                    // After the tenant and lease comments are removed, the add buttons come back.
                    fokus();
                    Assert.Equal("barButtonItem12|-|barButtonItem14|-|-|barButtonItem27", Knapper(form, knapper));
                    Klik(form, "barButtonItem27", Svar());
                    Assert.Empty(_app.Rows(kommentarer));

                    // A month with no rows leaves no charge type to comment on.
                    Field<BarEditItem>(form, "aaredt").EditValue = 2019;
                    Field<BarItem>(form, "barButtonItem1").PerformClick();
                    // Waits until the grid holds at most one row, rather than a fixed delay.
                    Vent(() => Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0].Rows.Count <= 1);
                    // With no row to focus, the charge-type click must save nothing.
                    Klik(form, "barButtonItem24", Svar("Ingen"));
                    Assert.Empty(_app.Rows(kommentarer));
                }
            });
        }
    }
}
