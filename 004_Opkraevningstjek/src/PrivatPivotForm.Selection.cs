/*
 * Adds to the pivot form a record type that holds one selection: identifying numbers, two approval
 * entries, an acceptance entry, comment texts and the drill-down source they came from. An
 * extension method reads typed values from such a drill-down source. The serializer cache is
 * static, so all form instances share one dictionary.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;
using BririZa.Legacy.Security;
using DevExpress.XtraPrinting;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraPivotGrid;
using BririZa.Legacy.Security.SqlInitializer;


namespace Opkraevningstjek
{
    public partial class PrivatPivotForm : RibbonForm 
  {
        private static readonly Dictionary<Type, XmlSerializer> XmlSerializerCache = new Dictionary<Type, XmlSerializer>();

        private class Selected
        {
            public int SelskabNr { get; set; }
            public int EjendomNr { get; set; }
            public int LejemaalNr { get; set; }
            public int LejerNr { get; set; }
            public int LastBoligPosid { get; set; }
            
            public string Godkendtaf1 { get; set; }
            /// <summary>
            /// Nullable, so a missing approval date stays null instead of DateTime.MinValue.
            /// </summary>
            public DateTime? Godkendt1 { get; set; }
            public string Godkendtkommentar1 { get; set; }

            public string Godkendtaf2 { get; set; }
            public DateTime? Godkendt2 { get; set; }
            public string Godkendtkommentar2 { get; set; }

            public string AcceptAf { get; set; }
            public DateTime? Accept { get; set; }
            public string AcceptTekst { get; set; }

            public string OpkrtypeLejemaalKommentar { get; set; }
            public string OpkrtypeLejerKommentar { get; set; }
            public string OpkrtypeEjendomKommentar { get; set; }
            public string OpkrtypeKommentar { get; set; }
            public string OpkrtypeKommentarAf { get; set; }

            public string EjendomKommentar { get; set; }

            /// <summary>
            /// SafeGet below reads typed values from a source of this kind.
            /// </summary>
            public PivotDrillDownDataSource Row { get; set; }

            public string OpkrtypeNr { get; set; }
        }
    }


    public static class ExtHelper
    {
        /// <summary>
        /// Reads fieldname only from row 0 and converts it with Convert.ChangeType; for example
        /// "12" with T as int gives 12.
        /// </summary>
        public static T SafeGet<T>(this PivotDrillDownDataSource source,
            string fieldname)
        {
            try
            {
                return (T)Convert.ChangeType(source.GetValue(0, fieldname), typeof(T));
            }
            catch
            {
                // Any failure, such as "abc" for int throwing FormatException, gives default(T): 0
                // for int, null for string.
                return default(T);
            }
        }
    }
}
