/*
 * Exports query results to an office-format file for a logged-in user. CreateExcel passes the
 * table, filter, column list and ordering through DALHelp.CheckSql and joins them into one select
 * statement. It binds paraInfo as parameters and hands the rows to Utils.DataTableToOffice with
 * column names and header cells built from headerInfo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using CyriFen;
using System.Data;

/// <summary>
///ExcelWS 的摘要说明
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[ScriptService]
public class ExcelWS : System.Web.Services.WebService
{

    public ExcelWS()
    {
    }

    #region Excel导出

    [WebMethod(EnableSession = true)]
    public void CreateExcel(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr, Dictionary<string, string> headerInfo)
    {
        if (!Code.IsLogin)
        {
            return;
        }
        DALHelp.CheckSql(abiao, where, ziduanStr, orderStr);
        string s = "select " + ziduanStr + " from " + abiao + " " + where + " " + orderStr;
        System.Data.DataTable dtOrder = DBHelper.ExecuteReader(s, DBHelper.CreateParameters(paraInfo));
        List<string> headerNames = new List<string>();
        string headerStr = "";
        // Each key of headerInfo names a result column, and its value becomes that column's th
        // header text, in enumeration order.
        foreach (var item in headerInfo)
        {
            headerNames.Add(item.Key);
            headerStr = headerStr + "<th>" + item.Value + "</th>";
        }
        Utils.DataTableToOffice(dtOrder, headerNames.ToArray(), headerStr);

    }
    #endregion
}
