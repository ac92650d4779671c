/*
 * Handles the browser return from the ecpss bank gateway by rebuilding an MD5 signature from
 * BillNo, Amount, Succeed, the stored gateway key and Result, then comparing it with SignMD5info.
 * On a match it loads the bank order by BillNo. It completes the order through a stored procedure
 * when the order is not already in state 2 and Succeed is "88". It then signs the order fields
 * with the merchant's user_key and writes an auto-submitting form that posts them to the order's
 * return URL. On a mismatch it writes only a verification-failure message.
 */
using System;
using System.Data;
using System.Web;
using CyriFen;

public partial class Bank_Ecpss_ReturnUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Request[...] searches query string, form, cookies and server variables; an absent
        // parameter is null, which string.Format below renders as empty text.
        string BillNo = Request["BillNo"];
        string Money = Request["Amount"];
        string Succeed = Request["Succeed"];
        string Result = Request["Result"];
        string MD5info = Request["MD5info"];
        string SignMD5info = Request["SignMD5info"];
        DataRow dr = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='ecpss'", true);
        string key = dr["bankapi_key"].ToString();
        // The gateway key sits between Succeed and Result, e.g. BillNo=A1, Amount=10.00,
        // Succeed=88, Result=ok gives "A1&10.00&88&<key>&ok".
        string toSign = string.Format("{0}&{1}&{2}&{3}&{4}", BillNo, Money, Succeed, key, Result);
        // Equals below is case-sensitive, so the gateway's SignMD5info must be upper-case hex to
        // match this upper-cased digest.
        string newMd5 = Utils.MD5(toSign).ToUpper();
        // The logged string leaves out the key, so the log can't be used to rebuild the signature.
        Log.WriteSysLog("Temp/ecpss", string.Format("{0}&{1}&{2}&{3}", BillNo, Money, Succeed, Result) + "&SignMD5info=" + SignMD5info);
        if (newMd5.Equals(SignMD5info))
        {
            //充值处理
            string SQL = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
            DataRow drOrder = DBHelper.ExecuteReader(SQL, true, DBHelper.CreateParameter("@bankorder_orderno", BillNo));
            // When no order matches BillNo, nothing at all is written to the response.
            if (drOrder != null)
            {
                string returnurl = drOrder["bankorder_returnurl"].ToString();
                string serialno = drOrder["bankorder_serialno"].ToString();
                string user = drOrder["bankorder_user"].ToString();
                string money = drOrder["bankorder_money"].ToString();
                string statu = drOrder["bankorder_statu"].ToString();
                string attach = drOrder["bankorder_attach"].ToString();
                
                string sql = "select user_key from cyrifen_user where user_code=@user_code";
                DataRow drUser = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("@user_code", user));
                string userkey = drUser["user_key"].ToString();

                // State "2" is what this code sets after completion, so a repeated return for an
                // already completed order skips the procedure; any Succeed other than "88"
                // forwards the stored status unchanged.
                if (statu !="2" && Succeed =="88" )
                {
                    IDbDataParameter[] p = new IDbDataParameter[] 
                {
                    DBHelper.CreateParameter("@bankorder_orderno", BillNo),
                    DBHelper.CreateParameter("@bankorder_apino", "")
                };
                    DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", p);

                    // Updating the local copy lets the merchant post report completion without
                    // rereading the order row.
                    statu = "2";
                }

                // Field order is fixed: serialno, user, money, statu, attach, then the merchant's
                // own key, hashed to lower-case hex.
                string Sign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}&key={5}",
                    serialno,
                    user,
                    money,
                    statu,
                    attach,
                    userkey);
                Sign = AES.MD5(Sign).ToLower();

                System.Text.StringBuilder strB = new System.Text.StringBuilder();
                // Each value is attribute-encoded so quotes or angle brackets in stored data can't
                // break out of the form markup.
                strB.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlAttributeEncode(returnurl));
                strB.AppendFormat("<input type='hidden' name='serialno' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(serialno));
                strB.AppendFormat("<input type='hidden' name='user' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(user));
                strB.AppendFormat("<input type='hidden' name='money' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(money));
                strB.AppendFormat("<input type='hidden' name='statu' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(statu));
                strB.AppendFormat("<input type='hidden' name='attach' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(attach));
                strB.AppendFormat("<input type='hidden' name='sign' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(Sign));
                strB.Append("</form>");
                // The inline script submits the form at once, so the browser carries the signed
                // fields to the merchant's return URL.
                strB.Append("<script type='text/javascript'>document.getElementById('frm').submit();</script>");
                Response.Write(strB.ToString());
            }
        }
        else
        {
            Response.Write("验签失败");
        }
    }
}
