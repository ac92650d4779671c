/*
 * Handles the browser return from Ecpss after payment. It checks the gateway signature over the
 * Details string, marks the local order complete when OrderStatus reports success, and answers
 * with a page that auto-posts signed order fields to the order's return URL. It mirrors the Ecpss
 * notification page and shares its order table, user-key lookup and cyrifen_BankOrderComplete. A
 * merchant therefore sees the same field set and signing rule whichever path arrives first. A
 * signature mismatch writes a plain failure message and nothing else.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;
using Com.Alipay;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using AliPay;


public partial class Bank_Ecpss_ReturnUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string Action = Request["Action"];
        string MerchantCode = Request["MerchantCode"];
        string Details = Request["Details"];//BillNO-orderno&Amount&Name@email.com
        string SignMD5info = Request["SignMD5info"];
        string TranDate = Request["TranDate"];
        string OrderStatus = Request["OrderStatus"];
        string ErrorCode = Request["ErrorCode"];
        string ReturnParams = Request["ReturnParams"];
        DataRow drAPI = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='ecpss'", true);
        // The stored merchant key is itself hashed with KEN.MD5 before being appended. The
        // signature input is therefore Details followed by that digest, not by the raw key.
        string toResolveKey = KEN.MD5(drAPI["bankapi_key"].ToString());
        string toResolve = Details + toResolveKey;
        string sign = Utils.MD5(toResolve);
        // The expected signature uppercases only the first ten characters of the digest. The rest
        // stay in whatever case Utils.MD5 produced, and Equals below is case-sensitive, so both
        // parts must match exactly. A 32-character hex digest splits into a 10-character head and
        // a 22-character tail.
        string signFirst10 = sign.Substring(0, 10);//前10位大写
        string signLast22 = sign.Substring(10);//第11位到结尾小写;
        string md5Up = signFirst10.ToUpper() + signLast22;
        if (md5Up.Equals(SignMD5info))
        {
            // The order number is the first '&'-separated part of Details with every "A" removed,
            // e.g. "A1001&10.00&x" yields "1001".
            string BillNo = Details.Split('&')[0].Replace("A", "");
            string sql = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
            DataRow drNow = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("@bankorder_orderno", BillNo));
            if (drNow != null)
            {
                string bankorder_returnurl = drNow["bankorder_returnurl"].ToString();
                string bankorder_serialno = drNow["bankorder_serialno"].ToString();
                string bankorder_user = drNow["bankorder_user"].ToString();
                string bankorder_money = drNow["bankorder_money"].ToString();
                string bankorder_statu = drNow["bankorder_statu"].ToString();
                string bankorder_attach = drNow["bankorder_attach"].ToString();

                string sqlUser = "select user_key from cyrifen_user where user_code=@user_code";
                DataRow drUser = DBHelper.ExecuteReader(sqlUser, true, DBHelper.CreateParameter("@user_code", bankorder_user));
                string userKey = drUser["user_key"].ToString();

                //更新订单状态
                if (bankorder_statu != "2")
                {
                    // OrderStatus drives completion here. Because of the stored-status guard,
                    // reloading this page after the notification already finished the order
                    // performs no second update.
                    if (OrderStatus == "88")//支付成功
                    {
                        IDbDataParameter[] pas = new IDbDataParameter[]{
                DBHelper.CreateParameter("@bankorder_orderno",BillNo),
                DBHelper.CreateParameter("@bankorder_apino",""),
            };
                        DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", pas);
                        bankorder_statu = "2";
                    }
                   
                }
                // The user key is part of the hashed string, but only the five order fields and
                // sign are sent. This gives the same signature that the notification path builds
                // by appending "&key=" separately.
                string toSign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}&key={5}", bankorder_serialno, bankorder_user, bankorder_money, bankorder_statu, bankorder_attach, userKey);
                string sign1 = AES.MD5(toSign).ToLower();
                StringBuilder sb = new StringBuilder();
                // Every value is attribute-encoded before it is placed in the form. The script
                // submits the form on load, so the browser carries the fields to the return URL as
                // a POST.
                sb.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlAttributeEncode(bankorder_returnurl));
                sb.AppendFormat("<input type='hidden' name='serialno' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_serialno));
                sb.AppendFormat("<input type='hidden' name='user' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_user));
                sb.AppendFormat("<input type='hidden' name='money' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_money));
                sb.AppendFormat("<input type='hidden' name='statu' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_statu));
                sb.AppendFormat("<input type='hidden' name='attach' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_attach));
                sb.AppendFormat("<input type='hidden' name='sign' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(sign1));
                sb.Append("</form>");
                sb.Append("<script type='text/javascript'>document.getElementById('frm').submit();</script>");
                Response.Write(sb.ToString());
            }
        
        }
        else
        {
            Response.Write("验签失败");
        }
    }
}
