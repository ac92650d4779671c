/*
 * Handles the browser return from e138 with the same signature check as the e138 notification
 * page. It completes the matching order on a success status and renders a self-submitting form
 * that posts signed order fields to the order's return URL. Order lookup, the user-key fetch and
 * cyrifen_BankOrderComplete are shared with the notification page, so whichever request arrives
 * first performs the completion. Here the statu sent onward is the Status received from e138, not
 * the stored order status.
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


public partial class Bank_e138_ReturnUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string SerialNo = Request["SerialNo"];
        string UserID = Request["UserID"];
        string Money = Request["Money"];
        string Status = Request["Status"];
        string AttachString = Request["AttachString"];
        string VerifyString = Request["VerifyString"];
        DataRow drAPI = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='e138'", true);
        string merchantKey = drAPI["bankapi_key"].ToString();
        // The verification string and its lowercase MD5 with "&MerchantKey=" appended are built
        // exactly as on the notification page, so one gateway signature validates on both.
        string toVerify = string.Format("SerialNo={0}&UserID={1}&Money={2}&Status={3}&AttachString={4}", SerialNo, UserID, Money, Status, AttachString);

        string verify = Utils.MD5(toVerify + "&MerchantKey=" + merchantKey).ToLower();
        // Logged before the comparison, so mismatched returns are recorded together with the
        // signature they carried.
        CyriFen.Log.WriteSysLog("Temp/e138", toVerify + "&VerifyString=" + VerifyString);
        DataRow drNow;
        if (verify.Equals(VerifyString))
        {

            string sql = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
            drNow = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("@bankorder_orderno", SerialNo));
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
                    // The stored status is not updated locally after completion. That has no
                    // effect below, because the onward statu and sign use Status directly.
                    if (Status=="2")//支付成功
                    {
                        IDbDataParameter[] pas = new IDbDataParameter[]{
                DBHelper.CreateParameter("@bankorder_orderno",SerialNo),
                DBHelper.CreateParameter("@bankorder_apino",""),
            };
                        DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", pas);
                    }
                }
                // The hash input puts the gateway Status in the statu slot and the user key last,
                // e.g. Status "2" gives "...&statu=2&attach=...&key=K". The form's statu field
                // carries the same Status, so the merchant can rebuild the sign from the posted
                // values plus its key.
                string toSign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}&key={5}", bankorder_serialno, bankorder_user, bankorder_money, Status, bankorder_attach, userKey);
                string sign = AES.MD5(toSign).ToLower();
                StringBuilder sb = new StringBuilder();
                // All values are attribute-encoded, and the trailing script submits the form on
                // load so the browser delivers the fields to the return URL by POST.
                sb.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlAttributeEncode(bankorder_returnurl));
                sb.AppendFormat("<input type='hidden' name='serialno' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_serialno));
                sb.AppendFormat("<input type='hidden' name='user' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_user));
                sb.AppendFormat("<input type='hidden' name='money' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_money));
                sb.AppendFormat("<input type='hidden' name='statu' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(Status));
                sb.AppendFormat("<input type='hidden' name='attach' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(bankorder_attach));
                sb.AppendFormat("<input type='hidden' name='sign' value=\"{0}\" >", HttpUtility.HtmlAttributeEncode(sign));
                sb.Append("</form>");
                sb.Append("<script type='text/javascript'>document.getElementById('frm').submit();</script>");
                Response.Write(sb.ToString());
            }
        }
        else
        {
            // A mismatched signature writes only this message. No lookup, completion or form
            // follows.
            Response.Write("验签失败");
        }
    }
}
