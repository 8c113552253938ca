/*
 * Checks that "Naviger til" and its keyboard shortcuts send one text line per request to the host
 * application over a local TCP socket. Naviger opens a listener on a free loopback port and passes
 * the port to the client through an environment variable. It runs the UI job, then accepts one
 * connection per expected request and compares the first line read from each. The variable is
 * cleared and the listener stopped even when an assertion fails. Each test seeds its data through
 * the AppHost fixture before navigating.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using KonvBririZaToolbox.Bolig4Integration;
using KonvBririZaToolbox.Db;
using Opkraevningstjek;
using Opkraevningstjek.Classes;
using Xunit;
using static App.Tests.Brugeren;
using static Opkraevningstjek.Classes.EnumTypes;
using static Tests.Support.UiThread;

namespace App.Tests
{
    /// <summary>"Naviger til": the record the user stands on opens in the host application.</summary>
    public class NavigationTests : IClassFixture<AppHost>
    {
        private readonly AppHost _app;

        public NavigationTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>Runs the user's job with the host application listening, and checks the navigation requests it received, in order.</summary>
        private void Naviger(Action job, params string[] requests)
        {
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint on the next lines.
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            // Must be set before the job runs, so every request the client sends goes to this
            // listener.
            Environment.SetEnvironmentVariable(Win32Client.PortSetting, ((IPEndPoint)host.LocalEndpoint).Port.ToString());
            try
            {
                // Connections are accepted only after the job has finished, so the client's
                // connects wait in the listener's backlog. Each request is expected on its own
                // connection, in the order listed.
                Run(job);
                foreach (var request in requests)
                    using (var client = host.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                        Assert.Equal($"Command=Vis;FormName=;TableName={request};DbId={_app.DbId}", reader.ReadLine());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Win32Client.PortSetting, null);
                host.Stop();
            }
        }

        [Fact]
        public void NavigerTilSendsCompanyPropertyLeaseAndTenantToTheHost()
        {
            Godkendelsesdata.Lejerdata(_app);
            Naviger(() =>
            {
                using (var form = new PrivatForm(AfstemningsLevel.Lejer))
                {
                    Show(form);
                    Hent(form, 2024, 3, 1, 10);
                    var tabel = Tabeller(form)[0];
                    Klik(tabel, 1);
                    // Ctrl+S and Ctrl+E on the chosen row send the company and property requests,
                    // and the two menu entries then send lease and tenant. The keys grow from 1 to
                    // 1-10 to 1-10-1 to 1-10-1-2.
                    Ctrl(tabel, Keys.S);
                    Ctrl(tabel, Keys.E);
                    Kontekstmenu(Field<GridView>(form, "datagv"), "Naviger til...", "Lejemål");
                    Kontekstmenu(Field<GridView>(form, "datagv"), "Naviger til...", "Lejer");
                }
            }, "Selskab;RecordId=0;Key=1", "Ejendom;RecordId=0;Key=1-10", "Lejemaal;RecordId=0;Key=1-10-1", "Lejer;RecordId=0;Key=1-10-1-2");
        }

        [Fact]
        public void TheListsNavigateFromThePropertyLeaseOrTenantRowTheMenuIsOpenedOn()
        {
            // Company 2, property 30, lease 4 and tenant 6 get an acceptance and comments for
            // period 2024/5, so each list has rows at these levels. The expected keys 2-30, 2-30-4
            // and 2-30-4-6 follow from these numbers.
            _app.Selskab(2, "Vest");
            _app.Ejendom(2, 30, "Søbakken");
            _app.OpkrType("3", "Vand");
            var db = new BririZaDatabase(_app.DbId);
            var dato = new DateTime(2024, 6, 2);
            AcceptClass.SaveAcceptance(db, 2, 30, "ANNE", dato, "", 2024, 5, 0);
            CommentClass.SaveLejemaalComment(db, 2, 30, 4, "ANNE", dato, "Lejemål-note", 2024, 5);
            CommentClass.SaveComment(db, 2, 30, 4, 6, "ANNE", dato, "Lejer-note", 2024, 5);
            CommentClass.SaveOpkrtypeComment(db, 2, 30, 4, 0, "3", "ANNE", dato, "Vand for lejemålet", 2024, 5, 2);
            // Returns the detail view of relation 0 under the focused row, one level down in the
            // master-detail grid.
            Func<GridView, GridView> detalje = view => (GridView)view.GetDetailView(view.FocusedRowHandle, 0);
            Naviger(() =>
            {
                // Godkendelser: from the lease row and from the tenant row below it.
                using (var form = new AfstemningsListeForm())
                {
                    Show(form);
                    Hent(form, 2024, 5);
                    var lejemaal = detalje(Field<GridView>(form, "view1"));
                    Kontekstmenu(lejemaal, "Naviger til...", "Lejemål");
                    Kontekstmenu(detalje(lejemaal), "Naviger til...", "Lejer");
                }
                using (var form = new AfstemningsListeFormTjek())
                {
                    Show(form);
                    Hent(form, 2024, 5, 2);
                    Kontekstmenu(Field<GridView>(form, "view1"), "Naviger til...", "Ejendom");
                }
                using (var form = new AfstemningsListeFormUdvidet())
                {
                    Show(form);
                    // Chooses charge type 3 before fetching, the type the lease comment above was
                    // saved for.
                    Field<DevExpress.XtraBars.BarEditItem>(form, "opkrtypeNrcb").EditValue = 3;
                    Hent(form, 2024, 5);
                    Kontekstmenu(detalje(Field<GridView>(form, "view1")), "Naviger til...", "Lejemål");
                }
            }, "Lejemaal;RecordId=0;Key=2-30-4", "Lejer;RecordId=0;Key=2-30-4-6", "Ejendom;RecordId=0;Key=2-30", "Lejemaal;RecordId=0;Key=2-30-4");
        }
    }
}
