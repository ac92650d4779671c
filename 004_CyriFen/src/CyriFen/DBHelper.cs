using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace CyriFen
{
    /// <summary>Database access through the provider named in Config (appSettings "Provider"); text without whitespace runs as a stored procedure.</summary>
    public class DBHelper
    {
        static DbProviderFactory Factory(Config cfg)
        {
            return DbProviderFactories.GetFactory(cfg.SecondarySetting);
        }

        static T Run<T>(string sql, IDbDataParameter[] p, Func<DbCommand, T> f)
        {
            Config cfg = Config.Instance;
            using (DbConnection con = Factory(cfg).CreateConnection())
            {
                con.ConnectionString = cfg.PrimarySetting;
                con.Open();
                using (DbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandType = sql.Any(char.IsWhiteSpace) ? CommandType.Text : CommandType.StoredProcedure;
                    if (p != null) foreach (IDbDataParameter x in p) cmd.Parameters.Add(x);
                    try { return f(cmd); }
                    finally { cmd.Parameters.Clear(); }
                }
            }
        }

        public static DataTable ExecuteReader(string sql, params IDbDataParameter[] p)
        {
            return Run(sql, p, cmd =>
            {
                DataTable dt = new DataTable();
                using (DbDataReader r = cmd.ExecuteReader())
                {
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string n = r.GetName(i);
                        while (dt.Columns.Contains(n)) n += "1";
                        dt.Columns.Add(n, r.GetFieldType(i));
                    }
                    object[] v = new object[r.FieldCount];
                    while (r.Read()) { r.GetValues(v); dt.Rows.Add(v); }
                }
                return dt;
            });
        }

        public static DataRow ExecuteReader(string sql, bool first, params IDbDataParameter[] p)
        {
            DataTable dt = ExecuteReader(sql, p);
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        public static string ExecuteScalar(string sql, params IDbDataParameter[] p)
        {
            object o = Run(sql, p, cmd => cmd.ExecuteScalar());
            return o == null || o is DBNull ? null : o.ToString();
        }

        public static int ExecuteNonQuery(string sql, params IDbDataParameter[] p)
        {
            return Run(sql, p, cmd => cmd.ExecuteNonQuery());
        }

        public static DbParameter CreateParameter(string name, object value)
        {
            DbParameter p = Factory(Config.Instance).CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            return p;
        }

        public static IDbDataParameter[] CreateParameters(Dictionary<string, object> info)
        {
            return info.Select(kv => (IDbDataParameter)CreateParameter(kv.Key, kv.Value)).ToArray();
        }
    }
}
