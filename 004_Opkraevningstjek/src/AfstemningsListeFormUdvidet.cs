/*
 * Shows comments on charge types as a three-level grid. The top level is a group per company,
 * property, year and month, with lease nodes under each group and tenant nodes under each lease.
 * The user can add or remove lease and tenant comments. The constructor fills the company and
 * charge-type filter combos from lists it caches once, and choosing a company refills the property
 * combo from the cached properties. A fetch builds SQL from the ribbon filter values, reads flat
 * rows asynchronously into _displayData, folds them into the _godkendelsesDisplayData tree in
 * MakeDataTree, and binds that tree to the grid. Comment edits read their keys from the focused
 * view, update the matching node in memory and write through CommentClass.
 */
namespace Opkraevningstjek
{
    using KonvToolbox;
    using KonvUiToolbox;
    using KonvBririZaToolbox.Bolig4Integration;
    using KonvBririZaToolbox.Db;
    using Opkraevningstjek.Classes;
    using Opkraevningstjek.DisplayClasses;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraBars;
    using DevExpress.XtraBars.Ribbon;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.BandedGrid;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraPivotGrid;
    using DevExpress.XtraPrinting;

    public class AfstemningsListeFormUdvidet : RibbonForm
    {
        /// <summary>
        /// Created once from Program.DbId. Its DbConnection serves the lookup queries, its
        /// Connectionstring serves the async fetch, and the object itself is passed to CommentClass
        /// when comments are saved or removed.
        /// </summary>
        private readonly BririZaDatabase _unikdb;

        /// <summary>
        /// Flat rows from the last fetch. HentData replaces the whole list, and MakeDataTree reads
        /// it to build the tree.
        /// </summary>
        private List<OpkrtypeDisplayData> _displayData = new List<OpkrtypeDisplayData>();
        /// <summary>
        /// Root nodes of the tree bound to the grid. The list instance never changes: MakeDataTree
        /// clears and refills it in place, and RefreshData assigns the same reference as DataSource
        /// each time.
        /// </summary>
        private readonly List<OpkrTypeGodkendelseData> _godkendelsesDisplayData = new List<OpkrTypeGodkendelseData>();
        /// <summary>
        /// Company, property and charge-type caches, loaded once by the constructor. The property
        /// cache is filtered in memory whenever a company is picked.
        /// </summary>
        private List<SelskabData> _selskaber = new List<SelskabData>();
        private List<EjendomData> _ejendomme = new List<EjendomData>();
        private List<OpkrtypeData> _opkrtype = new List<OpkrtypeData>();

        private readonly List<GridDisplayField> _opkrtypedisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _opkrtypeLejemaaldisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _opkrtypeLejerdisplayFields = new List<GridDisplayField>();
        /// <summary>
        /// Column definitions for the master view. LavKolonner builds view1's columns from this
        /// list, so each field name must match a property of OpkrTypeGodkendelseData or the column
        /// stays blank.
        /// </summary>
        private readonly List<GridDisplayField> _generelGodkendelsedisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _ejddisplayFields = new List<GridDisplayField>();
        /// <summary>
        /// RenameCaption looks up detail-view captions in this list and the next one. A field name
        /// that is not found keeps its own name as the caption.
        /// </summary>
        private readonly List<GridDisplayField> _lmldisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _ljrdisplayFields = new List<GridDisplayField>();

        /// <summary>
        /// Selects which BririZaKald call DoNaviger makes. Each step down adds one more dash-joined
        /// key segment.
        /// </summary>
        private enum NavigateTo
        {
            Selskab,
            Ejendom,
            Lejemaal,
            Lejer
        }

        /// <summary>
        /// Recreated on every Print call. _ps is the printing system the link renders into and is
        /// shared across calls.
        /// </summary>
        PrintableComponentLink _pcl;
        readonly PrintingSystem _ps = new PrintingSystem();

        /// <summary>
        /// InitializeComponent has to run first because the loaders add items to the combo
        /// repositories it creates, and _unikdb has to exist before the Get calls use its
        /// connection. GetEjendomme only fills the cache; the property combo stays empty until a
        /// company is chosen.
        /// </summary>
        public AfstemningsListeFormUdvidet()
        {
            InitializeComponent();
            _unikdb = new BririZaDatabase(Program.DbId);

            GetSelskaber();
            GetEjendomme();
            GetOpkrtyper();

            SetProgressPosition();

            // CheckUserAdminStatus already returns true for sysop by itself, so the name test in
            // front of it only spares that user the database query.
            if (Program.Brugernavn.Equals("sysop", StringComparison.InvariantCultureIgnoreCase) || CheckUserAdminStatus())
            {
                ribbonPageGroup2.Visible = false;
            }
        }

        private void UpdateLayout(string filename)
        {
        }

        /// <summary>
        /// Maps one row of the property query by position: company number, property number, name.
        /// The column order must match DbClass.GetEjendomSql, and no column is checked for DBNull
        /// here.
        /// </summary>
        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            EjendomData ejdData = new EjendomData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                EjendomNavn = dataReader.GetFieldValue<string>(2)
            };

