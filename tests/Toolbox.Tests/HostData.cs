using System;
using System.IO;
using KonvBririZaToolbox.BrReader;
using Microsoft.Win32;
using Tests.Support;
using Xunit;

// The guides and their helpers share process-wide state (the "Drift" profile, the navigation port
// setting), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolbox.Tests
{
    /// <summary>
    /// The SQL Server stand-in with the host database, also as the profile "Drift", which several
    /// guide steps open instead of the values they are given. Disposing removes both profiles.
    /// </summary>
    public sealed class DriftHost : SqlServerHost
    {
        private const string Drift = @"Software\Valdafen System Design\Drift";

        public DriftHost()
        {
            using (var source = Registry.CurrentUser.OpenSubKey(ProfileKey))
            using (var key = Registry.CurrentUser.CreateSubKey(Drift))
                foreach (var name in source.GetValueNames())
                    key.SetValue(name, source.GetValue(name));
        }

        public override void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Drift, false);
            base.Dispose();
        }
    }

    /// <summary>Archives as the host application stores them (workflow definitions and guides).</summary>
    public static class HostData
    {
        /// <summary>Codes the workflow jobs look up, with the ids the host's own code names.</summary>
        public const string Codes = @"
SET IDENTITY_INSERT Kode ON
INSERT INTO Kode (KodeId, KodeTabel, KodeTabelGruppe, KodeTekst, TagTekst) VALUES
 (1, 'LEJERSTATUS', 1, 'Tomgang', NULL), (2, 'LEJERSTATUS', 2, 'Boende', NULL), (3, 'LEJERSTATUS', 4, 'Opsagt', NULL),
 (10, 'MAANED', 3, 'Marts', NULL), (20, 'LOBEDAGE', 0, 'Ultimo næste måned', '+1LM'),
 (235, 'FORRETNINGSGANG', 1, 'Indflytning', NULL), (236, 'FORRETNINGSGANG', 2, 'Fraflytning', NULL),
 (253, 'FORRETNINGSGANG', 53, 'Billedarkiv', NULL)
SET IDENTITY_INSERT Kode OFF";

        public static TuObjektMappe Settings(string id, string text)
        {
            return new TuObjektMappe { Id = id, Caption = id, ObjektType = ObjektTyper.OtStrenge, Data = text, ObjektStream = new MemoryStream(Encoding(text)) };
        }

        public static TuObjektMappe Component(string id, string className, params DataItem[] items)
        {
            var mappe = new TuObjektMappe { Id = id, Caption = id, ObjektStream = new MemoryStream() };
            mappe.ForrStatDataList = new DataList { ClassName = className, Name = id };
            mappe.ForrStatDataList.AddRange(items);
            mappe.ObjektStream = mappe.CreateStreamData();
            return mappe;
        }

        public static DataItem Item(string name, Brconsts type, object value)
        {
            return new DataItem { PropName = name, PropType = (byte)type, PropValue = value };
        }

        /// <summary>The archive of the given objects, as the host stores it.</summary>
        public static byte[] Archive(params TuObjektMappe[] objects)
        {
            var data = new BrData();
            data.AddRange(objects);
            return data.ToBytes();
        }

        /// <summary>Text objects are held in Windows-1252.</summary>
        private static byte[] Encoding(string text) => System.Text.Encoding.GetEncoding(1252).GetBytes(text);
    }
}
