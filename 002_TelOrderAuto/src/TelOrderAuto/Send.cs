/*
 * Submits one top-up order to one channel. MainServ calls the method named after the order's
 * channel key, on a thread pool thread. Each method builds the request from order fields and
 * channel settings (user, key, extdata, URLs) and signs it with AES.MD5 over that channel's own
 * field layout. It sends the request, reduces the reply to a code, and maps that code to an
 * outcome. Codes the method accepts are only logged through Common.WriteLog. Any other code closes
 * the order through Common.TelOrderComplete with status -1, or with 3 for a channel-specific set
 * of codes. Exceptions are written to a per-channel debug log under Temp.
 */
using System;
using System.Text;
using CyriFen;
using System.Xml;
using System.Web;

namespace TelOrderAuto
{
    public class Send
    {
        /// <summary>
        /// VmaPay
        /// </summary>
        /// <param name="order"></param>
        public static void vmapay(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string user = api.user;
                string telNo = order.telno;
                string money = order.money;
                string orderNo = order.orderno;
                string callBackUrl = api.callbackurl;
                string key = api.key;

                //sign
                string signStr = string.Format("user={0}&serialno={1}&money={2}&telno={3}&callbackurl={4}",
                    user, orderNo, money, telNo, callBackUrl);
                // The signature covers the same string that is posted, plus "&key=" and the key,
                // lower-cased. The key itself is never posted, and changing field order or money
                // format changes the signature.
                string sign = AES.MD5(signStr + "&key=" + key).ToLower();
                //postData
                string postData = signStr + "&sign=" + sign;

                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData;
                // The whole response body is treated as the code. Surrounding whitespace or extra
                // text therefore matches none of the codes below, and the order completes with -1.
                string strReturn = http.SendRequest();

                //处理返回数据
                string msg = Common.BuilderErrorMsg(order.api, strReturn);

                // Only "008" skips completion and just logs. The codes 006, 012, 005, 002, 003 and
                // 010 complete with status 3, and every other reply, including an empty one,
                // completes with -1.
                if (strReturn != "008")
                {
                    int status = -1;
                    if (strReturn == "006"
                        || strReturn == "012"
                        || strReturn == "005"
                        || strReturn == "002"
                        || strReturn == "003"
                        || strReturn == "010")
                    {
                        status = 3;
                    }

                    Common.TelOrderComplete(order, api.code, api.name, msg, status);
                }
                else
                {
                    Common.WriteLog(order, api.code, api.name, msg);
                }

            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\vmapayDebug", ex.ToString());
            }
        }

