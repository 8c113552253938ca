using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using KonvBririZaToolbox.Bolig4Integration;
using Opkraevningstjek;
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

        [Fact]
        public void NavigerTilSendsCompanyPropertyLeaseAndTenantToTheHost()
        {
            Godkendelsesdata.Lejerdata(_app);
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            Environment.SetEnvironmentVariable(Win32Client.PortSetting, ((IPEndPoint)host.LocalEndpoint).Port.ToString());
            try
            {
                Run(() =>
                {
                    using (var form = new PrivatForm(AfstemningsLevel.Lejer))
                    {
                        Show(form);
                        Hent(form, 2024, 3, 1, 10);
                        var tabel = Tabeller(form)[0];
                        Klik(tabel, 1);
                        Ctrl(tabel, Keys.S);
                        Ctrl(tabel, Keys.E);
                        Kontekstmenu(Field<GridView>(form, "datagv"), "Naviger til...", "Lejemål");
                        Kontekstmenu(Field<GridView>(form, "datagv"), "Naviger til...", "Lejer");
                    }
                });
                var requests = new[] { "Selskab;RecordId=0;Key=1", "Ejendom;RecordId=0;Key=1-10", "Lejemaal;RecordId=0;Key=1-10-1", "Lejer;RecordId=0;Key=1-10-1-2" };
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
    }
}
