/*
 * Sends an Open navigation request through a new Win32Client for the given form, table and record
 * id, with the id parsed from text by Convert.ToInt32; ServiceDetaljer holds two strings.
 */
using System;
using KonvBririZaToolbox.Bolig4Integration;


namespace KonvBririZaToolbox
{
    public class Class1
    {
        public static void Test(string id, string frm, string tabel )
        {
            Win32Client w = new Win32Client();
            NavigationData n = new NavigationData();
            n.Command = "Open";
            n.FormName = frm;
            n.RecordId = Convert.ToInt32(id);
            n.TableName = tabel;
            w.SendNavigationData(n);
        }
    }

    public class ServiceDetaljer
    {
        public string Debitor { get; set; }
        public string ServiceNr { get; set; }

    }
}
