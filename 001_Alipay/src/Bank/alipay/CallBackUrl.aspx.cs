/*
 * Receives the Alipay asynchronous trade notification and collects all query-string parameters
 * into a sorted map. The map goes with notify_id and sign to Notify.Verify. When verification
 * passes and out_trade_no matches a local order, the order is completed for a finished or
 * successful trade status. A signed summary is then posted to the order's callback URL before
 * "success" is returned. A failed verification or an empty query string returns "fail", and a
 * verified notification for an unknown order writes no body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;
using Com.Alipay;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using AliPay;

public partial class Bank_alipay_CallBackUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The raw fields are logged before any verification, so failed notifications are recorded
        // as well.
        Log.WriteSysLog("Temp/alipay", Request["trade_no"] + "&" + Request["order_no"] + "&" + Request["total_fee"] + "&" + Request["trade_status"]  + "&" + Request["out_channel_type"] + "&" + Request["out_channel_amount"]);

        SortedDictionary<string, string> sArray = GetRequestGet();
        // Only query-string parameters are collected. A notification that carries its fields
        // solely in a form body yields an empty map and is answered with fail.
        if (sArray.Count > 0)
        {
            Notify aliNotify = new Notify();
            bool verifyResult = aliNotify.Verify(sArray, Request["notify_id"], Request["sign"]);
            if (verifyResult)
            {
                string apiOrderNo = Request["trade_no"];
                string orderno = Request["out_trade_no"];
                string total_amount = Request["total_fee"];
                string subject = Request["subject"];
                string body = Request["body"];
                string buyer_email = Request["buyer_email"];
                string status = Request["trade_status"];
                string payrmb = Request["extra_common_param"];
                string sql = "select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno";
                DataRow drNow = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("@bankorder_orderno", orderno));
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
                        // Both TRADE_FINISHED and TRADE_SUCCESS complete the order, and Alipay's
                        // trade_no is stored as @bankorder_apino. Any other status leaves the
                        // order unchanged but still triggers the downstream notice with the stored
                        // status.
                        if (Request["trade_status"] == "TRADE_FINISHED" || Request["trade_status"] == "TRADE_SUCCESS")
                        {
                            IDbDataParameter[] pas = new IDbDataParameter[]{
                    DBHelper.CreateParameter("@bankorder_orderno",orderno),
                    DBHelper.CreateParameter("@bankorder_apino",apiOrderNo),
                };
                            DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", pas);
                            bankorder_statu = "2";
                        }
                    }
                    // The downstream sign is the lowercase MD5 of the posted string plus "&key="
                    // and the user's key. The key is not included in PostData.
                    string toSign = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}", bankorder_serialno, bankorder_user, bankorder_money, bankorder_statu, bankorder_attach);
                    string sign = AES.MD5(toSign+"&key="+userKey ).ToLower();
                    NetHelper hp = new NetHelper();
                    hp.Url = bankorder_callbackurl;
                    hp.Method = NetHelper.RequestMethod.POST;
                    hp.PostData = toSign + "&sign=" + sign;
                    hp.SendRequest();

                    // success is written only after the order is found and the downstream POST has
                    // been sent. Response.End stops further page processing.
                    Response.Write("success");
                    Response.End();
                }
            }
            else
            {
                Response.Write("fail");
                Response.End();
            }
        }
        else
        {
            Response.Write("fail");
            Response.End();
        }

    }
    /// <summary>
    /// 获取get请求的数据
    /// </summary>
    /// <returns></returns>
    public SortedDictionary<string, string> GetRequestGet()
    {
        // Keys come from QueryString.AllKeys, which already merges repeated names, so Add sees
        // each key once and a repeated parameter arrives from Request as one comma-joined value.
        // SortedDictionary orders keys with the default string comparer, so the verifier gets the
        // same order however the URL lists the parameters.
        int i = 0;
        SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
        NameValueCollection coll;
        //Load query string variables into NameValueCollection variable.
        coll = Request.QueryString;

        // Get all keys into a string array.
        String[] requestItem = coll.AllKeys;

        for (i = 0; i < requestItem.Length; i++)
        {
            sArray.Add(requestItem[i], Request[requestItem[i]]);
        }

        return sArray;
    }
}
