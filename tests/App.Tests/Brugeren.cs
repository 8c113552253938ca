using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPivotGrid;
using Tests.Support;

namespace App.Tests
{
    /// <summary>What the user does and sees in the approval and comment jobs: waits for a fetch, reads the grids, answers the dialogs.</summary>
    internal static class Brugeren
    {
        /// <summary>Lets the window work (a fetch runs asynchronously) until the condition holds.</summary>
        public static void Vent(Func<bool> klar)
        {
            UiThread.WaitUntil(klar, 10);
        }

        /// <summary>Chooses the month, null for all, (and company, property) in the ribbon, clicks "Hent" and waits for the new rows.</summary>
        public static void Hent(Form form, int aar, int? maaned, int? selskab = null, int? ejendom = null)
        {
            if (selskab != null) UiThread.Field<BarEditItem>(form, "selskabCb").EditValue = selskab;
            if (ejendom != null) UiThread.Field<BarEditItem>(form, "ejendomNrcb").EditValue = ejendom;
            UiThread.Field<BarEditItem>(form, "aaredt").EditValue = aar;
            UiThread.Field<BarEditItem>(form, "maanededt").EditValue = maaned;
            var foer = Vist(form);
            UiThread.Field<BarItem>(form, "barButtonItem1").PerformClick();
            string sidst = null;
            Vent(() =>
            {
                var nu = Vist(form);
                var faerdig = nu != foer && nu == sidst && Tabeller(form).Any(t => t.Rows.Count > 0 && !string.IsNullOrEmpty(t.Rows[0].Cells[0].Value?.ToString()));
                sidst = nu;
                return faerdig;
            });
        }

        private static string Vist(Control control)
        {
            return string.Join("\n", Tabeller(control).Select(t => string.Join("|", t.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)) + "\n"
                + string.Join("\n", t.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))))));
        }

        /// <summary>The tables shown in the control, top to bottom (master grid, then the open details).</summary>
        public static List<DataGridView> Tabeller(Control control)
        {
            var tabeller = new List<DataGridView>();
            foreach (Control c in control.Controls)
            {
                if (c is DataGridView grid) tabeller.Add(grid);
                tabeller.AddRange(Tabeller(c));
            }
            return tabeller;
        }

        /// <summary>The rows of a table as "value|value|..." in the shown columns named (by caption, else by field).</summary>
        public static string[] Raekker(DataGridView tabel, params string[] kolonner)
        {
            var index = kolonner.Select(k => tabel.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.HeaderText == k ? 0 : 1)
                .First(c => c.HeaderText == k || (c.Tag as GridColumn)?.FieldName == k).Index).ToList();
            return Raekker(tabel, index.ToArray());
        }

        /// <summary>The rows of the form's master view as "value|value|..." of the fields named, read from the bound rows as the grid paints them.</summary>
        public static string[] Felter(Form form, params string[] felter)
        {
            var view = UiThread.Field<GridView>(form, "view1");
            return Enumerable.Range(0, view.RowCount).Select(i => string.Join("|", felter.Select(f => view.GetRowCellValue(i, f)))).ToArray();
        }

        /// <summary>The rows of a table as "value|value|..." in the columns at those positions.</summary>
        public static string[] Raekker(DataGridView tabel, params int[] kolonner)
        {
            return tabel.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", kolonner.Select(i => r.Cells[i].Value))).ToArray();
        }

        /// <summary>Clicks a row of a table.</summary>
        public static void Klik(DataGridView tabel, int raekke)
        {
            UiThread.Raise(tabel, "OnEnter", EventArgs.Empty);
            tabel.CurrentCell = tabel.Rows[raekke].Cells[0];
            Application.DoEvents();
        }

        /// <summary>Clicks a ribbon button of the form and answers the windows it opens.</summary>
        public static void Klik(Form form, string knap, Action<Form> svar)
        {
            UiThread.Answering(() => UiThread.Field<BarItem>(form, knap).PerformClick(), svar);
        }

        /// <summary>The ribbon buttons named, each as its name when it can be clicked, else "-".</summary>
        public static string Knapper(Form form, params string[] knapper)
        {
            return string.Join("|", knapper.Select(k => UiThread.Field<BarItem>(form, k).Enabled ? k : "-"));
        }

        /// <summary>
        /// Opens the context menu of a grid view or pivot grid as a right click does; clicks the entry at the end of the
        /// captions given and returns the captions the menu offered.
        /// </summary>
        public static string[] Kontekstmenu(object kilde, params string[] sti)
        {
            var menu = kilde is GridView ? (DXPopupMenu)new GridViewMenu() : new PivotGridMenu();
            var args = kilde is GridView ? (EventArgs)new DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs((GridViewMenu)menu, new GridHitInfo())
                : new DevExpress.XtraPivotGrid.PopupMenuShowingEventArgs((PivotGridMenu)menu);
            var type = kilde.GetType();
            while (type.GetField("PopupMenuShowing", BindingFlags.Instance | BindingFlags.NonPublic) == null) type = type.BaseType;
            ((Delegate)type.GetField("PopupMenuShowing", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(kilde))?.DynamicInvoke(kilde, args);
            DXMenuItem item = menu;
            foreach (var caption in sti) item = ((DXSubMenuItem)item).Items.First(i => i.Caption == caption);
            if (sti.Length > 0) item.PerformClick();
            return menu.Items.Select(i => i.Caption).ToArray();
        }

        /// <summary>Presses Ctrl and a key in a table.</summary>
        public static void Ctrl(DataGridView tabel, Keys tast)
        {
            UiThread.Raise(tabel, "OnKeyDown", new KeyEventArgs(Keys.Control | tast));
        }

        /// <summary>
        /// Answers each window that opens: the comment dialog gets the text (and level), the list of comment
        /// levels gets the level chosen; then the first button (OK, Ja, Fjern) is clicked.
        /// </summary>
        public static Action<Form> Svar(string kommentar = null, int niveau = 0)
        {
            return f =>
            {
                foreach (var valg in f.Controls.OfType<ComboBox>().Where(c => niveau > 0)) valg.SelectedIndex = niveau - 1;
                foreach (var valg in f.Controls.OfType<ListBox>()) valg.SelectedItem = valg.Items.Cast<KeyValuePair<int, string>>().First(k => k.Key == niveau);
                foreach (var tekst in f.Controls.OfType<TextBox>().Where(t => kommentar != null)) tekst.Text = kommentar;
                f.Controls.OfType<Button>().First().PerformClick();
                if (f.Visible) f.Close();
            };
        }

        /// <summary>The rows of a query as "value|value|...", as the database holds them.</summary>
        public static string[] Rows(this SqlServerHost db, string sql)
        {
            var rows = new List<string>();
            using (var connection = new SqlConnection(db.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i] is DateTime d ? d.ToString("yyyy-MM-dd") : reader[i].ToString())));
            }
            return rows.ToArray();
        }
    }
}
