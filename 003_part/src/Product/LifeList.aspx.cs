/*
 * Exports one user's enabled lifeproduct rows to an office document when the export button is
 * clicked. btnExplor_Click calls DataToExecl, which reads the user and optional filters from the
 * request and builds a parameterised WHERE clause. It selects four columns and passes them with
 * matching headers to Utils.DataTableToOffice. The request-supplied column name goes into the SQL
 * only if IsSafeField accepts it.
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

public partial class Product_LifeList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
    #region Excel相关
    void DataToExecl()
    {
        string whereStr = "";
        Dictionary<string, object> parms = new Dictionary<string, object>();
        string user = Request["user"];
        string lifeproduct_type = Request["lifeproduct_type"];
        string lifeproduct_api = Request["lifeproduct_api"];
        string lifeproduct_province = Request["lifeproduct_province"];
        string lifeproduct_city = Request["lifeproduct_city"];
        string keyfield = Request["keyfield"];
        string keyword = Request["keyword"];

        // Unlike the optional filters below, the user match and lifeproduct_isok=1 are always
        // applied, so one export never mixes users or includes disabled rows.
        whereStr += " lifeproduct_user=@lifeproduct_user and lifeproduct_isok=1";
        parms.Add("lifeproduct_user", user);
        if (!Utils.IsEmpty(lifeproduct_type))
        {
            whereStr += " and lifeproduct_type=@lifeproduct_type";
            parms.Add("lifeproduct_type", lifeproduct_type);
        }
        if (!Utils.IsEmpty(lifeproduct_api))
        {
            whereStr += " and lifeproduct_api=@lifeproduct_api";
            parms.Add("lifeproduct_api", lifeproduct_api);
        }
        if (!Utils.IsEmpty(lifeproduct_province))
        {
            whereStr += " and lifeproduct_province=@lifeproduct_province";
            parms.Add("lifeproduct_province", lifeproduct_province);
        }
        if (!Utils.IsEmpty(lifeproduct_city))
        {
            whereStr += " and lifeproduct_city=@lifeproduct_city";
            parms.Add("lifeproduct_city", lifeproduct_city);
        }
        if (!Utils.IsEmpty(keyword))
        {
            // A column name cannot be a SQL parameter, so keyfield is checked first. A rejected
            // name turns the clause false and the export comes out empty.
            whereStr += IsSafeField(keyfield) ? " and " + keyfield + "=@StrNo" : " and 1=2";
            parms.Add("StrNo", keyword);
        }

        string Cols = "lifeproduct_type,lifeproduct_province,lifeproduct_city,lifeproduct_company";

        // Sorting by type, then province, then city groups each payment type's entries together in
        // the file.
        string sql = "Select " + Cols + " from cyrifen_lifeproduct where " + whereStr + " order by lifeproduct_type,lifeproduct_province,lifeproduct_city";
        DataTable dt = DBHelper.ExecuteReader(sql, DBHelper.CreateParameters(parms));
        string[] MyFields = { "lifeproduct_type", "lifeproduct_province", "lifeproduct_city", "lifeproduct_company" };
        string MyTitle = "<th>缴费类型</th><th>省份</th><th>城市</th><th>缴费单位</th>";
        Utils.DataTableToOffice(dt, MyFields, MyTitle);
    }

    /// <summary>
    /// Letters, digits and underscore only, with no leading digit; for example, lifeproduct_city
    /// passes, while null or text containing spaces or quotes fails.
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
