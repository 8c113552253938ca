/*
 * Plays an administrator who opens the settings dialog from the main window and edits two
 * properties in its property grid. The administrator also grants administration to a second user
 * in the users grid, presses the routine reinstall button twice and then presses OK. Afterwards
 * the database and a fresh Indstillinger are read to check that the settings, the admin flag and
 * the user rows were saved and that the dropped routine exists again. Any other dialog that
 * appears is closed unanswered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Opkraevningstjek;
using Xunit;
using static Tests.Support.UiThread;

namespace App.Tests
{
    public class SettingsTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public SettingsTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>
        /// Yields the item and then all its descendants depth first, so a search also reaches rows
        /// nested in categories.
        /// </summary>
        private static IEnumerable<GridItem> Items(GridItem item)
        {
            return new[] { item }.Concat(item.GridItems.Cast<GridItem>().SelectMany(Items));
        }

        /// <summary>Types a value into the settings grid's row for the property, as the user edits it.</summary>
        private static void Edit(PropertyGrid grid, string property, object value)
        {
            // The selected item can sit anywhere in the tree, so the code climbs to the root
            // before searching every row.
            var root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            // Writes through the property descriptor on the grid's selected object, as an edit
            // would. Single fails the test if the name is missing or appears twice.
            Items(root).Single(i => i.PropertyDescriptor?.Name == property).PropertyDescriptor.SetValue(grid.SelectedObject, value);
            grid.Refresh();
        }

        [Fact]
        public void TheAdministratorChangesTheSettingsAndTheAdminFlags()
        {
            // As Main leaves it: two users of the program, JENS the first and so the administrator.
            _app.Run("insert into Bruger (BrugerInit, BrugerNavn) values ('ANNE', 'Anne Berg');" +
                     "insert into DsBrugerOpsaetning (BrugerInit, BrugerNavn, Admin) values ('JENS', 'Jens Hansen', 1), ('ANNE', 'Anne Berg', 0);" +
                     "drop function dbo.Dsfn_GetVarling");
            // Reloads the users so the settings include the rows just inserted.
            Program.ProgramIndstillinger.UpdateBrugere();
            Program.IsAdmin = true;
            Run(() =>
            {
                var seen = Answering(() =>
                {
                    using (var main = new AfstemMain())
                    {
                        Show(main);
                        main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "Indstillinger").PerformClick();
                    }
                }, f =>
                {
                    // Only the settings dialog is answered; every other dialog is closed.
                    if (f.Text != "Indstillinger") { f.Close(); return; }
                    var grid = f.Controls.OfType<PropertyGrid>().Single();
                    Edit(grid, "MedtagLaan", true);
                    Edit(grid, "OpkrTyper", "101;103");
                    var brugere = f.Controls.OfType<DataGridView>().Single();
                    brugere.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["BrugerInit"].Value == "ANNE").Cells["Administration"].Value = 1;
                    var buttons = f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToList();
                    var rutiner = buttons.Single(b => b.Text == "Geninstaller SQL-rutiner");
                    rutiner.PerformClick();
                    rutiner.PerformClick();
                    buttons.Single(b => b.Text == "OK").PerformClick();
                });
                Assert.Contains("Indstillinger", seen);
            });

            Assert.Equal(1, _app.Scalar("select MedtagLaan from DsLejeafstemSetting"));
            var lest = new Indstillinger().Data;
            Assert.True(lest.MedtagLaan);
            Assert.Equal("101;103", lest.OpkrTyper);
            // This setting was not edited, so it must still read false.
            Assert.False(lest.MedtagAutoreguleringer);
            Assert.Equal(1, _app.Scalar("select Admin from DsBrugerOpsaetning where BrugerInit = 'ANNE'"));
            // There are still two rows, so saving the users grid updated the existing row and
            // added none.
            Assert.Equal(2, _app.Scalar("select count(*) from DsBrugerOpsaetning"));
            // The routine that was missing is installed again; the second run leaves every routine in place.
            Assert.Equal(2, _app.Scalar("select count(*) from sys.objects where name in ('Dsfn_GetVarling', 'DSSenestAutoReg')"));
        }
    }
}
