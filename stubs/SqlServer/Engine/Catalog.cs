// Part of the SQL Server stand-in (see README): databases, tables, routines and alias types held in
// memory, and the catalog views the code reads (sysobjects, sys.objects, sys.syscomments,
// INFORMATION_SCHEMA.*), built from them on each read.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed class Column
    {
        public string Name;
        public SqlTypeInfo Type;
        public bool Nullable = true;
        public bool Identity;
        public long Seed = 1, Increment = 1;
        public ScalarExpression Default;
        public string DefaultText;
        /// <summary>The alias type the column was declared with, if any.</summary>
        public string Domain;

        public Column Clone() => (Column)MemberwiseClone();
    }

    /// <summary>A PRIMARY KEY or UNIQUE constraint, or a unique index.</summary>
    public sealed class UniqueKey
    {
        public string Name;
        public bool Primary;
        public bool IsIndex;
        public int[] Columns;
    }

    public sealed class Table
    {
        public string Name, Schema = "dbo";
        public int ObjectId;
        public DateTime Created = DateTime.Now, Modified = DateTime.Now;
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
        public List<UniqueKey> Keys = new List<UniqueKey>();
        public List<string> Indexes = new List<string>();
        public long? LastIdentity;
        public bool IsVariable;

        public int ColumnIndex(string name) => Columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        public int IdentityIndex => Columns.FindIndex(c => c.Identity);

        public long NextIdentity()
        {
            var c = Columns[IdentityIndex];
            LastIdentity = LastIdentity == null ? c.Seed : LastIdentity + c.Increment;
            return LastIdentity.Value;
        }

        /// <summary>A copy of the definition and row list (rows are shared: they are never changed in place).</summary>
        public Table Snapshot()
        {
            var t = (Table)MemberwiseClone();
            t.Columns = Columns.Select(c => c.Clone()).ToList();
            t.Rows = new List<object[]>(Rows);
            t.Keys = new List<UniqueKey>(Keys);
            t.Indexes = new List<string>(Indexes);
            return t;
        }

        public void Restore(Table s)
        {
            Columns = s.Columns; Rows = s.Rows; Keys = s.Keys; Indexes = s.Indexes; Name = s.Name;
        }
    }

    public enum RoutineKind { Procedure, ScalarFunction, InlineTableFunction, TableFunction }

    public sealed class RoutineParam
    {
        public string Name;
        public SqlTypeInfo Type;
        public ScalarExpression Default;
        public bool HasDefault, Output;
    }

    public sealed class Routine
    {
        public string Name, Schema = "dbo";
        public int ObjectId;
        public RoutineKind Kind;
        public string Text;
        public DateTime Created = DateTime.Now, Modified = DateTime.Now;
        public List<RoutineParam> Params = new List<RoutineParam>();
        public SqlTypeInfo Returns;
        /// <summary>Multi-statement table functions: the returned table variable and its columns.</summary>
        public string ReturnVariable;
        public TableDefinition ReturnTable;
        /// <summary>The body: a StatementList, or the SELECT of an inline function.</summary>
        public TSqlFragment Body;
        public Database Database;
        /// <summary>The compiled body and the schema version it was compiled under.</summary>
        internal object Compiled;
        internal int CompiledVersion = -1;

        public string TypeCode => Kind switch
        {
            RoutineKind.Procedure => "P", RoutineKind.ScalarFunction => "FN",
            RoutineKind.InlineTableFunction => "IF", _ => "TF"
        };
    }

    public sealed class AliasType
    {
        public string Name;
        public SqlTypeInfo Type;
        public bool Nullable = true;
        public int Id;
    }

    public sealed class Database
    {
        public readonly string Name;
        public readonly SqlEngine Engine;
        public readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Routine> Routines = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, AliasType> Types = new Dictionary<string, AliasType>(StringComparer.OrdinalIgnoreCase);
        int _nextId = 1;

        public Database(string name, SqlEngine engine) { Name = name; Engine = engine; }

        public int NewObjectId() => 245575913 + 16000057 * _nextId++ % 1700000000;

        public bool ObjectExists(string name) => Tables.ContainsKey(name) || Routines.ContainsKey(name);

        /// <summary>The SQL Server type a name stands for: a system type or an alias type of this database.</summary>
        public AliasType FindType(string name) => Types.TryGetValue(name, out var t) ? t : null;

        // ---- catalog views ----

        static Column C(string name, SqlTypeInfo t, bool nullable = true) => new Column { Name = name, Type = t, Nullable = nullable };

        IEnumerable<(string name, int id, string type, DateTime created, DateTime modified)> Objects()
        {
            foreach (var t in Tables.Values) yield return (t.Name, t.ObjectId, "U", t.Created, t.Modified);
            foreach (var r in Routines.Values) yield return (r.Name, r.ObjectId, r.TypeCode, r.Created, r.Modified);
        }

        static string TypeDesc(string t) => t switch
        {
            "U" => "USER_TABLE", "P" => "SQL_STORED_PROCEDURE", "FN" => "SQL_SCALAR_FUNCTION",
            "IF" => "SQL_INLINE_TABLE_VALUED_FUNCTION", _ => "SQL_TABLE_VALUED_FUNCTION"
        };

        /// <summary>A catalog view, filled from the current catalog.</summary>
        public Table CatalogView(string schema, string name)
        {
            var full = (string.IsNullOrEmpty(schema) || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? "sys" : schema.ToLowerInvariant()) + "." + name.ToLowerInvariant();
            var v = new Table { Name = name, Schema = schema ?? "sys" };
            var ch2 = Ty.Char(2);
            switch (full)
            {
                case "sys.sysobjects":
                    v.Columns.AddRange(new[] { C("name", Ty.SysName, false), C("id", Ty.Int, false), C("xtype", ch2, false), C("uid", Ty.SmallInt),
                        C("info", Ty.SmallInt), C("status", Ty.Int), C("parent_obj", Ty.Int, false), C("crdate", Ty.DateTime, false),
                        C("type", ch2), C("userstat", Ty.Int), C("sysstat", Ty.SmallInt), C("category", Ty.Int), C("refdate", Ty.DateTime, false) });
                    foreach (var o in Objects())
                    {
                        var tc = o.type.PadRight(2);
                        v.Rows.Add(new object[] { o.name, o.id, tc, (short)1, (short)0, 0, 0, o.created, tc, o.type == "U" ? 1 : 0, (short)0, 0, o.created });
                    }
                    break;
                // Only tables and routines are listed here, unlike SQL Server, whose sys.objects
                // also has a row for each constraint, such as a primary key, unique or default
                // constraint.
                case "sys.objects":
                case "sys.tables":
                case "sys.procedures":
                    v.Columns.AddRange(new[] { C("name", Ty.SysName, false), C("object_id", Ty.Int, false), C("principal_id", Ty.Int), C("schema_id", Ty.Int, false),
                        C("parent_object_id", Ty.Int, false), C("type", ch2), C("type_desc", Ty.NVarChar(60)), C("create_date", Ty.DateTime, false),
                        C("modify_date", Ty.DateTime, false), C("is_ms_shipped", Ty.Bit, false), C("is_published", Ty.Bit, false), C("is_schema_published", Ty.Bit, false) });
                    foreach (var o in Objects())
                    {
                        if (full == "sys.tables" && o.type != "U" || full == "sys.procedures" && o.type != "P") continue;
                        v.Rows.Add(new object[] { o.name, o.id, null, 1, 0, o.type.PadRight(2), TypeDesc(o.type), o.created, o.modified, false, false, false });
                    }
                    break;
                case "sys.syscomments":
                    v.Columns.AddRange(new[] { C("id", Ty.Int, false), C("number", Ty.SmallInt), C("colid", Ty.SmallInt, false), C("status", Ty.SmallInt, false),
                        C("ctext", Ty.VarBinary(8000), false), C("texttype", Ty.SmallInt), C("language", Ty.SmallInt), C("encrypted", Ty.Bit, false),
                        C("compressed", Ty.Bit, false), C("text", Ty.NVarChar(4000)) });
                    foreach (var r in Routines.Values)
                        for (int i = 0, col = 1; i < r.Text.Length || i == 0; i += 4000, col++)
                        {
                            var chunk = r.Text.Substring(i, Math.Min(4000, r.Text.Length - i));
                            v.Rows.Add(new object[] { r.ObjectId, (short)(r.Kind == RoutineKind.Procedure ? 1 : 0), (short)col, (short)0,
                                System.Text.Encoding.Unicode.GetBytes(chunk), (short)2, (short)0, false, false, chunk });
                            if (r.Text.Length == 0) break;
                        }
                    break;
                case "sys.sql_modules":
                    v.Columns.AddRange(new[] { C("object_id", Ty.Int, false), C("definition", Ty.NVarChar(-1)) });
                    foreach (var r in Routines.Values) v.Rows.Add(new object[] { r.ObjectId, r.Text });
                    break;
                case "sys.columns":
                    v.Columns.AddRange(new[] { C("object_id", Ty.Int, false), C("name", Ty.SysName), C("column_id", Ty.Int, false), C("system_type_id", Ty.TinyInt, false),
                        C("max_length", Ty.SmallInt, false), C("precision", Ty.TinyInt, false), C("scale", Ty.TinyInt, false), C("is_nullable", Ty.Bit), C("is_identity", Ty.Bit, false) });
                    foreach (var t in Tables.Values)
                        for (int i = 0; i < t.Columns.Count; i++)
                        {
                            var c = t.Columns[i];
                            // system_type_id is 0 for every column in this stub, unlike SQL
                            // Server, which gives the id of the column's system type (for example
                            // 56 for int).
                            v.Rows.Add(new object[] { t.ObjectId, c.Name, i + 1, (byte)0, (short)ByteLength(c.Type), (byte)c.Type.Precision, (byte)c.Type.Scale, c.Nullable, c.Identity });
                        }
                    break;
                case "sys.indexes":
                    v.Columns.AddRange(new[] { C("object_id", Ty.Int, false), C("name", Ty.SysName), C("index_id", Ty.Int, false), C("is_unique", Ty.Bit), C("is_primary_key", Ty.Bit) });
                    foreach (var t in Tables.Values)
                    {
                        // Numbering starts at 1 whatever the table's storage is, and no index_id 0
                        // row is written, unlike SQL Server, which gives a heap table a row with
                        // index_id 0 and a null name.
                        int id = 1;
                        foreach (var k in t.Keys.Where(k => !k.IsIndex)) v.Rows.Add(new object[] { t.ObjectId, k.Name, id++, true, k.Primary });
                        foreach (var ix in t.Indexes) v.Rows.Add(new object[] { t.ObjectId, ix, id++, t.Keys.Any(k => k.IsIndex && k.Name == ix), false });
                    }
                    break;
                case "sys.types":
                    v.Columns.AddRange(new[] { C("name", Ty.SysName, false), C("user_type_id", Ty.Int, false), C("is_user_defined", Ty.Bit, false) });
                    // Only the database's alias types are listed, unlike SQL Server, where
                    // sys.types also holds a row for each system type such as int or varchar.
                    foreach (var t in Types.Values) v.Rows.Add(new object[] { t.Name, t.Id, true });
                    break;
                case "sys.schemas":
                    v.Columns.AddRange(new[] { C("name", Ty.SysName, false), C("schema_id", Ty.Int, false), C("principal_id", Ty.Int) });
                    // Only dbo is listed, unlike SQL Server, which also has sys, guest,
                    // INFORMATION_SCHEMA and the fixed role schemas.
                    v.Rows.Add(new object[] { "dbo", 1, 1 });
                    break;
                case "sys.databases":
                case "sys.sysdatabases":
                    v.Columns.AddRange(new[] { C("name", Ty.SysName), C("database_id", Ty.Int, false) });
                    int n = 1;
                    // Ids are numbered from 1 in the order the engine's databases enumerate,
                    // unlike SQL Server, where master, tempdb, model and msdb hold ids 1 to 4 and
                    // others follow.
                    foreach (var d in Engine.Databases.Values) v.Rows.Add(new object[] { d.Name, n++ });
                    break;
                case "information_schema.tables":
                    v.Columns.AddRange(new[] { C("TABLE_CATALOG", Ty.SysName), C("TABLE_SCHEMA", Ty.SysName), C("TABLE_NAME", Ty.SysName, false), C("TABLE_TYPE", Ty.VarChar(10)) });
                    foreach (var t in Tables.Values) v.Rows.Add(new object[] { Name, t.Schema, t.Name, "BASE TABLE" });
                    break;
                case "information_schema.columns":
                    v.Columns.AddRange(new[] { C("TABLE_CATALOG", Ty.SysName), C("TABLE_SCHEMA", Ty.SysName), C("TABLE_NAME", Ty.SysName, false), C("COLUMN_NAME", Ty.SysName),
                        C("ORDINAL_POSITION", Ty.Int), C("COLUMN_DEFAULT", Ty.NVarChar(4000)), C("IS_NULLABLE", Ty.VarChar(3)), C("DATA_TYPE", Ty.NVarChar(128)),
                        C("CHARACTER_MAXIMUM_LENGTH", Ty.Int), C("CHARACTER_OCTET_LENGTH", Ty.Int), C("NUMERIC_PRECISION", Ty.TinyInt), C("NUMERIC_PRECISION_RADIX", Ty.SmallInt),
                        C("NUMERIC_SCALE", Ty.Int), C("DATETIME_PRECISION", Ty.SmallInt), C("COLLATION_NAME", Ty.SysName), C("DOMAIN_SCHEMA", Ty.SysName), C("DOMAIN_NAME", Ty.SysName) });
                    foreach (var t in Tables.Values)
                        for (int i = 0; i < t.Columns.Count; i++)
                        {
                            var c = t.Columns[i]; var ty = c.Type;
                            bool str = Ty.IsString(ty) || Ty.IsBinary(ty) || ty.Kind == SqlKind.Xml;
                            bool num = Ty.IsNumeric(ty);
                            var (p, s) = num ? Ty.PrecScale(ty) : (0, 0);
                            if (ty.Kind == SqlKind.Float) p = 53; else if (ty.Kind == SqlKind.Real) p = 24;
                            // COLLATION_NAME is the same fixed collation for every string column,
                            // unlike SQL Server, which reports each column's own collation;
                            // DATETIME_PRECISION is 7 for every date-like type but date, datetime
                            // and smalldatetime, where SQL Server gives the declared
                            // fractional-second precision.
                            v.Rows.Add(new object[] { Name, t.Schema, t.Name, c.Name, i + 1, c.DefaultText, c.Nullable ? "YES" : "NO",
                                ty.Kind == SqlKind.Decimal ? "decimal" : Ty.Name(ty), str ? (object)ty.Length : null,
                                str ? (object)(ty.Length == -1 ? -1 : Ty.IsUnicode(ty) ? ty.Length * 2 : ty.Length) : null,
                                num ? (object)(byte)p : null, num ? (object)(short)(ty.Kind is SqlKind.Float or SqlKind.Real ? 2 : 10) : null,
                                num && ty.Kind is not (SqlKind.Float or SqlKind.Real) ? (object)s : null,
                                Ty.IsDateLike(ty) ? (object)(short)(ty.Kind is SqlKind.Date ? 0 : ty.Kind == SqlKind.DateTime ? 3 : ty.Kind == SqlKind.SmallDateTime ? 0 : 7) : null,
                                Ty.IsString(ty) ? "Danish_Norwegian_CI_AS" : null, c.Domain != null ? "dbo" : null, c.Domain });
                        }
                    break;
                case "information_schema.routines":
                    v.Columns.AddRange(new[] { C("SPECIFIC_CATALOG", Ty.SysName), C("SPECIFIC_SCHEMA", Ty.SysName), C("SPECIFIC_NAME", Ty.SysName, false),
                        C("ROUTINE_CATALOG", Ty.SysName), C("ROUTINE_SCHEMA", Ty.SysName), C("ROUTINE_NAME", Ty.SysName, false), C("ROUTINE_TYPE", Ty.NVarChar(20)),
                        C("DATA_TYPE", Ty.SysName), C("ROUTINE_DEFINITION", Ty.NVarChar(4000)), C("CREATED", Ty.DateTime, false), C("LAST_ALTERED", Ty.DateTime, false) });
                    foreach (var r in Routines.Values)
                        v.Rows.Add(new object[] { Name, r.Schema, r.Name, Name, r.Schema, r.Name, r.Kind == RoutineKind.Procedure ? "PROCEDURE" : "FUNCTION",
                            r.Kind == RoutineKind.ScalarFunction ? Ty.Name(r.Returns) : r.Kind == RoutineKind.Procedure ? null : "TABLE",
                            r.Text.Length > 4000 ? r.Text.Substring(0, 4000) : r.Text, r.Created, r.Modified });
                    break;
                default:
                    return null;
            }
            return v;
        }

        static int ByteLength(SqlTypeInfo t) => t.Length == -1 ? -1 : t.Kind switch
        {
            SqlKind.NChar or SqlKind.NVarChar => t.Length * 2,
            SqlKind.Char or SqlKind.VarChar or SqlKind.Binary or SqlKind.VarBinary => t.Length,
            SqlKind.Int or SqlKind.Real or SqlKind.SmallMoney or SqlKind.SmallDateTime => 4, SqlKind.SmallInt => 2, SqlKind.TinyInt or SqlKind.Bit => 1,
            SqlKind.Date => 3, SqlKind.Decimal => t.Precision <= 9 ? 5 : t.Precision <= 19 ? 9 : t.Precision <= 28 ? 13 : 17,
            SqlKind.UniqueIdentifier => 16, _ => 8
        };
    }
}
