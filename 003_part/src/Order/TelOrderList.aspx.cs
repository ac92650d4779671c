/*
 * Exports filtered order rows to an office document when the export button is clicked.
 * btnExplor_Click calls DataToExecl, which reads filter values from the request and builds a WHERE
 * clause whose values all travel as named parameters. It joins each order to its channel name and
 * passes the rows, a column list and a header row to Utils.DataTableToOffice. The one column name
 * taken from the request is put into the SQL only after IsSafeField accepts it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CyriFen;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class Order_TelOrderList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    #region Excel相关
    void DataToExecl()
    {
        string whereStr = "";
        Dictionary<string, object> parms = new Dictionary<string, object>();

        string startdate = Request["startdate"];
        string enddate = Request["enddate"];
        string telorder_statu = Request["telorder_statu"];
        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];
        string telorder_api = Request["telorder_api"];
        string telorder_operators=Request["telorder_operators"];

        whereStr += "1=1";
        if (!Utils.IsEmpty(startdate) && !Utils.IsEmpty(enddate))
        {
            // Adding one day to the end bound includes orders placed during the end date itself;
            // for example, an end date D admits rows up to midnight at the start of D plus one.
            whereStr += " and telorder_adddate>=@Strstart and telorder_adddate<=DATEADD(DAY,1,@Strend)";
            parms.Add("Strstart", startdate);
            parms.Add("Strend", enddate);
        }
        else
        {
            // Without both dates the clause becomes false, so the export is empty instead of
            // dumping the whole order table.
            whereStr += " and 1=2";
        }
        if (!Utils.IsEmpty(telorder_statu))
        {
            whereStr += " and telorder_statu=@Strstatu";
            parms.Add("Strstatu", telorder_statu);
        }
        if (!Utils.IsEmpty(telorder_api))
        {
            whereStr += " and telorder_api=@telapi";
            parms.Add("telapi", telorder_api);
        }
        if (!Utils.IsEmpty(telorder_operators))
        {
            whereStr += " and telorder_operators=@operators";
            parms.Add("operators", telorder_operators);
        }
        if (!Utils.IsEmpty(keyword))
        {
            // A column name cannot be a SQL parameter, so keyfield is checked by IsSafeField. A
            // rejected name makes the query match nothing, and StrNo is added either way.
            whereStr += IsSafeField(keyfield) ? " and " + keyfield + "=@StrNo" : " and 1=2";
            parms.Add("StrNo", keyword);
        }

        string Cols = "telorder_orderno,telorder_serialno,telorder_operators,telorder_province,telorder_city,telorder_money,telorder_user,telorder_telno,telorder_price,telorder_priceinner,telorder_fanli,telorder_lirun,telorder_adddate,telorder_editdate,telorder_api,telapi_name,";
        // Status codes 0, -1, 1, 2, 3 and 4 become text labels; any other code leaves statu NULL.
        Cols += "(case when telorder_statu=0 then '等待处理' when telorder_statu=-1 then '异常' when telorder_statu=1 then '处理中' when telorder_statu=2 then '处理成功' when telorder_statu=3 then '处理失败' when telorder_statu=4 then '部分退款' end) as statu";

        string sql = "Select " + Cols + " from cyrifen_telorder left join cyrifen_telapi on telapi_code=telorder_api where " + whereStr + " order by telorder_adddate desc";
        DataTable dt = DBHelper.ExecuteReader(sql,DBHelper.CreateParameters(parms));
        // MyFields sets the exported column order, which differs from the SELECT order. MyTitle
        // must give one header per field in the same order, 16 of each here.
        string[] MyFields = { "telorder_orderno", "telorder_serialno", "telorder_operators", "telorder_province", "telorder_city", "telorder_money", "telorder_telno", "statu", "telorder_user", "telorder_price", "telorder_priceinner", "telorder_fanli", "telorder_lirun", "telorder_adddate", "telorder_editdate", "telapi_name" };
        string MyTitle = "<th>订单号</th><th>客户订单号</th><th>运营商</th><th>省份</th><th>城市</th><th>面额</th><th>充值手机</th><th>订单状态</th><th>代理号</th><th>结算金额</th><th>通道结算金额</th><th>上级返利</th><th>利润</th><th>开始时间</th><th>结束时间</th><th>通道</th>";
        Utils.DataTableToOffice(dt,MyFields,MyTitle);
    }

    /// <summary>
    /// Accepts only an identifier of letters, digits and underscores that does not start with a
    /// digit. For example, telorder_telno passes, while "a=1 or 1" and null fail.
    /// </summary>
    static bool IsSafeField(string field)
    {
        return field != null && Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$");
    }
    #endregion
    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
}
