/*
 * Exports user records to an office document when the export button is clicked. btnExplor_Click
 * calls DataToExecl, which applies at most one keyword filter on a request-named column checked by
 * IsSafeField. It selects users newest id first and passes the chosen fields and headers to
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
using CyriFen;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class System_UserList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    #region Excel相关
    void DataToExecl()
    {
        string whereStr = "";
        Dictionary<string, object> parms = new Dictionary<string, object>();

        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];

        // With no keyword, the clause stays "1=1" and every user is exported.
        whereStr += "1=1";
        if (!Utils.IsEmpty(keyword))
        {
            // An invalid keyfield makes the clause false, so nothing is exported, and StrNo is
            // still bound.
            whereStr += IsSafeField(keyfield) ? " and " + keyfield + "=@StrNo" : " and 1=2";
            parms.Add("StrNo", keyword);
        }

        // The two computed columns read bit 0 (value 1) and bit 1 (value 2) of the user_enableapi
        // mask. For example, mask 3 gives 1 and 2, and mask 2 gives 0 and 2.
        string Cols = "id,user_code,user_parent,user_regdate,user_logindate,user_name,user_company,user_card,user_tel,user_qq,user_mail,user_address,user_zip,(user_money+user_moneylock) as user_moneycount,user_money,user_moneylock,user_telmodel,user_bankprice,user_alipayprice,user_lifeprice,user_isok,(user_enableapi & power(2, 0)) as user_enableapi_1,(user_enableapi & power(2, 1)) as user_enableapi_2,user_key";

        string sql = "Select " + Cols + " from cyrifen_user where " + whereStr + " order by id desc";
        DataTable dt = DBHelper.ExecuteReader(sql, DBHelper.CreateParameters(parms));
        // These 11 fields set the export's columns and order and must line up one-to-one with the
        // 11 headers in MyTitle.
        string[] MyFields = { "user_code", "user_name", "user_company", "user_parent", "user_moneylock", "user_telmodel", "user_isok", "user_tel", "user_qq", "user_regdate", "user_logindate" };
        string MyTitle = "<th>代理号</th><th>姓名</th><th>店铺名称</th><th>上级代理</th><th>充值余额</th><th>充值模板</th><th>是否启用</th><th>电话</th><th>QQ</th><th>注册日期</th><th>最后登陆日期</th>";
        Utils.DataTableToOffice(dt, MyFields, MyTitle);
    }

    /// <summary>
    /// Only an identifier of letters, digits and underscores with no leading digit passes; for
    /// example, user_code is accepted and null is not.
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
