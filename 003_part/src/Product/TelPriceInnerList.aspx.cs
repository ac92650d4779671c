/*
 * Exports one channel's inner price grid as an HTML table when the export button is clicked.
 * DataToExecl loads every province name and all telpriceinner rows for the telapi given in the
 * request. It writes two header rows: carriers spanning their face values, then the face values
 * themselves. Then it writes one row per province with a cell for each carrier and face value. The
 * finished markup goes to Utils.DataTableToOffice as a StringBuilder.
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

public partial class Product_TelPriceInnerList : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    #region Excel相关
    void DataToExecl()
    {
        StringBuilder sb = new StringBuilder();
        // Cells are matched by string equality, so these names must equal the stored
        // telpriceinner_operators text exactly.
        List<string> operators = new List<string>() { "移动", "联通", "电信" };

        // Face values per carrier, in the same order as operators. The list sizes drive both the
        // colspans and the second header row.
        List<List<string>> faceValues = new List<List<string>>();
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });
        faceValues.Add(new List<string>() { "10", "20", "30", "50", "100" });

        // Grid rows come only from this province table, so a price whose province is not listed
        // here never appears in the export.
        DataTable dtPro = CyriFen.DBHelper.ExecuteReader("select province_name from cyrifen_province2 order by province_name");

        string sql = "select id,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price,telpriceinner_api from cyrifen_telpriceinner where telpriceinner_api=@telpriceinner_api";

        DataTable dt = DBHelper.ExecuteReader(sql, DBHelper.CreateParameter("telpriceinner_api", Request["telapi"]));
        sb.Append("<table bordercolor=\"#cccccc\" border=\"1\">");
        sb.Append("<tr>");
        sb.Append("<th>&nbsp;</th>");
        // Top header row: each carrier cell spans as many columns as it has face values, which is
        // 5 each here.
        for (int i = 0; i < operators.Count; i++)
        {
            sb.Append("<th colspan=\"" + faceValues[i].Count + "\">" + operators[i] + "</th>");
        }
        sb.Append("</tr>");
        sb.Append("<tr>");
        sb.Append("<th>&nbsp;</th>");
        // Second header row: lists every face value, carrier by carrier, so the columns line up
        // under the colspans above.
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
                    // A cell with no matching price stays a non-breaking space, which keeps every
                    // row at 1 + 15 cells.
                    string cell = "&nbsp;";
                    foreach (DataRow dr2 in dt.Rows)
                    {
                        // Each cell scans every price row, so P provinces and N rows cost 15·P·N
                        // comparisons. Money is compared as text, so a stored value must print
                        // exactly as "10", "20" and so on to match.
                        if (dr2["telpriceinner_operators"].ToString() == operators[i] && dr2["telpriceinner_province"].ToString() == dr["province_name"].ToString() && dr2["telpriceinner_money"].ToString() == faceValues[i][j])
                        {
                            // When several rows match, the last one scanned wins. The price is
                            // shown with three decimals; for example, 9.8 becomes 9.800.
                            cell = Convert.ToDecimal(dr2["telpriceinner_price"]).ToString("f3");
                        }
                    }
                    sb.Append("<td width='70'>" + cell + "</td>");
                }
            }
            sb.Append("</tr>");
        }
        sb.Append("</table>");


        // This call passes the hand-built table, not a DataTable with field and title lists as the
        // row exports do.
        Utils.DataTableToOffice(sb);
    }
    #endregion
    protected void btnExplor_Click(object sender, EventArgs e)
    {
        DataToExecl();
    }
}
