/*
 * Exports one account's detail rows to an office file when the button is clicked. DataToExecl
 * builds a WHERE clause and a parameter dictionary from request values, queries through DBHelper,
 * and passes the table, the columns and the header row to Utils.DataTableToOffice.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyriFen;
using System.Data;

public partial class Money_AccountDetialList : ManagerBase
{
    #region 事件
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    #endregion

    #region 方法
    private void DataToExecl()
    {
        string whereStr = "";
        Dictionary<string, object> pms = new Dictionary<string, object>();
        string startdate = Request["startdate"];
        string enddate = Request["enddate"];

        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];
        string account = Request["ad_account"];
        // This clause has no leading and, so it must stay first; every later piece starts with "
        // and".
        whereStr += " ad_account=@ad_account";
        pms.Add("ad_account", account);
        if (!Utils.IsEmpty(startdate) && !Utils.IsEmpty(enddate))
        {
            // The end bound adds a day, so an end date D covers all of day D up to the midnight
            // that starts D+1. Without both dates, 1=2 returns no rows.
            whereStr += " and ad_adddate>=@Strstart and ad_adddate<=DATEADD(DAY,1,@Strend)";
            pms.Add("Strstart", startdate);
            pms.Add("Strend", enddate);
        }
        else
        {
            whereStr += " and 1=2";
        }
        if (!Utils.IsEmpty(keyword))
        {
            // keyfield goes into the SQL text, so it must look like a column name such as
            // ad_order; anything else yields 1=2.
            if (keyfield != null && Regex.IsMatch(keyfield, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
            {
                whereStr += " and " + keyfield + "=@StrNo";
                pms.Add("StrNo", keyword);
            }
            else
            {
                whereStr += " and 1=2";
            }
        }

        string columns = "ad_order,ad_adddate,ad_money,ad_moneyfu,ad_amount,ad_memo,ad_user";
        string sql = "Select " + columns + " from cyrifen_accountdetial where " + whereStr + " order by ad_adddate desc";
        DataTable dt = DBHelper.ExecuteReader(sql, DBHelper.CreateParameters(pms));

        string[] colname = new string[] { "ad_order", "ad_adddate", "ad_money", "ad_moneyfu", "ad_amount", "ad_user", "ad_memo" };
        string tablehead = "<th>订单号</th><th>时间</th><th>增加金额</th><th>减少金额</th><th>余额</th><th>用户</th><th>描述</th>";
        Utils.DataTableToOffice(dt, colname, tablehead);
    }
    #endregion

    #region 按钮事件
    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
    #endregion
}
