/*
 * Runs the Godkend and comment actions of the pivot view. Each action reads the focused pivot cell
 * into a Selected record and asks the user through GodkendDlg, FjernKommentarUdvidet or a yes/no
 * box. It then writes or clears the matching columns in _displayData and stores the change through
 * AcceptClass or CommentClass for _valgtaar and _valgtmaaned before refreshing the grid and
 * setting the status text. Matching uses SelskabNr, EjendomNr, LejemaalNr, LejerNr and OpkrtypeNr
 * at the width the action works on. Some loops match on pivot drill-down sources created by row
 * index, others on the table row's own key columns. GetSelected maps columns to Selected according
 * to _selectedLevel, so the same Selected fields hold different data at Ejendom level and at other
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using KonvBririZaToolbox.Db;
using DevExpress.XtraPivotGrid;
using RennoBex;
using KonvUiToolbox;

namespace Opkraevningstjek
{
    public partial class PrivatPivotForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {

        /// <summary>
        /// Clears the three Godkendt columns on every row of the selected SelskabNr/EjendomNr pair,
        /// then calls AcceptClass.RemoveAcceptance for that pair and the current
        /// _valgtaar/_valgtmaaned. Nothing changes unless a cell is focused, both numbers are
        /// positive and the user answers OK.
        /// </summary>
        private void Afgodkend()
        {
            var selected = GetSelected();
            if (selected == null) return;
            // A pair with a zero or negative part is treated as no selection, and the method
            // returns without any message to the user.
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0) return;
            if (Dialogs.QuestionBox(
                        $"Ønsker du at fjerne godkendelsen for selskab {selected.SelskabNr} ejendom {selected.EjendomNr}",
                        "Fjern godkendelse") != DialogResult.OK)
                return;
            // loop runs in step with the foreach, so table row N is paired with the drill-down
            // source for pivot row N in column 0. The match test reads that drill-down source,
            // while the clearing goes to the table row at the same position.
            var loop = 0;
            foreach (DataRow row in _displayData.Rows)
            {
                var data = pivotgrid.CreateDrillDownDataSource(0, loop++);
                var check = GetSelected(data);
                // GetSelected(data) returns null only for a null source, so positions with no
                // drill-down source are skipped.
                if (check == null) continue;
                if (check.SelskabNr != selected.SelskabNr || check.EjendomNr != selected.EjendomNr) continue;
                // Convert.DBNull is DBNull.Value, the same value a database NULL is loaded as, so
                // the cells read as empty rather than as an empty string.
                row["GodkendtDato"] = Convert.DBNull;
                row["GodkendtAf"] = Convert.DBNull;
                row["GodkendtTekst"] = Convert.DBNull;
            }
            // The table is changed before the database call. If RemoveAcceptance throws, the
            // cleared cells stay in _displayData and the refresh, status text and button update
            // are never reached.
            Classes.AcceptClass.RemoveAcceptance(_unikdb,selected.SelskabNr,selected.EjendomNr,_valgtaar, _valgtmaaned);

           // RefreshData makes the pivot grid re-read the in-memory table so the cleared values
           // show.
           pivotgrid.RefreshData();
            SetStatus("Godkendelse fjernet",true);
            HandleButtons();
        }

        /// <summary>
        /// Writes one set of Godkendt values to every table row of the selected SelskabNr/EjendomNr
        /// pair. It then saves them once with AcceptClass.SaveAcceptance, passing LastBoligPosid
        /// from the focused cell.
        /// </summary>
        private void Godkend()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0) return;
            // The dialog is prefilled from the stored values, each with a fallback. Example: a
            // pair with no stored Godkendt values opens with Program.Brugernavn, today's date and
            // a blank text; a pair with stored values opens with the stored name and date.
            var godkendtaf = selected.Godkendtaf1;
            if(string.IsNullOrEmpty(godkendtaf)) godkendtaf = Program.Brugernavn;
            var dato = selected.Godkendt1;
            var godkendtDate = System.DateTime.Today;
            // Only a null stored date keeps today; any stored value is converted with
            // Convert.ToDateTime.
            if(dato != null) godkendtDate = Convert.ToDateTime(dato);
            var kommentar = selected.Godkendtkommentar1;
            if(string.IsNullOrEmpty(kommentar)) kommentar = string.Empty;

            var frm = new GodkendDlg(godkendtaf,godkendtDate,kommentar);
            frm.Text = $"Godkend selskab {selected.SelskabNr}, ejendom {selected.EjendomNr}";
            // Cancel leaves both the table and the database untouched.
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            var loop = 0;
            foreach (DataRow row in _displayData.Rows)
            {
                var data = pivotgrid.CreateDrillDownDataSource(0, loop++);
                var check = GetSelected(data);
                if (check == null) continue;
                if (check.SelskabNr != selected.SelskabNr || check.EjendomNr != selected.EjendomNr) continue;
                // Only Kommentar is taken from the dialog; the name and date written here and
                // saved below are the prefilled godkendtaf and godkendtDate.
                row["GodkendtDato"] = godkendtDate;
                row["GodkendtAf"] = godkendtaf;
                row["GodkendtTekst"] = frm.Kommentar;
                
            }
            Classes.AcceptClass.SaveAcceptance(_unikdb,selected.SelskabNr,selected.EjendomNr,godkendtaf,godkendtDate,frm.Kommentar,_valgtaar,_valgtmaaned, selected.LastBoligPosid);
            pivotgrid.RefreshData();
            SetStatus("Godkendelse oprettet",true);
            HandleButtons();

        }

        /// <summary>
        /// Applies one dialog result to every table row whose paired drill-down source is non-null,
        /// whatever its SelskabNr or EjendomNr. It saves an acceptance for each such row using that
        /// row's own keys and LastBoligPosid.
        /// </summary>
        private void GodkendAlle()
        {
            // No stored values are read, so the dialog always opens with the current user, today
            // and an empty comment.
            var godkendtaf = Program.Brugernavn;
            var dato = System.DateTime.Today;
            var kommentar = string.Empty;

            var frm = new GodkendDlg(godkendtaf,dato,kommentar);
            frm.Text = "Godkend alle";
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            var loop = 0;
            foreach (DataRow row in _displayData.Rows)
            {
                var data = pivotgrid.CreateDrillDownDataSource(0, loop++);
                var check = GetSelected(data);
                if (check == null) continue;
                row["GodkendtAf"] = godkendtaf;
                row["GodkendtDato"] = dato;
                row["GodkendtTekst"] = frm.Kommentar;
                // The save sits inside the loop, so a pair that spans several rows is saved once
                // per row, each time with the same user, date and comment.
                Classes.AcceptClass.SaveAcceptance(_unikdb, check.SelskabNr, check.EjendomNr, godkendtaf, dato, frm.Kommentar,_valgtaar,_valgtmaaned, check.LastBoligPosid);
            }
            pivotgrid.RefreshData();

            SetStatus("Godkendelse oprettet",true);
            HandleButtons();

        }

        /// <summary>
        /// Sets the LejerKommentar columns on every table row that matches all four selected keys,
        /// then stores the comment through CommentClass and reloads via RefreshDisplayData.
        /// </summary>
        private void KommentLejer()
        {
            var selected = GetSelected();
            if (selected == null) return;
            // All four keys must be positive. GetSelected assigns LejemaalNr and LejerNr only when
            // _selectedLevel is not Ejendom.
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0 || selected.LejerNr <= 0) return;
            // Below Ejendom level, Godkendtaf1, Godkendt1 and Godkendtkommentar1 hold the
            // LejerKommentar columns, so the dialog opens with the existing Lejer comment. It
            // falls back to the current user, today and an empty text.
            var kommentarAf = selected.Godkendtaf1;
            if(string.IsNullOrEmpty(kommentarAf)) kommentarAf = Program.Brugernavn;
            var dato = selected.Godkendt1;
            var kommentarDato = System.DateTime.Today;
            if(dato != null) kommentarDato = Convert.ToDateTime(dato);
            var kommentar = selected.Godkendtkommentar1;
            if(string.IsNullOrEmpty(kommentar)) kommentar = string.Empty;

            var frm = new GodkendDlg(kommentarAf,kommentarDato,kommentar);
            frm.Text = $"Kommentar selskab {selected.SelskabNr}, " +
                       $" ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}";
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                // Matching uses the table row's own key columns, not a drill-down source.
                // Convert.ToInt32 throws on a DBNull key, which aborts the whole action at that
                // row.
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                var lejerNr = Convert.ToInt32(row["LejerNr"]);

                if (selskabNr == selected.SelskabNr &&
                    ejendomNr == selected.EjendomNr &&
                    lejemaalNr == selected.LejemaalNr &&
                    lejerNr == selected.LejerNr)
                {
                    row["LejerKommentarAf"] = kommentarAf;
                    row["LejerKommentarDato"] = kommentarDato;
                    row["LejerKommentarTekst"] = frm.Kommentar;
                }
                Classes.CommentClass.SaveComment(_unikdb,selected.SelskabNr,selected.EjendomNr,
                    selected.LejemaalNr,selected.LejerNr,kommentarAf,
                    kommentarDato,frm.Kommentar,_valgtaar,_valgtmaaned);
            }
            RefreshDisplayData();

            SetStatus("Kommentar opdateret",true);

        }

        /// <summary>
        /// Writes one comment at the level chosen in the dialog, then saves it through
        /// SaveOpkrtypeComment together with that level.
        /// </summary>
        private void KommentOpkraevningstype()
        {
            var opkrComments = new Dictionary<int,string>();
            var selected = GetSelected();
            if (selected == null) return;
            // OpkrtypeNr must be non-empty. Rows whose OpkrtypeNr cell is DBNull read as an empty
            // string through Convert.ToString, so they can never match below.
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0 ||
                selected.LejerNr <= 0 || selected.OpkrtypeNr == "")
                return;
            // The comment is written by the current user today.
            var kommentarAf = Program.Brugernavn;
            var kommentarDato = System.DateTime.Today;
            // Keys 1 to 4 give the dialog the existing text for each level and line up with the
            // switch cases below: 1 is the default OpkrtypenrKommentar branch, 2 Lejemaal, 3 Lejer
            // and 4 Ejendom.
            opkrComments.Add(1,selected.OpkrtypeKommentar);
            opkrComments.Add(2,selected.OpkrtypeLejemaalKommentar);
            opkrComments.Add(3,selected.OpkrtypeLejerKommentar);
            opkrComments.Add(4,selected.OpkrtypeEjendomKommentar);

            var frm = new GodkendDlg(kommentarAf, kommentarDato, opkrComments);
            frm.Text = $"Kommentar selskab {selected.SelskabNr}, " +
                       $" ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}, Opkrtypenr {selected.OpkrtypeNr}";
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            var loop = 0;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                var lejerNr = Convert.ToInt32(row["LejerNr"]);
                var opkrtypeNr = Convert.ToString(row["OpkrtypeNr"]);

                // The drill-down source here only serves to skip positions whose paired source is
                // null; the key tests use the table row's own columns.
                var data = pivotgrid.CreateDrillDownDataSource(0, loop++);
                var check = GetSelected(data);
                if (check == null) continue;
                // The level sets how wide the match is. Example with selected keys 1/10/5/2 and
                // OpkrtypeNr "A": level 2 writes every row with SelskabNr 1, EjendomNr 10,
                // LejemaalNr 5 and OpkrtypeNr "A" whatever its LejerNr. Level 3 also requires
                // LejerNr 2, level 4 ignores LejemaalNr and LejerNr, and any other value writes
                // every row with OpkrtypeNr "A".
                switch (frm.kommentarniveau)
                {
                    case 2:
                        if (selskabNr == selected.SelskabNr &&
                        ejendomNr == selected.EjendomNr &&
                        lejemaalNr == selected.LejemaalNr &&
                        opkrtypeNr.Equals(selected.OpkrtypeNr))
                        {
                            row["OpkrtypeLejemaalKommentarAf"] = kommentarAf;
                            row["OpkrtypeLejemaalKommentarDato"] = kommentarDato;
                            row["OpkrtypeLejemaalKommentar"] = frm.Kommentar;
                        }
                        break;
                    case 3:
                        if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr &&
                            lejemaalNr == selected.LejemaalNr && lejerNr == selected.LejerNr &&
                            opkrtypeNr.Equals(selected.OpkrtypeNr))
                        {
                            row["OpkrtypeLejerKommentarAf"] = kommentarAf;
                            row["OpkrtypeLejerKommentarDato"] = kommentarDato;
                            row["OpkrtypeLejerKommentar"] = frm.Kommentar;
                        }
                        break;
                    case 4:
                        if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr &&
                            opkrtypeNr.Equals(selected.OpkrtypeNr))
                        {
                            row["OpkrtypeEjendomKommentarAf"] = kommentarAf;
                            row["OpkrtypeEjendomKommentarDato"] = kommentarDato;
                            row["OpkrtypeEjendomKommentar"] = frm.Kommentar;
                        }
                        break;
                    // Any level other than 2, 3 or 4, including 1, lands here and matches on
                    // OpkrtypeNr alone, across all SelskabNr and EjendomNr values.
                    default:
                        if (opkrtypeNr.Equals(selected.OpkrtypeNr))
                        {
                            row["OpkrtypenrKommentarAf"] = kommentarAf;
                            row["OpkrtypenrKommentarDato"] = kommentarDato;
                            row["OpkrtypenrKommentar"] = frm.Kommentar;
                        }
                        break;
                }
            }
            // A single save after the loop, passing all five keys plus the level.
            Classes.CommentClass.SaveOpkrtypeComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                selected.LejemaalNr, selected.LejerNr, selected.OpkrtypeNr, kommentarAf,
                kommentarDato, frm.Kommentar, _valgtaar, _valgtmaaned,frm.kommentarniveau);
            pivotgrid.RefreshData();

            SetStatus("Kommentar opdateret", true);

        }

        /// <summary>
        /// Writes the EjendomKommentar columns on every row of the selected SelskabNr/EjendomNr
        /// pair and saves them with SaveEjendomComment.
        /// </summary>
        private void KommentEjendom()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0) return;
            // The prefill reads Godkendtaf1, Godkendt1 and Godkendtkommentar1, which GetSelected
            // fills from the Godkendt columns at Ejendom level and from the LejerKommentar columns
            // at other levels.
            var godkendtaf = selected.Godkendtaf1;
            if (string.IsNullOrEmpty(godkendtaf)) godkendtaf = Program.Brugernavn;
            var dato = selected.Godkendt1;
            var godkendtDate = System.DateTime.Today;
            if (dato != null) godkendtDate = Convert.ToDateTime(dato);
            var kommentar = selected.Godkendtkommentar1;
            if (string.IsNullOrEmpty(kommentar)) kommentar = string.Empty;

            var frm = new GodkendDlg(godkendtaf, godkendtDate, kommentar);
            frm.Text = $"Kommentar selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}";
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr)
                {
                    row["EjendomKommentarAf"] = godkendtaf;
                    row["EjendomKommentarDato"] = godkendtDate;
                    row["EjendomKommentar"] = frm.Kommentar;
                }
            }
            Classes.CommentClass.SaveEjendomComment(_unikdb, selected.SelskabNr, selected.EjendomNr, godkendtaf, godkendtDate, frm.Kommentar,_valgtaar,_valgtmaaned);
            pivotgrid.RefreshData();
            SetStatus("Kommentar opdateret", true);

        }

        /// <summary>
        /// After confirmation, clears the LejerKommentar columns on every row matching all four
        /// selected keys, then removes the stored comment with the same keys.
        /// </summary>
        private void AfKomment()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0 ||
                selected.LejerNr <= 0) return;
            if (Dialogs.QuestionBox(
                        $"Ønsker du at fjerne kommentar for selskab {selected.SelskabNr}, " +
                        $" ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}",
                        "Fjern kommentar") != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                var lejerNr = Convert.ToInt32(row["LejerNr"]);
                if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr && 
                    lejemaalNr == selected.LejemaalNr && lejerNr == selected.LejerNr)
                {
                    row["LejerKommentarAf"] = Convert.DBNull;
                    row["LejerKommentarDato"] = Convert.DBNull;
                    row["LejerKommentarTekst"] = Convert.DBNull;
                }
            }
            // RemoveComment takes LejemaalNr and LejerNr as optional keys. This call passes both,
            // AfKommentLml passes null for LejerNr, and AfKommentEjendom passes null for both.
            Classes.CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                selected.LejemaalNr, selected.LejerNr,_valgtaar,_valgtmaaned);
            RefreshDisplayData();
            SetStatus("Kommentar fjernet", true);
            
        }

        /// <summary>
        /// Lets the user pick a level in FjernKommentarUdvidet, which is shown the four existing
        /// texts. It then clears that level's columns on each matching row and removes the stored
        /// comment for each match.
        /// </summary>
        private void AfKommentOpkrtype()
        {
            var opkrComments = new Dictionary<int, string>();
            var selected = GetSelected();
            if (selected == null) return;
            // LejemaalNr and LejerNr are not checked here, so a level that ignores them can be
            // cleared from a cell without positive values for them.
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.OpkrtypeNr == "")
                return;
            
            opkrComments.Add(1, selected.OpkrtypeKommentar);
            opkrComments.Add(2, selected.OpkrtypeLejemaalKommentar);
            opkrComments.Add(3, selected.OpkrtypeLejerKommentar);
            opkrComments.Add(4, selected.OpkrtypeEjendomKommentar);

            var frm = new FjernKommentarUdvidet(opkrComments);
                        
            // Same pairing as elsewhere: table row N goes with the drill-down source for pivot row
            // N in column 0.
            var loop = 0;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                foreach (DataRow row in _displayData.Rows)
                {
                    var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                    var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                    var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                    var lejerNr = Convert.ToInt32(row["LejerNr"]);
                    // String == is an ordinal comparison, the same as Equals in
                    // KommentOpkraevningstype. A DBNull cell becomes an empty string and cannot
                    // match, because an empty OpkrtypeNr was rejected above.
                    var opkrTypenr = Convert.ToString(row["Opkrtypenr"]);
                    
                    var data = pivotgrid.CreateDrillDownDataSource(0, loop++);
                    var check = GetSelected(data);
                    if (check == null) continue;
                    switch (frm.kommentarniveau)
                    {
                        case 2:
                            if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr && 
                                lejemaalNr == selected.LejemaalNr && opkrTypenr == selected.OpkrtypeNr)
                            {
                                row["OpkrtypeLejemaalKommentarAf"] = Convert.DBNull;
                                row["OpkrtypeLejemaalKommentarDato"] = Convert.DBNull;
                                row["OpkrtypeLejemaalKommentar"] = Convert.DBNull;
                                // The null arguments widen the removal in step with how wide each
                                // branch matches in the table. Level 2 passes null for LejerNr,
                                // level 4 null for LejemaalNr and LejerNr, and the default branch
                                // null for everything except OpkrtypeNr.
                                Classes.CommentClass.RemoveOpkrComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                                    selected.LejemaalNr, null, selected.OpkrtypeNr, _valgtaar, _valgtmaaned);
                                RefreshDisplayData();

                            }
                            break;
                        case 3:
                            if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr && 
                                lejemaalNr == selected.LejemaalNr && lejerNr == selected.LejerNr && opkrTypenr == selected.OpkrtypeNr)
                            {
                                row["OpkrtypeLejerKommentarAf"] = Convert.DBNull;
                                row["OpkrtypeLejerKommentarDato"] = Convert.DBNull;
                                row["OpkrtypeLejerKommentar"] = Convert.DBNull;
                                Classes.CommentClass.RemoveOpkrComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                                    selected.LejemaalNr, selected.LejerNr, selected.OpkrtypeNr, _valgtaar, _valgtmaaned);
                                RefreshDisplayData();

                            }
                            break;
                        case 4:
                            if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr && opkrTypenr == selected.OpkrtypeNr)
                            {
                                row["OpkrtypeEjendomKommentarAf"] = Convert.DBNull;
                                row["OpkrtypeEjendomKommentarDato"] = Convert.DBNull;
                                row["OpkrtypeEjendomKommentar"] = Convert.DBNull;
                                Classes.CommentClass.RemoveOpkrComment(_unikdb, selected.SelskabNr, selected.EjendomNr, null, null,
                                    selected.OpkrtypeNr, _valgtaar, _valgtmaaned);
                                RefreshDisplayData();

                            }
                            break;
                        default:
                                if (opkrTypenr == selected.OpkrtypeNr)
                                {
                                    row["OpkrtypenrKommentarAf"] = Convert.DBNull;
                                    row["OpkrtypenrKommentarDato"] = Convert.DBNull;
                                    row["OpkrtypenrKommentar"] = Convert.DBNull;
                                    Classes.CommentClass.RemoveOpkrComment(_unikdb, null, null, null, null,
                                        selected.OpkrtypeNr, _valgtaar, _valgtmaaned);
                                    RefreshDisplayData();

                                }
                            break;

                    }
                }
                // The status is set whenever the dialog returns OK, even when no row matched.
                SetStatus("Kommentar(er) fjernet", true);
            }

        }

        /// <summary>
        /// After confirmation, clears the EjendomKommentar columns on rows of the selected
        /// SelskabNr/EjendomNr pair and calls RemoveComment with null LejemaalNr and LejerNr.
        /// </summary>
        private void AfKommentEjendom()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0) return;
            if (Dialogs.QuestionBox(
                        $"Ønsker du at fjerne kommentar for selskab {selected.SelskabNr}, " +
                        $" ejendom {selected.EjendomNr}?",
                        "Fjern kommentar") != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                
                // Only SelskabNr and EjendomNr are compared, so rows of every LejemaalNr and
                // LejerNr in the pair are cleared.
                if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr )
                {
                    row["EjendomKommentarAf"] = Convert.DBNull;
                    row["EjendomKommentarDato"] = Convert.DBNull;
                    row["EjendomKommentar"] = Convert.DBNull;
                }
            }
            Classes.CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr, null,null,_valgtaar,_valgtmaaned);
            RefreshDisplayData();
            SetStatus("Kommentar fjernet", true);
            
        }

        /// <summary>
        /// Uses the second set of Selected fields, which GetSelected fills from the
        /// LejemaalKommentar columns only below Ejendom level.
        /// </summary>
        private void KommentLejemaal()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0 ) return;
            // Empty values fall back to the current user, today and an empty text, as in
            // KommentLejer.
            var kommentarAf = selected.Godkendtaf2;
            if(string.IsNullOrEmpty(kommentarAf)) kommentarAf = Program.Brugernavn;
            var dato = selected.Godkendt2;
            var kommentarDato = System.DateTime.Today;
            if(dato != null) kommentarDato = Convert.ToDateTime(dato);
            var kommentar = selected.Godkendtkommentar2;
            if(string.IsNullOrEmpty(kommentar)) kommentar = string.Empty;

            var frm = new GodkendDlg(kommentarAf,kommentarDato,kommentar);
            frm.Text = $"Kommentar selskab {selected.SelskabNr}, " +
                       $" ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}";
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                
                // LejerNr is not compared, so every Lejer under the selected LejemaalNr gets the
                // same comment.
                if (selskabNr == selected.SelskabNr &&
                    ejendomNr == selected.EjendomNr &&
                    lejemaalNr == selected.LejemaalNr)
                {
                    row["LejemaalKommentarAf"] = kommentarAf;
                    row["LejemaalKommentarDato"] = kommentarDato;
                    row["LejemaalKommentarTekst"] = frm.Kommentar;
                }
            }
            Classes.CommentClass.SaveLejemaalComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                selected.LejemaalNr,kommentarAf, kommentarDato, frm.Kommentar,_valgtaar,_valgtmaaned);
            RefreshDisplayData();

            SetStatus("Kommentar opdateret",true);

        }

        /// <summary>
        /// After confirmation, clears the LejemaalKommentar columns on rows matching SelskabNr,
        /// EjendomNr and LejemaalNr, then removes the stored comment with LejerNr passed as null.
        /// </summary>
        private void AfKommentLml()
        {
            var selected = GetSelected();
            if (selected == null) return;
            if (selected.SelskabNr <= 0 || selected.EjendomNr <= 0 || selected.LejemaalNr <= 0) return;
            if (Dialogs.QuestionBox(
                        $"Ønsker du at fjerne kommentar for selskab {selected.SelskabNr}, " +
                        $" ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}",
                        "Fjern kommentar") != DialogResult.OK)
                return;
            foreach (DataRow row in _displayData.Rows)
            {
                var selskabNr = Convert.ToInt32(row["SelskabNr"]);
                var ejendomNr = Convert.ToInt32(row["EjendomNr"]);
                var lejemaalNr = Convert.ToInt32(row["LejemaalNr"]);
                
                if (selskabNr == selected.SelskabNr && ejendomNr == selected.EjendomNr && 
                    lejemaalNr == selected.LejemaalNr)
                {
                    row["LejemaalKommentarAf"] = Convert.DBNull;
                    row["LejemaalKommentarDato"] = Convert.DBNull;
                    row["LejemaalKommentarTekst"] = Convert.DBNull;
                }
            }
            Classes.CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr,
                selected.LejemaalNr, null,_valgtaar,_valgtmaaned);
            RefreshDisplayData();

            SetStatus("Kommentar fjernet", true);

        }

        /// <summary>
        /// Returns the named field of one drill-down row as an int. It returns 0 when the value is
        /// DBNull or when reading or converting throws, so 0 stands for a real zero and for missing
        /// or unreadable data alike. Example: a value of "12" gives 12, while "abc" gives 0.
        /// </summary>
        private int TryGetValue(PivotDrillDownDataSource data, int row, string fieldname)
        {
            try
            {
                // The value is read twice: once for the DBNull test and once for the conversion.
                if (Convert.IsDBNull(data.GetValue(row, fieldname))) return 0;
                return Convert.ToInt32(data.GetValue(row, fieldname));
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Builds a Selected from a drill-down source through ExtHelper.SafeGet; a null source
        /// gives null, and that is the only null result. SelskabNr, EjendomNr and LastBoligPosid
        /// are read at every level.
        /// </summary>
        private Selected GetSelected(PivotDrillDownDataSource row)
        {
            if (row == null) return null;
            var retData = new Selected();
            retData.SelskabNr = ExtHelper.SafeGet<int>(row, "SelskabNr");
            retData.EjendomNr = ExtHelper.SafeGet<int>(row, "EjendomNr");
            retData.LastBoligPosid = ExtHelper.SafeGet<int>(row, "LastBoligPosid");
            // At Ejendom level, field set 1 holds the Godkendt columns and the Accept fields are
            // filled. At any other level, set 1 holds LejerKommentar, set 2 holds
            // LejemaalKommentar, and the Opkrtype and Ejendom comment fields are filled. Callers
            // read these fields without checking the level.
            if (_selectedLevel == Opkraevningstjek.Classes.EnumTypes.AfstemningsLevel.Ejendom)
            {

                retData.Godkendtaf1 = ExtHelper.SafeGet<string>(row, "GodkendtAf");
                retData.Godkendt1 = ExtHelper.SafeGet<DateTime?>(row, "GodkendtDato");
                retData.Godkendtkommentar1 = ExtHelper.SafeGet<string>(row, "GodkendtTekst");
                retData.AcceptAf = ExtHelper.SafeGet<string>(row, "AcceptAf");
                retData.Accept = ExtHelper.SafeGet<DateTime?>(row, "AcceptDato");
                retData.AcceptTekst = ExtHelper.SafeGet<string>(row, "AcceptTekst");
            }
            else
            {
                
                retData.LejemaalNr = ExtHelper.SafeGet<int>(row, "LejemaalNr");
                retData.LejerNr = ExtHelper.SafeGet<int>(row, "LejerNr");
                retData.OpkrtypeNr = ExtHelper.SafeGet<string>(row, "OpkrTypeNr");
                retData.Godkendtaf1 = ExtHelper.SafeGet<string>(row, "LejerKommentarAf");
                retData.Godkendt1 = ExtHelper.SafeGet<DateTime?>(row, "LejerKommentarDato");
                retData.Godkendtkommentar1 = ExtHelper.SafeGet<string>(row, "LejerKommentarTekst");
                retData.Godkendtaf2 = ExtHelper.SafeGet<string>(row, "LejemaalKommentarAf");
                retData.Godkendt2 = ExtHelper.SafeGet<DateTime?>(row, "LejemaalKommentarDato");
                retData.Godkendtkommentar2 = ExtHelper.SafeGet<string>(row, "LejemaalKommentarTekst");
                retData.OpkrtypeKommentar = ExtHelper.SafeGet<string>(row, "OpkrtypenrKommentar");
                retData.OpkrtypeKommentarAf = ExtHelper.SafeGet<string>(row, "OpkrtypenrKommentarAf");
                retData.OpkrtypeLejemaalKommentar = ExtHelper.SafeGet<string>(row, "OpkrtypeLejemaalKommentar");
                retData.OpkrtypeLejerKommentar = ExtHelper.SafeGet<string>(row, "OpkrtypeLejerKommentar");
                retData.EjendomKommentar = ExtHelper.SafeGet<string>(row, "EjendomKommentar");
                retData.OpkrtypeEjendomKommentar = ExtHelper.SafeGet<string>(row, "OpkrtypeEjendomKommentar");

            }
            retData.Row = row;

            return retData;
        }

        /// <summary>
        /// Builds a Selected for the focused pivot cell from the drill-down source at that cell's
        /// column and row index. A cell with no underlying records gives null, which every action
        /// treats as nothing to do.
        /// </summary>
        private Selected GetSelected()
        {
            // Every call replaces _bririZaKald with a new instance for Program.DbId, so the field
            // is reset whenever a selection is read.
            _bririZaKald = new KonvBririZaToolbox.Bolig4Integration.BririZaKald(Program.DbId);
            var data = pivotgrid.Cells.GetFocusedCellInfo();
            var row = pivotgrid.CreateDrillDownDataSource(data.ColumnIndex, data.RowIndex);
            if (row.RowCount <= 0) return null;
            
            return GetSelected(row);
        }

        /// <summary>
        /// Adds the menu items every time the grid raises PopupMenuShowing. Each item stores the
        /// event sender in Tag, so a handler can reach the originating view from the clicked item.
        /// </summary>
        private void datagv_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e)
        {


            var miDetaljer = new DevExpress.Utils.Menu.DXMenuItem("Detaljer", Visaction)
                                 {Shortcut = Shortcut.CtrlD, BeginGroup = true,Tag = sender};
            e.Menu.Items.Add(miDetaljer);
            miDetaljer = new DevExpress.Utils.Menu.DXMenuItem("Godkend", Gokendaction)
                         {Shortcut = Shortcut.CtrlG, Tag = sender};
            e.Menu.Items.Add(miDetaljer);
            // The submenu holds the four navigation items; miNSelskab is reused as the variable
            // for each one before it is added.
            var miNaviger = new DevExpress.Utils.Menu.DXSubMenuItem("Naviger til...") {Tag = sender};
            var miNSelskab = new DevExpress.Utils.Menu.DXMenuItem("Selskab", Selskabaction)
                                 {Shortcut = Shortcut.CtrlS, Tag = sender};
            miNaviger.Items.Add(miNSelskab);
            miNSelskab = new DevExpress.Utils.Menu.DXMenuItem("Ejendom", Ejdaction)
                         {Shortcut = Shortcut.CtrlE, Tag = sender};
            miNaviger.Items.Add(miNSelskab);
            miNSelskab = new DevExpress.Utils.Menu.DXMenuItem("Lejemål", Lmlaction)
                         {Shortcut = Shortcut.CtrlM, Tag = sender};
            miNaviger.Items.Add(miNSelskab);
            miNSelskab = new DevExpress.Utils.Menu.DXMenuItem("Lejer", Ljraction)
                         {Shortcut = Shortcut.CtrlL, Tag = sender};
            miNaviger.Items.Add(miNSelskab);
            e.Menu.Items.Add(miNaviger);
            
        }


        /// <summary>
        /// Each navigation handler ignores its sender and event data and passes only its NavigateTo
        /// value to DoNaviger.
        /// </summary>
        private void Selskabaction(object sender, EventArgs e)
        {
            DoNaviger(Opkraevningstjek.Classes.EnumTypes.NavigateTo.Selskab);
        }
        private void Ejdaction(object sender, EventArgs e)
        {
            DoNaviger(Opkraevningstjek.Classes.EnumTypes.NavigateTo.Ejendom);
        }
        private void Lmlaction(object sender, EventArgs e)
        {
            DoNaviger(Opkraevningstjek.Classes.EnumTypes.NavigateTo.Lejemaal);
        }
        private void Ljraction(object sender, EventArgs e)
        {
            DoNaviger(Opkraevningstjek.Classes.EnumTypes.NavigateTo.Lejer);
        }

    }
}
