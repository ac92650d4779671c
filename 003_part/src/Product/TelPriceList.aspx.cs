/*
 * Exports one user's enabled telproduct prices as an HTML grid when the export button is clicked.
 * DataToExecl loads every province name and the user's telproduct rows where isok is 1. It writes
 * a carrier header row with colspans and a face-value header row. Then it writes one row per
 * province holding the matched price for each carrier and face value. The markup is handed to
 * Utils.DataTableToOffice as a StringBuilder.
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
using System.Text;
using CyriFen;

public partial class Product_TelPriceList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

    #region Excel相关
    void DataToExecl()
    {
        StringBuilder sb = new StringBuilder();
        // These names are compared with telproduct_operators as plain strings, so they must match
        // the stored text exactly.
        List<string> operators = new List<string>() { "移动", "联通", "电信" };

        // One list of face values per carrier, in the same order as operators. Each list's length sets
        // that carrier's header colspan.
        List<List<string>> faceValues = new List<List<string>>();
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });

        // The grid has one row per province in this table, in name order. Prices for provinces not
        // listed here are dropped.
        DataTable dtPro = CyriFen.DBHelper.ExecuteReader("select province_name from cyrifen_province2 order by province_name");

        string sql = "select id,telproduct_operators,telproduct_province,telproduct_money,telproduct_price,telproduct_isok from cyrifen_telproduct where telproduct_user=@telproduct_user and telproduct_isok=1";

        DataTable dt = DBHelper.ExecuteReader(sql, DBHelper.CreateParameter("telproduct_user", Request["user"]));
        sb.Append("<table bordercolor=\"#cccccc\" border=\"1\">");
        sb.Append("<tr>");
        sb.Append("<th>&nbsp;</th>");
        // First header row: a blank corner cell, then each carrier spanning its face-value count,
        // 5 columns each here.
        for (int i = 0; i < operators.Count; i++)
        {
            sb.Append("<th colspan=\"" + faceValues[i].Count + "\">" + operators[i] + "</th>");
        }
        sb.Append("</tr>");
        sb.Append("<tr>");
        sb.Append("<th>&nbsp;</th>");
        // Second header row: every carrier's face values in order, forming the 15 data columns
        // under the carrier headings.
        for (int i = 0; i < operators.Count; i++)
        {
            for (int j = 0; j < faceValues[i].Count; j++)
            {
                sb.Append("<th>" + faceValues[i][j] + "</th>");
            }
        }
        sb.Append("</tr>");
        
        foreach (DataRow dr in dtPro.Rows)
        {
            sb.Append("<tr>");
            sb.Append("<th width='70'>" + dr["province_name"].ToString() + "</th>");
            for (int i = 0; i < operators.Count; i++)
            {
                for (int j = 0; j < faceValues[i].Count; j++)
                {
                    // The default non-breaking space keeps unmatched cells present, so each
                    // province row keeps all 15 data cells.
                    string cell = "&nbsp;";
                    foreach (DataRow dr2 in dt.Rows)
                    {
                        // A full scan of the user's rows runs for every cell. Matching is by text
                        // on carrier, province and money, so "10" must equal the stored money text
                        // exactly.
                        if (dr2["telproduct_operators"].ToString() == operators[i] && dr2["telproduct_province"].ToString() == dr["province_name"].ToString() && dr2["telproduct_money"].ToString() == faceValues[i][j])
                        {
                            // When more than one row matches, the last one wins. The value is
                            // formatted to three decimals; for example, 12.5 becomes 12.500.
                            cell = Convert.ToDecimal(dr2["telproduct_price"]).ToString("f3");
                        }
                    }
                    sb.Append("<td width='70'>" + cell + "</td>");
                }
            }
            sb.Append("</tr>");
        }
        sb.Append("</table>");


        // The prebuilt table markup is passed directly instead of a DataTable with field and
        // header lists.
        Utils.DataTableToOffice(sb);
    }
    #endregion
    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
}
