/*
 * Exports bank orders to an office file when the export button is clicked, while Page_Load does
 * nothing. DataToExecl reads filters from the request and builds a parameterised WHERE clause. It
 * then joins each order to its channel name and hands the rows, a column list and a header row to
 * Utils.DataTableToOffice.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using CyriFen;

public partial class Order_BankOrderList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

    //导出Excel
    private void DataToExecl()
    {
        string where = "";
        var para = new Dictionary<string, object>();
        string startdate = Request["startdate"];
        string enddate = Request["enddate"];
        string statu = Request["bankorder_statu"];
        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];
        string api = Request["bankorder_api"];
        where += "1=1";
        // Both dates are required, or ' and 1=2' makes the export empty. The end bound adds one
        // day, so an end date D covers every row up to midnight after D.
        if (!Utils.IsEmpty(startdate) && !Utils.IsEmpty(enddate))
        {
            where += " and bankorder_adddate>=@Strstart and bankorder_adddate<=DATEADD(DAY,1,@Strend)";
            para.Add("Strstart", startdate);
            para.Add("Strend", enddate);
        }
        else
            where += " and 1=2";
        if (!Utils.IsEmpty(statu))
        {
            where += " and bankorder_statu=@Strstatu";
            para.Add("Strstatu", statu);
        }
        if (!Utils.IsEmpty(api))
        {
            where += " and bankorder_api=@bankapi";
            para.Add("bankapi", api);
        }
        if (!Utils.IsEmpty(keyword))
        {
            // keyfield is placed into the SQL as a column name, so it may hold only letters,
            // digits or underscores. Anything else, a missing value included, adds ' and 1=2' and
            // yields no rows.
            if (System.Text.RegularExpressions.Regex.IsMatch(keyfield ?? "", "^[A-Za-z0-9_]+$"))
                where += " and " + keyfield + "=@StrNo";
            else
                where += " and 1=2";
            // The keyword parameter is added in both branches, even when its clause was replaced
            // by 1=2.
            para.Add("StrNo", keyword);
        }

        string strsql = "bankorder_adddate,bankorder_editdate,bankorder_orderno,bankorder_serialno,bankorder_money,bankorder_cost,bankorder_user,bankorder_costget,bankorder_fanli,bankorder_lirun,bankapi_name,bankorder_bank,bankorder_attach,";
        // Status 0 to 3 becomes a text label, and any other value leaves statu NULL.
        strsql += "(case when bankorder_statu=0 then '等待处理' when bankorder_statu=1 then '处理中' when bankorder_statu=2 then '处理成功' when bankorder_statu=3 then '处理失败' end) as statu";
        strsql = "Select " + strsql + " from cyrifen_bankorder left join cyrifen_bankapi on bankorder_api=bankapi_code where " + where + " order by bankorder_adddate desc";
        DataTable dt = DBHelper.ExecuteReader(strsql, DBHelper.CreateParameters(para));

        // The export's column order comes from this array, not from the SELECT list. It must line
        // up one for one with the 14 headers in fieldname.
        string[] datafield = new string[14] { 
                                "bankorder_adddate",
                                "bankorder_editdate", 
                                "bankorder_orderno",
                                "bankorder_serialno",
                                "bankorder_money",
                                "bankorder_cost",
                                "bankorder_costget",
                                "bankorder_fanli",
                                "bankorder_lirun", 
                                "statu",
                                "bankorder_user",
                                "bankapi_name",
                                "bankorder_bank",
                                "bankorder_attach",

        };

        string fieldname = "<th>开始时间</th><th>结束时间</th><th>流水号</th><th>客户订单号</th><th>金额</th><th>结算金额</th><th>通道结算金额</th><th>上级返利</th><th>利润</th><th>订单状态</th><th>代理号</th><th>通道</th><th>银行</th><th>附加信息</th>";

        Utils.DataTableToOffice(dt, datafield, fieldname);
    }

    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
}
