using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyriFen
{
    /// <summary>Generic table access behind WSHelp: abiao table, bzhu key column, ziduanStr columns; where and orderStr are SQL clauses as the caller sends them ("where ...", "order by ..."), checked by CheckSql.</summary>
    public class DALHelp
    {
        static readonly string[] ClauseWords = { "where", "and", "or", "not", "like", "in", "is", "null", "between", "order", "by", "asc", "desc" };

        /// <summary>Refuses (ArgumentException) SQL text a caller sends for the table abiao unless abiao is a table and the text names only it, its columns,
        /// @parameters, numbers, operators and the words of a where or order clause: no quotes, statement ends, comments, functions or other tables.</summary>
        public static void CheckSql(string abiao, params string[] parts)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DBHelper.ExecuteReader("select column_name from information_schema.columns where lower(table_name)=lower(@abiao) and table_schema not in ('pg_catalog','information_schema')",
                DBHelper.CreateParameter("abiao", abiao ?? "")).Rows) names.Add(r[0].ToString());
            if (names.Count > 0) names.UnionWith(ClauseWords.Concat(new[] { abiao }));
            foreach (string part in parts)
                if (names.Count == 0 || Regex.IsMatch(part ?? "", @"[^\w\s@.,=<>!()*+%-]|--") || Regex.Matches(part ?? "", @"(?<![@\w])[^\W\d]\w*").Cast<Match>().Any(m => !names.Contains(m.Value)))
                    throw new ArgumentException("SQL text refused for " + abiao + ": " + part);
        }

        internal static List<Dictionary<string, object>> ToList(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] is DBNull ? null : r[c])).ToList();
        }

        public static Dictionary<string, object> SelectOne(string sql, params IDbDataParameter[] p)
        {
            return ToList(DBHelper.ExecuteReader(sql, p)).FirstOrDefault() ?? new Dictionary<string, object>();
        }

        public static int CreateOrder(string abiao, string orderName)
        {
            CheckSql(abiao, orderName);
            string max = DBHelper.ExecuteScalar("select max(" + orderName + ") from " + abiao);
            return max == null ? 1 : (int)Convert.ToDecimal(max) + 1;
        }

        public static bool Delete(string bzhu, object key, string abiao)
        {
            CheckSql(abiao, bzhu);
            return DBHelper.ExecuteNonQuery("delete from " + abiao + " where " + bzhu + "=@" + bzhu, DBHelper.CreateParameter("@" + bzhu, key)) > 0;
        }

        public static bool Insert(Dictionary<string, object> info, string abiao)
        {
            CheckSql(abiao, string.Join(",", info.Keys));
            string sql = "insert into " + abiao + " (" + string.Join(",", info.Keys) + ") values (" + string.Join(",", info.Keys.Select(k => "@" + k)) + ")";
            return DBHelper.ExecuteNonQuery(sql, DBHelper.CreateParameters(info)) > 0;
        }

        public static bool Update(Dictionary<string, object> info, string abiao, string bzhu)
        {
            CheckSql(abiao, string.Join(",", info.Keys), bzhu);
            string sql = "update " + abiao + " set " + string.Join(",", info.Keys.Where(k => k != bzhu).Select(k => k + "=@" + k)) + " where " + bzhu + "=@" + bzhu;
            return DBHelper.ExecuteNonQuery(sql, DBHelper.CreateParameters(info)) > 0;
        }

        public static Dictionary<string, object> SelectKey(string bzhu, object key, string abiao, string ziduanStr)
        {
            CheckSql(abiao, bzhu, ziduanStr);
            return SelectOne("select " + ziduanStr + " from " + abiao + " where " + bzhu + "=@" + bzhu, DBHelper.CreateParameter("@" + bzhu, key));
        }

        public static List<Dictionary<string, object>> SelectAll(string abiao, string orderStr, string ziduanStr)
        {
            CheckSql(abiao, orderStr, ziduanStr);
            return ToList(DBHelper.ExecuteReader("select " + ziduanStr + " from " + abiao + " " + orderStr));
        }

        public static List<Dictionary<string, object>> SelectBy(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr)
        {
            CheckSql(abiao, where, ziduanStr, orderStr);
            return ToList(DBHelper.ExecuteReader("select " + ziduanStr + " from " + abiao + " " + where + " " + orderStr, DBHelper.CreateParameters(paraInfo)));
        }
    }
}
