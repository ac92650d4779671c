/*
 * Handles the Ecpss server-to-server payment notification. It rebuilds the gateway signature from
 * BillNo, Amount, Succeed and the stored ecpss merchant key. Only when that signature matches does
 * it load the local order, mark it complete on success and forward a signed result to the order's
 * own callback URL. The order row, the owning user's key and the procedure
 * cyrifen_BankOrderComplete are shared with the other gateway pages, which follow the same
 * sequence: look up, complete, re-sign, notify. The gateway receives "ok" after a matched
 * signature and "fail" otherwise.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;
using Com.Alipay;
using System.Security.Cryptography;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using AliPay;
public partial class Bank_Ecpss_CallBackUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string BillNo = Request["BillNo"];
        string Amount = Request["Amount"];
        string Succeed = Request["Succeed"];
        string Result = Request["Result"];
        string MD5info = Request["MD5info"];
        string SignMD5info = Request["SignMD5info"];
        //查询bankapi表获取商户KEY
        DataRow drAPI = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='ecpss'", true);
        string merchantKey = drAPI["bankapi_key"].ToString();
        // Fields are joined with '&' in a fixed order and the merchant key goes last, e.g. BillNo
        // B1, Amount 10.00, Succeed 88 and key K give "B1&10.00&88&K". The hex digest is
        // uppercased because Equals below compares case-sensitively.
        string toVerify = string.Format("{0}&{1}&{2}&{3}", BillNo, Amount, Succeed, merchantKey);
        string verify = Utils.MD5(toVerify).ToUpper();
        // The log is written before the comparison, so rejected notifications are recorded too. It
        // holds the received SignMD5info but leaves the merchant key out.
        CyriFen.Log.WriteSysLog("Temp/ecpss", string.Format("{0}&{1}&{2}", BillNo, Amount, Succeed) + "&SignMD5info=" + SignMD5info);
        if (verify.Equals(SignMD5info))
        {
            string sql = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
            DataRow drNow = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("@bankorder_orderno", BillNo));
            if (drNow != null)
            {
                string bankorder_callbackurl = drNow["bankorder_callbackurl"].ToString();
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
                    // Completion runs only while the stored status is not "2", so a repeated
                    // notification for a finished order does not call the procedure twice. The
                    // local copy is set to "2" afterwards so the forwarded message reports the new
                    // state.
                    if (Succeed == "88")//支付成功
                    {
                        IDbDataParameter[] pas = new IDbDataParameter[]{
                DBHelper.CreateParameter("@bankorder_orderno",BillNo),
                DBHelper.CreateParameter("@bankorder_apino",""),
            };
                        DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", pas);
                        bankorder_statu = "2";
                    }
                }
                // The string posted downstream carries serialno, user, money, statu and attach.
                // Its sign is the lowercase MD5 of that same string plus "&key=" and the user's
                // key, so the key itself is never posted.
                string toSign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}", bankorder_serialno, bankorder_user, bankorder_money, bankorder_statu, bankorder_attach);
                string sign = AES.MD5(toSign + "&key=" + userKey).ToLower();

                NetHelper hp = new NetHelper();
                hp.Url = bankorder_callbackurl;
                hp.Method = NetHelper.RequestMethod.POST;
                hp.PostData = toSign + "&sign=" + sign;
                hp.SendRequest();

            }
            // The acknowledgement is written even when no order matches BillNo, because only the
            // signature decides between ok and fail.
            Response.Write("ok");
            Response.End();
        }
        else
        {
            Response.Write("fail");
        }
    }
}
