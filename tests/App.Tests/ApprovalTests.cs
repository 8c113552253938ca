/*
 * Tests approval for collection in three reconciliation windows: the banded-grid PrivatForm, the
 * PrivatPivotForm and the AlmenForm. The pivot window is also tested for acceptance for the
 * housing calculation. Each test writes the same small data set with Godkendelsesdata.Lejerdata,
 * fetches March for company 1, and focuses rows with Klik. It then acts through ribbon buttons,
 * the context menu or Ctrl+G, with Svar answering each dialog. Knapper shows which buttons the
 * focused row enables, and Godkendelser reads back what DsLejeafstemGodkendelse holds after each
 * step.
 */
using System;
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
    /// <summary>The reconciliation a test approves: the host's data and what the program keeps of the approvals.</summary>
    internal static class Godkendelsesdata
    {
        /// <summary>
        /// Rows joins the columns with "|" and turns nulls into empty text, so "10|||||" is a row
        /// for property 10 with its approval and acceptance cleared rather than deleted.
        /// </summary>
        public const string Godkendelser = "select EjendomNr, GodkendtAf, GodkendtTekst, BoligposId, AcceptAf, AcceptTekst from DsLejeafstemGodkendelse order by EjendomNr";

        /// <summary>Company 1, property 10 with lease 1 and its tenant 2, charged rent and heating from February 2024, the rent raised in March.</summary>
        public static void Lejerdata(AppHost db)
        {
            db.Selskab(1, "Øst");
            db.Ejendom(1, 10, "Ågården");
            db.Lejemaal(1, 10, 1);
            db.OpkrType("1", "Husleje");
            db.OpkrType("2", "Varme");
            db.Indstil("1;2");
            db.Kode("BOLIGTYPE", 1, "Familiebolig", true);
            var lejer = db.Lejer(1, 10, 1, 2, "Anna", new DateTime(2020, 1, 1));
            db.Opkrlin(1, 10, 1, "1", 5000m, new DateTime(2020, 1, 1));
            db.Opkrlin(1, 10, 1, "2", 400m, new DateTime(2020, 1, 1));
            db.BoligPos(lejer, "1", new DateTime(2024, 2, 1), 5000m);
            db.BoligPos(lejer, "2", new DateTime(2024, 2, 1), 400m);
            db.BoligPos(lejer, "1", new DateTime(2024, 3, 1), 5100m);
            // Property 20 gives a second property, so approving all must write two approval rows.
            db.Ejendom(1, 20, "Birkely");
            db.Lejemaal(1, 20, 1);
            lejer = db.Lejer(1, 20, 1, 2, "Bo", new DateTime(2020, 1, 1));
            db.Opkrlin(1, 20, 1, "1", 4000m, new DateTime(2020, 1, 1));
            db.BoligPos(lejer, "1", new DateTime(2024, 2, 1), 4000m);
        }
    }

    /// <summary>Approving a month's figures for collection in the banded-grid reconciliation window.</summary>
    public class PrivatFormGodkendelseTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public PrivatFormGodkendelseTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void PrivatFormApprovesFromTheToolbarTheMenuAndTheShortcutAndRemovesTheApproval()
        {
            Godkendelsesdata.Lejerdata(_app);
            // The approval notes the last posting the figures include.
            var boligpos = _app.Rows("select max(BoligPosId) from BoligPos")[0];
            Run(() =>
            {
                using (var form = new PrivatForm(AfstemningsLevel.Ejendom))
                {
                    Show(form);
                    // This fetches March for company 1; Hent returns once the shown tables have
                    // changed and stopped changing.
                    Hent(form, 2024, 3, 1);
                    var tabel = Tabeller(form)[0];
                    // There is one row per property and charge type.
                    Assert.Equal(new[] { "10|1", "10|2", "20|1" }, Raekker(tabel, "EjendomNr", "OpkrTypeNr"));
                    // Focusing row 1 before row 0 makes the second click a real change of focus,
                    // so the buttons are updated for row 0.
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    Assert.Equal("godkendbtn|-", Knapper(form, "godkendbtn", "fjerngodkendbtn"));
                    // Svar puts the text in the comment dialog and clicks its first button.
                    Klik(form, "godkendbtn", Svar("Husleje hævet"));
                    // Approval is per property: the charge type row focused adds one row for
                    // property 10.
                    Assert.Equal(new[] { $"10|JENS|Husleje hævet|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Assert.Equal("Godkendelse oprettet", Field<BarItem>(form, "statuslbl").Caption);
                    Assert.Equal("-|fjerngodkendbtn", Knapper(form, "godkendbtn", "fjerngodkendbtn"));
                    // The buttons follow the row: approved rows can be unapproved, not approved again.
                    Klik(tabel, 1);
                    // Row 1 is property 10's heating, which is covered by the same approval, so
                    // only removal is offered.
                    Assert.Equal("-|fjerngodkendbtn", Knapper(form, "godkendbtn", "fjerngodkendbtn"));
                    // Svar() without text only confirms the question.
                    Klik(form, "fjerngodkendbtn", Svar());
                    Assert.Equal(new[] { "10|||||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Assert.Equal("godkendbtn|-", Knapper(form, "godkendbtn", "fjerngodkendbtn"));

                    Klik(tabel, 2);
                    Answering(() => Kontekstmenu(Field<DevExpress.XtraGrid.Views.Grid.GridView>(form, "datagv"), "Godkend"), Svar("Fra menuen"));
                    Answering(() => Ctrl(tabel, Keys.G), Svar("Rettet med Ctrl+G"));
                    // The menu and Ctrl+G both approve property 20, and the later text replaces
                    // the earlier one in the same row.
                    Assert.Equal(new[] { "10|||||", $"20|JENS|Rettet med Ctrl+G|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    // Approving all covers every property shown, including 10, whose approval was
                    // removed, and overwrites 20's text.
                    Klik(form, "barButtonItem11", Svar("Alle set"));
                    Assert.Equal(new[] { $"10|JENS|Alle set|{boligpos}||", $"20|JENS|Alle set|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                }
            });
        }
        }

    /// <summary>Approving a month's figures for collection, and accepting them for the housing calculation, in the pivot reconciliation window.</summary>
    public class PrivatPivotFormGodkendelseTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public PrivatPivotFormGodkendelseTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void PrivatPivotFormApprovesForCollectionAndAcceptsForTheHousingCalculation()
        {
            Godkendelsesdata.Lejerdata(_app);
            var boligpos = _app.Rows("select max(BoligPosId) from BoligPos")[0];
            Run(() =>
            {
                using (var form = new PrivatPivotForm(AfstemningsLevel.Ejendom))
                {
                    Show(form);
                    Hent(form, 2024, 3, 1);
                    var tabel = Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0];
                    // Columns 1 and 2 hold the property and the charge type.
                    Assert.Equal(new[] { "10|1", "10|2", "20|1" }, Raekker(tabel, 1, 2));
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    // This checks the approve, remove-approval, accept and remove-acceptance
                    // buttons, in that order.
                    Assert.Equal("godkendbtn|-|barButtonItem22|-", Knapper(form, "godkendbtn", "fjerngodkendbtn", "barButtonItem22", "barButtonItem23"));
                    Klik(form, "godkendbtn", Svar("Husleje hævet"));
                    // The acceptance is written into the same row as the approval, in AcceptAf and
                    // AcceptTekst.
                    Klik(form, "barButtonItem22", Svar("Beregnet"));
                    Assert.Equal(new[] { $"10|JENS|Husleje hævet|{boligpos}|JENS|Beregnet" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Assert.Equal("Accept oprettet", Field<BarItem>(form, "statuslbl").Caption);
                    Klik(tabel, 1);
                    Assert.Equal("-|fjerngodkendbtn|-|barButtonItem23", Knapper(form, "godkendbtn", "fjerngodkendbtn", "barButtonItem22", "barButtonItem23"));
                    // Removing the approval keeps the acceptance, and the other way round.
                    Klik(form, "fjerngodkendbtn", Svar());
                    // Removing the approval clears the approver, the text and the posting id, but
                    // leaves the acceptance.
                    Assert.Equal(new[] { "10||||JENS|Beregnet" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Klik(form, "barButtonItem23", Svar());
                    Assert.Equal(new[] { "10|||||" }, _app.Rows(Godkendelsesdata.Godkendelser));

                    Klik(tabel, 2);
                    // Row 2 is property 20, which the menu entry approves.
                    Answering(() => Kontekstmenu(Field<PivotGridControl>(form, "pivotgrid"), "Godkend"), Svar("Fra menuen"));
                    Assert.Equal(new[] { "10|||||", $"20|JENS|Fra menuen|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Answering(() => Ctrl(tabel, Keys.G), Svar("Rettet med Ctrl+G"));
                    Klik(form, "barButtonItem11", Svar("Alle set"));
                    // This accepts every property shown, after barButtonItem11 has approved them
                    // all.
                    Klik(form, "barButtonItem21", Svar("Alle beregnet"));
                    Assert.Equal(new[] { $"10|JENS|Alle set|{boligpos}|JENS|Alle beregnet", $"20|JENS|Alle set|{boligpos}|JENS|Alle beregnet" }, _app.Rows(Godkendelsesdata.Godkendelser));
                }
            });
        }
    }

    /// <summary>Approving a month's figures for collection in the pivot window over the "almen" procedures.</summary>
    public class AlmenFormGodkendelseTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public AlmenFormGodkendelseTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void AlmenFormApprovesFromTheToolbarTheMenuAndTheShortcutAndRemovesTheApproval()
        {
            Godkendelsesdata.Lejerdata(_app);
            var boligpos = _app.Rows("select max(BoligPosId) from BoligPos")[0];
            Run(() =>
            {
                using (var form = new AlmenForm(AfstemningsLevel.Ejendom))
                {
                    Show(form);
                    Hent(form, 2024, 3, 1);
                    var tabel = Tabeller(Field<PivotGridControl>(form, "pivotgrid"))[0];
                    // Columns 0 and 1 hold company and property; the total rows have no property.
                    Assert.Equal(new[] { "1|10", "1|20", "1 Total|", "Grand Total|" }, Raekker(tabel, 0, 1));
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    Assert.Equal("godkendbtn|-", Knapper(form, "godkendbtn", "fjerngodkendbtn"));
                    Klik(form, "godkendbtn", Svar("Almen godkendt"));
                    Assert.Equal(new[] { $"10|JENS|Almen godkendt|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Assert.Equal("Godkendelse oprettet", Field<BarItem>(form, "statuslbl").Caption);
                    // Moving away and back refreshes the buttons for property 10 after the
                    // approval.
                    Klik(tabel, 1);
                    Klik(tabel, 0);
                    Assert.Equal("-|fjerngodkendbtn", Knapper(form, "godkendbtn", "fjerngodkendbtn"));
                    Klik(form, "fjerngodkendbtn", Svar());
                    Assert.Equal(new[] { "10|||||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    // Row 0 is still focused, so the menu entry approves property 10 again.
                    Answering(() => Kontekstmenu(Field<PivotGridControl>(form, "pivotgrid"), "Godkend"), Svar("Fra menuen"));
                    Assert.Equal(new[] { $"10|JENS|Fra menuen|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    Answering(() => Ctrl(tabel, Keys.G), Svar("Rettet med Ctrl+G"));
                    Assert.Equal(new[] { $"10|JENS|Rettet med Ctrl+G|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                    // Only the two property rows are approved; the total rows add no approval
                    // rows.
                    Klik(form, "barButtonItem11", Svar("Alle set"));
                    Assert.Equal(new[] { $"10|JENS|Alle set|{boligpos}||", $"20|JENS|Alle set|{boligpos}||" }, _app.Rows(Godkendelsesdata.Godkendelser));
                }
            });
        }
    }
}
