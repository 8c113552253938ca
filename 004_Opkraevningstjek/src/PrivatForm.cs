/*
 * Lets the user choose a selection in the ribbon (company, property, administrator, housing types,
 * year, month and months back), loads matching rows, and shows them in a banded grid. HentData
 * builds the SQL through DbClass and loads it off the UI thread with GetDisplayData. CalcValues
 * then adds per-month totals and differences, CreateDisplayFields and LavKolonner turn the table's
 * columns into grid columns, and RefreshDisplayData binds the table and starts a timer that
 * applies the saved grid layout. The level passed to the constructor decides which ribbon items
 * show, the layout key, the settings prefix and which row columns GetSelected reads. Approvals and
 * comments change matching rows in memory and are then written to the database for the loaded year
 * and month.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using DevExpress.Data;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using KonvToolbox;
using KonvUiToolbox;
using KonvBririZaToolbox;
using KonvBririZaToolbox.Bolig4Integration;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Kode;
using RennoBex;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.Data;
using Opkraevningstjek.DisplayClasses;
using BririZa.Legacy.Security;
using FormatType = DevExpress.Utils.FormatType;

namespace Opkraevningstjek
{
	public partial class PrivatForm : RibbonForm
	{
		/// <summary>
		/// Column descriptors in display order. CreateDisplayFields rebuilds this list from the
		/// loaded table and LavKolonner turns each entry into one grid column.
		/// </summary>
		private readonly List<GridDisplayField> _displayFields = new List<GridDisplayField>();
		/// <summary>
		/// Chosen from which ribbon selections are filled. HentData uses it to pick the SQL and the
		/// ribbon group visibility; the grid context menu recomputes it to decide whether to offer
		/// approval.
		/// </summary>
		private DataMode _dataMode = DataMode.All;
		/// <summary>
		/// Year and month of the loaded data. They are copied from the ribbon only when data is
		/// fetched or read from a file, so captions, band names and saved approvals keep referring
		/// to the loaded period even if the ribbon edits change afterwards.
		/// </summary>
		private int _valgtaar;
		private int _valgtmaaned;
		/// <summary>
		/// Shared database access. Each method that uses DbConnection directly opens it and closes
		/// it in a finally block around a single command.
		/// </summary>
		private readonly BririZaDatabase _unikdb;
		private BririZaKald _bririZaKald;
		/// <summary>
		/// The table bound to the grid. Approval and comment actions change its rows in place, then
		/// call RefreshData so the grid shows the edits.
		/// </summary>
		private DataTable _displayData;
		private List<SelskabData> _selskaber;
		private List<EjendomData> _ejendomme;
		/// <summary>
		/// One printing system for the form's lifetime; Print replaces _pcl with a new link on it
		/// each time.
		/// </summary>
		private readonly PrintingSystem _ps = new PrintingSystem();
        private PrintableComponentLink _pcl;
		/// <summary>
		/// Readonly, but the constructor replaces it for the Lejer level; it becomes the first word
		/// of the window title.
		/// </summary>
		private readonly string _titleLabel = "Ejendom";
		private readonly AfstemningsLevel _selectedLevel;
        private Koder koder;
		/// <summary>
		/// Static because the static GetDisplayData needs it. Every constructor reassigns it, so a
		/// form must have been constructed before GetDisplayData is called.
		/// </summary>
		private static Koder staticKode;
		/// <summary>
		/// BOLIGTYPE codes and the code marked default. HentData passes the default's id, or the
		/// first code's id when none is marked default.
		/// </summary>
		private List<Kode> kodelist;
		private Kode kode;
		/// <summary>
		/// Kept in a field so Dlg_Closing can read the name typed into the dialog and its Cancelled
		/// flag.
		/// </summary>
		private LayoutDlg _layoutDlg;

        /// <summary>
        /// One serializer per type, shared by every instance of the form, filled by
        /// CreateDefaultXmlSerializer.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> XmlSerializerCache =
			new Dictionary<Type, XmlSerializer>();

		/// <summary>
		/// Data columns shown when a table is first displayed; all other ordinary columns start
		/// hidden until a layout shows them.
		/// </summary>
		private List<string> _defaultVisible = new List<string>(new[] { "opkrgruppe", "SelskabNr", "EjendomNr", "LejemaalNr", "LejerNr", "OpkrTypeNr" });
		/// <summary>
		/// Columns left out of the grid entirely. They remain in the table, and GetSelected still
		/// reads LastBoligPosid from the row.
		/// </summary>
		private List<string> _dontshow = new List<string>(new[] { "LastBoligPosid" });
		
		/// <summary>
		/// Sets up the ribbon for the level and fills the pickers, then restores settings.
		/// LoadLayouts runs before LoadUserSettings so the saved layout name can be found among the
		/// combo items.
		/// </summary>
		public PrivatForm(AfstemningsLevel ejendomlevel)
		{
			InitializeComponent();
            _selectedLevel = ejendomlevel;
			datagb.Visible = false;
			// Ejendom level hides the property picker. Lejer level instead hides the administrator
			// picker and both specification toggles.
			if (_selectedLevel == AfstemningsLevel.Ejendom)
			{
				ejendomNrcb.Visibility = BarItemVisibility.Never;
			}
			else
			{
				administratoredt.Visibility = BarItemVisibility.Never;
				boligtypespec.Visibility = BarItemVisibility.Never;
				grupperterminer.Visibility = BarItemVisibility.Never;
				// With its two neighbouring toggles hidden, the remaining check item uses the
				// default ribbon style rather than the small one.
				hentmedforfaldchk.RibbonStyle = RibbonItemStyles.Default;
				_titleLabel = "lejemål/Lejer";
			}
			
			

			// Both groups appear only when the license allows approval. HentData later switches
			// them again according to the data mode.
			funktionergrp.Visible = Program.ShowButton(LicensLevel.SimpleMedGodkend);
			kommentarrpg.Visible = Program.ShowButton(LicensLevel.SimpleMedGodkend);
			_unikdb = new BririZaDatabase(Program.DbId);

			repositoryItemImageComboBox1.Items.Clear();
			// Month items carry values 1 to 12. Their captions come from the current culture,
			// title-cased; for example value 1 shows MonthNames[0].
			var monthList = Enumerable.Range(1, 12)
				.Select(i => new ImageComboBoxItem(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTimeFormatInfo.CurrentInfo.MonthNames[i - 1]), i, -1)).ToList();
			repositoryItemImageComboBox1.Items.AddRange(monthList);

			// Each item's value is the number of months back to fetch. GetBagud reads it, and the
			// default of 3 matches GetBagud's own fallback.
			repositoryItemImageComboBox3.Items.Clear();
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("1 år", 12, -1));
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("½ år", 6, -1));
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("4 måneder", 4, -1));
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("3 måneder", 3, -1));
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("2 måneder", 2, -1));
			repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("1 måned", 1, -1));
            bagudedt.EditValue = 3;

            // GetSelskaber fills the company picker. GetEjendomme caches every property so
            // VisEjendomme can filter them in memory, and GetInitialer fills the administrator
            // picker.
            GetSelskaber();
			GetEjendomme();
			GetInitialer();
			
			// Preset to next month. Both parts come from the same AddMonths(1), so a December day
			// gives January with the year moved forward by one.
			aaredt.EditValue = DateTime.Today.AddMonths(1).Year;
			maanededt.EditValue = DateTime.Today.AddMonths(1).Month;

			LoadLayouts();

			SetProgressPosition();

			LoadUserSettings();

			// The instance field serves this form, while staticKode serves the static
			// GetDisplayData; both use the same connection string.
			koder = new Koder(_unikdb.Connectionstring);
			staticKode = new Koder(_unikdb.Connectionstring);

			kodelist = koder.GetKoderByKodeTabel("BOLIGTYPE");
			// kode is null when no BOLIGTYPE code is flagged as default.
			kode = kodelist.FirstOrDefault(k => k.KodeDefault);
        }

		/// <summary>
		/// Keys carry the level prefix, so the two levels keep separate values. A key is applied
		/// only when present, which leaves the designer defaults in place otherwise. UpdateLayout
		/// writes the layout key; SaveUserSelection writes the other three.
		/// </summary>
		private void LoadUserSettings()
		{
			if(Program.Settings.HasSetting(GetLevelPrefix("Layout")))
				layoutcbe.EditValue = Program.Settings.GetSetting(GetLevelPrefix("Layout"));
			if (Program.Settings.HasSetting(GetLevelPrefix("hentmedforfald")))
				hentmedforfaldchk.Checked = Program.Settings.GetSetting<bool>(GetLevelPrefix("hentmedforfald"));
			if (Program.Settings.HasSetting(GetLevelPrefix("boligtypespec")))
				boligtypespec.Checked = Program.Settings.GetSetting<bool>(GetLevelPrefix("boligtypespec"));
			if (Program.Settings.HasSetting(GetLevelPrefix("grupperterminer")))
				grupperterminer.Checked = Program.Settings.GetSetting<bool>(GetLevelPrefix("grupperterminer"));
		}

		/// <summary>
		/// Called at the start of every HentData, so the toggles used for the last fetch are
		/// restored on the next start. The values are stored as bool.ToString() text.
		/// </summary>
		private void SaveUserSelection()
		{
			Program.Settings.AddSetting(GetLevelPrefix("hentmedforfald"), hentmedforfaldchk.Checked.ToString());
			Program.Settings.AddSetting(GetLevelPrefix("boligtypespec"), boligtypespec.Checked.ToString());
			Program.Settings.AddSetting(GetLevelPrefix("grupperterminer"), grupperterminer.Checked.ToString());
			Program.Settings.Save();
		}

		/// <summary>
		/// Row mapper for the user query. Column 0 becomes the key (user name) and column 1 the
		/// value (initials).
		/// </summary>
		private KeyValuePair<string, string> LaesBrugere(SqlDataReader dataReader)
		{
			var brugernavn = dataReader.GetFieldValue<string>(0);
			var initialer = dataReader.GetFieldValue<string>(1);
			return new KeyValuePair<string, string>(brugernavn, initialer);
		}

		/// <summary>
		/// Does nothing when AdminAdrFunk is 0, which leaves the administrator picker empty.
		/// Otherwise the picker's caption is set from that code's text and the picker is filled
		/// with the users attached to it.
		/// </summary>
		private void GetInitialer()
		{
			if (Program.ProgramIndstillinger.Data.AdminAdrFunk != 0)
			{
				var kd = new Koder(_unikdb.Connectionstring);
				var koden = kd.GetKoderByKodeId(Program.ProgramIndstillinger.Data.AdminAdrFunk);
				if (koden != null)
					administratoredt.Caption = koden.KodeTekst.SafeSubstring(0, 30);

				var brugere = BririZaDatabase.GetData(_unikdb.DbConnection,
					DbClass.GetBrugerSql(Program.ProgramIndstillinger.Data.AdminAdrFunk), LaesBrugere, true);

				// "Alle" carries a null value, which InputOk and the SQL builder treat as no
				// administrator chosen.
				var item = new ImageComboBoxItem("Alle") { Value = null };
				var foundAdm = string.Empty;
				repositoryItemImageComboBox2.Items.Add(item);

				foreach (var keyValuePair in brugere)
				{
					item = new ImageComboBoxItem(keyValuePair.Value) { Value = keyValuePair.Key };
					// The user name is compared case-insensitively through ToLower, and the last
					// matching user wins.
					if(Program.Brugernavn.ToLower().Equals(keyValuePair.Key.ToLower()))
						foundAdm = keyValuePair.Key;
					repositoryItemImageComboBox2.Items.Add(item);
				}

				// Only the Ejendom level preselects the logged-in user as administrator.
				if (_selectedLevel == AfstemningsLevel.Ejendom)
				{
					if(!string.IsNullOrEmpty(foundAdm))
						administratoredt.EditValue = foundAdm;
				}
			}
		}

		/// <summary>
		/// Entry point for a detail form opened by Visaction. VisEjendomme must run after the
		/// company is set and before the property is set, so that the property list already
		/// contains the item. The method ends by running the fetch handler, which still goes
		/// through InputOk.
		/// </summary>
		public void ShowInfo(int selskabnr, int ejendomnr, int aar, int maaned, object lejemaalstype, int bagud, bool medforfald)
		{
			selskabCb.EditValue = selskabnr;
			VisEjendomme();
			ejendomNrcb.EditValue = ejendomnr;
			aaredt.EditValue = aar;
			maanededt.EditValue = maaned;
			boligtype.EditValue = lejemaalstype;
			bagudedt.EditValue = bagud;
			hentmedforfaldchk.Checked = medforfald;
			

			barButtonItem1_ItemClick(this, null);
		}

		/// <summary>
		/// The code lists are read before the connection opens. A CommandTimeout of 0 lets the
		/// query run without a time limit. DataTable.Load and the code replacement run inside
		/// Task.Run, so the UI thread stays free while rows are read.
		/// </summary>
		public static async Task<DataTable> GetDisplayData(string connectionstring, string sql)
		{
			var opkrgrupper = staticKode.GetKoderByKodeTabel("OPKRGRUPPE");
			var boligtyper = staticKode.GetKoderByKodeTabel("BOLIGTYPE");
			using (var connection = new SqlConnection(connectionstring))
			{
				await connection.OpenAsync();
				using (var command = new SqlCommand(sql, connection))
				{
					command.CommandTimeout = 0;
					using (var dataReader = await command.ExecuteReaderAsync())
					{
					    var svar = await Task.Run(() =>
					    {
					        var dt = new DataTable("Tabel");
					        dt.Load(dataReader);
					        UpdateKodetabel(opkrgrupper, dt, "OpkrGruppe");
					        UpdateKodetabel(boligtyper, dt, "Boligtype");

					        return dt;
					    });

					    return svar;
					}
				}
			}
		}

		/// <summary>
		/// Replaces code ids in a column with the code text. Each cell is parsed with
		/// Convert.ToInt32, so the column must exist and hold numeric values. Ids not found among
		/// the codes stay unchanged, and DBNull cells are skipped. MaxLength is raised to 200 so
		/// the texts fit.
		/// </summary>
		private static void UpdateKodetabel(List<Kode> koder, DataTable table, string name)
		{
			var dict = koder.ToDictionary(k => k.KodeId, k => k.KodeTekst);
			table.Columns[name].ReadOnly = false;
			table.Columns[name].MaxLength = 200;
			foreach (DataRow row in table.Rows)
			{
				if (row[name] != DBNull.Value)
				{
					int kode = Convert.ToInt32(row[name]);
					if (dict.ContainsKey(kode))
					{
						var tekst = dict[kode];
						if (!row[name].Equals(tekst))
						{
							row[name] = tekst;
						}
					}
				}
			}
			// The replacements are accepted so they do not count as pending row changes.
			table.AcceptChanges();
		}

		/// <summary>
		/// Derives captions for the monthly columns from the number after each prefix, which counts
		/// months back from the loaded month. With March loaded, sum2 goes back two months and
		/// becomes "Januar" plus the two-digit year plus " boligberegnet", formatted in da-DK.
		/// Fixed field names get their captions from the switch at the end. Must run after a layout
		/// restore, because restoring replaces the captions.
		/// </summary>
		private void RenameCaptions()
		{
			foreach (GridColumn col in datagv.Columns)
			{
				if (col.FieldName.StartsWith("sum"))
				{
					int months = -Convert.ToInt32(col.FieldName.Replace("sum", ""));
					var d = new DateTime(_valgtaar, _valgtmaaned, 1);
					d = d.AddMonths(months);
					var month = d.ToString("MMMMyy", new CultureInfo("da-DK"));
					col.Caption = (month + " boligberegnet").FirstCharToUpper();
				}
				if (col.FieldName.StartsWith("colsum"))
				{
					int months = -Convert.ToInt32(col.FieldName.Replace("colsum", ""));
					var d = new DateTime(_valgtaar, _valgtmaaned, 1);
					d = d.AddMonths(months);
					var month = d.ToString("MMMMyy", new CultureInfo("da-DK"));
					col.Caption = (month + " Total").FirstCharToUpper();
				}
				if (col.FieldName.StartsWith("coldiff"))
				{
					col.Caption = "Difference".FirstCharToUpper();
				}
				// coldiffpct also starts with coldiff, so both branches run and this later one
				// decides the caption.
				if (col.FieldName.StartsWith("coldiffpct"))
				{
					col.Caption = "Difference %".FirstCharToUpper();
				}
				if (col.FieldName.StartsWith("changes"))
				{
					int months = -Convert.ToInt32(col.FieldName.Replace("changes", ""));
					var d = new DateTime(_valgtaar, _valgtmaaned, 1);
					d = d.AddMonths(months);
					var month = d.ToString("MMMMyy", new CultureInfo("da-DK"));
					col.Caption = (month + " ændringer efter godkendelse ").FirstCharToUpper();
				}
				if (col.FieldName.StartsWith("fiktiv"))
				{
					int months = -Convert.ToInt32(col.FieldName.Replace("fiktiv", ""));
					var d = new DateTime(_valgtaar, _valgtmaaned, 1);
					d = d.AddMonths(months);
					var month = d.ToString("MMMMyy", new CultureInfo("da-DK"));
					col.Caption = (month + " varslet").FirstCharToUpper();
				}
				if (col.FieldName.StartsWith("engangfiktiv"))
				{
					int months = -Convert.ToInt32(col.FieldName.Replace("engangfiktiv", ""));
					var d = new DateTime(_valgtaar, _valgtmaaned, 1);
					d = d.AddMonths(months);
					var month = d.ToString("MMMMyy", new CultureInfo("da-DK"));
					col.Caption = (month + " engangsvarsling").FirstCharToUpper();
				}

				switch (col.FieldName)
				{
					case "SelskabNr":
						col.Caption = "Selskab";
						break;
					case "EjendomNr":
						col.Caption = "Ejendom";
						break;
					case "LejemaalNr":
						col.Caption = "Lejemål";
						break;
					case "LejerNr":
						col.Caption = "Lejer";
						break;
					case "BoligType":
						col.Caption = "Boligtype";
						break;
					case "DageKonv":
						col.Caption = "Dagekonv";
						break;
					case "IndflytDato":
						col.Caption = "Indflytningsdato";
						break;
					case "FraflytFrgorDato":
						col.Caption = "Fraflytnings frigørelsesdato";
						break;
					case "opkrgruppe":
						col.Caption = "Opkrævningsgruppe";
						break;
					case "OpkrTypeNr":
						col.Caption = "Opkrævningstype nummer";
						break;
					case "OpkrStdAntalTerminer":
						col.Caption = "Terminer";
						break;
					case "OpkrTypeNavn":
						col.Caption = "Opkrævningstype";
						break;
					case "LejerKommentarAf":
						col.Caption = "Lejer kommentar";
						break;
					case "LejerKommentarDato":
						col.Caption = "Lejer kommentar dato";
						break;
					case "LejerKommentarTekst":
						col.Caption = "Lejer kommentar tekst";
						break;
					case "LejemaalKommentarAf":
						col.Caption = "Lejemål kommentar";
						break;
					case "LejemaalKommentarDato":
						col.Caption = "Lejemål kommentar dato";
						break;
					case "LejemaalKommentarTekst":
						col.Caption = "Lejemål kommentar tekst";
						break;
				}
			}
		}

		/// <summary>
		/// Picks the display format from the column's type: decimal gets n2, Int32 gets n0, and
		/// DateTime has its format cleared. Other types keep the defaults of GridDisplayField. The
		/// default band -2 puts the field in the shared "Felter" band.
		/// </summary>
		private void AddColumn(DataColumn column, GridDisplayArea displayArea, int bandno = -2)
		{
			var field = new GridDisplayField { DbFieldName = column.ColumnName, DisplayName = column.ColumnName, DataArea = displayArea, BandNo = bandno };
			var type = column.DataType;
			if (type == typeof(decimal))
			{
				field.Formattype = FormatType.Numeric;
				field.FormatString = "n2";
			}
			if (type == typeof(Int32))
			{
				field.Formattype = FormatType.Numeric;
				field.FormatString = "n0";
			}
			if (type == typeof(DateTime))
			{
				field.Formattype = FormatType.None;
				field.FormatString = "";
			}
			_displayFields.Add(field);
		}
		/// <summary>
		/// Monthly colsum and coldiff columns are visible, while the raw sum, changes, fiktiv and
		/// engangfiktiv parts are hidden. Other columns are visible only if listed in
		/// _defaultVisible. The three fields added at the end have no database name, and
		/// LavKolonner turns them into unbound decimal columns.
		/// </summary>
		private void CreateDisplayFields()
		{
			_displayFields.Clear();
			//Tag alle kolonnerne ind
			foreach (DataColumn column in _displayData.Columns)
			{
				if(_dontshow.Contains(column.ColumnName))
					continue;

				if (column.ColumnName.StartsWith("sum") || column.ColumnName.StartsWith("changes")
					|| column.ColumnName.StartsWith("fiktiv") || column.ColumnName.StartsWith("engangfiktiv")
					|| column.ColumnName.StartsWith("colsum") || column.ColumnName.StartsWith("coldiff")|| column.ColumnName.StartsWith("coldiffpct"))
				{
					if(column.ColumnName.StartsWith("colsum") || column.ColumnName.StartsWith("coldiff"))
						AddField(column.ColumnName, column.ColumnName, GridDisplayArea.DaColumn, FormatType.Numeric, "n2", -2);
					else
					AddField(column.ColumnName, column.ColumnName, GridDisplayArea.DaNone, FormatType.Numeric, "n2", -2);
				}
				else
				{
					if (_defaultVisible.Contains(column.ColumnName))
						AddColumn(column, GridDisplayArea.DaColumn);
					else
						AddColumn(column, GridDisplayArea.DaNone);
				}
			}
			// Add fields that are not included in the data.
			AddField("", "Frit felt", GridDisplayArea.DaNone, FormatType.Numeric, "n2", -2);
			AddField("", "Frit felt1", GridDisplayArea.DaNone, FormatType.Numeric, "n2", -2);
			AddField("", "Frit felt2", GridDisplayArea.DaNone, FormatType.Numeric, "n2", -2);
		}

		/// <summary>
		/// The grid is updated inside BeginUpdate/EndUpdate so it redraws once. The 400 ms layout
		/// timer is started here, so the saved layout is applied after the grid has taken the new
		/// data source.
		/// </summary>
		private void RefreshDisplayData()
		{
			datagc.BeginUpdate();
			try
			{
				datagc.DataSource = _displayData;
				layoutloadtimer.Start();
			}
			finally
			{
				datagc.EndUpdate();
			}
			datagv.RefreshData();
		}

		/// <summary>
		/// Prefixes a settings key with the level name, for example "Lejer_P_Layout".
		/// </summary>
		private string GetLevelPrefix(string input)
		{
			return _selectedLevel + "_P_" + input;
		}

		/// <summary>
		/// Loads a named layout for this level from the database and applies it to the grid.
		/// Existing format rules are cleared first so the restored rules replace them rather than
		/// add to them. Captions and totals are then redone. Any exception while applying is caught
		/// and ignored, and in that case the layout name is not saved as a setting.
		/// </summary>
		private void UpdateLayout(string filename)
		{
			if (!string.IsNullOrEmpty(filename))
			{
				var s = DbClass.GetLayout("Opkraevningstjek", "ErhvervForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", filename);

				_unikdb.DbConnection.Open();
				try
				{
					var command = new SqlCommand(s, _unikdb.DbConnection);
					var reader = command.ExecuteReader();


					if (reader.Read())
					{
						try
						{
							var data = reader.GetStream(0);
							datagv.FormatRules.Clear();
							datagv.RestoreLayoutFromStream(data);
							RenameCaptions();
							DoTotals();

							Program.Settings.AddSetting(GetLevelPrefix("Layout"), filename);
							Program.Settings.Save();
						}
						catch
						{

						}
					}
				}
				finally
				{
					_unikdb.DbConnection.Close();
				}
			}
		}

        /// <summary>
        /// Row mapper: columns 0 to 2 hold company number, property number and property name.
        /// </summary>
        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            var data = new EjendomData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                EjendomNavn = dataReader.GetFieldValue<string>(2)
            };

            return data;
        }

		/// <summary>
		/// Caches every property once; VisEjendomme filters this list for the chosen company.
		/// </summary>
		private void GetEjendomme()
		{
			_ejendomme = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData, true);
		}

		/// <summary>
		/// Rebuilds the property list for the chosen company, starting with "Alle" whose value is
		/// null. With no company chosen the list stays empty. Each item shows "number name" and
		/// carries the property number as its value.
		/// </summary>
		private void VisEjendomme()
		{
			ejendomcb.Items.Clear();
            // Ingen selskab. Ingen ejendomen.
			// Skal ikke vises.
			if (selskabCb.EditValue == null) return;
			// Selskab valgt. Filtrer ejendomme.
            var selskabNr = Convert.ToInt32(selskabCb.EditValue);
            var ejendomme = _ejendomme.Where(e => e.SelskabNr == selskabNr);

			var item = new ImageComboBoxItem("Alle") { Value = null };
			ejendomcb.Items.Add(item);

			foreach (var ejendomData in ejendomme)
			{
				item = new ImageComboBoxItem(string.Format("{0} {1}", ejendomData.EjendomNr, ejendomData.EjendomNavn)) { Value = ejendomData.EjendomNr };
				ejendomcb.Items.Add(item);
			}
		}

		/// <summary>
		/// Items are appended without clearing first, so this is called only from the constructor.
		/// The first item, "Alle", carries null, meaning all companies.
		/// </summary>
		private void GetSelskaber()
		{
			_selskaber = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData, true);

			var item = new ImageComboBoxItem("Alle") { Value = null };
			selskabercb.Items.Add(item);

			foreach (var selskab in _selskaber)
			{
				item = new ImageComboBoxItem(string.Format("{0} {1}", selskab.SelskabNr, selskab.SelskabNavn)) { Value = selskab.SelskabNr };
				selskabercb.Items.Add(item);
			}
		}

		/// <summary>
		/// Row mapper: column 0 is the company number and column 1 its name.
		/// </summary>
		private SelskabData LaesSelskabData(SqlDataReader dataReader)
		{
			var data = new SelskabData
			{
				SelskabNr = dataReader.GetFieldValue<int>(0),
				SelskabNavn = dataReader.GetFieldValue<string>(1)
			};
			return data;
		}

		/// <summary>
		/// Copies the in-place editor's value into the bar item before filtering, so VisEjendomme
		/// reads the newly chosen company.
		/// </summary>
		private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
		{
			selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
			// Der er ændret selskab. Find evt ejendomme.
			VisEjendomme();
		}

		/// <summary>
		/// Example: title "Ejendom 12-3", year, "marts" and, when medforfald is set, the check
		/// item's caption in lower case. That last part is appended directly after the month name,
		/// with no space.
		/// </summary>
		private void MakeTitle(string title, int aar, int maaned, bool medforfald)
		{
			var dt = new DateTime(aar, maaned, 1);
			var maanedsnavn = dt.ToString("MMMM", new CultureInfo("da-DK"));
			var medforfaldtekst = medforfald ? hentmedforfaldchk.Caption.ToLower() : string.Empty;
			this.Text = string.Format("{0} {1} {2}{3}", title, aar, maanedsnavn, medforfaldtekst);
		}

        /// <summary>
        /// Chooses the data mode, fetches and calculates the data, builds the columns and binds
        /// them, then sets the ribbon groups. At the Ejendom level the mode depends on which of
        /// company and property are chosen. The Lejer level always uses Ejendom mode, because
        /// InputOk has already required a company. Only Ejendom mode passes true as the first SQL
        /// argument and forces both specification flags to true.
        /// </summary>
        private async Task HentData(bool medforfald, bool prboligtype, bool prterminer)
        {
            if (_selectedLevel == AfstemningsLevel.Ejendom)
            {
                if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
                {
                    // Ejendomsniveau med valgt selskab.
                    _dataMode = DataMode.Selskab;
                    if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
                    {
                        // Ejendomsniveau med valgt ejendom.
                        _dataMode = DataMode.Ejendom;
                    }
                }
                else
                    _dataMode = DataMode.All;
            }
            else
            {
                _dataMode = DataMode.Ejendom;
            }

	        // Approval buttons are disabled during the fetch and are enabled again only by the
	        // Selskab and All branches.
	        funktionergrp.Enabled = false;
            

			SaveUserSelection();

	        // Requires at least one BOLIGTYPE code whenever no code is flagged as default, because
	        // First throws on an empty list.
	        var dagekonvkodeid = kode != null ? kode.KodeId : kodelist.First().KodeId;


			if (_dataMode == DataMode.Ejendom)
			{
				MakeTitle(string.Format("{0} {1}-{2}", _titleLabel, selskabCb.EditValue, ejendomNrcb.EditValue), _valgtaar, _valgtmaaned, hentmedforfaldchk.Checked);

                string sql = DbClass.GetErhvervSql(true, selskabCb.EditValue, ejendomNrcb.EditValue, _valgtaar, _valgtmaaned, GetBagud,
                    boligtype.EditValue, administratoredt.EditValue, medforfald, true, true, dagekonvkodeid, 
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger, Program.ProgramIndstillinger.Data.MedtagAutoreguleringer, 
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor, Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato, 
                    Program.ProgramIndstillinger.Data.MedtagLaan, Program.ProgramIndstillinger.Data.IndflytperiodeJN, Program.ProgramIndstillinger.Data.TomgangJN,
					Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger, Program.ProgramIndstillinger.Data.VisKunLejersVarslinger,Program.ProgramIndstillinger.Data.BoligMoms,
					Program.ProgramIndstillinger.Data.VisEjendommeAdministration);

				// Order matters. CalcValues writes into colsum and coldiff columns that the query
				// must already return. CreateDisplayFields reads the resulting columns,
				// LavKolonner builds grid columns from those fields, and only then is the table
				// bound.
				_displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
				CalcValues(_displayData);
				CreateDisplayFields();
				LavKolonner();
			    RefreshDisplayData();

			    // With a single property loaded, the comment group is shown and the approval group
			    // is hidden; the other two modes do the reverse.
			    kommentarrpg.Visible = Program.ShowButton(LicensLevel.SimpleMedGodkend);
			    funktionergrp.Visible = false;
            }

			if (_dataMode == DataMode.Selskab)
			{
				MakeTitle(string.Format("{0} {1}", _titleLabel, selskabCb.EditValue), _valgtaar, _valgtmaaned, hentmedforfaldchk.Checked);

                string sql = DbClass.GetErhvervSql(false, selskabCb.EditValue, null, _valgtaar, _valgtmaaned, GetBagud,
                    boligtype.EditValue, administratoredt.EditValue, medforfald, prboligtype, prterminer, dagekonvkodeid,
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger, Program.ProgramIndstillinger.Data.MedtagAutoreguleringer,
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor, Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato,
                    Program.ProgramIndstillinger.Data.MedtagLaan, Program.ProgramIndstillinger.Data.IndflytperiodeJN, Program.ProgramIndstillinger.Data.TomgangJN,
					Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger, Program.ProgramIndstillinger.Data.VisKunLejersVarslinger, Program.ProgramIndstillinger.Data.BoligMoms,
					Program.ProgramIndstillinger.Data.VisEjendommeAdministration);

				_displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
			    CalcValues(_displayData);
                CreateDisplayFields();
                LavKolonner();

			    funktionergrp.Enabled = Program.ShowButton(LicensLevel.SimpleMedGodkend);


                RefreshDisplayData();

			    kommentarrpg.Visible = false;
			    funktionergrp.Visible = Program.ShowButton(LicensLevel.SimpleMedGodkend);
            }

			if (_dataMode == DataMode.All)
			{
				// In All mode the title always includes the due-date caption, because true is
				// passed regardless of the toggle.
				MakeTitle(_titleLabel + " ", _valgtaar, _valgtmaaned, true);

                string sql = DbClass.GetErhvervSql(false, selskabCb.EditValue, null, _valgtaar, _valgtmaaned, GetBagud,
                    boligtype.EditValue, administratoredt.EditValue, medforfald, prboligtype, prterminer, dagekonvkodeid,
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger, Program.ProgramIndstillinger.Data.MedtagAutoreguleringer,
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor, Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato,
                    Program.ProgramIndstillinger.Data.MedtagLaan, Program.ProgramIndstillinger.Data.IndflytperiodeJN, Program.ProgramIndstillinger.Data.TomgangJN,
					Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger, Program.ProgramIndstillinger.Data.VisKunLejersVarslinger, Program.ProgramIndstillinger.Data.BoligMoms,
					Program.ProgramIndstillinger.Data.VisEjendommeAdministration);

				_displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
				CalcValues(_displayData);
				CreateDisplayFields();
				LavKolonner();

			    funktionergrp.Enabled = Program.ShowButton(LicensLevel.SimpleMedGodkend);

                RefreshDisplayData();

			    kommentarrpg.Visible = false;
			    funktionergrp.Visible = Program.ShowButton(LicensLevel.SimpleMedGodkend);
			}
			// Runs after every mode, sizing columns to the newly bound data.
			datagv.BestFitColumns();
		}

		/// <summary>
		/// Fills the computed columns of every row. Every column is made writable first so these
		/// cells can be set. Each month's total is sum plus changes plus fiktiv plus engangfiktiv.
		/// coldiff0 compares the current month with the nearest earlier month whose total is not
		/// zero. For example, totals of 1100, 0 and 1000 for months 0, 1 and 2 give coldiff0 = 100
		/// and coldiffpct0 = 10.
		/// </summary>
		private void CalcValues(DataTable displayData)
		{
			foreach (DataColumn col in displayData.Columns) col.ReadOnly = false;

			foreach (DataRow row in displayData.Rows)
			{
				var startcol = 0;
				if (startcol >= 0)
				{
					decimal dbvalue = row.SafeGet<decimal>($"sum{startcol}");
					decimal changevalue = row.SafeGet<decimal>($"changes{startcol}");
					decimal fiktivvalue = row.SafeGet<decimal>($"fiktiv{startcol}");
					decimal engangfiktivvalue = row.SafeGet<decimal>($"engangfiktiv{startcol}");
					var col0result = dbvalue + changevalue + fiktivvalue + engangfiktivvalue;

					decimal dbvalue2;
					decimal changevalue2;
					decimal fiktivvalue2;
					decimal engangfiktivvalue2;
					// Searches from one month back; returns -1 when no earlier month up to
					// GetBagud has a non-zero total.
					var last = GetFirstValueCol(row, startcol + 1);
					if (last > 0)
					{
						dbvalue2 = row.SafeGet<decimal>($"sum{last}");
						changevalue2 = row.SafeGet<decimal>($"changes{last}");
						fiktivvalue2 = row.SafeGet<decimal>($"fiktiv{last}");
						engangfiktivvalue2 = row.SafeGet<decimal>($"engangfiktiv{last}");
						var col1result = dbvalue2 + changevalue2 + fiktivvalue2 + engangfiktivvalue2;
						row["coldiff0"] = col0result - col1result;
						if (col1result != 0)
							row["coldiffpct0"] = ((col0result - col1result) / col1result) * 100;
						else
							row["coldiffpct0"] = 100.0;
					}
					else
					{
						// With no earlier non-zero month, the whole current total counts as the
						// difference and the percentage is 0.
						row["coldiff0"] = col0result;
						row["coldiffpct0"] = 0.0;
					}

					
				}

				// Writes colsum0 up to colsum for GetBagud months back. The query must return each
				// of these columns, or the row indexer throws.
				for (int months = GetBagud; months >= 0; months--)
				{
					var dbvalue = row.SafeGet<decimal>($"sum{months}");
					var changevalue = row.SafeGet<decimal>($"changes{months}");
					var fiktivvalue = row.SafeGet<decimal>($"fiktiv{months}");
					var engangfiktivvalue = row.SafeGet<decimal>($"engangfiktiv{months}");
					var result = dbvalue + changevalue + fiktivvalue + engangfiktivvalue;
					row[$"colsum{months}"] = result;
				}
			}
		}

		/// <summary>
		/// Finds or creates the band named "band" plus the number. Negative numbers give the
		/// "Felter" band. Any other number n gets the name of the month n months before the loaded
		/// month. Every field added in this class uses -2, so all columns share one band.
		/// </summary>
		private GridBand GetBand(int no)
		{
			foreach (GridBand band in datagv.Bands)
			{
				if (band.Name == $"band{no}") return band;
			}
			var theband = new GridBand() { Name = $"band{no}" };
			if (no < 0)
				theband.Caption = "Felter";
			else
				theband.Caption = new DateTime(_valgtaar, _valgtmaaned, 1).AddMonths(-no).ToString("MMMM", new CultureInfo("da-DK"));
			datagv.Bands.Add(theband);
			return theband;
		}

		/// <summary>
		/// Clears bands and columns, then rebuilds them from _displayFields. Each column is added
		/// both to the view and to its band. Column names are "fieldname" plus the database or
		/// display name; restoring a saved layout matches columns by name, so these names must stay
		/// stable.
		/// </summary>
		private void LavKolonner()
		{
			datagv.BeginUpdate();
			try
			{
				datagv.Bands.Clear();
				datagv.Columns.Clear();

				if (_displayFields.Count > 0)
				{
					foreach (var field in _displayFields)
					{
						var band = GetBand(field.BandNo);
						var col = new BandedGridColumn { FieldName = field.DbFieldName };
						if (field.DbFieldName.Length <= 0)
						{
							// A field with no database name becomes an unbound decimal column,
							// e.g. "fieldnameFrit felt". The expression menu lets the user define
							// its value in the grid.
							col.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
							col.FieldName = "fieldname" + field.DisplayName;
							col.ShowUnboundExpressionMenu = true;
							col.Name = "fieldname" + field.DisplayName;
						}
						else
						{
							col.Name = "fieldname" + field.DbFieldName;
							col.FieldName = field.DbFieldName;
						}

						col.DisplayFormat.FormatType = field.Formattype;
						col.DisplayFormat.FormatString = field.FormatString;
						col.Caption = field.DisplayName;

						switch (field.DataArea)
						{
							case GridDisplayArea.DaColumn:
							default:
								col.Visible = true;
								break;
							case GridDisplayArea.DaNone:
								col.Visible = false;
								break;
						}

						// Every column is read-only; changes to the data go through the approval
						// and comment actions.
						col.OptionsColumn.AllowEdit = false;
						datagv.Columns.Add(col);
						band.Columns.Add(col);
					}
				}
			}
			finally
			{
				datagv.EndUpdate();
			}
		}

		/// <summary>
		/// The format is applied only when a format string is given; otherwise the defaults of
		/// GridDisplayField stay.
		/// </summary>
		private void AddField(string dbname, string caption, GridDisplayArea displayArea, FormatType format, string formatString, int bandno = -2)
		{
			var field = new GridDisplayField { DbFieldName = dbname, DisplayName = caption, DataArea = displayArea, BandNo = bandno };
			if (!string.IsNullOrEmpty(formatString))
			{
				field.Formattype = format;
				field.FormatString = formatString;
			}

			_displayFields.Add(field);
		}

		/// <summary>
		/// Async void because it is started from a click handler. Year and month are fixed here
		/// before the fetch, so all later steps use the same period. An exception is shown in an
		/// error box. The finally block hides the progress panel and sets the status text whether
		/// the fetch failed or not.
		/// </summary>
		private async void DoHentData(bool medforfald, bool prboligtype, bool prterminer)
		{
			try
			{
				_valgtaar = Convert.ToInt32(aaredt.EditValue);
				_valgtmaaned = Convert.ToInt32(maanededt.EditValue);

				await HentData(medforfald, prboligtype, prterminer);
			}
			catch (Exception ex)
			{
				Dialogs.ErrorBox(ex.Message, "");
			}
			finally
			{
				progresspanel.Visible = false;
				SetStatus("Data hentet...",true);
			}
		}

		/// <summary>
		/// The Ejendom level always passes. The Lejer level needs a company plus either a property
		/// or an administrator. Any other level is refused.
		/// </summary>
		private bool InputOk()
		{
			if (_selectedLevel == AfstemningsLevel.Ejendom)
				return true;
		    if (_selectedLevel == AfstemningsLevel.Lejer)
		    {
		        if (selskabCb.EditValue == null || (ejendomNrcb.EditValue == null && administratoredt.EditValue == null))
		        {
		            SetStatus("Vælg venligst en ejendom", true);
		            return false;
		        }
		        return true;
		    }
		    return false;
		}

        /// <summary>
        /// The progress panel is shown first and the fetch runs without being awaited; DoHentData
        /// hides the panel when the fetch ends.
        /// </summary>
        private void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (InputOk())
			{
				progressPanel1.Caption = "Vent venligst";
				progressPanel1.Description = "Henter data...";
				progresspanel.Visible = true;

				DoHentData(hentmedforfaldchk.Checked, boligtypespec.Checked,grupperterminer.Checked);
			}
		}

		/// <summary>
		/// Inserts a named layout row for this level, marked shared or not. SaveLayout then fills
		/// in its contents, so this must run first for a new name.
		/// </summary>
		private void CreateLayout(string name, bool faelles)
		{
			var s = DbClass.GetSaveLayout("Opkraevningstjek", "ErhvervForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name, faelles);
			_unikdb.DbConnection.Open();
			try
			{
				using (var command = new SqlCommand(s, _unikdb.DbConnection))
				{
					command.ExecuteNonQuery();

				}
			}
			finally
			{
				_unikdb.DbConnection.Close();
			}
		}

		/// <summary>
		/// The stream is rewound to 0 after SaveLayoutToStream, so the parameter is read from the
		/// start and not from its end.
		/// </summary>
		private void SaveLayout(string name)
		{
			using (Stream stream = new MemoryStream())
			{
				datagv.SaveLayoutToStream(stream);

				_unikdb.DbConnection.Open();
				try
				{
					stream.Position = 0;

					using (var command = new SqlCommand(DbClass.GetUpdateLayout("Opkraevningstjek", "ErhvervForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name), _unikdb.DbConnection))
					{
						command.Parameters.AddWithValue("@layoutsettings", stream);
						command.ExecuteNonQuery();

					}
				}
				finally
				{
					_unikdb.DbConnection.Close();
				}
			}
		}


		/// <summary>
		/// With a layout chosen, Yes overwrites it, No asks for a new name, and Cancel does
		/// nothing. With no layout chosen, the new-name dialog opens at once.
		/// </summary>
		private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
		{
			var gemny = false;
			if (layoutcbe.EditValue != null)
			{
				var result = Dialogs.QuestionBox($"Overskriv {layoutcbe.EditValue}", "Gem...", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				switch (result)
				{
					case DialogResult.Cancel:
						break;
					case DialogResult.Yes:
						SaveLayout(layoutcbe.EditValue.ToString());
						break;
					case DialogResult.No:
						gemny = true;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
					if (result == DialogResult.Yes)
				{
					SaveLayout(layoutcbe.EditValue.ToString());
				}
			}
			else
				gemny = true;
			if (gemny)
			{
				// The dialog starts with the current name. Dlg_Closing keeps it open while the
				// name already exists. After saving, the list is reloaded so the new name can be
				// selected.
				_layoutDlg = new LayoutDlg(layoutcbe.EditValue?.ToString());
				_layoutDlg.Closing += Dlg_Closing;
				if (_layoutDlg.ShowDialog() == DialogResult.OK)
				{
					CreateLayout(_layoutDlg.LayoutName, _layoutDlg.Faelles);
					SaveLayout(_layoutDlg.LayoutName);

					LoadLayouts();
					layoutcbe.EditValue = _layoutDlg.LayoutName;
				}
			}
		}

		/// <summary>
		/// Rejects closing the dialog when the entered name matches an existing layout of this
		/// level exactly (case-sensitive), so the dialog stays open.
		/// </summary>
		private void Dlg_Closing(object sender, CancelEventArgs e)
		{
			if (!_layoutDlg.Cancelled)
			{
				List<string> navne = GetLayoutList();
				if (navne.Any(n => n.Equals(_layoutDlg.LayoutName)))
				{
					Dialogs.ErrorBox("Layout " + _layoutDlg.LayoutName + " findes allerede", "");
					e.Cancel = true;
				}
			}
		}


		/// <summary>
		/// Each export button passes its format to ExportGridDialogExecute together with the grid
		/// view.
		/// </summary>
		private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
		{
			ExportGridDialogExecute(ExportToPivotType.EttExcel, datagv);
		}

		private void barButtonItem5_ItemClick(object sender, ItemClickEventArgs e)
		{
			ExportGridDialogExecute(ExportToPivotType.EttPdf, datagv);
		}

		private void barButtonItem9_ItemClick(object sender, ItemClickEventArgs e)
		{
			ExportGridDialogExecute(ExportToPivotType.EttHtml, datagv);
		}

		private void barButtonItem6_ItemClick(object sender, ItemClickEventArgs e)
		{
			ExportGridDialogExecute(ExportToPivotType.EttRtf, datagv);
		}

		private void barButtonItem10_ItemClick(object sender, ItemClickEventArgs e)
		{
			ExportGridDialogExecute(ExportToPivotType.EttWord, datagv);
		}

		/// <summary>
		/// The first switch picks the file extension. The second writes the grid to a random file
		/// name with that extension, and ExportedFile.Open opens the file. An unknown type throws
		/// before any file is written.
		/// </summary>
		public static void ExportGridDialogExecute(ExportToPivotType aType, GridView aGrid)
		{
			string fileExt;
			switch (aType)
			{
				case ExportToPivotType.EttExcel:
					fileExt = "xlsx";
					break;
				case ExportToPivotType.EttPdf:
					fileExt = "pdf";
					break;
				case ExportToPivotType.EttRtf:
					fileExt = "rtf";
					break;
				case ExportToPivotType.EttHtml:
					fileExt = "html";
					break;
				case ExportToPivotType.EttWord:
					fileExt = "docx";
					break;
				default:
					throw new ArgumentOutOfRangeException("aType");
			}

			var fileName = PathHelper.GetRandomFileName(fileExt);

			switch (aType)
			{
				case ExportToPivotType.EttExcel:
					var xlsxOptions = new XlsxExportOptions();
					aGrid.ExportToXlsx(fileName, xlsxOptions);
					break;

				case ExportToPivotType.EttPdf:
					var pdfOptions = new PdfExportOptions();
					aGrid.ExportToPdf(fileName, pdfOptions);
					break;

				case ExportToPivotType.EttRtf:
					aGrid.ExportToRtf(fileName);
					break;

				case ExportToPivotType.EttHtml:
					aGrid.ExportToHtml(fileName);
					break;

				case ExportToPivotType.EttWord:
					aGrid.ExportToDocx(fileName);
					break;

				default:
					throw new ArgumentOutOfRangeException("aType");
			}
			ExportedFile.Open(fileName);
		}

		/// <summary>
		/// Builds a new link for the grid on the shared printing system each time: landscape,
		/// margins of 50 and the page dialog enabled. The preview form opens modally over this
		/// form; otherwise the document goes straight to the printer.
		/// </summary>
		private void Print(bool apreview)
		{
			if (_ps == null)
				return;
			_pcl = new PrintableComponentLink(_ps) { Component = datagc,Landscape = true };

			_pcl.Landscape = true;
			_pcl.Margins.Left = 50;
			_pcl.Margins.Right = 50;
			_pcl.Margins.Top = 50;
			_pcl.Margins.Bottom = 50;
			_pcl.EnablePageDialog = true;
			_pcl.CreateDocument();
			_pcl.PaperKind = System.Drawing.Printing.PaperKind.A4;
			if (apreview)
				_ps.PreviewFormEx.ShowDialog(this);
			else
				_ps.Print();
		}

		private void barButtonItem7_ItemClick(object sender, ItemClickEventArgs e)
		{
			Print(true);
		}

		private void barButtonItem8_ItemClick(object sender, ItemClickEventArgs e)
		{
			Print(false);
		}

        /// <summary>
        /// Needs a focused row with company and property numbers above 0 and a confirmed question.
        /// Approval columns are cleared on every loaded row of that property. RemoveAcceptance then
        /// deletes the stored approval for the loaded year and month.
        /// </summary>
        private void Afgodkend()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
			{
				if (Dialogs.QuestionBox($"Ønsker du at fjerne godkendelsen for selskab {selected.SelskabNr} ejendom {selected.EjendomNr}",
						"Fjern godkendelse", MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button1) == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr)
						{
							rowselected.Row[@"GodkendtDato"] = DBNull.Value;
							rowselected.Row["godkendtaf"] = DBNull.Value;
							rowselected.Row["godkendttekst"] = DBNull.Value;
						}
					}
					AcceptClass.RemoveAcceptance(_unikdb, selected.SelskabNr, selected.EjendomNr, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Godkendelse fjernet",true);
					HandleButtons();
				}
			}
		}

		/// <summary>
		/// The dialog is prefilled with the existing approval, or with the current user and today's
		/// date. The prefilled user and date are what get stored; only the comment comes from the
		/// dialog. Every loaded row of the property is updated, and the save uses the focused row's
		/// LastBoligPosid.
		/// </summary>
		private void Godkend()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
			{
				var usr = selected.Godkendtaf1;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt1;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new GodkendDlg(usr, date, kommentar) { Text = string.Format("Godkend selskab {0}, ejendom {1}", selected.SelskabNr, selected.EjendomNr) };
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr)
						{
							rowselected.Row["GodkendtDato"] = date;
							rowselected.Row["godkendtaf"] = usr;
							rowselected.Row["godkendttekst"] = dlg.Kommentar;
						}
					}

					AcceptClass.SaveAcceptance(_unikdb, selected.SelskabNr, selected.EjendomNr, usr, date, dlg.Kommentar, _valgtaar,
						_valgtmaaned, selected.LastBoligPosid);
					
					datagv.RefreshData();
					SetStatus("Godkendelse oprettet",true);
					HandleButtons();
				}
			}
		}

		/// <summary>
		/// Asks once for a comment, then approves every row. SaveAcceptance runs once per row, so a
		/// property with several rows is saved once for each of them.
		/// </summary>
		private void GodkendAlle()
		{
			var usr = Program.Brugernavn;
			var date = DateTime.Today;
			var kommentar = string.Empty;
			var dlg = new GodkendDlg(usr, date, kommentar);
			
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				foreach (DataRow row in _displayData.Rows)
				{
					var rowselected = GetSelected(row);
					if (rowselected == null) continue;
					

						row["godkendtaf"] = usr;
						row["GodkendtDato"] = date;
						row["godkendttekst"] = dlg.Kommentar;
						AcceptClass.SaveAcceptance(_unikdb, rowselected.SelskabNr, rowselected.EjendomNr, usr, date, dlg.Kommentar, _valgtaar,
							_valgtmaaned, rowselected.LastBoligPosid);

				}
			    
				datagv.RefreshData();
				SetStatus("Godkendelse oprettet", true);
				HandleButtons();
			}
		}

		/// <summary>
		/// The check compares OpkrtypeNr only with an empty string, so a null type number also
		/// passes. The dialog is prefilled from Godkendtkommentar1, which at the Lejer level is the
		/// tenant comment text.
		/// </summary>
		private void KommentOpkraevningstype()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0 && selected.LejerNr > 0 && selected.OpkrtypeNr != "")
			{
				// The comment is written by the current user today.
				var usr = Program.Brugernavn;
				var date = DateTime.Today;
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new GodkendDlg(usr, date, kommentar) { Text = $"Kommentar selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}, Opkrtypenr {selected.OpkrtypeNr}" };
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr && rowselected.LejerNr == selected.LejerNr && rowselected.OpkrtypeNr == selected.OpkrtypeNr)
						{
							row[@"OpkrtypeLejerKommentarAf"] = usr;
							row["OpkrtypeLejerKommentarDato"] = date;
							row["OpkrtypeLejerKommentar"] = dlg.Kommentar;
						}
					}
					// The tenant's own charge-type comment (level 3), the one AfKommentOpkrtype removes.
					CommentClass.SaveOpkrtypeComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr, selected.OpkrtypeNr, usr, date, dlg.Kommentar, _valgtaar, _valgtmaaned, 3);
					datagv.RefreshData();
					SetStatus("Kommentar opdateret", true);
				}
			}
		}


		/// <summary>
		/// The prefill comes from the *1 fields, which GetSelected takes from approval columns at
		/// the Ejendom level and from tenant comment columns otherwise. The comment is written to
		/// every loaded row of the property.
		/// </summary>
		private void KommentEjendom()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
			{
				var usr = selected.Godkendtaf1;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt1;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new GodkendDlg(usr, date, kommentar) { Text = $"Kommentar selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}" };
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr)
						{
							row["EjendomKommentarAf"] = usr;
							row["EjendomKommentarDato"] = date;
							row["EjendomKommentar"] = dlg.Kommentar;
						}
					}
					CommentClass.SaveEjendomComment(_unikdb, selected.SelskabNr, selected.EjendomNr, usr, date, dlg.Kommentar, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Kommentar opdateret", true);
				}
			}
		}


		/// <summary>
		/// Clears the type comment on every row matching all five keys, without asking first.
		/// RemoveOpkrComment then deletes it for the loaded period.
		/// </summary>
		private void AfKommentOpkrtype()
		{
			Dictionary<int, string> kommentarer = new Dictionary<int, string>();
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0 && selected.LejerNr > 0 && selected.OpkrtypeNr != "")
			{
				var usr = selected.Godkendtaf1;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt1;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new FjernKommentarUdvidet(kommentarer);
				foreach (DataRow row in _displayData.Rows)
				{
					var rowselected = GetSelected(row);
					if (rowselected == null) continue;
					if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr && rowselected.LejerNr == selected.LejerNr && rowselected.OpkrtypeNr == selected.OpkrtypeNr)
					{
						row["OpkrtypeLejerKommentarAf"] = DBNull.Value;
						row["OpkrtypeLejerKommentarDato"] = DBNull.Value;
						row["OpkrtypeLejerKommentar"] = DBNull.Value;
					}
				}
				CommentClass.RemoveOpkrComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr, selected.OpkrtypeNr, _valgtaar, _valgtmaaned);
				datagv.RefreshData();
				SetStatus("Kommentar fjernet", true);
			}
		}

		/// <summary>
		/// Passing null for tenancy and tenant makes RemoveComment act at property scope. In
		/// memory, the tenant comment columns are cleared on every row of the property.
		/// </summary>
		private void AfKommentEjendom()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
			{
				var usr = selected.Godkendtaf1;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt1;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				foreach (DataRow row in _displayData.Rows)
				{
					var rowselected = GetSelected(row);
					if (rowselected == null) continue;
					if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr)
					{
						row["LejerKommentarAf"] = DBNull.Value;
						row["LejerKommentarDato"] = DBNull.Value;
						row["LejerKommentarTekst"] = DBNull.Value;
					}
				}
				CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr, null, null, _valgtaar, _valgtmaaned);
				datagv.RefreshData();
				SetStatus("Kommentar fjernet", true);

			}
		}

		/// <summary>
		/// Needs all four numbers above 0. The comment is written to every loaded row of that
		/// tenant and saved for the loaded period.
		/// </summary>
		private void KommentLejer()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0 && selected.LejerNr > 0)
			{
				var usr = selected.Godkendtaf1;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt1;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar1;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new GodkendDlg(usr, date, kommentar) { Text = $"Kommentar selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}" };
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr && rowselected.LejerNr == selected.LejerNr)
						{
							row["LejerKommentarAf"] = usr;
							row["LejerKommentarDato"] = date;
							row["LejerKommentarTekst"] = dlg.Kommentar;
						}
					}
					CommentClass.SaveComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr, usr, date, dlg.Kommentar, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Kommentar opdateret", true);
				}
			}
		}

		/// <summary>
		/// After confirmation, clears the tenant comment on matching rows and removes it in the
		/// database for the loaded period.
		/// </summary>
		private void AfKomment()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0 && selected.LejerNr > 0)
			{
				if (Dialogs.QuestionBox($"Ønsker du at fjerne kommentar for selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}, lejer {selected.LejerNr}",
					   "Fjern kommentar", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr && rowselected.LejerNr == selected.LejerNr)
						{
							row[@"LejerKommentarAf"] = DBNull.Value;
							row["LejerKommentarDato"] = DBNull.Value;
							row["LejerKommentarTekst"] = DBNull.Value;
						}
					}

					CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Kommentar fjernet", true);
				}
			}
		}

		/// <summary>
		/// Uses the *2 fields, which GetSelected fills from the tenancy comment columns at the
		/// Lejer level.
		/// </summary>
		private void KommentLejemaal()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0)
			{
				var usr = selected.Godkendtaf2;
				if (String.IsNullOrEmpty(usr))
					usr = Program.Brugernavn;
				var dt = selected.Godkendt2;
				var date = DateTime.Today;
				if (dt != null) date = Convert.ToDateTime(dt);
				var kommentar = selected.Godkendtkommentar2;
				if (String.IsNullOrEmpty(kommentar))
					kommentar = string.Empty;

				var dlg = new GodkendDlg(usr, date, kommentar) { Text = $"Kommentar selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}" };
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr)
						{
							row["LejemaalKommentarAf"] = usr;
							row["LejemaalKommentarDato"] = date;
							row["LejemaalKommentarTekst"] = dlg.Kommentar;
						}
					}
					CommentClass.SaveLejemaalComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, usr, date, dlg.Kommentar, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Kommentar opdateret", true);
				}
			}
		}


		/// <summary>
		/// After confirmation, clears the tenancy comment on matching rows. Passing null for the
		/// tenant makes RemoveComment work at tenancy scope.
		/// </summary>
		private void AfKommentLml()
		{
			var selected = GetSelected();
			if (selected == null) return;
			if (selected.SelskabNr > 0 && selected.EjendomNr > 0 && selected.LejemaalNr > 0)
			{
				if (Dialogs.QuestionBox($"Ønsker du at fjerne kommentar for selskab {selected.SelskabNr},  ejendom {selected.EjendomNr}, lejemaal {selected.LejemaalNr}",
					   "Fjern kommentar", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
				{
					foreach (DataRow row in _displayData.Rows)
					{
						var rowselected = GetSelected(row);
						if (rowselected == null) continue;
						if (rowselected.SelskabNr == selected.SelskabNr && rowselected.EjendomNr == selected.EjendomNr && rowselected.LejemaalNr == selected.LejemaalNr)
						{
							row[@"LejemaalKommentarAf"] = DBNull.Value;
							row["LejemaalKommentarDato"] = DBNull.Value;
							row["LejemaalKommentarTekst"] = DBNull.Value;
						}
					}

					CommentClass.RemoveComment(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, null, _valgtaar, _valgtmaaned);
					datagv.RefreshData();
					SetStatus("Kommentar fjernet", true);
				}
			}
		}

		/// <summary>
		/// Copies key and status values out of a row; the columns read depend on the level. At the
		/// Ejendom level the tenancy and tenant numbers stay 0, so tenancy- and tenant-level
		/// actions stop at their "greater than 0" checks. The row is kept so callers can write back
		/// into it.
		/// </summary>
		private Selected GetSelected(DataRow row)
		{
			if (row == null) return null;
			var selected = new Selected();
			selected.SelskabNr = row.SafeGet<int>("SelskabNr");
			selected.EjendomNr = row.SafeGet<int>("EjendomNr");
			selected.LastBoligPosid = row.SafeGet<int>("LastBoligPosid");

			if (_selectedLevel == AfstemningsLevel.Ejendom)
			{
				selected.Godkendtaf1 = row.SafeGet<string>("GodkendtAf");
				selected.Godkendt1 = row.SafeGet<DateTime?>("GodkendtDato");
				selected.Godkendtkommentar1 = row.SafeGet<string>("GodkendtTekst");

				selected.AcceptAf = row.SafeGet<string>("AcceptAf");
				selected.Accept = row.SafeGet<DateTime?>("AcceptDato");
				selected.AcceptTekst = row.SafeGet<string>("AcceptTekst");

			}
			else
			{
				selected.LejemaalNr = row.SafeGet<int>("LejemaalNr");
				selected.LejerNr = row.SafeGet<int>("LejerNr");
				selected.OpkrtypeNr = row.SafeGet<string>("OpkrTypeNr");
				selected.Godkendtaf1 = row.SafeGet<string>("LejerKommentarAf");
				selected.Godkendt1 = row.SafeGet<DateTime?>("LejerKommentarDato");
				selected.Godkendtkommentar1 = row.SafeGet<string>("LejerKommentarTekst");

				selected.Godkendtaf2 = row.SafeGet<string>("LejemaalKommentarAf");
				selected.Godkendt2 = row.SafeGet<DateTime?>("LejemaalKommentarDato");
				selected.Godkendtkommentar2 = row.SafeGet<string>("LejemaalKommentarTekst");

				selected.OpkrtypeKommentar = row.SafeGet<string>("OpkrtypenrKommentar");
				selected.OpkrtypeLejemaalKommentar = row.SafeGet<string>("OpkrtypenrLejemaalKommentar");
				selected.OpkrtypeLejerKommentar = row.SafeGet<string>("OpkrtypenrLejerKommentar");
				selected.EjendomKommentar = row.SafeGet<string>("EjendomKommentar");
				
			}
			selected.Row = row;
			return selected;
		}

		/// <summary>
		/// Returns null when no DataRowView lies behind the focused row handle, which every caller
		/// treats as nothing to do.
		/// </summary>
		private Selected GetSelected()
		{
			var view = datagv.GetRow(datagv.FocusedRowHandle) as DataRowView;
			if (view == null) return null;
			var row = view.Row;
			return GetSelected(row);
		}

        /// <summary>
        /// Snapshot of one row. The *1 and *2 properties refer to different columns depending on
        /// the level; see GetSelected.
        /// </summary>
        private class Selected
        {
	        public int SelskabNr { get; set; }
	        public int EjendomNr { get; set; }
	        public int LejemaalNr { get; set; }
	        public int LejerNr { get; set; }
	        public int LastBoligPosid { get; set; }
	        public string Godkendtaf1 { get; set; }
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
			public string OpkrtypeKommentar { get; set; }
			public string EjendomKommentar { get; set; }
			public string OpkrtypeNr { get; set; }
	        public DataRow Row { get; set; }
        }


        /// <summary>
        /// Recomputes _dataMode from the current ribbon values, not from the loaded data. "Godkend"
        /// is offered only when no single property is chosen. Each item's Tag holds the view so
        /// Gokendaction can check it. The listed shortcuts are handled separately by
        /// datagv_KeyDown.
        /// </summary>
        private void datagv_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
		{
			if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
			{
				// Ejendomsniveau med valgt selskab.
				_dataMode = DataMode.Selskab;
				if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
				{
					// Ejendomsniveau med valgt ejendom.
					_dataMode = DataMode.Ejendom;
				}
			}
			else
				_dataMode = DataMode.All;

			if (e?.Menu == null) return;
			var menuItem = new DevExpress.Utils.Menu.DXMenuItem("Detaljer", Visaction)
			{
				Shortcut = Shortcut.CtrlD,
				BeginGroup = true,
				Tag = sender
			};
			e.Menu.Items.Add(menuItem);

			    if (_dataMode != DataMode.Ejendom)
			    {
			        menuItem = new DevExpress.Utils.Menu.DXMenuItem("Godkend", Gokendaction)
			        {
			            Shortcut = Shortcut.CtrlG,
			            Tag = sender
			        };
			        e.Menu.Items.Add(menuItem);
			    }

			var naviger = new DevExpress.Utils.Menu.DXSubMenuItem("Naviger til...")
			{
				Tag = sender
			};

			menuItem = new DevExpress.Utils.Menu.DXMenuItem("Selskab", Selskabaction)
			{
				Shortcut = Shortcut.CtrlS,
				Tag = sender
			};
			naviger.Items.Add(menuItem);

			menuItem = new DevExpress.Utils.Menu.DXMenuItem("Ejendom", Ejdaction)
			{
				Shortcut = Shortcut.CtrlE,
				Tag = sender
			};
			naviger.Items.Add(menuItem);

			menuItem = new DevExpress.Utils.Menu.DXMenuItem("Lejemål", Lmlaction)
			{
				Shortcut = Shortcut.CtrlM,
				Tag = sender
			};
			naviger.Items.Add(menuItem);

			menuItem = new DevExpress.Utils.Menu.DXMenuItem("Lejer", Ljraction)
			{
				Shortcut = Shortcut.CtrlL,
				Tag = sender
			};
			naviger.Items.Add(menuItem);

			e.Menu.Items.Add(naviger);
		}

		private void Selskabaction(object sender, EventArgs e)
		{
			DoNaviger(NavigateTo.Selskab);
		}

		private void Ejdaction(object sender, EventArgs e)
		{
			DoNaviger(NavigateTo.Ejendom);
		}

		private void Lmlaction(object sender, EventArgs e)
		{
			DoNaviger(NavigateTo.Lejemaal);
		}

		private void Ljraction(object sender, EventArgs e)
		{
			DoNaviger(NavigateTo.Lejer);
		}

		/// <summary>
		/// Opens the chosen entity of the focused row in the external program. Keys are joined with
		/// hyphens, e.g. "12-3-4-1" for a tenant. A new call object is created for every
		/// navigation.
		/// </summary>
		private void DoNaviger(NavigateTo whereto)
		{
			var selected = GetSelected();
			if (selected == null) return;
			_bririZaKald = new BririZaKald(Program.DbId);
			switch (whereto)
			{
				case NavigateTo.Selskab:
					_bririZaKald.VisSelskab($"{selected.SelskabNr}");
					break;
				case NavigateTo.Ejendom:
					_bririZaKald.VisEjendom($"{selected.SelskabNr}-{selected.EjendomNr}");
					break;
				case NavigateTo.Lejemaal:
					_bririZaKald.VisLejemaal($"{selected.SelskabNr}-{selected.EjendomNr}-{selected.LejemaalNr}");
					break;
				case NavigateTo.Lejer:
					_bririZaKald.VisLejer($"{selected.SelskabNr}-{selected.EjendomNr}-{selected.LejemaalNr}-{selected.LejerNr}");
					break;
				default:
					throw new ArgumentOutOfRangeException("whereto", whereto, null);
			}
		}

		/// <summary>
		/// Opens a Lejer-level form for the focused row's company and property, as a sibling MDI
		/// child. It is shown before ShowInfo, so the fetch starts on a visible form. The housing
		/// type and months back are copied over, and due-date rows are always included.
		/// </summary>
		private void Visaction(object sender, EventArgs e)
		{
			var view = datagv.GetRow(datagv.FocusedRowHandle) as DataRowView;
			if (view == null) return;
			var row = view.Row;

			var selskabnr = row.SafeGet<int>("SelskabNr");
			var ejendomnr = row.SafeGet<int>("EjendomNr");

			var newform = new PrivatForm(AfstemningsLevel.Lejer);
			newform.MdiParent = MdiParent;
			newform.Show();

			newform.ShowInfo(selskabnr, ejendomnr, _valgtaar, _valgtmaaned, boligtype.EditValue, GetBagud, true);

		}

		/// <summary>
		/// From the context menu, the view arrives in the item's Tag; from KeyDown, the sender is
		/// the view itself. Anything other than a GridView is ignored.
		/// </summary>
		private void Gokendaction(object sender, EventArgs e)
		{
			var view = (sender as DevExpress.Utils.Menu.DXMenuItem)?.Tag ?? sender;
			if (!(view is GridView)) return;
			Godkend();
		}

		/// <summary>
		/// DoEvents repaints the status bar at once. With autotimeout, the 5 second timer later
		/// clears the text.
		/// </summary>
		private void SetStatus(string info, bool autotimeout)
		{
			statuslbl.Caption =	info;
			Application.DoEvents();
			if (autotimeout)
				infotimer.Start();
		}

		/// <summary>
		/// Stops first so the text is cleared only once, then clears it without starting the timer
		/// again.
		/// </summary>
		private void infotimer_Tick(object sender, EventArgs e)
		{
			infotimer.Stop();
			SetStatus("", false);

		}


		private void barButtonItem11_ItemClick(object sender, ItemClickEventArgs e)
		{
			Godkend();
		}

		private void barButtonItem12_ItemClick(object sender, ItemClickEventArgs e)
		{
			Afgodkend();
		}

		/// <summary>
		/// Applies the chosen layout only when automatic apply is ticked. With no layout chosen,
		/// UpdateLayout does nothing and only the captions are refreshed.
		/// </summary>
		private void LoadLayout()
		{
			if (Convert.ToBoolean(autopaatrykchk.EditValue))
			{
				UpdateLayout(layoutcbe.EditValue?.ToString());
				RenameCaptions();

			}
		}

		private void layoutcb_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Stopped first so each RefreshDisplayData leads to exactly one layout load.
		/// </summary>
		private void layoutloadtimer_Tick(object sender, EventArgs e) 
		{
			layoutloadtimer.Stop();
			LoadLayout();
		}

		/// <summary>
		/// Enables one button of each pair depending on whether the focused row already has a
		/// value. For example, an empty Godkendtaf1 enables approve and disables remove. At the
		/// Lejer level, Godkendtaf1 holds the tenant comment author and Godkendtaf2 the tenancy
		/// comment author.
		/// </summary>
		private void HandleButtons()
		{
			var selected = GetSelected();
			if (selected == null) return;

			godkendbtn.Enabled = String.IsNullOrEmpty(selected.Godkendtaf1);
			fjerngodkendbtn.Enabled = !godkendbtn.Enabled;

			barButtonItem14.Enabled = String.IsNullOrEmpty(selected.Godkendtaf2);
			barButtonItem20.Enabled = !barButtonItem14.Enabled;

			barButtonItem12.Enabled = String.IsNullOrEmpty(selected.Godkendtaf1);
			barButtonItem13.Enabled = !barButtonItem12.Enabled;
		}

		private void barButtonItem11_ItemClick_1(object sender, ItemClickEventArgs e)
		{
			GodkendAlle();
		}

		private void barButtonItem12_ItemClick_1(object sender, ItemClickEventArgs e)
		{
			KommentLejer();
		}

		private void barButtonItem13_ItemClick(object sender, ItemClickEventArgs e)
		{
			AfKomment();
		}

		private void barEditItem2_EditValueChanged(object sender, EventArgs e)
		{
			DoTotals();

		}

		private void barButtonItem24_ItemClick(object sender, ItemClickEventArgs e)
		{
			KommentOpkraevningstype();
		}

		private void barButtonItem25_ItemClick(object sender, ItemClickEventArgs e)
		{
			AfKommentOpkrtype();
		}

		private void barButtonItem26_ItemClick(object sender, ItemClickEventArgs e)
		{
			KommentEjendom();
		}

		private void barButtonItem27_ItemClick(object sender, ItemClickEventArgs e)
		{
			AfKommentEjendom();
		}

		/// <summary>
		/// Always visible group footers when the totals check is on; otherwise footers show only
		/// for expanded groups.
		/// </summary>
		private void DoTotals()
		{
			if (Convert.ToBoolean(totalchk.EditValue))
				datagv.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
			else
				datagv.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleIfExpanded;
		}


		private void barButtonItem14_ItemClick_1(object sender, ItemClickEventArgs e)
		{
			KommentLejemaal();
		}

		/// <summary>
		/// Row mapper: column 0 holds the layout name.
		/// </summary>
		private string LaesLayoutData(SqlDataReader dataReader)
		{
			var data = dataReader.GetFieldValue<string>(0);
			return data;
		}


		/// <summary>
		/// Each layout name is both the text and the value of its item. A final blank item with a
		/// null value lets the user clear the choice.
		/// </summary>
		private void LoadLayouts()
		{
			layoutcb.Items.Clear();

			var layouts = GetLayoutList();

			foreach (var s in layouts)
			{
				layoutcb.Items.Add(s, s, 0);
			}
			layoutcb.Items.Add("", null, 0);
		}

		/// <summary>
		/// Finds the item whose value equals the name (the last one if several match) and removes
		/// it from the picker only.
		/// </summary>
		private void RemovelayoutFromList(string name)
		{
			ImageComboBoxItem toberemoved = null;
			foreach (ImageComboBoxItem item in layoutcb.Items)
			{
				if (item.Value?.ToString() == name)
				{
					toberemoved = item;
				}
			}
			if(toberemoved != null)
			layoutcb.Items.Remove(toberemoved);

		}


		/// <summary>
		/// Names of the stored layouts for this level's key.
		/// </summary>
		private List<string> GetLayoutList()
		{
			var svar = BririZaDatabase.GetData(_unikdb.DbConnection,
				DbClass.GetLayouts("Opkraevningstjek", "ErhvervForm",
					_selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer"), LaesLayoutData, true);
			return svar;
		}

		/// <summary>
		/// Applies the chosen layout on demand, whether or not automatic apply is ticked.
		/// </summary>
		private void barButtonItem15_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (!string.IsNullOrEmpty(layoutcbe.EditValue?.ToString()))
				UpdateLayout(layoutcbe.EditValue.ToString());
		}

		private void MainForm_Resize(object sender, EventArgs e)
		{
			SetProgressPosition();
		}

		/// <summary>
		/// Centres the panel on the form's outer size. Example: a width of 1290 and a panel width
		/// of 225 give left = 645 − 112 = 533.
		/// </summary>
		private void SetProgressPosition()
		{
			progresspanel.Left = (Width / 2) - (progresspanel.Width / 2);
			progresspanel.Top = (Height / 2) - (progresspanel.Height / 2);
		}


		/// <summary>
		/// Imports a layout from an XML file instead of the database; the grid shows it at once.
		/// </summary>
		private void barButtonItem3_ItemClick_1(object sender, ItemClickEventArgs e)
		{
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				datagv.RestoreLayoutFromXml(openFileDialog.FileName);
				datagv.RefreshData();
			}
		}

		private void barButtonItem16_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				datagv.SaveLayoutToXml(saveFileDialog.FileName);
			}
		}

		/// <summary>
		/// Deletes the chosen layout from the database and then from the picker. The combo value
		/// itself is left as it was.
		/// </summary>
		private void barButtonItem17_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (layoutcbe.EditValue != null)
			{
				var result = Dialogs.QuestionBox($"Slet layout {layoutcbe.EditValue}", "Slet...",
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.OK)
				{
					var s = DbClass.GetSletLayout("Opkraevningstjek", "ErhvervForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", layoutcbe.EditValue?.ToString());
					_unikdb.DbConnection.Open();
					try
					{
						var command = new SqlCommand(s, _unikdb.DbConnection);
						command.ExecuteNonQuery();
						RemovelayoutFromList(layoutcbe.EditValue.ToString());
					}
					finally
					{
						_unikdb.DbConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Writes the current table with its selection and period to XML. The casts need the
		/// company and property values to be ints or null.
		/// </summary>
		private void barButtonItem18_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (saveDataDialog.ShowDialog() == DialogResult.OK)
			{
				var sd = new SaveDataTable
				{
					Data = _displayData,
					EjendomNr = (int?)ejendomNrcb.EditValue,
					SelskabNr = (int?)selskabCb.EditValue,
					ValgtAar = _valgtaar,
					ValgtMaaned = _valgtmaaned
				};

				var saveSerializer = CreateDefaultXmlSerializer(typeof(SaveDataTable));

				using (var sw = XmlWriter.Create(saveDataDialog.FileName))
				{
					saveSerializer.Serialize(sw, sd);
				}
			}
		}

		/// <summary>
		///   Creates cached XmlSerializers which expose all public properties.
		/// </summary>
		public static XmlSerializer CreateDefaultXmlSerializer(Type type)
		{
			XmlSerializer serializer;
			if (XmlSerializerCache.TryGetValue(type, out serializer))
			{
				return serializer;
			}

			var importer = new XmlReflectionImporter();

			var mapping = importer.ImportTypeMapping(type);

			// cache serializer for later calls
			serializer = new XmlSerializer(mapping);
			return XmlSerializerCache[type] = serializer;
		}

		/// <summary>
		/// Restores selection and period from the file before rebuilding the columns. The saved
		/// table already holds the values CalcValues wrote, so it is bound directly. The progress
		/// panel is hidden even if reading fails.
		/// </summary>
		private void barButtonItem19_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (openDataDialog.ShowDialog() == DialogResult.OK)
			{
				progressPanel1.Caption = "Vent venligst";
				progressPanel1.Description = "Loader data...";
				progresspanel.Visible = true;
				Application.DoEvents();
				try
				{
					var saveSerializer = CreateDefaultXmlSerializer(typeof(SaveDataTable));
					SaveDataTable sdt;
					using (var reader = XmlReader.Create(openDataDialog.FileName))
					{
						sdt = (SaveDataTable)saveSerializer.Deserialize(reader);
					}

					if (sdt != null)
					{
						selskabCb.EditValue = sdt.SelskabNr;
						VisEjendomme();
						ejendomNrcb.EditValue = sdt.EjendomNr;
						aaredt.EditValue = sdt.ValgtAar;
						_valgtaar = sdt.ValgtAar.GetValueOrDefault();
						maanededt.EditValue = sdt.ValgtMaaned;
						_valgtmaaned = sdt.ValgtMaaned.GetValueOrDefault();
						_displayData = sdt.Data;
						CreateDisplayFields();
						LavKolonner();
						RefreshDisplayData();
					}
				}
				finally
				{
					progresspanel.Visible = false;
				}

			}
		}

		private void ribbon_Merge(object sender, RibbonMergeEventArgs e)
		{

		}

		private void barButtonItem20_ItemClick(object sender, ItemClickEventArgs e)
		{
			AfKommentLml();
		}

		/// <summary>
		/// Opens the multi-select dialog for the chosen company, starting from the current
		/// selection, and stores the result only when the user presses OK.
		/// </summary>
		private void repositoryItemButtonEdit1_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			var dlg = new DoublieListBoxDlg(_unikdb, selskabCb.EditValue, boligtype.EditValue);
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				boligtype.EditValue = dlg.Selected;
			}
		}

		/// <summary>
		/// The value is a comma-separated list, so "1,4,7" shows "3 Valgt"; an empty value shows
		/// "Alle".
		/// </summary>
		private void repositoryItemButtonEdit1_CustomDisplayText(object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Value?.ToString()))
			{
				var values = e.Value.ToString().Split(',');
				e.DisplayText = $"{ values.Length} Valgt";
			}
			else
				e.DisplayText = "Alle";
		}

		/// <summary>
		/// Number of months back to fetch. It falls back to 3 when the value is empty, cannot be
		/// parsed (TryParse then gives 0) or is 0. For example, an edit value of 6 gives 6.
		/// </summary>
		private int GetBagud
		{
			get
			{
				var bagud = 3;
				var bagudstring = bagudedt.EditValue?.ToString();
				if (!string.IsNullOrEmpty(bagudstring))
				{
					int.TryParse(bagudedt.EditValue.ToString(), out bagud);
					if (bagud == 0)
					{
						bagud = 3;
					}
				}

				return bagud;
            }
		}

		/// <summary>
		/// Scans upward from start and returns the first month index whose four parts add up to a
		/// non-zero total. It returns -1 once the index passes GetBagud. With bagud 3 and start 1,
		/// it checks months 1, 2 and 3.
		/// </summary>
		private int GetFirstValueCol(DataRow row, int start)
		{
			int i = start;
			int bagud = GetBagud;
			while (true)
			{
				decimal dbvalue = row.SafeGet<decimal>($"sum{i}");
				decimal changevalue = row.SafeGet<decimal>($"changes{i}");
				decimal fiktivvalue = row.SafeGet<decimal>($"fiktiv{i}");
				decimal engangfiktivvalue = row.SafeGet<decimal>($"engangfiktiv{i}");
				if (dbvalue + changevalue + fiktivvalue + engangfiktivvalue != 0)
				{
					return i;
				}
				i++;
				if (i > bagud) return -1;
			}
		}

		/// <summary>
		/// Keeps the approve and comment buttons in step with the focused row.
		/// </summary>
		private void datagv_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			HandleButtons();
		}

		/// <summary>
		/// Ctrl shortcuts mirror the context menu items; Ctrl+B also best-fits the columns. The
		/// view arrives as sender, which satisfies Gokendaction's GridView check.
		/// </summary>
		private void datagv_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control)
			{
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
					case Keys.B:
						datagv.BestFitColumns();
						break;
				}
			}
		}

		/// <summary>
		/// Grid printing from the library's own commands also comes out in landscape.
		/// </summary>
		private void datagv_PrintInitialize(object sender, PrintInitializeEventArgs e)
		{
			((PrintingSystemBase)e.PrintingSystem).PageSettings.Landscape = true;
		}
	}

}
