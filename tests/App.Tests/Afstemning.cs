using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>
    /// The host data the reconciliation screens are tried on, reconciled for March 2024 (February is the
    /// month before), and how a user fetches and reads them.
    /// </summary>
    public static class Afstemning
    {
        public const int Aar = 2024, Maaned = 3;
        // Monthly rent (charge type 1) and heating (type 2) on the billing lines.
        public const decimal AnnaLeje = 5000m, AnnaNyLeje = 5100m, AnnaVarme = 400m, BoLeje = 3000m, CarlLeje = 4000m, DorteLeje = 6000m, ErikLeje = 6000m, FridaLeje = 2000m;
        // Dorte's back-dated January correction, booked after March was approved.
        public const decimal DorteRettelse = 150m;

        /// <summary>
        /// Company 1 (properties 10 and 20) and company 2 (property 30), administered by ANNE in 10 and 30:
        /// Anna (1-10-1) pays rent and heating monthly and gets a new rent in March, which leaves heating
        /// unposted; Bo (1-10-2) pays quarterly, posted in January; Carl (1-20-1) and Dorte (2-30-1) pay the
        /// same in February and March; Erik moves into 2-30-2 on 16 March (actual-days convention) and is
        /// not yet posted. March is approved for property 30 before Dorte's correction. Property 40 (Frida,
        /// 2-40-1) left the administration at the end of 2023.
        /// </summary>
        public static void Skriv(AppHost db)
        {
            if (Convert.ToInt32(db.Scalar("select count(*) from Selskab")) > 0) return;
            var leje = db.Kode("OPKRGRUPPE", 1, "Leje");
            var familie = db.Kode("BOLIGTYPE", 0, "Familiebolig", true);
            var ungdom = db.Kode("BOLIGTYPE", 0, "Ungdomsbolig");
            var admin = db.Kode("FUNKTION", 1, "Administrator");
            var reelleDage = db.Kode("DAGEKONVENTION", 8, "Reelle dage");
            db.OpkrType("1", "Husleje", leje);
            db.OpkrType("2", "Varme");
            db.Indstil("1;2", admin);
            db.Selskab(1, "Østbo");
            db.Selskab(2, "Vestbo");
            var e10 = db.Ejendom(1, 10, "Ågården");
            db.Ejendom(1, 20, "Birkely");
            var e30 = db.Ejendom(2, 30, "Cedertræet");
            db.Administrator("ANNE", "Anne Berg", admin, e10, e30);
            var start = new DateTime(2020, 1, 1);
            var feb = new DateTime(Aar, 2, 1);
            var mar = new DateTime(Aar, 3, 1);

            db.Lejemaal(1, 10, 1, ungdom);
            var anna = db.Lejer(1, 10, 1, 2, "Anna Holm", start);
            db.Opkrlin(1, 10, 1, "1", AnnaLeje, start, mar.AddDays(-1));
            db.Opkrlin(1, 10, 1, "1", AnnaNyLeje, mar);
            db.Opkrlin(1, 10, 1, "2", AnnaVarme, start);
            db.BoligPos(anna, "1", feb, AnnaLeje);
            db.BoligPos(anna, "2", feb, AnnaVarme);
            db.BoligPos(anna, "1", mar, AnnaNyLeje);

            db.Lejemaal(1, 10, 2, familie);
            var bo = db.Lejer(1, 10, 2, 2, "Bo Lund", start, terminer: 4);
            db.Opkrlin(1, 10, 2, "1", BoLeje, start);
            db.BoligPos(bo, "1", new DateTime(Aar, 1, 1), 3 * BoLeje);

            db.Lejemaal(1, 20, 1, familie);
            var carl = db.Lejer(1, 20, 1, 2, "Carl Dam", start);
            db.Opkrlin(1, 20, 1, "1", CarlLeje, start);
            db.BoligPos(carl, "1", feb, CarlLeje);
            db.BoligPos(carl, "1", mar, CarlLeje);

            db.Lejemaal(2, 30, 1, familie);
            var dorte = db.Lejer(2, 30, 1, 2, "Dorte Vang", start);
            db.Opkrlin(2, 30, 1, "1", DorteLeje, start);
            db.BoligPos(dorte, "1", feb, DorteLeje);
            var godkendt = db.BoligPos(dorte, "1", mar, DorteLeje);
            db.Run("insert into DsLejeafstemGodkendelse (SelskabNr, EjendomNr, Aar, Maaned, GodkendtAf, GodkendtDato, GodkendtTekst, BoligposId) values (2, 30, @p0, @p1, 'JENS', '20240305', 'Marts ok', @p2)", Aar, Maaned, godkendt);
            db.BoligPos(dorte, "1", new DateTime(Aar, 1, 1), DorteRettelse);

            db.Lejemaal(2, 30, 2, familie);
            var erik = db.Lejer(2, 30, 2, 2, "Erik Juhl", new DateTime(Aar, 3, 16));
            db.Run("update Lejer set DageKonvention = @p0 where LejerID = @p1", reelleDage, erik);
            db.Opkrlin(2, 30, 2, "1", ErikLeje, new DateTime(Aar, 3, 16), lejerNr: 2);

            db.Ejendom(2, 40, "Dalen");
            db.Run("update Ejendom set AdmStopDato = '20231231' where EjendomNr = 40");
            db.Lejemaal(2, 40, 1, familie);
            var frida = db.Lejer(2, 40, 1, 2, "Frida Krog", start);
            db.Opkrlin(2, 40, 1, "1", FridaLeje, start);
            db.BoligPos(frida, "1", feb, FridaLeje);
            db.BoligPos(frida, "1", mar, FridaLeje);
        }

        public static T Felt<T>(Form form, string name) => Field<T>(form, name);

        /// <summary>
        /// Opens the window inside an MDI main window, as the main window does, and runs the job on it;
        /// each dialog that opens is handed to answer (default: closed). Returns the dialogs' captions.
        /// </summary>
        public static List<string> IVindue<T>(Func<T> open, Action<T> job, Action<Form> answer = null) where T : Form
        {
            var seen = new List<string>();
            Run(() => seen = Answering(() =>
            {
                using (var main = new Form { IsMdiContainer = true, Width = 1280, Height = 720 })
                using (var form = open())
                {
                    form.MdiParent = main;
                    main.Show();
                    form.Show();
                    job(form);
                }
            }, answer ?? (f => f.Close())));
            return seen;
        }

        /// <summary>Sets the ribbon's year and month as the user picks them and clicks "Hent data".</summary>
        public static void Hent(Form form, int aar = Aar, int maaned = Maaned)
        {
            Field<BarEditItem>(form, "aaredt").EditValue = aar;
            Field<BarEditItem>(form, "maanededt").EditValue = maaned;
            Field<BarButtonItem>(form, "barButtonItem1").PerformClick();
            Vent(form);
        }

        /// <summary>Picks an entry of a ribbon combo box (by its text) as the user does.</summary>
        public static void Vaelg(Form form, string editor, string entry)
        {
            var edit = Field<BarEditItem>(form, editor).Edit;
            var combo = Controls(Controls(form).OfType<ImageComboBoxEdit>().First(e => e.Properties == edit)).OfType<ComboBox>().Single();
            combo.SelectedIndex = combo.Items.Cast<ImageComboBoxItem>().ToList().FindIndex(i => i.Description == entry);
        }

        /// <summary>Lets the window work until its fetch and its layout timer are done.</summary>
        public static void Vent(Form form)
        {
            WaitUntil(() => !Field<Control>(form, "progresspanel").Visible && !Field<System.Windows.Forms.Timer>(form, "layoutloadtimer").Enabled, 60);
        }

        /// <summary>What the grid or pivot shows: one row per line, each cell by its column header.</summary>
        public static List<Dictionary<string, string>> Vist(Control control)
        {
            var grid = Controls(control).OfType<DataGridView>().First();
            var headers = grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToList();
            return grid.Rows.Cast<DataGridViewRow>()
                .Select(r => headers.Select((h, i) => new { h, i }).GroupBy(x => x.h).ToDictionary(g => g.Key, g => r.Cells[g.First().i].Value?.ToString() ?? ""))
                .ToList();
        }

        /// <summary>The row whose cells hold the given values, in the order of its first columns.</summary>
        public static Dictionary<string, string> Raekke(List<Dictionary<string, string>> rows, params object[] keys)
        {
            return rows.Single(r => r.Values.Take(keys.Length).SequenceEqual(keys.Select(k => k.ToString())));
        }

        public static string Beloeb(decimal value) => value.ToString("n2");

        public static IEnumerable<Control> Controls(Control control)
        {
            yield return control;
            foreach (Control child in control.Controls)
                foreach (var c in Controls(child)) yield return c;
        }
    }
}
