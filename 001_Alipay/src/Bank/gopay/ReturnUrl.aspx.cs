/*
 * Handles the return from the gopay gateway. It rebuilds a bracketed string from the posted
 * response fields plus the gopay key stored in cyrifen_bankapi, MD5-hashes it and compares the
 * result with signValue. If the hash matches and respCode is "0000", it loads the bank order by
 * merOrderNum and runs cyrifen_BankOrderComplete unless the order's status is already "2". It then
 * signs the order fields with the owning user's key and writes an auto-submitting form that posts
 * them to the order's stored return URL. Any hash mismatch or other respCode writes a
 * RespCode=9999 reply instead.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using CyriFen;
using System.Security.Cryptography;

public partial class Bank_gopay_ReturnUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //以下为应答的所有报文域
        string version = Request.Form["version"];
        string charset = Request.Form["charset"];
        string language = Request.Form["language"];
        string signType = Request.Form["signType"];
        string tranCode = Request.Form["tranCode"];
        string merchantID = Request.Form["merchantID"];
        string merOrderNum = Request.Form["merOrderNum"];
        string tranAmt = Request.Form["tranAmt"];
        string feeAmt = Request.Form["feeAmt"];
        string frontMerUrl = Request.Form["frontMerUrl"];
        string backgroundMerUrl = Request.Form["backgroundMerUrl"];
        string tranDateTime = Request.Form["tranDateTime"];
        string tranIP = Request.Form["tranIP"];
        string respCode = Request.Form["respCode"];
        string msgExt = Request.Form["msgExt"];
        string orderId = Request.Form["orderId"];
        string gopayOutOrderId = Request.Form["gopayOutOrderId"];
        string bankCode = Request.Form["bankCode"];
        string tranFinishTime = Request.Form["tranFinishTime"];
        string merRemark1 = Request.Form["merRemark1"];
        string merRemark2 = Request.Form["merRemark2"];
        string currencyType = Request["currencyType"];
        string merURL = Request["merURL"];
        string virCardNoIn = Request["virCardNoIn"];

        string serverSign = Request.Form["signValue"];//通知的verficationCode

        // The key is only appended to the text being hashed. It is never echoed in any output.
        DataRow bankapi = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='gopay'", true);
        string key = bankapi["bankapi_key"].ToString();

        //拼接的字符串：注意如果没有后面四个null的话紧紧是signValue之前的部分
        String plain = "version=[" + version + "]tranCode=[" + tranCode + "]merchantID=[" + merchantID + "]"
            + "merOrderNum=[" + merOrderNum + "]tranAmt=[" + tranAmt + "]feeAmt=[" + feeAmt + "]tranDateTime=[" + tranDateTime + "]"
            + "frontMerUrl=[" + frontMerUrl + "]backgroundMerUrl=[" + backgroundMerUrl + "]orderId=[" + orderId + "]"
            + "gopayOutOrderId=[" + gopayOutOrderId + "]tranIP=[" + tranIP + "]respCode=[" + respCode + "]";
        // gopayServerTime is always added empty here. VerficationCode carries the key and closes
        // the string, so field order and the name=[value] wrapping must match the gateway byte for
        // byte. A missing field concatenates as empty, giving for example "feeAmt=[]".
        plain = plain + "gopayServerTime=[]";
        plain = plain + "VerficationCode=[" + key + "]";
        string strMd5 = AES.MD5(plain);
        // Equals is case-sensitive, so AES.MD5 must produce the same letter case the gateway uses
        // in signValue. The && means respCode is only examined after the hash matches.
        if (strMd5.Equals(serverSign) && respCode.Equals("0000"))
        {
            #region 订单处理
            string getOrderSQL = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
            // Orders are looked up by the merchant order number from the gateway. If no row comes
            // back, nothing is written to the response.
            DataRow dataOrder = DBHelper.ExecuteReader(getOrderSQL, true, DBHelper.CreateParameter("@bankorder_orderno", merOrderNum));

            if (dataOrder != null)
            {
                string bankorder_returnurl = dataOrder["bankorder_returnurl"].ToString();
                string bankorder_serialno = dataOrder["bankorder_serialno"].ToString();
                string bankorder_user = dataOrder["bankorder_user"].ToString();
                string bankorder_money = dataOrder["bankorder_money"].ToString();
                string bankorder_statu = dataOrder["bankorder_statu"].ToString();
                string bankorder_attach = dataOrder["bankorder_attach"].ToString();
 
                string getUserSQL = "select user_key from cyrifen_user where user_code=@user_code";
                DataRow dataUser = DBHelper.ExecuteReader(getUserSQL, true, DBHelper.CreateParameter("@user_code", bankorder_user));
                // userkey signs the post forwarded to the merchant, not the gateway exchange.
                string userkey = dataUser["user_key"].ToString();

                // Checking the status first keeps completion to a single run. A repeated return
                // for an order already at "2" skips the stored procedure but still rebuilds and
                // resends the form.
                if (bankorder_statu != "2")
                {
                    IDbDataParameter[] parameter = new IDbDataParameter[]{
                                            DBHelper.CreateParameter("@bankorder_orderno", merOrderNum),
                                            DBHelper.CreateParameter("@bankorder_apino", orderId)                                            
                                        };

                    // The procedure receives both our order number and the gateway's orderId. Its
                    // return value is ignored.
                    DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", parameter);
                }
                // The status is forced to "2" so the signature and form report completion whether
                // the procedure ran now or earlier.
                bankorder_statu = "2";
                // The merchant verifies by rebuilding this exact string in this order. For
                // example: serialno=S1&user=u1&money=10.00&statu=2&attach=&key=K.
                string toSign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}&key={5}",
                    bankorder_serialno,
                    bankorder_user,
                    bankorder_money,
                    bankorder_statu,
                    bankorder_attach,
                    userkey);
                // The hex digest is lowercased, so the receiver must compare it in lowercase.
                string mySignMD5 = AES.MD5(toSign).ToLower();
                StringBuilder backUrl = new StringBuilder();
                // Each value is HTML-encoded only for placement inside the quoted attribute. The
                // signature was computed on the raw, unencoded values.
                backUrl.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlEncode(bankorder_returnurl));
                backUrl.AppendFormat("<input type='hidden' name='serialno' value=\"{0}\" >", HttpUtility.HtmlEncode(bankorder_serialno));
                backUrl.AppendFormat("<input type='hidden' name='user' value=\"{0}\" >", HttpUtility.HtmlEncode(bankorder_user));
                backUrl.AppendFormat("<input type='hidden' name='money' value=\"{0}\" >", HttpUtility.HtmlEncode(bankorder_money));
                backUrl.AppendFormat("<input type='hidden' name='statu' value=\"{0}\" >", HttpUtility.HtmlEncode(bankorder_statu));
                backUrl.AppendFormat("<input type='hidden' name='attach' value=\"{0}\" >", HttpUtility.HtmlEncode(bankorder_attach));
                backUrl.AppendFormat("<input type='hidden' name='sign' value=\"{0}\" >", HttpUtility.HtmlEncode(mySignMD5));
                backUrl.Append("</form>");

                // The inline script submits the form as soon as the page loads, so the browser
                // moves on without a click.
                backUrl.Append("<script type='text/javascript'>document.getElementById('frm').submit();</script>");
                Response.Write(backUrl.ToString());
                Response.Write("RespCode=0000|JumpURL=");
                return;
            }
            #endregion
        }
        else
        {
            // Reached for both a hash mismatch and any respCode other than "0000".
            Response.Write("RespCode=9999|JumpURL=");
            Response.Write("验签失败");
        }

    }

}
