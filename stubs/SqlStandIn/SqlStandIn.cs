// Stands in for System.Data.SqlClient (SQL Server): an ADO.NET provider that hands each command on to Npgsql
// (PostgreSQL), translating only what the project's T-SQL uses and PostgreSQL lacks: select top N, DATEADD(DAY,n,x),
// stored procedure calls (named parameters, a ReturnValue parameter) and parameters typed by PostgreSQL from the SQL.
// compat.sql beside it gives PostgreSQL isnull, getdate, charindex, string + and power on integers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlStandIn
{
    public sealed class SqlStandInFactory : DbProviderFactory
    {
        public static readonly SqlStandInFactory Instance = new SqlStandInFactory();
        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new NpgsqlConnectionStringBuilder(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter { }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel level) { return Inner.BeginTransaction(level); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly NpgsqlParameterCollection parameters = new NpgsqlCommand().Parameters;
        NpgsqlCommand running;
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbParameter CreateDbParameter() { return new NpgsqlParameter(); }
        public override void Cancel() { if (running != null) running.Cancel(); }
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            NpgsqlParameter ret;
            var c = Build(out ret);
            if (ret == null) return c.ExecuteNonQuery();
            ret.Value = c.ExecuteScalar() ?? DBNull.Value;
            return -1;
        }

        public override object ExecuteScalar()
        {
            NpgsqlParameter ret;
            var c = Build(out ret);
            object v = c.ExecuteScalar();
            if (ret != null) ret.Value = v ?? DBNull.Value;
            return v;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            NpgsqlParameter ret;
            return Build(out ret).ExecuteReader(behavior);
        }

        /// <summary>The Npgsql command for this one: text translated, a procedure called by name, every value sent untyped.</summary>
        NpgsqlCommand Build(out NpgsqlParameter ret)
        {
            ret = null;
            var c = new NpgsqlCommand { Connection = ((StandInConnection)Connection).Inner, Transaction = (NpgsqlTransaction)Transaction, CommandTimeout = CommandTimeout };
            var args = new List<string>();
            foreach (NpgsqlParameter p in parameters)
            {
                if (p.Direction == ParameterDirection.ReturnValue) { ret = p; continue; }
                string name = p.ParameterName.TrimStart('@', ':').ToLowerInvariant();
                args.Add("\"" + name + "\" => @" + name);
                c.Parameters.Add(Untyped(name, p.Value));
            }
            c.CommandText = CommandType == CommandType.StoredProcedure
                ? (ret == null ? "select * from " : "select ") + CommandText + "(" + string.Join(", ", args) + ")"
                : Translate(CommandText);
            return running = c;
        }

        /// <summary>A value as text of unknown type, so that PostgreSQL types it from the SQL as SQL Server converts it (a bool as 1/0).</summary>
        static NpgsqlParameter Untyped(string name, object v)
        {
            if (v is byte[]) return new NpgsqlParameter(name, v);
            var p = new NpgsqlParameter(name, NpgsqlDbType.Unknown);
            p.Value = v == null || v is DBNull ? DBNull.Value
                : v is bool ? ((bool)v ? "1" : "0")
                : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture)
                : (object)Convert.ToString(v, CultureInfo.InvariantCulture);
            return p;
        }

        static readonly Regex DateAdd = new Regex(@"\bDATEADD\s*\(\s*DAY\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);

        /// <summary>DATEADD(DAY,n,x) to x + n days; select top N ... to select ... limit N at the end of that select.</summary>
        public static string Translate(string sql)
        {
            sql = DateAdd.Replace(sql, "(cast($2 as timestamp) + ($1) * interval '1 day')");
            for (Match m; (m = Top.Match(sql)).Success; )
            {
                int i = m.Index + m.Length, depth = 0;
                for (; i < sql.Length; i++)
                {
                    char ch = sql[i];
                    if (ch == '\'') i = sql.IndexOf('\'', i + 1) < 0 ? sql.Length - 1 : sql.IndexOf('\'', i + 1);
                    else if (ch == '(') depth++;
                    else if ((ch == ')' && depth-- == 0) || (ch == ';' && depth == 0)) break;
                }
                sql = sql.Substring(0, m.Index) + "select " + sql.Substring(m.Index + m.Length, i - m.Index - m.Length).TrimEnd()
                    + " limit " + m.Groups[1].Value + sql.Substring(i);
            }
            return sql;
        }
    }
}
