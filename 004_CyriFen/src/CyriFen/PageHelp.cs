using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyriFen
{
    /// <summary>One page of a query, returned as JSON by the sites' WSHelp.GetPage. PageIndex counts from 1.</summary>
    public class PageHelp
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int RowCount { get; set; }
        public int PageCount { get; set; }
        public List<Dictionary<string, object>> Rows { get; set; }
        public Dictionary<string, object> Sums { get; set; }

        public PageHelp()
        {
            Rows = new List<Dictionary<string, object>>();
            Sums = new Dictionary<string, object>();
        }

        public void PageSelectBy(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr, List<string> sumList)
        {
            DALHelp.CheckSql(abiao, where, ziduanStr, orderStr, sumList == null ? "" : string.Join(",", sumList));
            string from = " from " + abiao + " " + where;
            IDbDataParameter[] para = DBHelper.CreateParameters(paraInfo);
            RowCount = Convert.ToInt32(DBHelper.ExecuteScalar("select count(*)" + from, para));
            PageCount = PageSize > 0 ? (RowCount + PageSize - 1) / PageSize : 0;
            var p = para.Concat(new IDbDataParameter[] {
                DBHelper.CreateParameter("@pagefirst", (PageIndex - 1) * PageSize + 1), DBHelper.CreateParameter("@pagelast", PageIndex * PageSize) }).ToArray();
            DataTable dt = DBHelper.ExecuteReader("select * from (select " + ziduanStr + ",row_number() over(" + orderStr + ") as pagerow" + from
                + ") pagetable where pagerow between @pagefirst and @pagelast order by pagerow", p);
            dt.Columns.Remove("pagerow");
            Rows = DALHelp.ToList(dt);
            if (sumList != null && sumList.Count > 0)
            {
                DataRow r = DBHelper.ExecuteReader("select " + string.Join(",", sumList.Select(c => "sum(" + c + ")")) + from, true, para);
                for (int i = 0; i < sumList.Count; i++) Sums[sumList[i]] = r[i] is DBNull ? null : r[i];
            }
        }
    }
}
