/*
 * Exports the current member's detail rows for account 14 to an Office file when the export button
 * is clicked. DataToExecl builds a parameterized WHERE clause from request values and queries
 * cyrifen_accountdetial newest first. It then passes the table, with matching column and header
 * lists, to Utils.DataTableToOffice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text.RegularExpressions;
using CyriFen;

public partial class Member_Money_DetialList : UsersBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }


    private void DataToExecl()
    {
        string Criteria = "";
        Dictionary<string, object> ParameterList = new Dictionary<string, object>();

        //获取请求的参数
        string startdate = Request["startdate"];
        string enddate = Request["enddate"];
        string adtype = Request["adtype"];
        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];



        Criteria += " ad_user=@ad_user and ad_account=14";
        ParameterList.Add("ad_user", user_code);



        // Both dates are required; otherwise 1=2 matches no row and the export is empty. The end
        // bound adds one day so the whole end date is covered, up to midnight of the next day.
        if (!Utils.IsEmpty(startdate) && !Utils.IsEmpty(enddate))
        {
            Criteria += " and ad_adddate>=@Strstart and ad_adddate<=DATEADD(DAY,1,@Strend)";
            ParameterList.Add("Strstart", startdate);
            ParameterList.Add("Strend", enddate);
        }
        else
        {
            Criteria += " and 1=2";
        }

        if (!Utils.IsEmpty(adtype))
        {
            Criteria += " and ad_type=@ad_type";
            ParameterList.Add("ad_type", adtype);
        }

        if (!Utils.IsEmpty(keyword))
        {
            // keyfield is spliced into the SQL as a column name, so only identifier-shaped names
            // pass; any other name with a keyword set yields no rows.
            if (IsFieldName(keyfield))
            {
                Criteria += " and " + keyfield + "=@StrNo";
                ParameterList.Add("StrNo", keyword);
            }
            else
            {
                Criteria += " and 1=2";
            }
        }


        string fields = @"ad_order,ad_adddate,ad_money,ad_moneyfu,ad_usermount,ad_memo";


        //查询数据库
        string strsql1 = "Select " + fields + " from cyrifen_accountdetial where " + Criteria + " order by ad_adddate desc";

        DataTable dt = DBHelper.ExecuteReader(strsql1, DBHelper.CreateParameters(ParameterList));



        // coluns and the six header cells must stay in the same order.
        string[] coluns = new string[] { "ad_order", "ad_adddate", "ad_money", "ad_moneyfu", "ad_usermount", "ad_memo" };
        string excelHeaderString = "<th>订单号</th><th>时间</th><th>增加金额</th><th>减少金额</th><th>余额</th><th>描述</th>";

        Utils.DataTableToOffice(dt, coluns, excelHeaderString);

    }

    /// <summary>
    /// Accepts a letter or underscore followed by letters, digits or underscores; null, empty, "ad
    /// order" and "ad_order;" all return false.
    /// </summary>
    private static bool IsFieldName(string name)
    {
        return name != null && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$");
    }

    protected void btnExplor_Click(object sender, EventArgs e)
    {
        this.DataToExecl();
    }
}
