/*
 * Offers housing-type codes in a two-list picker. The constructor reads all BOLIGTYPE codes, keeps
 * only those the given company's leases use when a company is passed, and preselects the ids of
 * the incoming comma list. After closing, Selected gives the chosen ids in that same comma form.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Kode;
using RennoBex;

namespace Opkraevningstjek
{
  /// <summary>
  /// Picks housing types (codes of the BOLIGTYPE table) between two lists; with a company chosen
  /// only the types its leases use are offered. Selected is the chosen KodeIds as a comma list,
  /// the same form the dialog is given.
  /// </summary>
  public class DoublieListBoxDlg : Form
  {
    private readonly DoubleListboxGeneric<Kode> _lister = new DoubleListboxGeneric<Kode> { Dock = DockStyle.Fill };

    public DoublieListBoxDlg(BririZaDatabase db, object selskab, object selected)
    {
      Text = "Boligtyper";
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(560, 360);
      var koder = new Koder(db.Connectionstring).GetKoderByKodeTabel("BOLIGTYPE");
      // A null or empty selskab skips the lease query, so all codes are offered.
      if (!string.IsNullOrEmpty(selskab?.ToString()))
      {
        var ibrug = new List<int>();
        using (var connection = new SqlConnection(db.Connectionstring))
        using (var command = new SqlCommand("select distinct BoligType from Lejemaal (NOLOCK) where BoligType is not null and SelskabNr = @selskab", connection))
        {
          command.Parameters.AddWithValue("@selskab", Convert.ToInt32(selskab));
          connection.Open();
          using (var reader = command.ExecuteReader())
            while (reader.Read()) ibrug.Add(reader.GetInt32(0));
        }
        koder = koder.Where(k => ibrug.Contains(k.KodeId)).ToList();
      }
      // For "3,7" this yields [3, 7]; empty entries such as a trailing comma are skipped, and null
      // gives an empty list.
      var valgte = (selected?.ToString() ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
      _lister.ItemsList = koder;
      // Ids no longer in koder, such as one removed by the company filter, are not preselected and
      // so drop out of Selected.
      _lister.SelectedList = koder.Where(k => valgte.Contains(k.KodeId)).ToList();

      var knapper = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
      var cancel = new Button { Text = "Annuller", DialogResult = DialogResult.Cancel };
      // With right-to-left flow, cancel is added first, so it sits at the right edge and OK sits
      // to its left.
      knapper.Controls.AddRange(new Control[] { cancel, ok });
      Controls.AddRange(new Control[] { _lister, knapper });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    public string Selected => string.Join(",", _lister.SelectedList.Select(k => k.KodeId));
  }
}
