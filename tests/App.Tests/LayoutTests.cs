/*
 * Drives the application's screens as a user would, through bar items, dialogs and file pickers,
 * and checks that named screen layouts and layout files survive saving, applying, overwriting,
 * exporting, importing, deleting and reopening. User gathers the actions: Click and Hent start
 * work, Wait lets the screen run until a condition holds, and Press, ChooseFile and NameLayout
 * answer the windows that Answering hands over while a click runs. LayoutTests runs one shared
 * scenario on three screens. Each screen gets a layout function that both changes one free field
 * or column and reports how it now appears, so saved and applied layouts can be compared as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPivotGrid;
using Opkraevningstjek;
using Xunit;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>What a user does on a screen and in the windows it opens.</summary>
    internal static class User
    {
        public static void Click(Form form, string item)
        {
            Field<BarItem>(form, item).PerformClick();
        }

        /// <summary>Lets the screen work (timers, awaited queries) until done holds.</summary>
        public static void Wait(Func<bool> done)
        {
            // Fails the test with a message, rather than hanging, when done does not hold within
            // the limit passed to WaitUntil.
            Assert.True(WaitUntil(done, 30), "The screen did not finish in time.");
        }

        /// <summary>Loads the screen's data with "Hent data", waits for "Data hentet..." and for the layout applied after loading.</summary>
        public static void Hent(Form form)
        {
            Click(form, "barButtonItem1");
            // Both conditions are needed: the caption shows the fetch has ended, but the layout is
            // applied afterwards by layoutloadtimer, so reading it before that timer stops would
            // see the layout as it was before loading.
            Wait(() => Field<BarItem>(form, "statuslbl").Caption == "Data hentet..." && !Field<System.Windows.Forms.Timer>(form, "layoutloadtimer").Enabled);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            // Depth-first with the parent first: a form holding a panel with a button yields form,
            // panel, button, so Find meets outer controls before nested ones.
            return new[] { parent }.Concat(parent.Controls.Cast<Control>().SelectMany(All));
        }

        public static Control Find(Control parent, Func<Control, bool> match)
        {
            // Skip(1) leaves out the parent itself, so only its descendants are searched; null
            // comes back when none matches, and callers that cast or use the result then fail.
            return All(parent).Skip(1).FirstOrDefault(match);
        }

        /// <summary>Presses the button with that text in a dialog or message box, once the answer is given.</summary>
        public static void Press(Form form, string text)
        {
            // '&' marks a mnemonic in a button's text, so "&Save" matches "Save".
            var button = (Button)Find(form, c => c is Button && c.Text.Replace("&", "") == text);
            // The click is posted with BeginInvoke instead of run at once, so it happens after the
            // current handler returns, when the dialog's message loop picks it up.
            form.BeginInvoke((Action)button.PerformClick);
        }

        /// <summary>Does something a moment later, when the windows now closing are gone.</summary>
        public static void Later(Action action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The timer disposes itself at its first tick before acting, so the action runs once,
            // about 200 ms later, after a closing message box is gone from above the dialog it
            // touches.
            timer.Tick += (s, e) => { timer.Dispose(); action(); };
            timer.Start();
        }

        /// <summary>Types the file name into a file dialog and presses Save or Open.</summary>
        public static void ChooseFile(Form form, string path)
        {
            Find(form, c => c is ComboBox box && box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            // Save dialogs here have titles starting with "Gem"; any other title is taken as an
            // open dialog.
            Press(form, form.Text.StartsWith("Gem") ? "Save" : "Open");
        }

        /// <summary>Names a new layout in the layout dialog, shared or personal, and presses OK.</summary>
        public static void NameLayout(Form form, string name, bool faelles)
        {
            Find(form, c => c is TextBox).Text = name;
            ((CheckBox)Find(form, c => c is CheckBox)).Checked = faelles;
            Press(form, "OK");
        }
    }

    public class LayoutTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public LayoutTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>How the free field, hidden at start, is shown in a pivot screen; the user's changes move it about.</summary>
        private static string PivotLayout(Form form, int change)
        {
            var field = Field<PivotGridControl>(form, "pivotgrid").Fields.Single(f => f.Name == "fieldnameFrit felt");
            // Change 0 only reads; 1 shows the field in the row area, 2 hides it in the column
            // area, 3 shows it in the column area, so the results read "True RowArea", "False
            // ColumnArea" and "True ColumnArea".
            if (change > 0)
            {
                field.Visible = change != 2;
                field.Area = change == 1 ? PivotArea.RowArea : PivotArea.ColumnArea;
            }
            return field.Visible + " " + field.Area;
        }

        /// <summary>The columns a grid screen shows, in order; the user's changes show, hide and move the free column.</summary>
        private static string GridLayout(Form form, int change)
        {
            var view = Field<GridView>(form, "datagv");
            var column = view.Columns.Single(c => c.Name == "fieldnameFrit felt");
            // Change 1 shows the free column, 2 hides it, 3 moves it to the first position, and 0
            // changes nothing.
            if (change == 1 || change == 2) column.Visible = change == 1;
            if (change == 3) column.VisibleIndex = 0;
            // Only columns with a non-negative VisibleIndex are shown ones; ordering by it lists
            // them left to right.
            return string.Join(",", view.Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).Select(c => c.Name));
        }

        /// <summary>
        /// The user saves the screen's layout as a personal "Min" and a shared "Fælles" (the name "Min" being taken),
        /// applies them from the picker, overwrites "Min", exports it to a file and imports it again, deletes
        /// "Fælles", and finds "Min" applied after loading when the screen is opened again.
        /// </summary>
        private void KeepsNamedLayouts(Func<Form> open, string formNavn, Func<Form, int, string> layout)
        {
            var fil = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lay");
            string min;
            // The delete check further down expects null here once the row is gone.
            object Row(string navn, string column) => _app.Scalar($"select {column} from DsVinduesOpsaetning where Program = 'Opkraevningstjek' and FormNavn = @p0 and GridNavn = 'DsOaEjendom' and Navn = @p1", formNavn, navn);
            Run(() =>
            {
                using (var form = open())
                {
                    Show(form);
                    User.Hent(form);
                    var picker = Field<BarEditItem>(form, "layoutcbe");
                    var mine = layout(form, 1);
                    // First save: a personal "Min", stored with the user JENS and non-empty
                    // settings bytes.
                    Assert.Equal(new[] { "Gem layout" }, Answering(() => User.Click(form, "barButtonItem2"), f => User.NameLayout(f, "Min", false)));
                    Assert.Equal("Min", picker.EditValue);
                    Assert.Equal("JENS", (Row("Min", "Bruger")));
                    Assert.NotEmpty((byte[])(Row("Min", "Settings")));

                    var faelles = layout(form, 2);
                    Assert.NotEqual(mine, faelles);
                    Form dlg = null;
                    // Second save, as shared "Min": "Gem..." is answered No so a name is asked
                    // for; "Min" is taken, so an untitled message box appears and is confirmed,
                    // and once it closes the still open naming dialog gets "Fælles".
                    var seen = Answering(() => User.Click(form, "barButtonItem2"), f =>
                    {
                        if (f.Text == "Gem...") User.Press(f, "No");
                        else if (f.Text == "Gem layout") User.NameLayout(dlg = f, "Min", true);
                        else
                        {
                            User.Press(f, "OK");
                            User.Later(() => User.NameLayout(dlg, "Fælles", true));
                        }
                    });
                    Assert.Equal(new[] { "Gem...", "Gem layout", "" }, seen);
                    // A shared layout is stored without a user.
                    Assert.Equal(DBNull.Value, (Row("Fælles", "Bruger")));

                    picker.EditValue = "Min";
                    User.Click(form, "barButtonItem15");
                    Assert.Equal(mine, layout(form, 0));

                    min = layout(form, 3);
                    // With "Min" chosen, answering "Gem..." Yes overwrites it with change 3 and
                    // asks for no name.
                    Assert.Equal(new[] { "Gem..." }, Answering(() => User.Click(form, "barButtonItem2"), f => User.Press(f, "Yes")));
                    Answering(() => User.Click(form, "barButtonItem16"), f => User.ChooseFile(f, fil));
                    Assert.Contains("XtraSerializer", File.ReadAllText(fil));
                    // Applying "Fælles" before importing makes the import's effect show as a
                    // change back to min.
                    picker.EditValue = "Fælles";
                    User.Click(form, "barButtonItem15");
                    Assert.Equal(faelles, layout(form, 0));
                    Answering(() => User.Click(form, "barButtonItem3"), f => User.ChooseFile(f, fil));
                    Assert.Equal(min, layout(form, 0));

                    // The delete acts on the layout chosen in the picker, "Fælles" here.
                    Assert.Equal(new[] { "Slet..." }, Answering(() => User.Click(form, "barButtonItem17"), f => User.Press(f, "OK")));
                    Assert.Null((Row("Fælles", "Navn")));
                    // "Min" is applied last, so the reopened screen should start with it.
                    picker.EditValue = "Min";
                    User.Click(form, "barButtonItem15");
                }

                using (var form = open())
                {
                    Show(form);
                    Assert.Equal("Min", Field<BarEditItem>(form, "layoutcbe").EditValue);
                    Assert.Equal(true, Field<BarEditItem>(form, "autopaatrykchk").EditValue);
                    User.Hent(form);
                    Assert.Equal(min, layout(form, 0));
                }
            });
            // Only "Min" remains for this form: the overwrite added no row and the delete removed
            // "Fælles". The count spans every grid and user of the form name.
            Assert.Equal(1, _app.Scalar("select count(*) from DsVinduesOpsaetning where FormNavn = @p0", formNavn));
        }

        [Fact]
        public void AlmenFormKeepsNamedLayouts()
        {
            KeepsNamedLayouts(() => new AlmenForm(AfstemningsLevel.Ejendom), "MainForm", PivotLayout);
        }

        [Fact]
        public void PrivatFormKeepsNamedLayouts()
        {
            _app.Kode("BOLIGTYPE", 1, "Bolig", true);
            KeepsNamedLayouts(() => new PrivatForm(AfstemningsLevel.Ejendom), "ErhvervForm", GridLayout);
        }

        [Fact]
        public void PrivatPivotFormKeepsNamedLayouts()
        {
            _app.Kode("BOLIGTYPE", 1, "Bolig", true);
            KeepsNamedLayouts(() => new PrivatPivotForm(AfstemningsLevel.Ejendom), "ErhvervPivotForm", PivotLayout);
        }

        [Theory]
        [InlineData(typeof(AfstemningsListeForm))]
        [InlineData(typeof(AfstemningsListeFormTjek))]
        [InlineData(typeof(AfstemningsListeFormUdvidet))]
        public void TheListsExportTheirLayoutToAFileAndImportIt(Type list)
        {
            var fil = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lay");
            Run(() =>
            {
                using (var form = (Form)Activator.CreateInstance(list))
                {
                    Show(form);
                    User.Hent(form);
                    var view = Field<GridView>(form, "view1");
                    // The grid's columns may not exist yet right after Hent; the wait gives them
                    // time.
                    User.Wait(() => view.Columns.Count > 0);
                    var column = view.Columns.First(c => c.Visible);
                    column.Visible = false;
                    Assert.Equal(new[] { "Gem layout" }, Answering(() => User.Click(form, "barButtonItem2"), f => User.ChooseFile(f, fil)));
                    // Showing the column again before importing means its hidden state afterwards
                    // can only come from the file.
                    column.Visible = true;
                    Assert.Equal(new[] { "Indlæs Layoutfil" }, Answering(() => User.Click(form, "barButtonItem3"), f => User.ChooseFile(f, fil)));
                    Assert.False(column.Visible);
                }
            });
        }
    }
}
