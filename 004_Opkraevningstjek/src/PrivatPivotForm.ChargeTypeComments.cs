/*
 * Ribbon button handlers on the pivot form add or remove comments either on the selected row's
 * charge type or on its company and property, both for the chosen year and month. Before adding a
 * comment, each add handler asks CommentClass whether a matching comment already exists, and if so
 * it goes ahead only when the user clicks OK. The remove handlers call their helpers directly.
 */
using System.Windows.Forms;
using KonvBririZaToolbox.Db;
using Opkraevningstjek.Classes;

namespace Opkraevningstjek
{
    using DevExpress.XtraGrid.Views.Grid;

    public partial class PrivatPivotForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        private void barButtonItem24_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var data = this.GetSelected();

            // Only the charge-type number is passed, along with year and month. The company,
            // property and the other two filters are left null.
            if (CommentClass.CheckIfOpkrCommentExists(_unikdb, null, null, null, null, data.OpkrtypeNr, _valgtaar, _valgtmaaned))
            {
                // The prompt names the author of the existing comment, taken from the selected
                // row.
                DialogResult result = MessageBox.Show($"Ønsker du at oprette den samme kommentar flere gange? Der findes en kommentar på {data.OpkrtypeNr}, oprettet af {data.OpkrtypeKommentarAf}", "Bekræft", MessageBoxButtons.OKCancel);
                if (result == DialogResult.OK)
                {
                    this.KommentOpkraevningstype();
                }
            }
            else
            {
                this.KommentOpkraevningstype();
            }
        }

        private void barButtonItem25_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.AfKommentOpkrtype();
        }

        private void barButtonItem26_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var data = this.GetSelected();

            // Here the company and property numbers are passed and the charge type is left null,
            // so this check covers the property level.
            if (CommentClass.CheckIfOpkrCommentExists(_unikdb, data.SelskabNr, data.EjendomNr, null, null, null, _valgtaar, _valgtmaaned))
            {
                DialogResult result = MessageBox.Show("Ønsker du at oprette den samme kommentar flere gange?", "Bekræft", MessageBoxButtons.OKCancel);
                // Any answer other than OK, including closing the box, creates nothing.
                if (result == DialogResult.OK)
                {
                    this.KommentEjendom();
                }
            }
            else
            {
                this.KommentEjendom();
            }
        }

        private void barButtonItem27_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.AfKommentEjendom();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
