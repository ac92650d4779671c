/*
 * Exports the member's detail rows for account 49 to an Office file from the export button. The
 * query is the same as in the account 14 export: request filters become a parameterized WHERE
 * clause on cyrifen_accountdetial, sorted newest first. The resulting table goes to
 * Utils.DataTableToOffice with six columns and headers.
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

public partial class Member_Money_LockDetialList : UsersBase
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



        Criteria += " ad_user=@ad_user and ad_account=49";
        ParameterList.Add("ad_user", user_code);



        // Without both dates, 1=2 forces an empty result. DATEADD extends the end bound by one day
        // so rows from the entire end date are kept.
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
            // The field name is concatenated rather than bound as a parameter, so it must match
            // the identifier pattern; a rejected name adds 1=2 and returns nothing.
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



        // Column names map one to one, in order, onto the header cells below.
        string[] coluns = new string[] { "ad_order", "ad_adddate", "ad_money", "ad_moneyfu", "ad_usermount", "ad_memo" };
        string excelHeaderString = "<th>订单号</th><th>时间</th><th>增加金额</th><th>减少金额</th><th>余额</th><th>描述</th>";

        Utils.DataTableToOffice(dt, coluns, excelHeaderString);

    }

    /// <summary>
    /// True only for a non-null name starting with a letter or underscore and containing only
    /// letters, digits and underscores; "ad_type" passes, "1ad" fails.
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
