/*
 * Saves the current property view to an XML file and restores it, removes a lease comment from the
 * focused pivot cell, maps Ctrl key shortcuts on the pivot grid to the context actions, and
 * disposes the form. Saving packs the selections and _ejendomDisplayData into a SaveData object.
 * Opening reads one back, restores the selection controls and fields in a fixed order, then swaps
 * in the saved display data and refreshes. Both paths get their serializer from
 * CreateDefaultXmlSerializer, which keeps one serializer per type in the shared
 * XmlSerializerCache.
 */
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraPivotGrid;
using KonvUiToolbox;
using KonvBririZaToolbox.Db;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Opkraevningstjek
{
    public partial class AlmenForm : RibbonForm
    {
        #region event handlers

        #region gem

        /// <summary>
        /// Runs only when the save dialog returns OK. The (int?) casts accept a boxed int or null
        /// from the combo boxes; a boxed value of any other type throws InvalidCastException.
        /// </summary>
        private void barButtonItem18_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var res = saveDataDialog.ShowDialog();
            if (res == DialogResult.OK)
            {
                var data = new SaveData
                {
                    Data = _ejendomDisplayData,
                    EjendomNr = (int?)ejendomNrcb.EditValue,
                    SelskabNr = (int?)selskabCb.EditValue,
                    ValgtAar = _valgtaar,
                    ValgtMaaned = _valgtmaaned,
                    medtagOld = Convert.ToBoolean(medtagglchk.EditValue)
                };

                var serializer = CreateDefaultXmlSerializer(typeof(SaveData));
                // XmlWriter.Create creates the file or overwrites an existing one, and the using
                // block flushes and closes it after serialization.
                using (var writer = XmlWriter.Create(saveDataDialog.FileName))
                {
                    serializer.Serialize(writer, data);
                }
            }
        }

        /// <summary>
        /// Use this over the plain constructor for more lightweight code.
        /// This method caches and re-uses the created serializer for given type,
        /// so even if the returned serializer isn't reused the underlying TempAssembly
        /// is reused instead of creating a new one every time.
        /// </summary>
        public static XmlSerializer CreateDefaultXmlSerializer(Type type)
        {
            //if the serializer was created before return the same object
            if (XmlSerializerCache.TryGetValue(type, out var serializer))
            {
                return serializer;
            }
            //create and save the serializer into the cache
            var eii = new XmlReflectionImporter();
            // An XmlSerializer built from an XmlTypeMapping is not reused by the framework, so
            // each new one generates its own temporary assembly. The cache is what keeps this to
            // one per type.
            var xtm = eii.ImportTypeMapping(type);
            serializer = new XmlSerializer(xtm);
            // The assignment expression both stores the new serializer in the cache and returns
            // it.
            return XmlSerializerCache[type] = serializer;
        }

        #endregion
        #region åbn

        private void barButtonItem19_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var res = openDataDialog.ShowDialog();
            if (res == DialogResult.OK)
            {
                progressPanel1.Caption = "Vent venligst";
                progressPanel1.Description = "Loader data...";
                progresspanel.Visible = true;
                // DoEvents lets the progress panel paint before the blocking file read and
                // deserialization.
                Application.DoEvents();
                try
                {
                    var serializer = CreateDefaultXmlSerializer(typeof(SaveData));
                    SaveData data;
                    using (var reader = XmlReader.Create(openDataDialog.FileName))
                    {
                        data = (SaveData)serializer.Deserialize(reader);
                    }
                    if (data != null)
                    {
                        // The property number is assigned only after VisEjendomme has run for the
                        // restored company.
                        selskabCb.EditValue = data.SelskabNr;
                        VisEjendomme();
                        ejendomNrcb.EditValue = data.EjendomNr;
                        aaredt.EditValue = data.ValgtAar;
                        // GetValueOrDefault turns a missing year or month in the file into 0 for
                        // the backing fields.
                        _valgtaar = data.ValgtAar.GetValueOrDefault();
                        maanededt.EditValue = data.ValgtMaaned;
                        _valgtmaaned = data.ValgtMaaned.GetValueOrDefault();
                        medtagglchk.EditValue = data.medtagOld;
                        CreateEjendomDisplayFields();
                        LavKolonner();
                        // The saved data replaces the current data only after the display fields
                        // and columns have been rebuilt, and RefreshEjendomDisplayData then shows
                        // it.
                        _ejendomDisplayData = data.Data;

                        RefreshEjendomDisplayData();
                    }
                }
                finally
                {
                    // The panel is hidden even if reading or deserializing throws; the exception
                    // still propagates.
                    progresspanel.Visible = false;
                }
            }
        }

        #endregion

        private void ribbon_Merge(object sender, DevExpress.XtraBars.Ribbon.RibbonMergeEventArgs e)
        {
        }

        /// <summary>
        /// Takes the lease from the first drill-down row of the focused cell, asks for
        /// confirmation, then clears the comment both in memory and through CommentClass. The
        /// clearing only happens in Ejendom mode; in any other mode, confirming does nothing.
        /// </summary>
        private void AfKommentLml()
        {
            var cellinfo = pivotgrid.Cells.GetFocusedCellInfo();
            var ds = pivotgrid.CreateDrillDownDataSource(cellinfo.ColumnIndex, cellinfo.RowIndex);
            if (ds.RowCount > 0)
            {
                // Only row 0 is read. If the cell aggregates several leases, the comment is
                // removed for whichever one comes first.
                var selskab = Convert.ToInt32(ds.GetValue(0, "selskab"));
                var ejendom = Convert.ToInt32(ds.GetValue(0, "ejendom"));
                var lejemaal = Convert.ToInt32(ds.GetValue(0, "lejemaal"));
                // A zero or negative id in any of the three columns skips the removal without a
                // prompt.
                if (selskab > 0 && ejendom > 0 && lejemaal > 0)
                {
                    var res = Dialogs.QuestionBox(
                        $"Ønsker du at fjerne kommentar for selskab {selskab} ejendom {ejendom} lejemaal {lejemaal}",
                        "Fjern kommentar"
                        , MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (res == DialogResult.OK)
                    {
                        if (_dataMode == DataMode.Ejendom)
                        {
                            // The query is deferred and is evaluated by the foreach below. Every
                            // matching row is cleared, not just the first.
                            var res1 = from ejd in _lejerDisplaydata
                                       where ejd.selskab == selskab &&
                                             ejd.ejendom == ejendom &&
                                             ejd.lejemaal == lejemaal
                                       select ejd;
                            foreach (var ejd in res1)
                            {
                                ejd.lmlkommentardato = null;
                                ejd.lmlkommentaraf = null;
                                ejd.lmlkommentartekst = null;
                            }

                            // The null argument and the selected year and month are passed through
                            // to RemoveComment as given.
                            CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, null, _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar fjernet", true);
                        }
                    }
                }
            }
        }

        private void barButtonItem20_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            AfKommentLml();
        }

        /// <summary>
        /// With Ctrl held, D, G, S, E, M and L call the matching action; other keys are ignored.
        /// The sender is wrapped in a DXMenuItem whose Tag is the grid, so the actions get the same
        /// kind of sender a menu click would give them.
        /// </summary>
        private void pivotgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                sender = new DevExpress.Utils.Menu.DXMenuItem { Tag = sender };
                switch (e.KeyCode)
                {
                    case Keys.D:
                        Visaction(sender, e);
                        break;
                    case Keys.G:
                        Gokendaction(sender, e);
                        break;
                    case Keys.S:
                        Selskabaction(sender, e);
                        break;
                    case Keys.E:
                        Ejdaction(sender, e);
                        break;
                    case Keys.M:
                        Lmlaction(sender, e);
                        break;
                    case Keys.L:
                        Ljraction(sender, e);
                        break;
                }
            }
        }

        private void totalchk_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Releases the designer-created components before the base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