        /// <summary>
        /// Lashou
        /// </summary>
        /// <param name="order"></param>
        public static void lashou(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string user = api.user;
                string telNo = order.telno;
                string money = order.money;
                string orderNo = order.orderno;
                string callBackUrl = api.callbackurl;
                string isLocalPay = "0";
                // isLocalPay is "1" only when the province text contains "浙江". Any other province,
                // including an empty one, gives "0".
                if (order.province.Contains("浙江"))
                {
                    isLocalPay = "1";
                }
                // extdata is passed through Utils.MD5 first, and that result, not the raw value,
                // goes into both the signature and the request.
                string payPwd = Utils.MD5(api.extdata);
                string key = api.key;

                //sign
                string sign = "";
                // The fields are concatenated with no separators and the key both first and last.
                // The result keeps whatever case AES.MD5 returns.
                sign = AES.MD5(key +
                            user +
                            telNo +
                            money +
                            orderNo +
                            isLocalPay +
                            payPwd +
                            key);

                //postData
                string postData = string.Format("UserID={0}&Phone={1}&Money={2}&OrderNo={3}&IsLocalPay={4}&PayPwd={5}&NoticeUrl={6}&Sign={7}",
                   user, telNo, money, orderNo, isLocalPay, payPwd, callBackUrl, sign);

                //send
                NetHelper http = new NetHelper();
                // The parameters are appended to the URL as they are, with no URL encoding, and
                // sent as a GET with no body.
                http.Url = api.submiturl + "?" + postData;
                http.Method = NetHelper.RequestMethod.GET;
                string strReturn =http.SendRequest();

                // An XML reply is reduced to its ErrCode text, so "<ErrCode>000</ErrCode>" becomes
                // "000". A reply without that tag is compared as the whole body.
                if (strReturn.Contains("<ErrCode>"))
                {
                    strReturn = Utils.GetValue(strReturn, "<ErrCode>", "</ErrCode>");
                }

                //处理返回数据
                string msg = Common.BuilderErrorMsg(order.api, strReturn);
                // "000" only logs, while 004, 301 and 303 complete with status 3 and anything else
                // with -1.
                if (strReturn != "000")
                {
                    int status = -1;
                    if (strReturn == "004" || strReturn == "301"|| strReturn == "303")
                    {
                        status = 3;
                    }

                    Common.TelOrderComplete(order, api.code, api.name, msg, status);
                }
                else
                {
                    Common.WriteLog(order, api.code, api.name, msg);
                }

            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\lashouDebug", ex.ToString());
            }
        }

        /// <summary>
        /// E138
        /// </summary>
        /// <param name="order"></param>
        public static void e138(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string user = api.user;
                string telNo = order.telno;
                string money = order.money;
                string orderNo = order.orderno;
                // operators "移动" gives "1", "联通" gives "2", and any other value, including an
                // empty one, gives "3".
                string phoneType = order.operators == "移动" ? "1" : order.operators == "联通" ? "2" : "3";
                string key = api.key;

                //sign
                string signStr = string.Format("agentid={0}&orderid={1}&money={2}&telephonetype={3}&mobilenum={4}",
                    user, orderNo, money, phoneType, telNo);
                // Works like vmapay, except that the key is appended as "&merchantKey=" and the
                // lower-cased digest is posted as verifyString.
                string sign = AES.MD5(signStr + "&merchantKey=" + key).ToLower();
                //postData
                string postData = signStr + "&verifyString=" + sign;

                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData;
                string strReturn = http.SendRequest();

                //处理返回数据
                string msg = Common.BuilderErrorMsg(order.api, strReturn);

                // As with vmapay, only "008" avoids completion, but the status-3 set differs: 001
                // gives 3 here and 003 gives -1.
                if (strReturn != "008")
                {
                    int status = -1;
                    if (strReturn == "006"
                        || strReturn == "012"
                        || strReturn == "005"
                        || strReturn == "001"
                        || strReturn == "002"
                        || strReturn == "010")
                    {
                        status = 3;
                    }

                    Common.TelOrderComplete(order, api.code, api.name, msg, status);
                }
                else
                {
                    Common.WriteLog(order, api.code, api.name, msg);
                }

            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\e138Debug", ex.ToString());
            }
        }

        /// <summary>
        /// VBestPay
        /// </summary>
        /// <param name="order"></param>
        public static void vbestpay(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string user = api.user;
                string orderNo = order.orderno;
                // type is fixed at "004", and province, city and company are empty. They still
                // appear in both the signed and posted strings, as in
                // "...&province=&city=&company=&money=50".
                string type = "004";
                string province = "";
                string city = "";
                string company = "";
                string telNo = order.telno;
                string money = order.money;
                string key = api.key;

                //sign
                string signStr = string.Format("agentid={0}&orderid={1}&usercode={2}&type={3}&province={4}&city={5}&company={6}&money={7}",
                    user, orderNo, telNo, type, province, city, company, money);
                string sign = AES.MD5(signStr + "&key=" + key).ToLower();
                //postData
                string postData = signStr + "&sign=" + sign;

                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData;
                string strReturn = http.SendRequest();

                //处理返回数据
                if (strReturn.Contains("root"))
                {
                    // Only a reply containing "root" is parsed. If it is not well-formed XML, or
                    // the code or msg node is missing, an exception is thrown, logged, and the
                    // order is not completed here.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strReturn);
                    string code = xmlDoc.SelectSingleNode("/root/code").InnerText.Trim();
                    string msg = xmlDoc.SelectSingleNode("/root/msg").InnerText.Trim();

                    // "028" only logs. Every other code completes with -1 and the channel's own
                    // msg text; there is no status-3 case and no BuilderErrorMsg lookup.
                    if (code == "028")
                    {
                        Common.WriteLog(order, api.code, api.name, msg);
                    }
                    else
                    {
                        Common.TelOrderComplete(order, api.code, api.name, msg, -1);
                    }
                }
                else
                {
                    // An empty reply, or one without "root", completes with -1 and a fixed
                    // message.
                    Common.TelOrderComplete(order, api.code, api.name, "没有返回数据", -1);
                }
            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\vbestpayDebug", ex.ToString());
            }
        }

        /// <summary>
        /// JiuJiu
        /// </summary>
        /// <param name="order"></param>
        public static void jiujiu(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string url = api.submiturl;
                string user = api.user;
                string key = api.key;
                string callBackUrl = api.callbackurl;
                string orderNo = order.orderno;
                string telNo = order.telno;
                string money = order.money;
                string extraData = api.extdata;//042|s||浙江,001|杭州,002|宁波

                // Splitting on '|' puts the first part in telType and the second, if present, in
                // location. The sample in the comment above splits into "042", "s", "", and so on,
                // giving telType 42 and location "s".
                string[] extraDatas = extraData.Split('|');
                // A first part that is empty or not numeric throws FormatException, which the
                // catch logs, and the order is not completed.
                int telType = Convert.ToInt16(extraDatas[0]);
                string location = "";
                if (extraDatas.Length > 1)
                {
                    location = extraDatas[1];
                }

                // _99douInterface sends the request itself. It gets the URL, user, key and
                // callback URL here, and Huafei gets the order number, phone, an empty string, 1,
                // money, location and telType.
                _99douInterface access = new _99douInterface(url, user, key, callBackUrl);
                string strReturn = access.Huafei(orderNo, telNo, "", 1, money, location, telType);
                if (strReturn.Contains("<response>"))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strReturn);
                    string code = xmlDoc.SelectSingleNode("/response/code").InnerText;
                    string msg = xmlDoc.SelectSingleNode("/response/msg").InnerText;
                    // The msg read from the reply is replaced by BuilderErrorMsg's text for the
                    // code, so the channel's own message is not stored.
                    msg = Common.BuilderErrorMsg(order.api, code);

                    // "0000" only logs, while 0006 and 0007 complete with status 3 and other codes
                    // with -1.
                    if (code != "0000")
                    {
                        int status = -1;
                        if (code == "0006" || code == "0007")
                        {
                            status = 3;
                        }

                        Common.TelOrderComplete(order, api.code, api.name, msg, status);
                    }
                    else
                    {
                        Common.WriteLog(order, api.code, api.name, msg);
                    }
                }
                else
                {
                    Common.TelOrderComplete(order, api.code, api.name, "没有返回数据", -1);
                }

            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\jiujiuDebug", ex.ToString());
            }




        }

        /// <summary>
        /// 缴费通
        /// </summary>
        /// <param name="order"></param>
        public static void jiaofeitong(TelOrder order, TelApi api)
        {
            try
            {
                //api
              
                string strReturn = "";

              
                double tempMoney;
                // Money is scaled to hundredths, so "50" becomes 5000. If it does not parse,
                // strReturn stays empty, no request is made, and the order completes with -1.
                if (double.TryParse(order.money, out tempMoney))
                {
                    int money = Convert.ToInt32(tempMoney * 100);
                    // JFT keeps its connection flags and mutex static, so a new instance for each
                    // order still reuses an existing login.
                    JFT jft = new JFT();

                    strReturn = jft.PhonePay(order.telno, money, order.orderno);
                }
               
                //处理返回数据
                string msg = Common.BuilderErrorMsg(order.api, strReturn);
                //0成功，1处理中
                if (strReturn != "0" && strReturn != "1")
                {
                    // Library codes 2, 3, 6 and 8 give status 3. Everything else gives -1,
                    // including JFT's own -100 and -99 and the empty string from an exception.
                    int status = -1;
                    if (strReturn == "2"
                        || strReturn == "3"
                        || strReturn == "6"
                        || strReturn == "8")
                    {
                        status = 3;
                    }

                    Common.TelOrderComplete(order, api.code, api.name, msg, status);
                }
                else
                {
                    Common.WriteLog(order, api.code, api.name, msg);
                }

            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\jiaofeitongDebug", ex.ToString());
            }
        }

        /// <summary>
        /// E速
        /// </summary>
        /// <param name="order"></param>
        public static void esale(TelOrder order, TelApi api)
        {
            try
            {
                //api
                DateTime now = DateTime.Now;
                string user = api.user;
                // inOrderNumber is "IP", then user, then local time to the second, then
                // Utils.CreateRnd(1000, 9999). Two orders for one user in the same second
                // therefore differ only in that random part.
                string inOrderNumber = "IP" + user + now.ToString("yyyyMMddHHmmss") + Utils.CreateRnd(1000, 9999);
                string outOrderNumber = order.orderno;
                string phoneNumber = order.telno;
                // Province, city and phone class are sent as the literal "Auto", and sellPrice as
                // "None".
                string province = "Auto";
                string city = "Auto";
                string phoneClass = "Auto";
                string phoneMoney = order.money;
                string sellPrice = "None";
                string startTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                string timeOut = "600";
                string key = api.key;
                string remark = "--";
                string extdata = api.extdata;

                //sign
                string signStr = user + inOrderNumber + outOrderNumber +
                                phoneNumber + province + city +
                                phoneClass + phoneMoney + sellPrice +
                                startTime + timeOut +
                                key + extdata;
                // RecordKey is the first 16 characters of AES.MD5 over all the fields
                // concatenated, followed by key and extdata, upper-cased. Neither key nor extdata
                // is posted.
                string recordKey = AES.MD5(signStr).Substring(0, 16).ToUpper();

                //postData
                StringBuilder postData = new StringBuilder(1024);
                // The fields are joined without URL encoding, so startTime goes out with its space
                // and colons as they are.
                postData.AppendFormat("UserNumber={0}&InOrderNumber={1}&OutOrderNumber={2}&",
                                        user, inOrderNumber, outOrderNumber);
                postData.AppendFormat("PhoneNumber={0}&Province={1}&City={2}&",
                                        phoneNumber, province, city);
                postData.AppendFormat("PhoneClass={0}&PhoneMoney={1}&SellPrice={2}&",
                                        phoneClass, phoneMoney, sellPrice);
                postData.AppendFormat("StartTime={0}&TimeOut={1}&RecordKey={2}&Remark={3}",
                                        startTime, timeOut, recordKey, remark);
                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData.ToString();
                string xmlReturn = http.SendRequest();
                // Only the text inside <result> is used, so "<result>success</result>" yields
                // "success".
                string code = Utils.GetValue(xmlReturn, "<result>", "</result>");
                //处理返回数据
                string msg = Common.BuilderErrorMsg(order.api, code);

                // "success" only logs, while nomoneyerr, areaerr and areafix complete with status
                // 3 and any other result with -1.
                if (code != "success")
                {
                    int status = -1;
                    if (code == "nomoneyerr"
                        || code == "areaerr"
                        || code == "areafix")
                    {
                        status = 3;
                    }

                    Common.TelOrderComplete(order, api.code, api.name, msg, status);
                }
                else
                {
                    Common.WriteLog(order, api.code, api.name, msg);
                }
            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\esaleDebug", ex.ToString());
            }
        }

        /// <summary>
        /// Shan
        /// </summary>
        /// <param name="order"></param>
        public static void shan(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string callBackUrl = api.callbackurl;
                string user = api.user;
                string telNo = order.telno;
                string money = order.money;
                string orderNo = order.orderno;
                string key = api.key;

                //sign
                string signStr = string.Format("ShtVer=01&Action=CZ&AgentAccount={0}&Phone={1}&Payment={2}&Orderid={3}&RetUrl={4}&Password={5}",
                                              user, telNo, money, orderNo, callBackUrl, key);
                // The signed string carries the key as Password, and the posted string puts Sign
                // in that position. The leading fields of both strings must stay the same and in
                // the same order.
                string sign = AES.MD5(signStr);

                //postData
                string postData = string.Format("ShtVer=01&Action=CZ&AgentAccount={0}&Phone={1}&Payment={2}&Orderid={3}&RetUrl={4}&Sign={5}",
                                              user, telNo, money, orderNo, callBackUrl, sign);

                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData;
                // The request is sent in GB2312, and the reply is decoded as a query string with
                // the same encoding below.
                http.Encode = "GB2312";
                string strReturn = http.SendRequest();
                //处理返回数据
                string errCode = "";
                string errMsg = strReturn;
                if (strReturn.Contains("Errorcode"))
                {
                    // A reply such as "Errorcode=0000&Errormsg=ok" gives the message "0000 ：ok".
                    // "0000" only logs, and any other code completes with -1.
                    System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(strReturn, Encoding.GetEncoding("GB2312"));
                    errCode = query["Errorcode"];
                    errMsg = query["Errormsg"];

                    errMsg = errCode + " ：" + errMsg;
                    if (errCode != "0000")
                    {
                        Common.TelOrderComplete(order, api.code, api.name, errMsg, -1);
                    }
                    else
                    {
                        Common.WriteLog(order, api.code, api.name, errMsg);
                    }
                }
                else
                {
                    // A reply without Errorcode completes with -1, using the raw reply as the
                    // message.
                    Common.TelOrderComplete(order, api.code, api.name, errMsg, -1);
                }
            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\shanDebug", ex.ToString());
            }

        }

        /// <summary>
        /// eJiaoFei
        /// </summary>
        /// <param name="order"></param>
        public static void ejiaofei(TelOrder order, TelApi api)
        {
            try
            {
                //api
                string user = api.user;
                string telNo = order.telno;
                string money = order.money;
                string orderNo = order.orderno;
                string type = "1";
                // extdata is upper-cased and used as pwd in both the signed string and the post.
                string pwd = api.extdata.ToUpper();
                string key = api.key;

                //sign
                string signStr = string.Format("userid{0}pwd{1}orderid{2}face{3}account{4}amount{5}{6}",
                                               user, pwd, orderNo, money, telNo, type, key);
                // The digest input joins each field name directly to its value and ends with the
                // key, as in "userid" + user + "pwd" + pwd + ... + key. The upper-cased result is
                // posted as userkey, and amount is fixed at "1".
                string md5 = AES.MD5(signStr).ToUpper();

                //postData
                string postData = string.Format("userid={0}&pwd={1}&orderid={2}&face={3}&account={4}&amount={5}&userkey={6}",
                                                user, pwd, orderNo, money, telNo, type, md5);

                //send
                NetHelper http = new NetHelper();
                http.Url = api.submiturl;
                http.Method = NetHelper.RequestMethod.POST;
                http.PostData = postData;
                string xmlReturn = http.SendRequest();

                //处理返回数据
                if (xmlReturn.Contains("<response>"))
                {
                    // A reply that contains "<response>" but is not well-formed, or has no error
                    // node, throws; the exception is logged and the order is not completed here.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlReturn);
                    string errorCode = xmlDoc.SelectSingleNode("/response/error").InnerText;
                    string msg = Common.BuilderErrorMsg(order.api, errorCode);

                    // "0" only logs, while 1013 completes with status 3 and any other code with
                    // -1.
                    if (errorCode != "0")
                    {
                        int status = -1;
                        if (errorCode == "1013")
                        {
                            status = 3;
                        }

                        Common.TelOrderComplete(order, api.code, api.name, msg, status);
                    }
                    else
                    {
                        Common.WriteLog(order, api.code, api.name, msg);
                    }
                }
                else
                {
                    // A reply without <response> completes with -1 and a fixed message.
                    Common.TelOrderComplete(order, api.code, api.name, "没有返回数据", -1);
                }
            }
            catch (Exception ex)
            {
                Log.WriteSysLog(@"Temp\ejiaofeiDebug", ex.ToString());
            }
        }
    }
}
