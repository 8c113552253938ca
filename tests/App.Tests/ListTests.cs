/*
 * Drives the approval and comment list forms, the approval status form, the charge-type comment
 * form and the start-up reset window against the AppHost database. Each test checks both what the
 * grids show and what ends up in DsLejeafstemGodkendelse and DsLejeafstemKommentar. Companies and
 * properties are seeded through AppHost, and approvals, acceptances and comments through
 * AcceptClass and CommentClass. The form is then opened inside Run and shown, and Hent loads a
 * year and month. Ribbon buttons are pressed with Klik, given the text Svar supplies, and
 * _app.Rows reads rows back as pipe-joined fields, with empty fields between adjacent pipes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using KonvBririZaToolbox.Db;
using Opkraevningstjek;
using Opkraevningstjek.Classes;
using Xunit;
using static App.Tests.Brugeren;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>The list "Godkendelser": approvals, acceptances and lease/tenant comments of a month, as property, lease and tenant.</summary>
    public class GodkendelserTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;
        private readonly BririZaDatabase _db;

        public GodkendelserTests(AppHost app)
        {
            _app = app;
            // A new database handle is built for every test, since xUnit constructs the class anew
            // per test, while the AppHost it points at is shared by the class.
            _db = new BririZaDatabase(app.DbId);
        }

        [Fact]
        public void ApprovalsAreShownPerPropertyLeaseAndTenantAndAreEditedAndRemoved()
        {
            _app.Selskab(1, "Øst");
            _app.Ejendom(1, 10, "Ågården");
            // Approval of March 2024 for property 10; the last argument, 7, reappears as
            // BoligposId in the row checked after the edits below.
            AcceptClass.SaveAcceptance(_db, 1, 10, "ANNE", new DateTime(2024, 4, 2), "Tjekket", 2024, 3, 7);
            // The acceptance for the same property and month lands in the same row: the
            // whole-table query below expects exactly one row holding both approval and acceptance
            // columns.
            AcceptClass.SaveAcceptanceBefore(_db, 1, 10, "ANNE", new DateTime(2024, 4, 3), "Beregnet", 2024, 3);
            // The lease comment (lease 1) and the tenant comment (lease 1, tenant 2) fill the
            // second and third grid.
            CommentClass.SaveLejemaalComment(_db, 1, 10, 1, "ANNE", new DateTime(2024, 4, 2), "Lejemål-note", 2024, 3);
            CommentClass.SaveComment(_db, 1, 10, 1, 2, "ANNE", new DateTime(2024, 4, 2), "Lejer-note", 2024, 3);
            // Reads every row of the table; the assertions below expect exactly one row, the one
            // seeded above.
            const string godkendelse = "select GodkendtAf, GodkendtTekst, BoligposId, AcceptAf, AcceptTekst from DsLejeafstemGodkendelse";
            Run(() =>
            {
                using (var form = new AfstemningsListeForm())
                {
                    Show(form);
                    Hent(form, 2024, 3);
                    var tabeller = Tabeller(form);
                    // The first grid joins approval and acceptance per property and shows month 3
                    // by its Danish name, marts.
                    Assert.Equal(new[] { "10|ANNE|Tjekket|ANNE|Beregnet|marts" }, Raekker(tabeller[0], "Ejendomnr", "Godkendt af", "Kommentar", "Accept af", "Accept tekst", "Måned"));
                    Assert.Equal(new[] { "1|ANNE|Lejemål-note" }, Raekker(tabeller[1], "Lejemålnr", "Kommentar af", "Kommentar"));
                    Assert.Equal(new[] { "2|ANNE|Lejer-note" }, Raekker(tabeller[2], "Lejernr", "Kommentar af", "Kommentar"));

                    // Approval text and acceptance text are rewritten through two buttons;
                    // afterwards both initials read JENS instead of the seeded ANNE, while
                    // BoligposId keeps 7.
                    Klik(form, "barButtonItem11", Svar("Rettet"));
                    Klik(form, "barButtonItem14", Svar("Genberegnet"));
                    Assert.Equal(new[] { "JENS|Rettet|7|JENS|Genberegnet" }, _app.Rows(godkendelse));
                    // barButtonItem15 empties only the acceptance columns and leaves the approval
                    // as it was.
                    Klik(form, "barButtonItem15", Svar());
                    Assert.Equal(new[] { "JENS|Rettet|7||" }, _app.Rows(godkendelse));
                    // Removing the approval blanks the remaining columns too, but the row stays:
                    // the query still returns one row, now with all five fields empty.
                    Klik(form, "fjerngodkendbtn", Svar());
                    Assert.Equal(new[] { "||||" }, _app.Rows(godkendelse));

                    // After a reload property 10 is still listed, with empty approval and
                    // acceptance columns.
                    Hent(form, 2024, 3);
                    Assert.Equal(new[] { "10||" }, Raekker(Tabeller(form)[0], "Ejendomnr", "Godkendt af", "Accept af"));

                    // Over all months, removing March's approval leaves April's.
                    AcceptClass.SaveAcceptance(_db, 1, 10, "ANNE", new DateTime(2024, 4, 2), "Tjekket", 2024, 3, 7);
                    AcceptClass.SaveAcceptance(_db, 1, 10, "ANNE", new DateTime(2024, 5, 2), "Tjekket", 2024, 4, 7);
                    // A null month loads every month, so the first grid has one row per approved
                    // month; the March row is found by its month text rather than a fixed
                    // position.
                    Hent(form, 2024, null);
                    var maaneder = Tabeller(form)[0];
                    Klik(maaneder, Array.IndexOf(Raekker(maaneder, "Måned"), "marts"));
                    Klik(form, "fjerngodkendbtn", Svar());
                    // Felter reads two fields of each listed row; sorting before comparing makes
                    // the grid's row order irrelevant.
                    Assert.Equal(new[] { "april|ANNE", "marts|" }, Felter(form, "maanedtekst", "godkendtaf").OrderBy(r => r));
                }
            });
        }

        [Fact]
        public void LeaseAndTenantCommentsAreEditedAndRemovedWhereTheUserStands()
        {
            _app.Selskab(2, "Vest");
            _app.Ejendom(2, 30, "Søbakken");
            // An acceptance with empty text and 0 as last argument sits beside the lease and
            // tenant comments of company 2.
            AcceptClass.SaveAcceptance(_db, 2, 30, "ANNE", new DateTime(2024, 6, 2), "", 2024, 5, 0);
            CommentClass.SaveLejemaalComment(_db, 2, 30, 4, "ANNE", new DateTime(2024, 6, 2), "Lejemål-note", 2024, 5);
            CommentClass.SaveComment(_db, 2, 30, 4, 6, "ANNE", new DateTime(2024, 6, 2), "Lejer-note", 2024, 5);
            // Filtered to company 2 so rows of the other test sharing the AppHost stay out, and
            // ordered by tenant so the lease comment, whose tenant field is empty, comes first.
            const string kommentarer = "select LejemaalNr, LejerNr, KommentarAf, KommentarTekst from DsLejeafstemKommentar where SelskabNr = 2 order by LejerNr";
            Run(() =>
            {
                using (var form = new AfstemningsListeForm())
                {
                    Show(form);
                    Hent(form, 2024, 5);
                    var tabeller = Tabeller(form);
                    // The same button writes to the lease or the tenant comment depending on which
                    // grid was clicked last: first the lease grid, then the tenant grid.
                    Klik(tabeller[1], 0);
                    Klik(form, "barButtonItem12", Svar("Ny lejemål-note"));
                    Klik(tabeller[2], 0);
                    Klik(form, "barButtonItem12", Svar("Ny lejer-note"));
                    // Both comments are overwritten in place: still two rows, now carrying JENS
                    // and the answered text.
                    Assert.Equal(new[] { "4||JENS|Ny lejemål-note", "4|6|JENS|Ny lejer-note" }, _app.Rows(kommentarer));

                    // With the tenant grid still the last one clicked, removal hits only the
                    // tenant comment; the lease grid must be clicked again before the lease
                    // comment can be removed.
                    Klik(form, "barButtonItem13", Svar());
                    Assert.Equal(new[] { "4||JENS|Ny lejemål-note" }, _app.Rows(kommentarer));
                    Klik(tabeller[1], 0);
                    Klik(form, "barButtonItem13", Svar());
                    Assert.Empty(_app.Rows(kommentarer));
                }
            });
        }
    }

    /// <summary>The list "Godkendelsesstatus": every property of the month as approved for collection, for calculation or not, with its administrator.</summary>
    public class GodkendelsesstatusTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public GodkendelsesstatusTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void EachPropertyShowsItsStatusAndAdministratorAndItsApprovalsAreEditedAndRemoved()
        {
            _app.Selskab(1, "Øst");
            // Property 10 and 20 go to the administrator JENS and 30 to ANNE, both under the
            // function code created here and passed to Indstil under 1.
            var ejendomme = new[] { _app.Ejendom(1, 10, "Ågården"), _app.Ejendom(1, 20, "Birkely"), _app.Ejendom(1, 30, "Kærhuset") };
            var funktion = _app.Kode("FUNKTION", 1, "Administrator");
            _app.Indstil("1", funktion);
            _app.Administrator("JENS", "Jens Hansen", funktion, ejendomme[0], ejendomme[1]);
            _app.Administrator("ANNE", "Anne Berg", funktion, ejendomme[2]);
            var db = new BririZaDatabase(_app.DbId);
            // Property 10 is approved for collection, property 20 only accepted for the
            // calculation, and property 30 has nothing for March.
            AcceptClass.SaveAcceptance(db, 1, 10, "ANNE", new DateTime(2024, 4, 2), "Tjekket", 2024, 3, 7);
            AcceptClass.SaveAcceptanceBefore(db, 1, 20, "ANNE", new DateTime(2024, 4, 3), "Beregnet", 2024, 3);
            const string godkendelser = "select EjendomNr, GodkendtAf, GodkendtTekst, AcceptAf, AcceptTekst from DsLejeafstemGodkendelse order by EjendomNr";
            Run(() =>
            {
                using (var form = new AfstemningsListeFormTjek())
                {
                    Show(form);
                    // The user's own properties first, then all administrators'.
                    Assert.Equal("JENS", Field<BarEditItem>(form, "administratoredt").EditValue);
                    Hent(form, 2024, 3);
                    Assert.Equal(new[] { "Godkendt til Opkrævning.|JENS  Jens Hansen|10|Tjekket|", "Godkendt til boligberegning.|JENS  Jens Hansen|20||Beregnet" },
                        Raekker(Tabeller(form)[0], "Godkendelsesstatus", "Administrator", "Ejendomnr", "Kommentar", "Accept tekst"));
                    // Clearing the picker lists every administrator's properties, with the
                    // unapproved property 30 ahead of 10 and 20.
                    Field<BarEditItem>(form, "administratoredt").EditValue = null;
                    Hent(form, 2024, 3);
                    var tabel = Tabeller(form)[0];
                    Assert.Equal(new[] { "Ikke godkendt|ANNE  Anne Berg|30", "Godkendt til Opkrævning.|JENS  Jens Hansen|10", "Godkendt til boligberegning.|JENS  Jens Hansen|20" },
                        Raekker(tabel, "Godkendelsesstatus", "Administrator", "Ejendomnr"));
                    // The property not yet approved is approved for the chosen month.
                    Klik(tabel, 0);
                    Klik(form, "barButtonItem11", Svar("Ny"));
                    // The new row takes year 2024 and month 3 from the loaded period.
                    Assert.Equal(new[] { "30|2024|3|Ny" }, _app.Rows("select EjendomNr, Aar, Maaned, GodkendtTekst from DsLejeafstemGodkendelse where EjendomNr = 30"));

                    // Row 1 is property 10, whose approval text is replaced; row 2 is property 20,
                    // whose acceptance text is replaced.
                    Klik(tabel, 1);
                    Klik(form, "barButtonItem11", Svar("Rettet"));
                    Klik(tabel, 2);
                    Klik(form, "barButtonItem14", Svar("Genberegnet"));
                    // A property accepted for the calculation only is approved for collection too.
                    Klik(form, "barButtonItem11", Svar("Også opkrævning"));
                    // Property 20 now holds an approval and its edited acceptance in one row, and
                    // every edited approval names JENS.
                    Assert.Equal(new[] { "10|JENS|Rettet||", "20|JENS|Også opkrævning|JENS|Genberegnet", "30|JENS|Ny||" }, _app.Rows(godkendelser));
                    // Acts on the still-selected property 20 and clears only its acceptance; the
                    // removal on row 1 then clears property 10's approval while keeping its row.
                    Klik(form, "barButtonItem15", Svar());
                    Klik(tabel, 1);
                    Klik(form, "fjerngodkendbtn", Svar());
                    Assert.Equal(new[] { "10||||", "20|JENS|Også opkrævning||", "30|JENS|Ny||" }, _app.Rows(godkendelser));
                    // Approved for both collection and the calculation.
                    AcceptClass.SaveAcceptanceBefore(db, 1, 20, "ANNE", new DateTime(2024, 4, 3), "Beregnet", 2024, 3);
                    // With both an approval and a fresh acceptance, property 20's status switches
                    // to the combined text.
                    Hent(form, 2024, 3);
                    Assert.Contains("Godkendt til opkrævning og boligberegning.|20", Raekker(Tabeller(form)[0], "Godkendelsesstatus", "Ejendomnr"));

                    // Over all months, removing March's approval leaves April's.
                    AcceptClass.SaveAcceptance(db, 1, 20, "ANNE", new DateTime(2024, 5, 2), "April", 2024, 4, 7);
                    // A null month with the extra arguments 1 and 20 lists property 20's March and
                    // April as separate rows.
                    Hent(form, 2024, null, 1, 20);
                    tabel = Tabeller(form)[0];
                    // The March row is located by its month text, so the removal affects March
                    // alone.
                    Klik(tabel, Array.IndexOf(Raekker(tabel, "Måned"), "marts"));
                    Klik(form, "fjerngodkendbtn", Svar());
                    Assert.Equal(new[] { "april|April", "marts|" }, Felter(form, "maanedtekst", "godkendttekst").OrderBy(r => r));
                }
            });
        }
    }

    /// <summary>The list "Kommentarer på opkrævningstype": the comments on one charge type, per property, lease and tenant.</summary>
    public class KommentarlisteTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public KommentarlisteTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void TheCommentsOnAChargeTypeAreListedEditedAndRemoved()
        {
            _app.Selskab(1, "Øst");
            _app.Ejendom(1, 10, "Ågården");
            _app.OpkrType("1", "Husleje");
            _app.OpkrType("2", "Varme");
            _app.Run("insert into DsBrugerOpsaetning (BrugerInit, BrugerNavn, Admin) values ('JENS', 'Jens Hansen', 1)");
            var db = new BririZaDatabase(_app.DbId);
            var dato = new DateTime(2024, 4, 2);
            // Comments on charge type 1 are stored for the property (lease 0, tenant 0), for lease
            // 1 and for tenant 2 of lease 1, plus one property comment on type 2 that the type
            // filter must leave out.
            CommentClass.SaveOpkrtypeComment(db, 1, 10, 0, 0, "1", "ANNE", dato, "Husleje for ejendommen", 2024, 3, 4);
            CommentClass.SaveOpkrtypeComment(db, 1, 10, 1, 0, "1", "ANNE", dato, "Husleje for lejemålet", 2024, 3, 2);
            CommentClass.SaveOpkrtypeComment(db, 1, 10, 1, 2, "1", "ANNE", dato, "Husleje for lejeren", 2024, 3, 3);
            CommentClass.SaveOpkrtypeComment(db, 1, 10, 0, 0, "2", "ANNE", dato, "Varme for ejendommen", 2024, 3, 4);
            // Sorted by type, lease and tenant, which puts each type's property comment, with
            // empty lease and tenant fields, ahead of its lease and tenant comments.
            const string kommentarer = "select OpkrTypeNr, LejemaalNr, LejerNr, KommentarAf, KommentarTekst from DsLejeafstemKommentar order by OpkrTypeNr, LejemaalNr, LejerNr";
            Run(() =>
            {
                using (var form = new AfstemningsListeFormUdvidet())
                {
                    Show(form);
                    // This form keeps the ribbon group ribbonPageGroup2 hidden.
                    Assert.False(Field<DevExpress.XtraBars.Ribbon.RibbonPageGroup>(form, "ribbonPageGroup2").Visible);
                    // The charge-type picker is set to 1 before loading, so the type 2 comment
                    // appears in none of the three grids.
                    Field<BarEditItem>(form, "opkrtypeNrcb").EditValue = 1;
                    Hent(form, 2024, 3);
                    var tabeller = Tabeller(form);
                    Assert.Equal(new[] { "10|1|ANNE|Husleje for ejendommen" }, Raekker(tabeller[0], "Ejendomnr", "Opkrævningstypenr", "Godkendt af", "godkendttekst"));
                    Assert.Equal(new[] { "1|Husleje for lejemålet" }, Raekker(tabeller[1], "lejemål", "Kommentar"));
                    Assert.Equal(new[] { "2|Husleje for lejeren" }, Raekker(tabeller[2], "lejer", "Kommentar"));

                    // As in the approval list, the comment button writes to the grid clicked last:
                    // lease grid first, then tenant grid.
                    Klik(tabeller[1], 0);
                    Klik(form, "barButtonItem12", Svar("Ny husleje for lejemålet"));
                    Klik(tabeller[2], 0);
                    Klik(form, "barButtonItem12", Svar("Ny husleje for lejeren"));
                    // The third row of the sorted query is the tenant comment, now by JENS with
                    // the new text.
                    Assert.Equal("1|1|2|JENS|Ny husleje for lejeren", _app.Rows(kommentarer)[2]);
                    // The tenant grid was clicked last, so only the tenant comment is removed; the
                    // lease comment and both property comments remain.
                    Klik(form, "barButtonItem13", Svar());
                    Assert.Equal(new[] { "1|||ANNE|Husleje for ejendommen", "1|1||JENS|Ny husleje for lejemålet", "2|||ANNE|Varme for ejendommen" }, _app.Rows(kommentarer));

                    // Each tenant is listed under his own lease.
                    CommentClass.SaveOpkrtypeComment(db, 1, 10, 3, 0, "1", "ANNE", dato, "Husleje for lejemål 3", 2024, 3, 2);
                    CommentClass.SaveOpkrtypeComment(db, 1, 10, 3, 4, "1", "ANNE", dato, "Husleje for lejer 4", 2024, 3, 3);
                    // After reloading, the lease grid holds leases 1 and 3, and the tenant grid
                    // stays empty until a lease is chosen.
                    Hent(form, 2024, 3);
                    tabeller = Tabeller(form);
                    Assert.Equal(new[] { "1", "3" }, Raekker(tabeller[1], "lejemål"));
                    Assert.Empty(Raekker(tabeller[2], "lejer"));
                    // Choosing lease 3, the second row, fills the tenant grid with that lease's
                    // tenant 4 only.
                    Klik(tabeller[1], 1);
                    Assert.Equal(new[] { "4|Husleje for lejer 4" }, Raekker(Tabeller(form)[2], "lejer", "Kommentar"));
                }
            });
        }
    }

    /// <summary>"Nulstilling": on a database without any reconciliation the main window asks for the starting one.</summary>
    public class NulstillingTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public NulstillingTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void UdfoerApprovesEveryPropertyForTheChosenMonth()
        {
            _app.Selskab(1, "Øst");
            _app.Selskab(2, "Vest");
            _app.Ejendom(1, 10, "Ågården");
            _app.Ejendom(2, 30, "Søbakken");
            _app.Lejemaal(1, 10, 1);
            // One tenant on property 10 with postings on 15 February and 5 March 2024; only the
            // February posting's id is kept, since the expected rows carry it.
            var lejer = _app.Lejer(1, 10, 1, 2, "Anna", new DateTime(2020, 1, 1));
            var februar = _app.BoligPos(lejer, "1", new DateTime(2024, 2, 15), 5000m);
            _app.BoligPos(lejer, "1", new DateTime(2024, 3, 5), 5000m);
            Run(() =>
            {
                // Both start-ups run inside Answering, and every window that appears is handed to
                // the second callback, which fills year 2024, month 3 and a comment and presses
                // its button; the result lists those windows' captions.
                var vinduer = Answering(() =>
                {
                    using (var main = new AfstemMain()) Show(main);
                    using (var main = new AfstemMain()) Show(main);
                }, f =>
                {
                    Field<DevExpress.XtraEditors.TextEdit>(f, "aaredt").EditValue = 2024;
                    Field<DevExpress.XtraEditors.ImageComboBoxEdit>(f, "maanededt").EditValue = 3;
                    Field<DevExpress.XtraEditors.TextEdit>(f, "kommentaredt").EditValue = "Startafstemning";
                    Field<Button>(f, "simpleButton1").PerformClick();
                });
                // Asked once: the second start finds the starting reconciliation.
                Assert.Equal(new[] { "Nulstilling" }, vinduer);
            });
            // Each property of both companies gets a March 2024 approval by JENS with the typed
            // comment. Both rows carry the February posting's id, property 30 included. The last
            // column is 1 because GodkendtDato equals today's date.
            Assert.Equal(new[] { $"1|10|2024|3|JENS|Startafstemning|{februar}|1", $"2|30|2024|3|JENS|Startafstemning|{februar}|1" },
                _app.Rows("select SelskabNr, EjendomNr, Aar, Maaned, GodkendtAf, GodkendtTekst, BoligposId, case when GodkendtDato = convert(date, getdate()) then 1 else 0 end from DsLejeafstemGodkendelse order by SelskabNr"));
        }
    }
}
