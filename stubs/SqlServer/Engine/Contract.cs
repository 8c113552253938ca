// Stand-in for the host application's SQL Server (see README): the boundary between the TDS listener
// (Tds/) and the in-memory T-SQL engine (Engine/).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server types a column, variable or parameter can have.</summary>
    public enum SqlKind
    {
        Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, SmallMoney, Float, Real,
        DateTime, SmallDateTime, Date, DateTime2, Time,
        Char, VarChar, NChar, NVarChar, Text, NText, Xml,
        Binary, VarBinary, Image, UniqueIdentifier
    }

    /// <summary>A type with its facets. Length counts characters for char types and bytes for binary
    /// types; -1 means (max).</summary>
    public sealed class SqlTypeInfo
    {
        public SqlKind Kind;
        public int Length;
        public byte Precision;
        public byte Scale;
    }

    public sealed class SqlColumnInfo
    {
        public string Name;
        public SqlTypeInfo Type;
        public bool Nullable = true;
        public bool Identity;
    }

    /// <summary>A parameter of an RPC call (sp_executesql or a procedure called by name). Values travel
    /// as CLR values: null for NULL, bool, byte, short, int, long, decimal, double, float, DateTime,
    /// TimeSpan, string, byte[], Guid.</summary>
    public sealed class SqlParam
    {
        public string Name;          // with its leading @
        public SqlTypeInfo Type;     // from the TDS TYPE_INFO
        public object Value;
        public bool IsOutput;        // the engine writes the final value back here
        public bool IsDefault;       // sent as "use the default": SqlClient does so for a null Value
    }

    public sealed class SqlErrorInfo
    {
        public int Number;
        public byte State = 1;
        public byte Class = 16;      // severity
        public string Message;
        public string Procedure = "";
        public int Line = 1;
    }

    /// <summary>The kind of statement a DONE token reports; SqlClient leaves SELECT counts out of
    /// RecordsAffected.</summary>
    public enum StatementKind { Select, Insert, Update, Delete, Other }

    /// <summary>Receives what a batch produces, in order; the TDS side turns each call into tokens.</summary>
    public interface IResultSink
    {
        void ResultSet(IList<SqlColumnInfo> columns, IEnumerable<object[]> rows);
        void Done(StatementKind kind, long? rowCount, bool inProc);
        void Error(SqlErrorInfo error);
        void Info(string message);
    }

    /// <summary>One server: its databases, logins and routines. Thread-safe: every call below takes
    /// the server's lock.</summary>
    public interface ISqlEngine
    {
        /// <summary>Checks a SQL login and opens a session on a database (error 18456 or 4060 when
        /// refused).</summary>
        ISqlSession Login(string user, string password, string database, out SqlErrorInfo error);
    }

    public interface ISqlSession : IDisposable
    {
        string Database { get; }
        /// <summary>Runs a batch (SQLBatch), or the statement of sp_executesql with its parameters; output
        /// parameters get their final values.</summary>
        void Execute(string sql, IList<SqlParam> parameters, IResultSink sink);
        /// <summary>Runs a stored procedure called by name over RPC; returns its return status.</summary>
        int ExecuteProcedure(string name, IList<SqlParam> parameters, IResultSink sink);
        /// <summary>sp_reset_connection: drops session state (variables, open transaction, temp objects).</summary>
        void Reset();
        /// <summary>Transaction manager requests and @@TRANCOUNT; the TDS side sends ENVCHANGE when
        /// InTransaction changes.</summary>
        void BeginTransaction();
        void Commit();
        void Rollback();
        bool InTransaction { get; }
    }
}
