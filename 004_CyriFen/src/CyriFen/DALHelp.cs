using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyriFen
{
    /// <summary>Generic table access behind WSHelp: abiao table, bzhu key column, ziduanStr columns; where and orderStr are SQL clauses as the caller sends them ("where ...", "order by ...").</summary>
    public class DALHelp
    {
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
            string max = DBHelper.ExecuteScalar("select max(" + orderName + ") from " + abiao);
            return max == null ? 1 : (int)Convert.ToDecimal(max) + 1;
        }

        public static bool Delete(string bzhu, object key, string abiao)
        {
            return DBHelper.ExecuteNonQuery("delete from " + abiao + " where " + bzhu + "=@" + bzhu, DBHelper.CreateParameter("@" + bzhu, key)) > 0;
        }

        public static bool Insert(Dictionary<string, object> info, string abiao)
        {
            string sql = "insert into " + abiao + " (" + string.Join(",", info.Keys) + ") values (" + string.Join(",", info.Keys.Select(k => "@" + k)) + ")";
            return DBHelper.ExecuteNonQuery(sql, DBHelper.CreateParameters(info)) > 0;
        }

        public static bool Update(Dictionary<string, object> info, string abiao, string bzhu)
        {
            string sql = "update " + abiao + " set " + string.Join(",", info.Keys.Where(k => k != bzhu).Select(k => k + "=@" + k)) + " where " + bzhu + "=@" + bzhu;
            return DBHelper.ExecuteNonQuery(sql, DBHelper.CreateParameters(info)) > 0;
        }

        public static Dictionary<string, object> SelectKey(string bzhu, object key, string abiao, string ziduanStr)
        {
            return SelectOne("select " + ziduanStr + " from " + abiao + " where " + bzhu + "=@" + bzhu, DBHelper.CreateParameter("@" + bzhu, key));
        }

        public static List<Dictionary<string, object>> SelectAll(string abiao, string orderStr, string ziduanStr)
        {
            return ToList(DBHelper.ExecuteReader("select " + ziduanStr + " from " + abiao + " " + orderStr));
        }

        public static List<Dictionary<string, object>> SelectBy(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr)
        {
            return ToList(DBHelper.ExecuteReader("select " + ziduanStr + " from " + abiao + " " + where + " " + orderStr, DBHelper.CreateParameters(paraInfo)));
        }
    }
}