            return ejdData;
        }

        /// <summary>
        /// Maps a lease row by position: company, property, lease number and first address line,
        /// each read without a DBNull check.
        /// </summary>
        private LejemaalData LaesLejemaalData(SqlDataReader dataReader)
        {
            LejemaalData lmlData = new LejemaalData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                LejemaalNr = dataReader.GetFieldValue<int>(2),
                Adresse1 = dataReader.GetFieldValue<string>(3)
            };
            return lmlData;
        }

        /// <summary>
        /// The charge-type number is read as a string. GetOpkrtyper later converts it to an int for
        /// the combo value.
        /// </summary>
        private OpkrtypeData LaesOpkrtypeData(SqlDataReader dataReader)
        {
            OpkrtypeData opkData = new OpkrtypeData
            {
                OpkrtypeNr = dataReader.GetFieldValue<string>(0),
                OpkrtypeNavn = dataReader.GetFieldValue<string>(1)
            };
            return opkData;
        }

        /// <summary>
        /// Loads every property of every company in one query. VisEjendomme filters this cache
        /// instead of querying again for each company choice.
        /// </summary>
        private void GetEjendomme()
        {
            _ejendomme = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData, true);
        }

        /// <summary>
        /// Rebuilds the property combo for the chosen company. When the company box holds "Alle"
        /// (null), the method returns early and the previous property list stays in place. Example:
        /// company 12 with properties 1 and 3 gives the items "Alle", "1 &lt;name&gt;" and "3
        /// &lt;name&gt;".
        /// </summary>
        private void VisEjendomme()
        {
            if (selskabCb.EditValue == null) return;
            int selskabNr = Convert.ToInt32(selskabCb.EditValue);

            IEnumerable<EjendomData> filteredList = _ejendomme.Where(e => e.SelskabNr == selskabNr);
            ejendomcb.Items.Clear();
            // The "Alle" item carries a null value, which HentData passes unchanged to the SQL
            // builder.
            ImageComboBoxItem item = new ImageComboBoxItem("Alle") {Value = null};
            ejendomcb.Items.Add(item);
            foreach (EjendomData ejd in filteredList)
            {
                item = new ImageComboBoxItem($"{ejd.EjendomNr} {ejd.EjendomNavn}") { Value = ejd.EjendomNr };
                ejendomcb.Items.Add(item);
            }
        }

        /// <summary>
        /// Fills the charge-type cache and rebuilds its combo. Each item value is the number
        /// converted to int, so "05" becomes 5 while the item text keeps "05". A number that is not
        /// a whole number makes Convert.ToInt32 throw a FormatException in the constructor.
        /// </summary>
        private void GetOpkrtyper()
        {
            _opkrtype = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetOpkrTypeSql(), LaesOpkrtypeData, true);

            opkrtypecb.Items.Clear();
            ImageComboBoxItem item = new ImageComboBoxItem("Alle") { Value = null };
            opkrtypecb.Items.Add(item);
            foreach (OpkrtypeData okd in _opkrtype)
            {
                item = new ImageComboBoxItem(okd.OpkrtypeNr + " " + okd.OpkrtypeNavn) { Value = Convert.ToInt32(okd.OpkrtypeNr) };
                opkrtypecb.Items.Add(item);
            }
        }

        private SelskabData LaesSelskabData(SqlDataReader dataReader)
        {
            SelskabData selData = new SelskabData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                SelskabNavn = dataReader.GetFieldValue<string>(1)
            };
            return selData;
        }

        /// <summary>
        /// Unlike the other combo builders, this one does not clear Items first, so a second call
        /// would add every company again. The constructor calls it once.
        /// </summary>
        private void GetSelskaber()
        {
            _selskaber = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData, true);
            ImageComboBoxItem item = new ImageComboBoxItem("Alle") { Value = null };
            selskabercb.Items.Add(item);
            foreach (SelskabData sd in _selskaber)
            {
                item = new ImageComboBoxItem($"{sd.SelskabNr} {sd.SelskabNavn}") { Value = sd.SelskabNr };
                selskabercb.Items.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the three column lists on every fetch. Each list is cleared first, so repeated
        /// fetches do not stack duplicate entries. Width and visibility are stored per field, but
        /// LavKolonner reads only the name and caption.
        /// </summary>
        private void CreateDisplayFields()
        {
            _generelGodkendelsedisplayFields.Clear();
            AddField(_generelGodkendelsedisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "opkrtypenr", "Opkrævningstypenr", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "Kommentardato", "Kommentar dato", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "Kommentaraf", "Kommentar af", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "Kommentar", "Kommentar", 350, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendt", "Godkendt dato", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendtaf", "Godkendt af", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendttekst", "Kommentar", 350, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "accept", "Accept dato", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "acceptaf", "Accept af", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "accepttekst", "Accept tekst", 350, true, FormatType.None, "");


            _opkrtypeLejemaaldisplayFields.Clear();
            AddField(_opkrtypeLejemaaldisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "lejemål", "LejemålNr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "opkrtypenr", "Opkrævningstypenr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "Kommentardato", "Kommentar dato", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "Kommentaraf", "Kommentar af", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "Kommentar", "Kommentar", 350, true, FormatType.None, "");

            _opkrtypeLejerdisplayFields.Clear();
            AddField(_opkrtypeLejerdisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "lejemål", "LejemålNr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejemaaldisplayFields, "lejer", "LejerNr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "opkrtypenr", "Opkrævningstypenr", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "Kommentardato", "Kommentar dato", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "Kommentaraf", "Kommentar af", 50, true, FormatType.None, "");
            AddField(_opkrtypeLejerdisplayFields, "Kommentar", "Kommentar", 350, true, FormatType.None, "");
        }

        /// <summary>
        /// Returns true for sysop without a query. For anyone else it returns true only when
        /// DSBrugerOpsaetning has a row whose BrugerInit equals the user name and whose Admin is 1.
        /// The name goes through SqlHelper.ConvertToSqlString before being joined into the SQL
        /// text. It opens its own BririZaDatabase rather than using _unikdb.
        /// </summary>
        private bool CheckUserAdminStatus()
        {
            if (Program.Brugernavn.Equals("sysop", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            BririZaDatabase db = new BririZaDatabase(Program.DbId);

            bool result = BririZaDatabase.Exists(db.DbConnection, "select 1 where exists (SELECT * from DSBrugerOpsaetning B (NOLOCK)  WHERE BrugerInit = " + SqlHelper.ConvertToSqlString(Program.Brugernavn) + " and Admin = 1)", true);
            return result;
        }

        /// <summary>
        /// Reads a ten-column layout: company and property at 0 and 1, optional lease and tenant at
        /// 2 and 3, year and month at 4 and 5, and approval fields from 6 on.
        /// GetGodkendelseDisplayData reads a different fourteen-column layout, so the two readers
        /// cannot be swapped.
        /// </summary>
        private OpkrtypeDisplayData LaesData(SqlDataReader dataReader)
        {
            OpkrtypeDisplayData dp = new OpkrtypeDisplayData
            {
                selskab = dataReader.GetFieldValue<int>(0),
                ejendom = dataReader.GetFieldValue<int>(1),
                aar = dataReader.GetFieldValue<int>(4),
                maaned = dataReader.GetFieldValue<int>(5)
            };
            dp.maanedtekst = new DateTime(2010, dp.maaned, 1).ToString("MMMM", new CultureInfo("da-DK"));
            if (!Convert.IsDBNull(dataReader[2]))
                dp.lejemaal = dataReader.GetFieldValue<int>(2);
            if (!Convert.IsDBNull(dataReader[3]))
                dp.lejer = dataReader.GetFieldValue<int>(3);
            if (!Convert.IsDBNull(dataReader[6]))
                dp.godkendtaf = dataReader.GetFieldValue<string>(6);
            if (!Convert.IsDBNull(dataReader[7]))
            {
                dp.godkendt = dataReader.GetFieldValue<DateTime>(7);
            }
            if (!Convert.IsDBNull(dataReader[8]))
                dp.godkendttekst = dataReader.GetFieldValue<string>(8);
            if (!Convert.IsDBNull(dataReader[9]))
                dp.boligposid = dataReader.GetFieldValue<int?>(9);

            return dp;

        }

        /// <summary>
        /// Used to return a list of distinct values from a previous list
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so only the first element with
                // each key is yielded, in source order. Evaluation is lazy and happens only as the
                // caller enumerates.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Folds the flat rows into groups, then leases, then tenants. The result depends on row
        /// order, because each node is created by the first row that reaches it and later rows
        /// never update an existing group.
        /// </summary>
        private void MakeDataTree()
        {
            _godkendelsesDisplayData.Clear();

            foreach (var d in _displayData)
            {
                var sel = d.selskab;
                var ejd = d.ejendom;
                var opkr = d.OpkrtypeNr;
                var aar = d.aar;
                var maaned = d.maaned;
                // Missing lease and tenant numbers become 0 here. These values are only used in
                // the lease and tenant lookups.
                var lml = d.lejemaal ?? 0;
                var ljr = d.lejer ?? 0;

                // Groups are keyed by company, property, year and month only. The group's
                // charge-type number comes from whichever row created it, while the lease lookup
                // below also matches on charge type.
                OpkrTypeGodkendelseData data = _godkendelsesDisplayData.FirstOrDefault(se => (se.selskab == sel && se.ejendom == ejd && se.aar == aar && se.maaned == maaned));

                // The group's godkendt and accept fields are copied only when the creating row has
                // no lease. If the first row for a group carries a lease, those fields stay empty
                // even when a lease-less row follows, so the query has to return the lease-less
                // row first for them to show.
                if (data == null)
                {
                    // create 
                    data = new OpkrTypeGodkendelseData
                    {
                        aar = d.aar,
                        maaned = d.maaned,
                        maanedtekst = d.maanedtekst,
                        godkendtaf = d.lejemaal==null ? d.godkendtaf : "",
                        godkendt = d.lejemaal == null ? d.godkendt : null,
                        godkendttekst = d.lejemaal == null ? d.godkendttekst : "",
                        acceptaf = d.lejemaal == null ? d.acceptaf : "",
                        accept = d.lejemaal == null ? d.accept : null,
                        accepttekst = d.lejemaal == null ? d.accepttekst : "",
                        opkrtypenr = d.OpkrtypeNr,
                        ejendom = d.ejendom,
                        selskab = d.selskab,
                        boligposid = d.boligposid ?? 0
                    };
                    _godkendelsesDisplayData.Add(data);
                }

                if (data != null)
                {
                    // This looks up the tenant row's lease node in the group, by lease number,
                    // opkrtype, year and month, so that the tenant row can attach to it.
                    var lml2 = data.opkrtypelejemaal.FirstOrDefault(se => (se.selskab == sel && se.ejendom == ejd && se.lejemål == lml && se.opkrtypenr == opkr && se.aar==aar && se.maaned == maaned));

                    // A lease row (charge type and lease set, no tenant) always adds a new lease
                    // node and discards the lookup result above, so two rows with the same lease
                    // key give two nodes. Rows with no charge type or no lease add nothing beyond
                    // the group.
                    if ((d.OpkrtypeNr != null) && (d.lejemaal != null) && d.lejer == null)
                    {
                        // Calling .Value on ejendom and selskab throws InvalidOperationException
                        // when either is null, so lease and tenant rows need both set. The lease
                        // row's godkendt fields become the node's comment fields.
                        lml2 = new OpkrTypeLejemaalGodkendelseData
                        {
                            aar = d.aar,
                            Kommentaraf = d.godkendtaf,
                            Kommentardato = d.godkendt,
                            maaned = d.maaned,
                            maanedtekst = d.maanedtekst,
                            Kommentar = d.godkendttekst,
                            ejendom = d.ejendom.Value,
                            selskab = d.selskab.Value,
                            lejemål = d.lejemaal??0,
                            opkrtypenr = d.OpkrtypeNr
                        };
                        data.opkrtypelejemaal.Add(lml2);
                    }
                    else
                    {
                        // A tenant row attaches only when its lease node was found above, so the
                        // lease row must come earlier in the result; otherwise the tenant row is
                        // dropped. Example: for company 1, property 10, charge type 5 in one
                        // month, rows with no lease, then lease 7, then lease 7 tenant 42 give one
                        // group holding lease 7, which holds tenant 42. With the last two rows
                        // swapped, tenant 42 is lost.
                        if ((d.OpkrtypeNr != null) && (d.lejemaal != null) && (d.lejer != null) && (lml2 != null))
                        {
                            var ljr2 = lml2.Lejere.FirstOrDefault(se => (se.selskab == sel && se.ejendom == ejd && se.lejemål == lml && se.lejer == ljr));
                            ljr2 = new OpkrTypeLejerGodkendelseData
                            {
                                aar = d.aar,
                                Kommentaraf = d.godkendtaf,
                                Kommentardato = d.godkendt,
                                maaned = d.maaned,
                                maanedtekst = d.maanedtekst,
                                Kommentar = d.godkendttekst,
                                ejendom = d.ejendom.Value,
                                selskab = d.selskab.Value,
                                lejemål = d.lejemaal ?? 0,
                                lejer = d.lejer ?? 0,
                                opkrtypenr = d.OpkrtypeNr
                            };
                            lml2.Lejere.Add(ljr2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the fetch SQL on its own connection and maps each row to a flat record. Column
        /// order: 0 company, 1 property, 2 lease, 3 tenant, 4 charge type, 5 year, 6 month, 7 to 9
        /// godkendt by, date and text, 10 to 12 accept by, date and text, 13 boligposid. Year and
        /// month are read without a DBNull check; every other column may be null.
        /// </summary>
        public static async Task<List<OpkrtypeDisplayData>> GetGodkendelseDisplayData(string connectionstring, string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionstring))
            {
                List<OpkrtypeDisplayData> dataToReturn = new List<OpkrtypeDisplayData>();

                await connection.OpenAsync();

                // Create a new Command object based on the passed SQL and Connection object
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    // A CommandTimeout of 0 makes the command wait without limit, so a slow query
                    // keeps the progress panel up instead of failing.
                    command.CommandTimeout = 0;

                    // Now, instead of calling ExecuteReader, we call ExecuteReaderAsync
                    using (var r = await command.ExecuteReaderAsync())
                    {
                        while (await r.ReadAsync())
                        {
                            var dp = new OpkrtypeDisplayData
                            {
                                aar = r.GetFieldValue<int>(5),
                                maaned = r.GetFieldValue<int>(6)
                            };
                            // The year 2010 only serves to build a valid date whose month name is
                            // then formatted. Month 3 gives "marts" under da-DK. A month outside 1
                            // to 12 throws ArgumentOutOfRangeException and ends the whole fetch.
                            dp.maanedtekst = new DateTime(2010, dp.maaned, 1).ToString("MMMM", new CultureInfo("da-DK"));
                            if (!Convert.IsDBNull(r[0]))
                                dp.selskab = r.GetFieldValue<int?>(0);
                            if (!Convert.IsDBNull(r[1]))
                                dp.ejendom = r.GetFieldValue<int?>(1);
                            if (!Convert.IsDBNull(r[2]))
                                dp.lejemaal = r.GetFieldValue<int>(2);
                            if (!Convert.IsDBNull(r[3]))
                                dp.lejer = r.GetFieldValue<int>(3);
                            if (!Convert.IsDBNull(r[4]))
                                dp.OpkrtypeNr = r.GetFieldValue<string>(4);
                            if (!Convert.IsDBNull(r[7]))
                                dp.godkendtaf = r.GetFieldValue<string>(7);
                            if (!Convert.IsDBNull(r[8]))
                                dp.godkendt = r.GetFieldValue<DateTime>(8);
                            if (!Convert.IsDBNull(r[9]))
                                dp.godkendttekst = r.GetFieldValue<string>(9);
                            if (!Convert.IsDBNull(r[10]))
                                dp.acceptaf = r.GetFieldValue<string>(10);
                            if (!Convert.IsDBNull(r[11]))
                                dp.accept = r.GetFieldValue<DateTime>(11);
                            if (!Convert.IsDBNull(r[12]))
                                dp.accepttekst = r.GetFieldValue<string>(12);
                            if (!Convert.IsDBNull(r[13]))
                                dp.boligposid = r.GetFieldValue<int?>(13);
                            dataToReturn.Add(dp);
                        }
                        // Returning inside the using blocks disposes the reader, the command and
                        // the connection before the list reaches the caller.
                        return dataToReturn;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. The column lists must be built before LavKolonner reads them, and the
        /// tree must be built from the new rows before RefreshData binds it.
        /// </summary>
        private async Task HentData()
        {
            CreateDisplayFields();
            LavKolonner();

            // The raw EditValue objects go to the SQL builder. An "Alle" choice or an untouched
            // box gives null, and the year box is free text.
            string sql = DbClass.GetAcceptUdvidetSql(selskabCb.EditValue, ejendomNrcb.EditValue, opkrtypeNrcb.EditValue, aaredt.EditValue, maanededt.EditValue);


            // Because this is awaited from a UI event handler, the code after the await resumes on
            // the thread that owns the controls, which the grid calls in RefreshData rely on.
            _displayData = await GetGodkendelseDisplayData(_unikdb.Connectionstring,sql);

            MakeDataTree();

            RefreshData();
        }

        /// <summary>
        /// Rebinds the tree inside BeginUpdate and EndUpdate so the grid redraws once. The finally
        /// block ends the update even if the binding throws.
        /// </summary>
        private void RefreshData()
        {
            datagridctrl1.BeginUpdate();
            view1.BeginUpdate();

            try
            {
                datagridctrl1.DataSource = _godkendelsesDisplayData;
                // The same list reference is assigned again after being refilled, so
                // RefreshDataSource makes the grid reread its contents.
                datagridctrl1.RefreshDataSource();
            }
            finally
            {
                view1.EndUpdate();
                datagridctrl1.EndUpdate();
            }

            // Get a first-level (master) detail view.
            if (view1.GetDetailView(0, 0) is GridView firstDetailView)
            {
                firstDetailView.Columns["selskab"].Visible = false;
                firstDetailView.Columns["ejendom"].Visible = false;

                // Get a second-level detail view.
                if (firstDetailView.GetDetailView(0, 0) is GridView secondDetailView)
                {
                    secondDetailView.Columns["selskab"].Visible = false;
                    secondDetailView.Columns["ejendom"].Visible = false;
                    secondDetailView.Columns["lejemål"].Visible = false;
                }
            }
        }


        /// <summary>
        /// Every column is made visible with the caption from the field list. Width and
        /// DefaultVisible from the list are not applied here.
        /// </summary>
        private void LavKolonner()
        {
            view1.Columns.Clear();
            foreach (GridDisplayField field in _generelGodkendelsedisplayFields)
            {
                GridColumn newColumn = view1.Columns.AddField(field.DbFieldName);
                newColumn.Visible = true;
                newColumn.Caption = field.DisplayName;
            }
        }

        /// <summary>
        /// Appends one column definition to the given list. The format type and format string are
        /// stored only when a format string is supplied; otherwise both keep their defaults.
        /// </summary>
        private void AddField(List<GridDisplayField> list, string dbname, string caption, int width, bool defaultVisible, FormatType format, string formatString)
        {
            GridDisplayField field = new GridDisplayField
            {
                DbFieldName = dbname,
                DisplayName = caption,
                Width = width,
                DefaultVisible = defaultVisible
            };

            if (!String.IsNullOrEmpty(formatString))
            {
                field.Formattype = format;
                field.FormatString = formatString;
            }

            list.Add(field);
        }

        /// <summary>
        /// Shows the progress panel during the fetch and a status text when it succeeds. Any
        /// exception, including one from the async query, is shown with its message in an error
        /// box. The finally block hides the panel in both cases.
        /// </summary>
        private async void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {
            progressPanel1.Caption = "Vent venligst";
            progressPanel1.Description = "Henter data...";
            progresspanel.Visible = true;
            try
            {
                await HentData();
                SetStatus("Data hentet...", true);
            }
            catch (Exception ex)
            {
                Dialogs.ErrorBox(ex.Message, "");
            }
            finally
            {
                progresspanel.Visible = false;
            }
        }

        /// <summary>
        /// Writes only view1's layout to the chosen file; the detail views are not saved.
        /// </summary>
        private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Save the current layout to a file.

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                view1.SaveLayoutToXml(saveFileDialog.FileName);
        }

        private void barButtonItem3_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Restore the layout from the file.

            if (openFileDialog.ShowDialog() == DialogResult.OK)
                view1.RestoreLayoutFromXml(openFileDialog.FileName);
        }

        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttExcel, datagridctrl1);
        }

        private void barButtonItem5_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttPdf, datagridctrl1);
        }

        private void barButtonItem9_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttHtml, datagridctrl1);
        }



        private void barButtonItem6_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttRtf, datagridctrl1);
        }

        private void barButtonItem10_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttWord, datagridctrl1);
        }

        public enum ExportToPivotType
        {
            EttExcel,
            EttPdf,
            EttRtf,
            EttHtml,
            EttWord
        }

        /// <summary>
        /// Exports the grid control as displayed, with expanded details included as the control
        /// renders them. The first switch picks the file suffix, and an unknown enum value throws
        /// there, before any file is created.
        /// </summary>
        public static void ExportPivotGridDialogExecute(ExportToPivotType aType, GridControl aGrid)
        {
            string suffix;
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    suffix = "xlsx";
                    break;
                case ExportToPivotType.EttPdf:
                    suffix = "pdf";
                    break;
                case ExportToPivotType.EttRtf:
                    suffix = "rtf";
                    break;
                case ExportToPivotType.EttHtml:
                    suffix = "html";
                    break;
                case ExportToPivotType.EttWord:
                    suffix = "docx";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }

            // The export goes to a new file with a generated name. Process.Start then opens it
            // with whatever program Windows associates with the suffix; if none is associated,
            // the user is told where the file is.
            String filename = PathHelper.GetRandomFileName(suffix);
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    // The WYSIWYG export type writes the grid as it appears on screen rather than
                    // as raw data rows.
                    aGrid.ExportToXlsx(filename, new PivotXlsxExportOptions() { ExportType = DevExpress.Export.ExportType.WYSIWYG });
                    break;

                case ExportToPivotType.EttPdf:
                    aGrid.ExportToPdf(filename);
                    break;

                case ExportToPivotType.EttRtf:
                    aGrid.ExportToRtf(filename);
                    break;

                case ExportToPivotType.EttHtml:
                    aGrid.ExportToHtml(filename);
                    break;
                case ExportToPivotType.EttWord:
                    aGrid.ExportToDocx(filename);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }

            ExportedFile.Open(filename);
        }

        /// <summary>
        /// Builds a new link on the shared printing system for each call, in landscape with 50-unit
        /// margins on all sides and the page setup dialog enabled. The preview is modal and owned
        /// by this form.
        /// </summary>
        private void Print(bool apreview)
        {
            if (_ps == null)
                return;
            _pcl = new PrintableComponentLink(_ps) { Component = datagridctrl1, Landscape = true, Margins = { Left = 50, Right = 50, Top = 50, Bottom = 50 }, EnablePageDialog = true };
            _pcl.CreateDocument();
            _pcl.PaperKind = PaperKind.A4;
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
        /// An empty cell text is replaced by zero with two decimals in the current culture, such as
        /// "0.00", or "0,00" under da-DK. Cells of fields whose name contains Kommentardato stay
        /// empty.
        /// </summary>
        private void pivotgrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            if (e.DisplayText.Length == 0)
            {
                if (!e.DataField.Name.Contains("Kommentardato")) e.DisplayText = 0.ToString("n2");
            }

        }





        private void Selskabaction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Selskab);
        }

        private void Ejdaction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Ejendom);
        }

        private void Lmlaction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Lejemaal);
        }

        private void Ljraction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Lejer);
        }

        /// <summary>
        /// Always returns the focused master row of view1, even when a detail view has focus. The
        /// direct cast throws if that row is not an OpkrTypeGodkendelseData.
        /// </summary>
        private OpkrTypeGodkendelseData GetSelectedRow()
        {
            return (OpkrTypeGodkendelseData) view1.GetRow(view1.FocusedRowHandle);

        }
        private void view1_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e)
        {
            // As in AfstemningsListeForm, every menu item carries the view that raised the menu in Tag.
            var menu = new DXSubMenuItem("Naviger til...") { Tag = sender };
            menu.Items.Add(new DXMenuItem("Selskab", Selskabaction) { Shortcut = Shortcut.CtrlS, Tag = sender });
            menu.Items.Add(new DXMenuItem("Ejendom", Ejdaction) { Shortcut = Shortcut.CtrlE, Tag = sender });
            menu.Items.Add(new DXMenuItem("Lejemål", Lmlaction) { Shortcut = Shortcut.CtrlM, Tag = sender });
            menu.Items.Add(new DXMenuItem("Lejer", Ljraction) { Shortcut = Shortcut.CtrlL, Tag = sender });
            // The submenu is added to the view's own menu each time the menu opens, so the menu is
            // rebuilt on every right-click.
            e.Menu.Items.Add(menu);
        }

        /// <summary>
        /// Keys are read from the focused row of the view that raised the menu (the menu item's
        /// Tag); the lease and tenant rows keep their lease number as lejemål. Missing values
        /// become empty segments, for example "12-" for a property with no ejendom.
        /// </summary>
        private void DoNaviger(object sender, NavigateTo whereto)
        {
            // The Tag was set in view1_PopupMenuShowing, and the cast throws if the sender is not
            // a DXMenuItem carrying a GridView.
            var view = (GridView)((DXMenuItem)sender).Tag;
            object selskab = view.GetFocusedRowCellValue("selskab");
            object ejendom = view.GetFocusedRowCellValue("ejendom");
            object lejemaal = view.GetFocusedRowCellValue("lejemål");
            object lejer = view.GetFocusedRowCellValue("lejer");

            // A new BririZaKald is created for each navigation, on the same database id as the
            // form.
            BririZaKald kald = new BririZaKald(Program.DbId);

            switch (whereto)
            {

                case NavigateTo.Selskab:
                    kald.VisSelskab($"{selskab}");
                    break;
                case NavigateTo.Ejendom:
                    kald.VisEjendom($"{selskab}-{ejendom}");
                    break;
                case NavigateTo.Lejemaal:
                    kald.VisLejemaal($"{selskab}-{ejendom}-{lejemaal}");
                    break;
                case NavigateTo.Lejer:
                    kald.VisLejer($"{selskab}-{ejendom}-{lejemaal}-{lejer}");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(whereto), whereto, null);
            }
        }

        /// <summary>
        /// DoEvents lets the status label repaint before long work continues. With autotimeout set,
        /// infotimer clears the text after its 5000 ms interval.
        /// </summary>
        private void SetStatus(string info, bool autotimeout)
        {
            statuslbl.Caption = info;
            Application.DoEvents();
            if (autotimeout)
                infotimer.Start();
        }

        private void infotimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so it fires only once. The clearing call passes
            // autotimeout false, so it does not restart the timer.
            infotimer.Stop();
            SetStatus("", false);

        }

        private void LoadLayout()
        {
            UpdateLayout("godkendelse.lay");
        }



        private void layoutloadtimer_Tick(object sender, EventArgs e)
        {
            // A one-shot 400 ms delay: the timer stops itself before loading, so the layout load
            // runs once per start.
            layoutloadtimer.Stop();
            LoadLayout();
        }

        private void LjrView_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
        }

        private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // selskabercb is the repository editor behind selskabCb. Its current value is copied
            // onto the bar item so that VisEjendomme reads the newly chosen company.
            selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
            VisEjendomme();
        }


        private void view1_MasterRowGetRelationDisplayCaption(object sender, MasterRowGetRelationNameEventArgs e)
        {
            // Every master-detail relation tab, at any level, gets the caption "Lejemål".
            e.RelationName = "Lejemål";
        }

        private void barButtonItem12_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            EditComment();
        }

        /// <summary>
        /// Keys are read from whichever view has focus, master or detail. Columns missing in that
        /// view leave the key at 0, and without a lease number greater than 0 nothing happens. A
        /// tenant number greater than 0 edits the tenant's comment on the focused charge type; otherwise
        /// the lease's comment on it is edited.
        /// </summary>
        private void EditComment()
        {
            int selskab = 0;
            int ejendom = 0;
            int lejemaal = 0;
            int lejer = 0;
            int aar = 0;
            int maaned = 0;

            // FocusedView may be the master view or an opened detail view. Only the key columns
            // present in that view are read, and Convert.ToInt32 of a null cell gives 0.
            GridView gv = datagridctrl1.FocusedView as GridView;
            foreach (GridColumn col in gv.Columns)
            {
                if (col.FieldName.Equals("selskab"))
                    selskab = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("ejendom"))
                    ejendom = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejemål"))
                    lejemaal = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejer"))
                    lejer = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("aar"))
                    aar = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("maaned"))
                    maaned = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
            }

            // The lease lookup searches the lease nodes of the focused master row, so it can miss
            // a lease shown under another group whose detail has focus.
            var row = GetSelectedRow();

            if (row != null)
            {
                if (selskab > 0 && ejendom > 0 && lejemaal > 0)
                {
                    // The lease is matched by lease number alone, taking the first node with that
                    // number in the group.
                    var l = row.opkrtypelejemaal.FirstOrDefault(lm => (lm.lejemål == lejemaal));
                    if (l != null)
                    {
                        GodkendDlg godkdlg;
                        if (lejer > 0)
                        {
                            var l2 = l.Lejere.FirstOrDefault(lj => (lj.lejer == lejer));
                            if (l2 != null)
                            {
                                // The dialog opens with the existing author, date and text. A node
                                // without a date shows today's date.
                                godkdlg = new GodkendDlg(l2.Kommentaraf, l2.Kommentardato ?? DateTime.Today, l2.Kommentar);
                                if (godkdlg.ShowDialog() == DialogResult.OK)
                                {
                                    // The node in memory is updated before the database save, so
                                    // the grid shows the new comment. If the save throws, the node
                                    // keeps the new values anyway.
                                    l2.Kommentardato = DateTime.Today;
                                    l2.Kommentaraf = Program.Brugernavn;
                                    l2.Kommentar = godkdlg.Kommentar;
                                    Classes.CommentClass.SaveOpkrtypeComment(_unikdb, selskab, ejendom, lejemaal, lejer, row.opkrtypenr, l2.Kommentaraf, DateTime.Today, l2.Kommentar, aar, maaned, 3);
                                    SetStatus("Kommentar opdateret",true);
                                }
                            }
                        }
                        else
                        {
                            godkdlg = new GodkendDlg(l.Kommentaraf, l.Kommentardato ?? DateTime.Today, l.Kommentar);
                            if (godkdlg.ShowDialog() == DialogResult.OK)
                            {
                                l.Kommentardato = DateTime.Today;
                                l.Kommentaraf = Program.Brugernavn;
                                l.Kommentar = godkdlg.Kommentar;
                                Classes.CommentClass.SaveOpkrtypeComment(_unikdb, selskab, ejendom, lejemaal, 0, row.opkrtypenr, l.Kommentaraf, DateTime.Today, l.Kommentar, aar, maaned, 2);
                                SetStatus("Kommentar opdateret", true);
                            }
                        }
                            
                    }
                }
            }

        }

        private void barButtonItem13_ItemClick(object sender, ItemClickEventArgs e)
        {
            RemoveComment();
        }

        /// <summary>
        /// Reads its keys the same way as EditComment and asks for confirmation before removing.
        /// Without a lease number greater than 0, or without a matching node, nothing happens.
        /// </summary>
        private void RemoveComment()
        {
            int selskab = 0;
            int ejendom = 0;
            int lejemaal = 0;
            int lejer = 0;

            int aar = 0;
            int maaned = 0;
            GridView gv = datagridctrl1.FocusedView as GridView;
            foreach (GridColumn col in gv.Columns)
            {
                if (col.FieldName.Equals("selskab"))
                    selskab = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("ejendom"))
                    ejendom = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejemål"))
                    lejemaal = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejer"))
                    lejer = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("aar"))
                    aar = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
                if (col.FieldName.Equals("maaned"))
                    maaned = Convert.ToInt32(gv.GetRowCellValue(gv.FocusedRowHandle, col));
            }

            var row = GetSelectedRow();

            if (row != null)
            {
                if (selskab > 0 && ejendom > 0 && lejemaal > 0)
                {
                    var l = row.opkrtypelejemaal.FirstOrDefault(lm => (lm.lejemål == lejemaal));
                    if (l != null)
                    {
                        if (lejer > 0)
                        {
                            var l2 = l.Lejere.FirstOrDefault(lj => (lj.lejer == lejer));
                            if (l2 != null)
                            {

                                if (Dialogs.QuestionBox($"Ønsker du at fjerne kommentar for selskab {selskab} ejendom {ejendom} lejemaal {lejemaal} lejer {lejer}", "Fjern kommentar", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                                {
                                    // The database removal runs before the node is cleared, so if
                                    // it throws, the grid keeps showing the old comment.
                                    Classes.CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, lejer, aar, maaned);
                                    l2.Kommentardato = null;
                                    l2.Kommentaraf = string.Empty;
                                    l2.Kommentar = string.Empty;
                                    SetStatus("Kommentar fjernet", true);

                                }
                            }
                        }
                        else
                        {
                            if (Dialogs.QuestionBox($"Ønsker du at fjerne kommentar for selskab {selskab} ejendom {ejendom} lejemaal {lejemaal}", "Fjern kommentar", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                            {
                                // A null tenant argument marks the removal as the lease's own
                                // comment, not a tenant's.
                                Classes.CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, null, aar, maaned);
                                l.Kommentardato = null;
                                l.Kommentaraf = string.Empty;
                                l.Kommentar = string.Empty;
                                SetStatus("Kommentar fjernet", true);
                            }
                        }

                    }
                }
            }

        }

        private void AfstemningsListeForm_Resize(object sender, EventArgs e)
        {
            SetProgressPosition();
        }

        /// <summary>
        /// Centers the progress panel using the form's outer size with integer division. Example: a
        /// 225-wide panel on a 1485-wide form gets Left = 742 − 112 = 630.
        /// </summary>
        private void SetProgressPosition()
        {
            progresspanel.Left = (Width / 2) - (progresspanel.Width / 2);
            progresspanel.Top = (Height / 2) - (progresspanel.Height / 2);
        }

        /// <summary>
        /// Picks the caption list by the detail view's data source type: lease lists use
        /// _lmldisplayFields and tenant lists use _ljrdisplayFields. Any other source, or a field
        /// name not in the list, keeps the field name as the caption.
        /// </summary>
        private string RenameCaption(GridView gv, string input)
        {
            if (gv.DataSource is List<LejemaalGodkendelseData>)
            {
                var res = _lmldisplayFields.FirstOrDefault(c => (c.DbFieldName.Equals(input)));
                if (res != null)
                {
                    return res.DisplayName;
                }
            }

            if (gv.DataSource is List<LejerGodkendelseData>)
            {
                var res = _ljrdisplayFields.FirstOrDefault(c => (c.DbFieldName.Equals(input)));
                if (res != null)
                {
                    return res.DisplayName;
                }
            }
            return input;
        }

        /// <summary>
        /// Raised when the grid creates a view for an opened detail, so captions are set on each
        /// new detail view rather than on the designer views.
        /// </summary>
        private void datagridctrl1_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            if (e.View is GridView view)
                foreach (GridColumn col in view.Columns)
                {
                    col.Caption = RenameCaption(view, col.FieldName);
                }
        }

        /// <summary>
        /// components owns the two timers created with it, so disposing it stops and releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. view1 is the main view, and view2 and view3 are banded detail views for
        /// the level names Level1 and Level2. The month combo maps "Alle" to null and the month
        /// names to 1 through 12. The layout group ribbonPageGroup2 starts hidden, infotimer runs
        /// 5000 ms and layoutloadtimer 400 ms.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AfstemningsListeFormUdvidet));
            view2 = new BandedGridView();
            gridBand2 = new GridBand();
            datagridctrl1 = new GridControl();
            view1 = new GridView();
            ribbon = new RibbonControl();
            barButtonItem1 = new BarButtonItem();
            aaredt = new BarEditItem();
            repositoryItemTextEdit1 = new RepositoryItemTextEdit();
            barButtonItem2 = new BarButtonItem();
            barButtonItem3 = new BarButtonItem();
            maanededt = new BarEditItem();
            repositoryItemImageComboBox1 = new RepositoryItemImageComboBox();
            selskabCb = new BarEditItem();
            selskabercb = new RepositoryItemImageComboBox();
            ejendomNrcb = new BarEditItem();
            ejendomcb = new RepositoryItemImageComboBox();
            opkrtypeNrcb = new BarEditItem();
            opkrtypecb = new RepositoryItemImageComboBox();
            barButtonItem4 = new BarButtonItem();
            barButtonItem5 = new BarButtonItem();
            barButtonItem6 = new BarButtonItem();
            barButtonItem7 = new BarButtonItem();
            barButtonItem8 = new BarButtonItem();
            barButtonItem9 = new BarButtonItem();
            barButtonItem10 = new BarButtonItem();
            statuslbl = new BarStaticItem();
            fjerngodkendbtn = new BarButtonItem();
            barButtonItem11 = new BarButtonItem();
            barButtonItem12 = new BarButtonItem();
            barButtonItem13 = new BarButtonItem();
            barButtonItem14 = new BarButtonItem();
            barButtonItem15 = new BarButtonItem();
            ribbonPage1 = new RibbonPage();
            ribbonPageGroup1 = new RibbonPageGroup();
            ribbonPageGroup5 = new RibbonPageGroup();
            funktionergrp = new RibbonPageGroup();
            ribbonPageGroup4 = new RibbonPageGroup();
            ribbonPageGroup3 = new RibbonPageGroup();
            ribbonPageGroup2 = new RibbonPageGroup();
            repositoryItemDateEdit1 = new RepositoryItemDateEdit();
            repositoryItemDateEdit2 = new RepositoryItemDateEdit();
            repositoryItemTextEdit2 = new RepositoryItemTextEdit();
            repositoryItemComboBox1 = new RepositoryItemComboBox();
            repositoryItemLookUpEdit1 = new RepositoryItemLookUpEdit();
            repositoryItemCheckEdit1 = new RepositoryItemCheckEdit();
            repositoryItemButtonEdit1 = new RepositoryItemButtonEdit();
            ribbonStatusBar = new RibbonStatusBar();
            view3 = new BandedGridView();
            gridBand3 = new GridBand();
            saveFileDialog = new SaveFileDialog();
            openFileDialog = new OpenFileDialog();
            infotimer = new System.Windows.Forms.Timer(components);
            layoutloadtimer = new System.Windows.Forms.Timer(components);
            progresspanel = new PanelControl();
            tableLayoutPanel1 = new TableLayoutPanel();
            progressPanel1 = new DevExpress.XtraWaitForm.ProgressPanel();
            ((ISupportInitialize)view2).BeginInit();
            ((ISupportInitialize)datagridctrl1).BeginInit();
            ((ISupportInitialize)view1).BeginInit();
            ((ISupportInitialize)ribbon).BeginInit();
            ((ISupportInitialize)repositoryItemTextEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).BeginInit();
            ((ISupportInitialize)selskabercb).BeginInit();
            ((ISupportInitialize)ejendomcb).BeginInit();
            ((ISupportInitialize)opkrtypecb).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit1.CalendarTimeProperties).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit2).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit2.CalendarTimeProperties).BeginInit();
            ((ISupportInitialize)repositoryItemTextEdit2).BeginInit();
            ((ISupportInitialize)repositoryItemComboBox1).BeginInit();
            ((ISupportInitialize)repositoryItemLookUpEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemButtonEdit1).BeginInit();
            ((ISupportInitialize)view3).BeginInit();
            ((ISupportInitialize)progresspanel).BeginInit();
            progresspanel.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // view2
            // 
            view2.Bands.AddRange(new GridBand[] { gridBand2 });
            view2.ChildGridLevelName = "Level2";
            view2.GridControl = datagridctrl1;
            view2.Name = "view2";
            view2.OptionsBehavior.Editable = false;
            view2.OptionsDetail.DetailMode = DetailMode.Embedded;
            view2.OptionsDetail.ShowEmbeddedDetailIndent = DefaultBoolean.True;
            view2.MasterRowEmpty += new MasterRowEmptyEventHandler(LjrView_MasterRowEmpty);
            // 
            // gridBand2
            // 
            gridBand2.Caption = "Lejemål";
            gridBand2.Name = "gridBand2";
            gridBand2.VisibleIndex = 0;
            // 
            // datagridctrl1
            // 
            datagridctrl1.Dock = DockStyle.Fill;
            datagridctrl1.Location = new Point(0, 122);
            datagridctrl1.MainView = view1;
            datagridctrl1.MenuManager = ribbon;
            datagridctrl1.Name = "datagridctrl1";
            datagridctrl1.Size = new Size(1485, 573);
            datagridctrl1.TabIndex = 5;
            datagridctrl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { view1, view3, view2 });
            datagridctrl1.ViewRegistered += new ViewOperationEventHandler(datagridctrl1_ViewRegistered);
            // 
            // view1
            // 
            view1.BorderStyle = BorderStyles.NoBorder;
            view1.ChildGridLevelName = "Level1";
            view1.GridControl = datagridctrl1;
            view1.Name = "view1";
            view1.OptionsBehavior.Editable = false;
            view1.OptionsDetail.DetailMode = DetailMode.Embedded;
            view1.OptionsDetail.ShowEmbeddedDetailIndent = DefaultBoolean.True;
            view1.MasterRowGetRelationDisplayCaption += new MasterRowGetRelationNameEventHandler(view1_MasterRowGetRelationDisplayCaption);
            view1.PopupMenuShowing += view1_PopupMenuShowing;
            // 
            // ribbon
            // 
            ribbon.ExpandCollapseItem.Id = 0;
            ribbon.Items.AddRange(new BarItem[] {
                ribbon.ExpandCollapseItem,
                ribbon.SearchEditItem,
                barButtonItem1,
                aaredt,
                barButtonItem2,
                barButtonItem3,
                maanededt,
                selskabCb,
                ejendomNrcb,
                opkrtypeNrcb,
                barButtonItem4,
                barButtonItem5,
                barButtonItem6,
                barButtonItem7,
                barButtonItem8,
                barButtonItem9,
                barButtonItem10,
                statuslbl,
                fjerngodkendbtn,
                barButtonItem11,
                barButtonItem12,
                barButtonItem13,
                barButtonItem14,
                barButtonItem15});
            ribbon.Location = new Point(0, 0);
            ribbon.MaxItemId = 36;
            ribbon.Name = "ribbon";
            ribbon.Pages.AddRange(new RibbonPage[] { ribbonPage1 });
            ribbon.RepositoryItems.AddRange(new RepositoryItem[] {
                repositoryItemDateEdit1,
                repositoryItemDateEdit2,
                repositoryItemTextEdit1,
                repositoryItemTextEdit2,
                repositoryItemComboBox1,
                repositoryItemImageComboBox1,
                selskabercb,
                ejendomcb,
                opkrtypecb,
                repositoryItemLookUpEdit1,
                repositoryItemCheckEdit1,
                repositoryItemButtonEdit1});
            ribbon.ShowApplicationButton = DefaultBoolean.False;
            ribbon.ShowDisplayOptionsMenuButton = DefaultBoolean.False;
            ribbon.ShowExpandCollapseButton = DefaultBoolean.False;
            ribbon.ShowPageHeadersMode = ShowPageHeadersMode.Hide;
            ribbon.ShowToolbarCustomizeItem = false;
            ribbon.Size = new Size(1485, 122);
            ribbon.StatusBar = ribbonStatusBar;
            ribbon.Toolbar.ShowCustomizeItem = false;
            // 
            // barButtonItem1
            // 
            barButtonItem1.Caption = "Hent";
            barButtonItem1.Id = 3;
            barButtonItem1.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem1.ImageOptions.SvgImage");
            barButtonItem1.Name = "barButtonItem1";
            barButtonItem1.ItemClick += new ItemClickEventHandler(barButtonItem1_ItemClick);
            // 
            // aaredt
            // 
            aaredt.Caption = "År       ";
            aaredt.Edit = repositoryItemTextEdit1;
            aaredt.EditWidth = 100;
            aaredt.Id = 4;
            aaredt.Name = "aaredt";
            // 
            // repositoryItemTextEdit1
            // 
            repositoryItemTextEdit1.AutoHeight = false;
            repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // barButtonItem2
            // 
            barButtonItem2.Caption = "Gem";
            barButtonItem2.Id = 7;
            barButtonItem2.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem2.ImageOptions.SvgImage");
            barButtonItem2.Name = "barButtonItem2";
            barButtonItem2.ItemClick += new ItemClickEventHandler(barButtonItem2_ItemClick);
            // 
            // barButtonItem3
            // 
            barButtonItem3.Caption = "Hent";
            barButtonItem3.Id = 8;
            barButtonItem3.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem3.ImageOptions.SvgImage");
            barButtonItem3.Name = "barButtonItem3";
            barButtonItem3.ItemClick += new ItemClickEventHandler(barButtonItem3_ItemClick);
            // 
            // maanededt
            // 
            maanededt.Caption = "Måned";
            maanededt.Edit = repositoryItemImageComboBox1;
            maanededt.EditWidth = 100;
            maanededt.Id = 9;
            maanededt.Name = "maanededt";
            // 
            // repositoryItemImageComboBox1
            // 
            repositoryItemImageComboBox1.AutoHeight = false;
            repositoryItemImageComboBox1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemImageComboBox1.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem("Alle", null, -1),
                new ImageComboBoxItem("Januar", 1, -1),
                new ImageComboBoxItem("Februar", 2, -1),
                new ImageComboBoxItem("Marts", 3, -1),
                new ImageComboBoxItem("April", 4, -1),
                new ImageComboBoxItem("Maj", 5, -1),
                new ImageComboBoxItem("Juni", 6, -1),
                new ImageComboBoxItem("Juli", 7, -1),
                new ImageComboBoxItem("August", 8, -1),
                new ImageComboBoxItem("September", 9, -1),
                new ImageComboBoxItem("Oktober", 10, -1),
                new ImageComboBoxItem("November", 11, -1),
                new ImageComboBoxItem("December", 12, -1)});
            repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
            // 
            // selskabCb
            // 
            selskabCb.Caption = "Selskab    ";
            selskabCb.Edit = selskabercb;
            selskabCb.EditWidth = 250;
            selskabCb.Id = 10;
            selskabCb.Name = "selskabCb";
            // 
            // selskabercb
            // 
            selskabercb.AutoHeight = false;
            selskabercb.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            selskabercb.Name = "selskabercb";
            selskabercb.SelectedIndexChanged += new EventHandler(selskabercb_SelectedIndexChanged);
            // 
            // ejendomNrcb
            // 
            ejendomNrcb.Caption = "Ejendom  ";
            ejendomNrcb.Edit = ejendomcb;
            ejendomNrcb.EditWidth = 250;
            ejendomNrcb.Id = 11;
            ejendomNrcb.Name = "ejendomNrcb";
            // 
            // ejendomcb
            // 
            ejendomcb.AutoHeight = false;
            ejendomcb.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            ejendomcb.Name = "ejendomcb";
            // 
            // opkrtypeNrcb
            // 
            opkrtypeNrcb.Caption = "Opkrævningstype";
            opkrtypeNrcb.Edit = opkrtypecb;
            opkrtypeNrcb.EditWidth = 250;
            opkrtypeNrcb.Id = 12;
            opkrtypeNrcb.Name = "opkrtypeNrcb";
            // 
            // opkrtypecb
            // 
            opkrtypecb.AutoHeight = false;
            opkrtypecb.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            opkrtypecb.Name = "opkrtypecb";
            // 
            // barButtonItem4
            // 
            barButtonItem4.Caption = "Excel";
            barButtonItem4.Id = 13;
            barButtonItem4.ImageOptions.Image = (Image)resources.GetObject("barButtonItem4.ImageOptions.Image");
            barButtonItem4.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem4.ImageOptions.LargeImage");
            barButtonItem4.Name = "barButtonItem4";
            barButtonItem4.ItemClick += new ItemClickEventHandler(barButtonItem4_ItemClick);
            // 
            // barButtonItem5
            // 
            barButtonItem5.Caption = "Pdf";
            barButtonItem5.Id = 14;
            barButtonItem5.ImageOptions.Image = (Image)resources.GetObject("barButtonItem5.ImageOptions.Image");
            barButtonItem5.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem5.ImageOptions.LargeImage");
            barButtonItem5.Name = "barButtonItem5";
            barButtonItem5.ItemClick += new ItemClickEventHandler(barButtonItem5_ItemClick);
            // 
            // barButtonItem6
            // 
            barButtonItem6.Caption = "Rtf";
            barButtonItem6.Id = 15;
            barButtonItem6.ImageOptions.Image = (Image)resources.GetObject("barButtonItem6.ImageOptions.Image");
            barButtonItem6.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem6.ImageOptions.LargeImage");
            barButtonItem6.Name = "barButtonItem6";
            barButtonItem6.ItemClick += new ItemClickEventHandler(barButtonItem6_ItemClick);
            // 
            // barButtonItem7
            // 
            barButtonItem7.Caption = "Vis udskrift";
            barButtonItem7.Id = 16;
            barButtonItem7.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem7.ImageOptions.SvgImage");
            barButtonItem7.Name = "barButtonItem7";
            barButtonItem7.ItemClick += new ItemClickEventHandler(barButtonItem7_ItemClick);
            // 
            // barButtonItem8
            // 
            barButtonItem8.Caption = "Udskriv";
            barButtonItem8.Id = 17;
            barButtonItem8.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem8.ImageOptions.SvgImage");
            barButtonItem8.Name = "barButtonItem8";
            barButtonItem8.ItemClick += new ItemClickEventHandler(barButtonItem8_ItemClick);
            // 
            // barButtonItem9
            // 
            barButtonItem9.Caption = "Html";
            barButtonItem9.Id = 18;
            barButtonItem9.ImageOptions.Image = (Image)resources.GetObject("barButtonItem9.ImageOptions.Image");
            barButtonItem9.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem9.ImageOptions.LargeImage");
            barButtonItem9.Name = "barButtonItem9";
            barButtonItem9.ItemClick += new ItemClickEventHandler(barButtonItem9_ItemClick);
            // 
            // barButtonItem10
            // 
            barButtonItem10.Caption = "Word";
            barButtonItem10.Id = 19;
            barButtonItem10.ImageOptions.Image = (Image)resources.GetObject("barButtonItem10.ImageOptions.Image");
            barButtonItem10.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem10.ImageOptions.LargeImage");
            barButtonItem10.Name = "barButtonItem10";
            barButtonItem10.ItemClick += new ItemClickEventHandler(barButtonItem10_ItemClick);
            // 
            // statuslbl
            // 
            statuslbl.Id = 20;
            statuslbl.Name = "statuslbl";
            // 
            // barButtonItem12
            // 
            barButtonItem12.Caption = "Rediger";
            barButtonItem12.Id = 29;
            barButtonItem12.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem12.ImageOptions.SvgImage");
            barButtonItem12.Name = "barButtonItem12";
            barButtonItem12.ItemClick += new ItemClickEventHandler(barButtonItem12_ItemClick_1);
            // 
            // barButtonItem13
            // 
            barButtonItem13.Caption = "Fjern";
            barButtonItem13.Id = 30;
            barButtonItem13.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem13.ImageOptions.SvgImage");
            barButtonItem13.Name = "barButtonItem13";
            barButtonItem13.ItemClick += new ItemClickEventHandler(barButtonItem13_ItemClick);
            // 
            // ribbonPage1
            // 
            ribbonPage1.Groups.AddRange(new RibbonPageGroup[] { ribbonPageGroup1, ribbonPageGroup4, ribbonPageGroup3, ribbonPageGroup2 });
            ribbonPage1.Name = "ribbonPage1";
            ribbonPage1.Text = "Afgrænsning";
            // 
            // ribbonPageGroup1
            // 
            ribbonPageGroup1.ItemLinks.Add(opkrtypeNrcb);
            ribbonPageGroup1.ItemLinks.Add(selskabCb);
            ribbonPageGroup1.ItemLinks.Add(ejendomNrcb);
            ribbonPageGroup1.ItemLinks.Add(aaredt);
            ribbonPageGroup1.ItemLinks.Add(maanededt);
            ribbonPageGroup1.ItemLinks.Add(barButtonItem1);
            ribbonPageGroup1.Name = "ribbonPageGroup1";
            ribbonPageGroup1.Text = "Afgrænsning";
            // 
            // ribbonPageGroup4
            // 
            ribbonPageGroup4.ItemLinks.Add(barButtonItem12);
            ribbonPageGroup4.ItemLinks.Add(barButtonItem13);
            ribbonPageGroup4.Name = "ribbonPageGroup4";
            ribbonPageGroup4.Text = "Kommentar";
            // 
            // ribbonPageGroup3
            // 
            ribbonPageGroup3.ItemLinks.Add(barButtonItem4);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem5);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem10);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem6);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem9);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem7, true);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem8);
            ribbonPageGroup3.Name = "ribbonPageGroup3";
            ribbonPageGroup3.Text = "Export";
            // 
            // ribbonPageGroup2
            // 
            ribbonPageGroup2.ItemLinks.Add(barButtonItem2);
            ribbonPageGroup2.ItemLinks.Add(barButtonItem3);
            ribbonPageGroup2.Name = "ribbonPageGroup2";
            ribbonPageGroup2.Text = "Layout";
            ribbonPageGroup2.Visible = false;
            // 
            // repositoryItemDateEdit1
            // 
            repositoryItemDateEdit1.AutoHeight = false;
            repositoryItemDateEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit1.CalendarTimeProperties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit1.Name = "repositoryItemDateEdit1";
            // 
            // repositoryItemDateEdit2
            // 
            repositoryItemDateEdit2.AutoHeight = false;
            repositoryItemDateEdit2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit2.CalendarTimeProperties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit2.Name = "repositoryItemDateEdit2";
            // 
            // repositoryItemTextEdit2
            // 
            repositoryItemTextEdit2.AutoHeight = false;
            repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            // 
            // repositoryItemComboBox1
            // 
            repositoryItemComboBox1.AutoHeight = false;
            repositoryItemComboBox1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemComboBox1.Items.AddRange(new object[] {
                "Januar",
                "Februar",
                "Marts",
                "April",
                "Maj",
                "Juni",
                "Juli",
                "August",
                "September",
                "Oktober",
                "November",
                "December"});
            repositoryItemComboBox1.Name = "repositoryItemComboBox1";
            // 
            // repositoryItemLookUpEdit1
            // 
            repositoryItemLookUpEdit1.AutoHeight = false;
            repositoryItemLookUpEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
            // 
            // repositoryItemCheckEdit1
            // 
            repositoryItemCheckEdit1.AutoHeight = false;
            repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // repositoryItemButtonEdit1
            // 
            repositoryItemButtonEdit1.AutoHeight = false;
            repositoryItemButtonEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton() });
            repositoryItemButtonEdit1.Name = "repositoryItemButtonEdit1";
            // 
            // ribbonStatusBar
            // 
            ribbonStatusBar.ItemLinks.Add(statuslbl);
            ribbonStatusBar.Location = new Point(0, 695);
            ribbonStatusBar.Name = "ribbonStatusBar";
            ribbonStatusBar.Ribbon = ribbon;
            ribbonStatusBar.Size = new Size(1485, 31);
            // 
            // view3
            // 
            view3.Bands.AddRange(new GridBand[] { gridBand3 });
            view3.ChildGridLevelName = "Level2";
            view3.GridControl = datagridctrl1;
            view3.Name = "view3";
            view3.OptionsBehavior.Editable = false;
            // 
            // gridBand3
            // 
            gridBand3.Caption = "Lejer";
            gridBand3.Name = "gridBand3";
            gridBand3.VisibleIndex = 0;
            // 
            // saveFileDialog
            // 
            saveFileDialog.DefaultExt = "lay";
            saveFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Title = "Gem layout";
            // 
            // openFileDialog
            // 
            openFileDialog.DefaultExt = "lay";
            openFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            openFileDialog.Title = "Indlæs Layoutfil";
            // 
            // infotimer
            // 
            infotimer.Interval = 5000;
            infotimer.Tick += new EventHandler(infotimer_Tick);
            // 
            // layoutloadtimer
            // 
            layoutloadtimer.Interval = 400;
            layoutloadtimer.Tick += new EventHandler(layoutloadtimer_Tick);
            // 
            // progresspanel
            // 
            progresspanel.Controls.Add(tableLayoutPanel1);
            progresspanel.Location = new Point(630, 328);
            progresspanel.Name = "progresspanel";
            progresspanel.Size = new Size(225, 70);
            progresspanel.TabIndex = 12;
            progresspanel.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.BackColor = Color.Transparent;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(progressPanel1, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(2, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 14, 0, 14);
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(221, 66);
            tableLayoutPanel1.TabIndex = 2;
            // 
            // progressPanel1
            // 
            progressPanel1.Appearance.BackColor = Color.Transparent;
            progressPanel1.Appearance.Options.UseBackColor = true;
            progressPanel1.AppearanceCaption.Font = new Font("Microsoft Sans Serif", 12F);
            progressPanel1.AppearanceCaption.Options.UseFont = true;
            progressPanel1.AppearanceDescription.Font = new Font("Microsoft Sans Serif", 8.25F);
            progressPanel1.AppearanceDescription.Options.UseFont = true;
            progressPanel1.BarAnimationElementThickness = 2;
            progressPanel1.Dock = DockStyle.Fill;
            progressPanel1.ImageHorzOffset = 20;
            progressPanel1.Location = new Point(0, 17);
            progressPanel1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            progressPanel1.Name = "progressPanel1";
            progressPanel1.Size = new Size(221, 32);
            progressPanel1.TabIndex = 0;
            progressPanel1.Text = "progressPanel1";
            // 
            // AfstemningsListeFormUdvidet
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1485, 726);
            Controls.Add(progresspanel);
            Controls.Add(datagridctrl1);
            Controls.Add(ribbonStatusBar);
            Controls.Add(ribbon);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AfstemningsListeFormUdvidet";
            Ribbon = ribbon;
            StatusBar = ribbonStatusBar;
            Text = "Kommentarer på Opkrævningstype";
            Resize += new EventHandler(AfstemningsListeForm_Resize);
            ((ISupportInitialize)view2).EndInit();
            ((ISupportInitialize)datagridctrl1).EndInit();
            ((ISupportInitialize)view1).EndInit();
            ((ISupportInitialize)ribbon).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit1).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).EndInit();
            ((ISupportInitialize)selskabercb).EndInit();
            ((ISupportInitialize)ejendomcb).EndInit();
            ((ISupportInitialize)opkrtypecb).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit2).EndInit();
            ((ISupportInitialize)repositoryItemComboBox1).EndInit();
            ((ISupportInitialize)repositoryItemLookUpEdit1).EndInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).EndInit();
            ((ISupportInitialize)repositoryItemButtonEdit1).EndInit();
            ((ISupportInitialize)view3).EndInit();
            ((ISupportInitialize)progresspanel).EndInit();
            progresspanel.ResumeLayout(false);
            progresspanel.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components = null;
        private RibbonControl ribbon;
        private RibbonPage ribbonPage1;
        private RibbonPageGroup ribbonPageGroup1;
        private RibbonStatusBar ribbonStatusBar;
        private BarButtonItem barButtonItem1;
        /// <summary>
        /// Year filter bar item. Its text edit value goes unconverted to the SQL builder.
        /// </summary>
        private BarEditItem aaredt;
        private RepositoryItemTextEdit repositoryItemTextEdit1;
        private RepositoryItemComboBox repositoryItemComboBox1;
        private BarButtonItem barButtonItem2;
        private BarButtonItem barButtonItem3;
        private RibbonPageGroup ribbonPageGroup2;
        private RepositoryItemDateEdit repositoryItemDateEdit1;
        private RepositoryItemDateEdit repositoryItemDateEdit2;
        private RepositoryItemTextEdit repositoryItemTextEdit2;
        private BarEditItem maanededt;
        private RepositoryItemImageComboBox repositoryItemImageComboBox1;
        /// <summary>
        /// The BarEditItem holds the selected value that HentData reads; selskabercb is the
        /// repository combo that lists the items.
        /// </summary>
        private BarEditItem selskabCb;
        private RepositoryItemImageComboBox selskabercb;
        private BarEditItem ejendomNrcb;
        private RepositoryItemImageComboBox ejendomcb;
        private BarEditItem opkrtypeNrcb;
        private RepositoryItemImageComboBox opkrtypecb;
        private RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private BarButtonItem barButtonItem4;
        private BarButtonItem barButtonItem5;
        private BarButtonItem barButtonItem6;
        private BarButtonItem barButtonItem7;
        private BarButtonItem barButtonItem8;
        private RibbonPageGroup ribbonPageGroup3;
        private BarButtonItem barButtonItem9;
        private BarButtonItem barButtonItem10;
        private BarStaticItem statuslbl;
        /// <summary>
        /// Clears the status label once, 5000 ms after SetStatus is called with autotimeout.
        /// </summary>
        private System.Windows.Forms.Timer infotimer;
        private BarButtonItem fjerngodkendbtn;
        private RibbonPageGroup funktionergrp;
        private System.Windows.Forms.Timer layoutloadtimer;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private GridControl datagridctrl1;
        private BandedGridView view2;
        private GridBand gridBand2;
        private BandedGridView view3;
        private GridBand gridBand3;
        /// <summary>
        /// Master view whose columns LavKolonner rebuilds on every fetch, and whose layout the Gem
        /// and Hent buttons save and restore.
        /// </summary>
        private GridView view1;
        private BarButtonItem barButtonItem11;
        private BarButtonItem barButtonItem12;
        private BarButtonItem barButtonItem13;
        private RibbonPageGroup ribbonPageGroup4;
        /// <summary>
        /// Wait panel that the fetch shows and hides, and that SetProgressPosition keeps centered
        /// on resize.
        /// </summary>
        private PanelControl progresspanel;
        private TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraWaitForm.ProgressPanel progressPanel1;
        private RibbonPageGroup ribbonPageGroup5;
        private BarButtonItem barButtonItem14;
        private BarButtonItem barButtonItem15;
        private RepositoryItemButtonEdit repositoryItemButtonEdit1;
    }
}
