using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.ForretningsgangStatus
{
    /// <summary>
    /// The archive of one guide instance (a ForrStat row), loaded into its objects so that single
    /// properties can be read, changed, added and removed, and saved back to the same row.
    /// </summary>
    public class ForretningsgangStatus : BrData
    {
        private readonly BririZaDatabase _db;
        private readonly ForrStat _forrStat;
        private int _forrStatId;

        public ForretningsgangStatus(string server, string database, string user, string psw, bool integrated)
        {
            _db = new BririZaDatabase(server, database, user, psw, integrated);
            _forrStat = new ForrStat(server, database, user, psw, integrated);
        }

        public int ForrDefId { get; private set; }

        /// <summary>
        /// The id of the row the guide belongs to; for tenant guides the LejerID.
        /// </summary>
        public int RecordId { get; private set; }

        public void LoadById(int forrStatId)
        {
            _forrStatId = forrStatId;
            Clear();
            AddRange(DelphiStreamUtil.ReadArchive(new MemoryStream(_forrStat.LoadArchiveById(forrStatId))));

            using (var connection = new SqlConnection(_db.Connectionstring))
            using (var cmd = new SqlCommand("select ForrDefId, RecordId from ForrStat (NOLOCK) where ForrStatId = @ForrStatId", connection))
            {
                cmd.Parameters.AddWithValue("ForrStatId", forrStatId);
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read()) return;
                    ForrDefId = BririZaDatabase.GetValue<int>(reader[0]);
                    RecordId = BririZaDatabase.GetValue<int>(reader[1]);
                }
            }
        }

        /// <summary>
        /// Every object is written again from its property list before the archive is stored.
        /// </summary>
        public void Save()
        {
            foreach (var mappe in this)
                mappe.ObjektStream = mappe.CreateStreamData();
            _forrStat.UpdateGuide(_forrStatId, this);
        }

        /// <summary>
        /// Null when the object or the property is absent.
        /// </summary>
        public DataItem GetProperty(string mappeId, string propName)
        {
            return this.FirstOrDefault(m => m.Id == mappeId)?.ForrStatDataList
                .FirstOrDefault(d => string.Equals(d.PropName, propName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Converts the text to the type the property already has; false when it is absent.
        /// </summary>
        public bool ChangeValue(string mappeId, string field, string value)
        {
            var item = GetProperty(mappeId, field);
            if (item == null) return false;
            item.GetValueFromTypeUi(value);
            return true;
        }

        public bool ChangeValue(string mappeId, string field, string value, Brconsts type)
        {
            var item = GetProperty(mappeId, field);
            if (item == null) return false;
            item.GetValueFromTypeUi((byte)type, value);
            return true;
        }

        public void AddValue(string mappeId, DataItem item)
        {
            this.First(m => m.Id == mappeId).ForrStatDataList.Add(item);
        }

        public void RemoveValue(string mappeId, string field)
        {
            var item = GetProperty(mappeId, field);
            if (item != null) this.First(m => m.Id == mappeId).ForrStatDataList.Remove(item);
        }
    }
}
