/*
 * Drives the main MDI window as an administrator and closes every modal dialog that appears. It
 * clicks each entry of the first two menus and then the settings menu. It checks the menu
 * captions, the child windows that were opened and the order of the dialogs answered. The AppHost
 * fixture is taken only so the shared host is set up; the constructor keeps nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Opkraevningstjek;
using Xunit;
using static Tests.Support.UiThread;

namespace App.Tests
{
    public class MainWindowTests : IClassFixture<AppHost>
    {
        public MainWindowTests(AppHost app)
        {
        }

        [Fact]
        public void TheMainWindowOpensEveryScreen()
        {
            Run(() =>
            {
                Program.IsAdmin = true;
                var dialogs = Answering(() =>
                {
                    using (var main = new AfstemMain())
                    {
                        // No reconciliation exists yet, so the main window first asks for the starting one.
                        Show(main);
                        var menus = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().ToList();
                        Assert.Equal(new[] { "Afstemning", "Lister", "Indstillinger", "Vinduer" }, menus.Select(m => m.Text));
                        // The entries are copied to a list before clicking, and only the first two
                        // menus are walked here; the settings menu is clicked on its own below.
                        foreach (var entry in menus.Take(2).SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).ToList())
                            entry.PerformClick();
                        Application.DoEvents();
                        Assert.Equal(new[] { "AlmenForm", "PrivatForm", "PrivatPivotForm", "AfstemningsListeForm", "AfstemningsListeFormTjek", "AfstemningsListeFormUdvidet" },
                            main.MdiChildren.Select(f => f.GetType().Name));
                        menus[2].PerformClick();
                    }
                }, f => f.Close());
                // The reset dialog comes first, raised by Show, and then the settings dialog
                // opened from the third menu.
                Assert.Equal(new[] { "Nulstilling", "Indstillinger" }, dialogs);
            });
        }
    }
}
