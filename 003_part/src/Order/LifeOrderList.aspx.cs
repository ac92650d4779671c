/*
 * Exports life-payment orders to an office file from the export button, while Page_Load does
 * nothing. DataToExecl turns request filters for date range, status, channel, payment type and one
 * chosen key column into a parameterised WHERE clause. It then joins each order to its channel
 * name and maps numeric status codes to labels. Finally it passes 17 chosen columns and matching
 * headers to Utils.DataTableToOffice.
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

public partial class Order_LifeOrderList : ManagerBase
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
        string statu = Request["lifeorder_statu"];
        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];
        string api = Request["lifeorder_api"];
        string type = Request["lifeorder_type"];
        where += "1=1";
        // Without both dates ' and 1=2' empties the export. DATEADD pushes the end bound one day
        // forward, so end date D includes all of day D.
        if (!Utils.IsEmpty(startdate) && !Utils.IsEmpty(enddate))
        {
            where += " and lifeorder_adddate>=@Strstart and lifeorder_adddate<=DATEADD(DAY,1,@Strend)";
            para.Add("Strstart", startdate);
            para.Add("Strend", enddate);
        }
        else
            where += " and 1=2";
        if (!Utils.IsEmpty(statu))
        {
            where += " and lifeorder_statu=@Strstatu";
            para.Add("Strstatu", statu);
        }
        if (!Utils.IsEmpty(api))
        {
            where += " and lifeorder_api=@lifeapi";
            para.Add("lifeapi", api);
        }
        // Like status and channel, the payment type is optional, and each non-empty value adds one
        // AND condition and one parameter.
        if (!Utils.IsEmpty(type))
        {
            where += " and lifeorder_type=@type";
            para.Add("type", type);
        }
        if (!Utils.IsEmpty(keyword))
        {
            // keyfield goes into the SQL as a column name, so only letters, digits and underscores
            // are accepted. Anything else gives ' and 1=2' and no rows.
            if (System.Text.RegularExpressions.Regex.IsMatch(keyfield ?? "", "^[A-Za-z0-9_]+$"))
                where += " and " + keyfield + "=@StrNo";
            else
                where += " and 1=2";
            para.Add("StrNo", keyword);
        }

        string strsql = "lifeorder_orderno,lifeorder_serialno,lifeorder_type,lifeorder_province,lifeorder_city,lifeorder_company,lifeorder_money,lifeorder_user,lifeorder_userno,lifeorder_price,lifeorder_priceinner,lifeorder_fanli,lifeorder_lirun,lifeorder_adddate,lifeorder_editdate,lifeorder_api,lifeapi_name,";
        // -1 is labelled as an exception and 4 as a partial refund. Codes outside -1..4 leave
        // statu NULL.
        strsql += "(case when lifeorder_statu=0 then '等待处理' when lifeorder_statu=-1 then '异常' when lifeorder_statu=1 then '处理中' when lifeorder_statu=2 then '处理成功' when lifeorder_statu=3 then '处理失败' when lifeorder_statu=4 then '部分退款' end) as statu";
        strsql = "Select " + strsql + " from cyrifen_lifeorder left join cyrifen_lifeapi on lifeapi_code=lifeorder_api where " + where + " order by lifeorder_adddate desc";
        DataTable dt = DBHelper.ExecuteReader(strsql, DBHelper.CreateParameters(para));

        // lifeorder_api is selected but not exported. These 17 entries fix the column order and
        // must match the 17 headers in fieldname.
        string[] datafield = new string[17] { 
                                "lifeorder_orderno",
                                "lifeorder_serialno",
                                "lifeorder_type",
                                "lifeorder_province",
                                "lifeorder_city",
                                "lifeorder_company", 
                                "lifeorder_money",
                                "lifeorder_userno",
                                "statu",
                                "lifeorder_user",
                                "lifeorder_price",
                                "lifeorder_priceinner",
                                "lifeorder_fanli",
                                "lifeorder_lirun",
                                "lifeorder_adddate",
                                "lifeorder_editdate",
                                "lifeapi_name",

        };

        string fieldname = "<th>订单号</th><th>客户订单号</th><th>缴费类型</th><th>省份</th><th>城市</th><th>缴费单位</th><th>缴费金额</th><th>用户号</th><th>订单状态</th><th>代理号</th><th>结算金额</th><th>通道结算金额</th><th>上级返利</th><th>利润</th><th>开始时间</th><th>结束时间</th><th>通道</th>";

        // Column values are written in datafield order under the fieldname header row.
        Utils.DataTableToOffice(dt, datafield, fieldname);
    }

    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
}
