/*
 * Asks each recharge provider for the current state of one order and finishes the order once the
 * state is final. Every method takes the order and the provider's TelApi row. It signs a query
 * with api.user, the order number and api.key (some methods also use api.extdata) and sends it to
 * api.searchurl, either directly or through a helper class. It then maps the reply onto one shared
 * status code. Common.TelOrderComplete is called only when that status is non-zero. A zero status
 * makes the method return without touching the order, so the same order can be queried again
 * later.
 */
using System;
using System.Text;
using System.Xml;
using CyriFen;

namespace TelOrderAuto
{
    /// <summary>
    /// Status convention used by every method: 0 means no final answer yet, 2 means success, 3
    /// means failure and -1 means an abnormal or unrecognised result. The message passed to
    /// TelOrderComplete is chosen from the status.
    /// </summary>
    public class Search
    {
        #region 移微充值
        /// <summary>
        /// 移微支付 直接充值
        /// </summary>
        public static void vmapay(TelOrder order, TelApi api)
        {
            int status = 0;
            string user = api.user;
            string orderno = order.orderno;
            string key = api.key;
            string data = string.Format("user={0}&serialno={1}", user, orderno);
            // Signs the query string with the key appended. For example, user=u1 and order n1 give
            // an MD5 of "user=u1&serialno=n1&key=K", lowercased, which is sent as the sign field.
            // The key itself is never posted.
            string sign = AES.MD5(data + "&key=" + key).ToLower();
            string postdata = data + "&sign=" + sign;

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.Method = NetHelper.RequestMethod.POST;
            net.PostData = postdata;
            string result = net.SendRequest();

            // Only "1" leaves the order pending. Any other unrecognised reply, including an empty
            // one, becomes -1 and completes the order as abnormal.
            if (result == "2")
            {
                status = 2;
            }
            else if (result == "3")
            {
                status = 3;
            }
            else if (result == "1")
            {
                status = 0;
            }
            else
            {
                status = -1;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : (status == 3 ? "充值失败" : "充值异常");
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region 拉手充值

        /// <summary>
        /// 拉手话费 话费充值
        /// </summary>
        public static void lashou(TelOrder order, TelApi api)
        {
            int status = 0;
            string user = api.user;
            string orderno = order.orderno;
            string key = api.key;
            // Here the key wraps both sides of the signed text: MD5(key + user + orderno + key).
            // The values go in a GET query string instead of a POST body.
            string sign = Utils.MD5(key + user + orderno + key);
            string query = string.Format("UserID={0}&OrderNo={1}&Sign={2}", user, orderno, sign);

            NetHelper net = new NetHelper();
            net.Url = api.searchurl + "?" + query;
            net.Method = NetHelper.RequestMethod.GET;
            string result = net.SendRequest();

            // Only 601 and 602 are final. Every other reply keeps status 0, so this method never
            // produces -1.
            if (result == "601")
            {
                status = 2;
            }
            if (result == "602")
            {
                status = 3;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : "充值失败";
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region E138话费

        /// <summary>
        /// e138 话费充值
        /// </summary>
        public static void e138(TelOrder order, TelApi api)
        {
            int status = 0;
            string user = api.user;
            string orderno = order.orderno;
            string key = api.key;
            string data = string.Format("agentid={0}&orderid={1}", user, orderno);
            // Same pattern as vmapay, but the key is joined as merchantKey and the signature is
            // sent as verifyString.
            string sign = AES.MD5(data + "&merchantKey=" + key).ToLower();
            string postdata = data + "&verifyString=" + sign;

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.Method = NetHelper.RequestMethod.POST;
            net.PostData = postdata;
            string result = net.SendRequest();

            // These three checks are independent and match exact whole strings. Anything else,
            // including an empty reply, stays pending.
            if (result == "008")
            {
                status = 2;
            }
            if (result == "007")
            {
                status = 3;
            }
            if (result == "088")
            {
                status = -1;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : (status == 3 ? "充值失败" : "充值异常");
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region 如臣话费

        /// <summary>
        /// 如臣 话费充值
        /// </summary>
        public static void vbestpay(TelOrder order, TelApi api)
        {
            int status = 0;
            string user = api.user;
            string orderno = order.orderno;
            string key = api.key;
            string data = string.Format("agentid={0}&orderid={1}", user, orderno);
            string sign = AES.MD5(data + "&key=" + key).ToLower();
            string postdata = data + "&sign=" + sign;

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.Method = NetHelper.RequestMethod.POST;
            net.PostData = postdata;
            string result = net.SendRequest();

            string message = "没有返回数据";
            // Clears any provider order number from an earlier attempt. It is set again only when
            // the provider answers with code 099.
            order.apino = "";
            // A reply that does not contain root counts as abnormal (-1) and keeps the default
            // message.
            if (result.Contains("root"))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                string code = doc.SelectSingleNode("/root/code").InnerText.Trim();
                string statu = doc.SelectSingleNode("/root/statu").InnerText.Trim();
                message = doc.SelectSingleNode("/root/msg").InnerText.Trim();
                string apino = doc.SelectSingleNode("/root/apino").InnerText.Trim();
                // Only code 099 carries a real order state. Any other code is abnormal, and the
                // provider's msg text becomes the completion message.
                if (code == "099")
                {
                    order.apino = apino;
                    if (statu == "成功")
                    {
                        status = 2;
                    }
                    if (statu == "失败")
                    {
                        status = 3;
                        // A failure whose message reports insufficient balance is downgraded from
                        // 3 to -1, so it is not recorded as an ordinary failure.
                        if (message.Contains("余额不足"))
                        {
                            status = -1;
                        }
                    }
                }
                else
                {
                    status = -1;
                }
            }
            else
            {
                status = -1;
            }

            if (status == 0)
            {
                return;
            }
            // For -1 the provider's own message, or the no-data default, is passed on instead of a
            // fixed text.
            string msg = status == 2 ? "充值成功" : (status == 3 ? "充值失败" : message);
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region 九久话费

        public static void jiujiu(TelOrder order, TelApi api)
        {
            int status = 0;
            string msg = "";
            string host = api.searchurl;
            string partner = api.user;
            string key = api.key;
            string notify_url = api.callbackurl;

            // The shared helper uses searchurl as its host and callbackurl as the notify address.
            // Query returns an empty string when the request fails, and that lands in the
            // no-response branch below.
            _99douInterface douApi = new _99douInterface(host, partner, key, notify_url);
            string result = douApi.Query(order.orderno);

            if (result.Contains("<response>"))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                string code = doc.SelectSingleNode("/response/code").InnerText;
                string responseMsg = doc.SelectSingleNode("/response/msg").InnerText;
                // With code 0000, a status other than success or fail leaves the order pending.
                // Code 0012 is reported with the order-not-found message.
                if (code == "0000")
                {
                    string orderStatus = doc.SelectSingleNode("/response/status").InnerText;
                    if (orderStatus == "success")
                    {
                        status = 2;
                        msg = "充值成功";
                    }
                    else if (orderStatus == "fail")
                    {
                        status = 3;
                        msg = "充值失败";
                    }
                }
                else if (code == "0012")
                {
                    status = -1;
                    msg = "订单不存在";
                }
                else
                {
                    status = -1;
                    msg = "充值异常";
                }
            }
            else
            {
                status = -1;
                msg = "没有返回数据";
            }

            if (status != 0)
            {
                Common.TelOrderComplete(order, api.code, api.name, msg, status);
            }
        }

        #endregion

        #region 交费通

        public static void jiaofeitong(TelOrder order, TelApi api)
        {
            int status = 0;
            JFT jft = new JFT();
            // Maps JFT's result: 0 means failure, 2 means success, and -1 or 3 means abnormal. Any
            // other value stays pending.
            int result = jft.Search(order.orderno);
            if (result == 0)
            {
                status = 3;
            }
            else if (result == 2)
            {
                status = 2;
            }
            else if (result == -1)
            {
                status = -1;
            }
            else if (result == 3)
            {
                status = -1;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : (status == 3 ? "充值失败" : "充值异常");
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region 易销充值

        public static void esale(TelOrder order, TelApi api)
        {
            int status = 0;
            string userNumber = api.user;
            // The fixed InOrderNumber "None" and QueryType "P" go into both the signature and the
            // posted fields, so they must match in both places.
            string inOrderNumber = "None";
            string outOrderNumber = order.orderno;
            string queryType = "P";
            string key = api.key;
            // The record key is the first 16 characters of the MD5 of the six values joined with
            // no separators, uppercased. The order is user, "None", order number, "P", key,
            // extdata.
            string recordKey = AES.MD5(string.Concat(userNumber, inOrderNumber, outOrderNumber, queryType, key, api.extdata)).Substring(0, 16).ToUpper();
            string remark = "--";

            StringBuilder data = new StringBuilder(1024);
            data.AppendFormat("UserNumber={0}&InOrderNumber={1}&OutOrderNumber={2}", userNumber, inOrderNumber, outOrderNumber);
            data.AppendFormat("&QueryType={0}&RecordKey={1}&Remark={2}", queryType, recordKey, remark);

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.PostData = data.ToString();
            net.Method = NetHelper.RequestMethod.POST;
            string result = net.SendRequest();

            // Both checks run in order. If a reply somehow held both payResult values, 4 (success)
            // would win.
            if (result.Contains("<result>success</result>") && result.Contains("<payResult>5</payResult>"))
            {
                status = 3;
            }
            if (result.Contains("<result>success</result>") && result.Contains("<payResult>4</payResult>"))
            {
                status = 2;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : "充值失败";
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }

        #endregion

        #region SHAN充值
        public static void shan(TelOrder order, TelApi api)
        {
            int status = 0;
            string user = api.user;
            string orderno = order.orderno;
            string key = api.key;
            // The signature covers a form that includes Password set to the key. The posted form
            // then replaces Password with Sign, so the key is hashed but not sent.
            string data = string.Format("ShtVer=01&Action=CX&AgentAccount={0}&Orderid={1}&Password={2}", user, orderno, key);
            string sign = AES.MD5(data);
            data = string.Format("ShtVer=01&Action=CX&AgentAccount={0}&Orderid={1}&Sign={2}", user, orderno, sign);

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.PostData = data;
            net.Method = NetHelper.RequestMethod.POST;
            // The request is configured with the GB2312 encoding for this provider only.
            net.Encode = "GB2312";
            string result = net.SendRequest();

            if (result.Contains("Errorcode=0000") && result.Contains("Orderstatu_int=26"))
            {
                status = 3;
            }
            if (result.Contains("Errorcode=0000") && result.Contains("Orderstatu_int=16"))
            {
                status = 2;
            }
            // Errorcode 0011 is checked last, so it overrides the other matches and completes the
            // order as abnormal.
            if (result.Contains("Errorcode=0011"))
            {
                status = -1;
            }

            if (status == 0)
            {
                return;
            }
            string msg = status == 2 ? "充值成功" : "充值失败";
            Common.TelOrderComplete(order, api.code, api.name, msg, status);
        }
        #endregion

        #region 易缴费充值
        public static void ejiaofei(TelOrder order, TelApi api)
        {
            int status = 0;
            string msg = "";
            string userid = api.user;
            string orderid = order.orderno;
            // The uppercased extdata value is used as pwd both in the signature and in the posted
            // form.
            string pwd = api.extdata.ToUpper();
            string key = api.key;

            // Names and values are concatenated with no separators, then the key is added. For
            // example, userid u1, pwd P and orderid o1 give "useriduPpwd..." in the form
            // "useridu1pwdPorderido1" followed by the key, and its uppercase MD5 is sent as
            // userkey.
            string data = string.Format("userid{0}pwd{1}orderid{2}{3}", userid, pwd, orderid, key);
            string userkey = AES.MD5(data).ToUpper();
            data = string.Format("userid={0}&pwd={1}&orderid={2}&userkey={3}", userid, pwd, orderid, userkey);

            NetHelper net = new NetHelper();
            net.Url = api.searchurl;
            net.PostData = data;
            net.Method = NetHelper.RequestMethod.POST;
            string result = net.SendRequest();

            if (result.Contains("<response>"))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                string error = doc.SelectSingleNode("/response/error").InnerText;
                string porderid = doc.SelectSingleNode("/response/Porderid").InnerText;
                if (error == "0")
                {
                    order.apino = porderid;
                    string state = doc.SelectSingleNode("/response/state").InnerText;
                    // States 1 and 3 both count as success and state 2 counts as failure. Any
                    // other state with error 0 leaves the order pending, although the provider
                    // order number has already been stored.
                    if (state == "1" || state == "3")
                    {
                        status = 2;
                        msg = "充值成功";
                    }
                    else if (state == "2")
                    {
                        status = 3;
                        msg = "充值失败";
                    }
                }
                else if (error == "1007")
                {
                    status = -1;
                    msg = "订单不存在";
                }
                else
                {
                    status = -1;
                    msg = "充值异常";
                }
            }
            else
            {
                status = -1;
                msg = "没有返回数据";
            }

            if (status != 0)
            {
                Common.TelOrderComplete(order, api.code, api.name, msg, status);
            }
        }
        #endregion
    }
}
