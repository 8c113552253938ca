/*
 * A dialog that creates the first reconciliation for a database: the user picks a start year and
 * month and can add a comment. The constructor fills the month list and preselects last month. The
 * button handler reads the three inputs and passes them to SetStartAfstemning, which inserts the
 * starting approval rows. HasAfstemning is static, so a caller can test whether any approval rows
 * exist before deciding to show the dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using KonvBririZaToolbox.Db;

namespace Opkraevningstjek
{
  public partial class NewDbForm : Form
  {
    private readonly BririZaDatabase _unikdb;
    public NewDbForm()
    {
      InitializeComponent();
      _unikdb = new BririZaDatabase(Program.DbId);

      // Each item shows the current culture's month name in title case and stores the month number
      // as its value, so EditValue reads back 1 to 12; -1 means no image.
      var months = Enumerable.Range(1, 12)
            .Select(
                i =>
                    new DevExpress.XtraEditors.Controls.ImageComboBoxItem(
                        CultureInfo.CurrentCulture.TextInfo.ToTitleCase(
                        CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i - 1]), i, -1)).ToList(); ;
      
      maanededt.Properties.Items.Clear();
      maanededt.Properties.Items.AddRange(months);

      // Year and month both come from the date one month back, so in January the year drops by one
      // and the month becomes 12.
      aaredt.EditValue = DateTime.Today.AddMonths(-1).Year;
      maanededt.EditValue = DateTime.Today.AddMonths(-1).Month;
    }
    public static bool HasAfstemning()
    {
      var result = false;
      var sb = new StringBuilder();

      // Returns a single row only if the table holds at least one row, so Read() succeeding means
      // an approval already exists.
      sb.AppendLine("select 1 where exists (select * from DsLejeafstemGodkendelse (NOLOCK))");

      var db = new BririZaDatabase(Program.DbId);

      db.DbConnection.Open();
      try
      {
        var sqlCommand = new SqlCommand(sb.ToString(), db.DbConnection);
        var sqlReader = sqlCommand.ExecuteReader();

        if (sqlReader.Read()) result = true;
      }
      finally
      {
        db.DbConnection.Close();
      }

      return result;
      
    }
    private void SetStartAfstemning(int aar, int mnd, string kmt)
    {
      var sb = new StringBuilder();
      sb.AppendLine("insert into DsLejeafstemGodkendelse");
      sb.AppendLine("(SelskabNr,EjendomNr,Aar,Maaned, GodkendtAf, GodkendtDato, GodkendtTekst, BoligposId)");
      // Inserts one row per ejendom with the chosen year, month and comment, plus the highest
      // boligposid booked on or before the first of that month. Style 105 reads dd-mm-yyyy, so
      // year 2024 and month 3 give '01-3-2024'.
      sb.AppendLine(string.Format("select SelskabNr,EjendomNr, {0}, {1}, @parGodkendtAf,dbo.fn_dato(), {2}, (select Max(boligposid) from BOLIGPOS (NOLOCK) where bogforingsdato <= CONVERT(date, '01-{3}-{4}', 105)) from ejendom (NOLOCK)", aar,mnd, kmt.ConvertToSqlString(), mnd, aar));
      
      _unikdb.DbConnection.Open();
      try
      {
        var sqlCommand = new SqlCommand(sb.ToString(), _unikdb.DbConnection);
        // A null user name is stored as DBNull rather than failing the parameter.
        sqlCommand.Parameters.Add(new SqlParameter { ParameterName = "@parGodkendtAf", DbType = DbType.String, Value = (object)Program.Brugernavn ?? DBNull.Value });
        sqlCommand.ExecuteNonQuery();
      }
      finally
      {
        _unikdb.DbConnection.Close();
      }
    }

    private void simpleButton1_Click(object sender, EventArgs e)
    {
      try
      {
        var aar = Convert.ToInt32(aaredt.EditValue);
        var mnd = Convert.ToInt32(maanededt.EditValue);
        var kmt = kommentaredt.Text;
        // Year or month of 0 or below inserts nothing; input that cannot convert throws and
        // reaches the catch below.
        if (aar > 0 && mnd > 0) SetStartAfstemning(aar,mnd,kmt);
      }
      catch
      {
        KonvUiToolbox.Dialogs.InformationBox("Afgrænsningen er ikkke korrekt", "");
      }
    }
  }
}
