/*
 * Client for a recharge provider's signed form-POST API. Each public call builds a parameter
 * dictionary and passes it to Post. Post adds the partner, method, sign type and, inside an
 * ASP.NET request, the caller's address. It then signs the parameters, URL-encodes them and sends
 * them through PostRequest. The same signing routine also checks signatures on replies
 * (VerifySign) and on asynchronous notifications (VerifyNotify). Transport errors are caught in
 * the public methods. Huafei and Query turn them into an empty string, and Direct turns them into
 * -1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Xml;
using CyriFen;

namespace TelOrderAuto
{
    /// <summary>
    /// Holds the host, partner id, key and notify URL given to the constructor. They are read-only
    /// after construction.
    /// </summary>
    public class _99douInterface
    {
        private const string CHAR_SET = "UTF-8";

        private string partner = string.Empty;
        private string key = string.Empty;
        private string host = string.Empty;
        private string notify_url = string.Empty;		

        public _99douInterface(string host, string partner, string key, string notify_url)
        {
            this.host = host;
            this.partner = partner;
            this.key = key;
            this.notify_url = notify_url;
        }

        /// <summary>
        /// Writes extra entries, including _sign, into the caller's dictionary. A map passed in is
        /// changed by the call.
        /// </summary>
        private String Post(string method, Dictionary<String, String> pars)
        {
            pars["partner"] = partner;
            pars["method"] = method;
            pars["sign_type"] = "md5";
            // Outside an HTTP request no client_ip is added here. Inside one, any client_ip the
            // caller set, as Huafei and Direct do, is replaced with the current request's address.
            if (HttpContext.Current != null)
            {
                pars["client_ip"] = HttpContext.Current.Request.UserHostAddress;
            }

            // The signature is computed before _sign is added, and Build_mysign skips keys that
            // start with an underscore anyway.
            string mysign = Build_mysign(pars, key, CHAR_SET);
            pars["_sign"] = mysign;

            string query = Create_linkstring(pars, CHAR_SET);

            // _charset goes on the URL rather than in the body, so it is not part of the
            // signature. The check for ? decides whether to start or extend the query.
            string url = host;
            if (url.IndexOf("?") != -1)
            {
                url += "&_charset=UTF-8";
            }
            else
            {
                url += "?_charset=UTF-8";
            }
            return PostRequest(url, query);
        }

        /// <summary>
        /// Posts the UTF-8 encoded query with a 30-second timeout, no keep-alive, no caching and no
        /// Expect: 100-continue. It returns the whole response body decoded as UTF-8.
        /// </summary>
        private string PostRequest(string url, string query)
        {
            Encoding encoding = Encoding.GetEncoding(CHAR_SET);
            byte[] data = encoding.GetBytes(query);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.ServicePoint.ConnectionLimit = int.MaxValue;
                request.Timeout = 30000;
                request.ServicePoint.Expect100Continue = false;
                request.KeepAlive = false;
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                // Aborts the request and rethrows the original exception, so callers decide how to
                // report it.
                request.Abort();
                throw;
            }
        }

        /// <summary>
        /// 生成签名结果
        /// </summary>
        /// <param name="dicArray">已排序要签名的数组</param>
        /// <param name="key">安全校验码</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>生成签名结果</returns>
        private string Build_mysign(Dictionary<String, String> dicArray, string key, string _input_charset)
        {
            string[] names = new string[dicArray.Keys.Count];
            dicArray.Keys.CopyTo(names, 0);
            // Names are sorted with the default string comparer so both sides build the text in
            // the same order.
            Array.Sort(names);

            StringBuilder prestr = new StringBuilder();
            foreach (string name in names)
            {
                // Keys with a leading underscore and entries with null or empty values are left
                // out of the signed text.
                if (!name.StartsWith("_") && !string.IsNullOrEmpty(dicArray[name]))
                {
                    prestr.Append(name + "=" + dicArray[name] + "&");
                }
            }
            if (prestr.Length > 0)
            {
                prestr.Remove(prestr.Length - 1, 1);
            }
            // The key is appended directly after the last value with no separator. For example,
            // {format=xml, method=Query, out_trade_id=A1} with key K signs
            // "format=xml&method=Query&out_trade_id=A1K". An empty map signs just the key.
            prestr.Append(key);

            return MD5(prestr.ToString(), _input_charset);
        }

        /// <summary>
        /// 把数组所有元素，按照“参数=参数值”的模式用"&"字符拼接成字符串
        /// </summary>
        /// <param name="dicArray">需要拼接的数组</param>
        /// <returns>拼接完成以后的字符串</returns>
        private string Create_linkstring(Dictionary<String, String> dicArray, string _input_charset)
        {
            // Unlike the signing step, this keeps dictionary order, includes _sign and URL-encodes
            // each value. Empty values are still dropped.
            string[] names = new string[dicArray.Keys.Count];
            dicArray.Keys.CopyTo(names, 0);

            StringBuilder prestr = new StringBuilder();
            Encoding encoding = Encoding.GetEncoding(_input_charset);
            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(dicArray[name]))
                {
                    prestr.Append(name + "=" + HttpUtility.UrlEncode(dicArray[name], encoding) + "&");
                }
            }
            if (prestr.Length > 0)
            {
                prestr.Remove(prestr.Length - 1, 1);
            }
            return prestr.ToString();
        }

        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="encypStr">需要签名的字符串</param>
        /// <param name="charset">编码格式</param>
        /// <returns>返回大写结果</returns>
        private static string MD5(string encypStr, string charset)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.GetEncoding(charset).GetBytes(encypStr);
            bytes = md5.ComputeHash(bytes);
            return BytesToHexString(bytes);
        }

        private static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte becomes two uppercase hex digits, so an MD5 digest gives 32
                // characters.
                hex.Append(b.ToString("x2").ToUpper());
            }
            return hex.ToString();
        }

        //话费
        public string Huafei(string out_trade_id, string account, string account_info, int quantity, string value, string client_ip,int expired_mini)
        {
            Dictionary<String, String> map = new Dictionary<string, string>();
            map["format"] = "xml";
            map["account"] = account;
            map["account_info"] = account_info;
            map["value"] = value;
            map["quantity"] = quantity.ToString();
            map["expired_mini"] = expired_mini.ToString();
            map["client_ip"] = client_ip;
            map["notify_url"] = notify_url;
            map["out_trade_id"] = out_trade_id;

            try
            {
                // Returns the raw reply body, or an empty string after logging when the request
                // throws.
                return Post("Huafei", map);
            }
            catch (Exception ex)
            {
                CyriFen.Log.WriteLog(@"Temp\jiujiuDebug", ex.ToString());
                return "";
            }

        }

        //检验返回签名
        private bool VerifySign(XmlDocument doc)
        {
            Dictionary<String, String> map = new Dictionary<string, string>();
            XmlNode response = doc.SelectSingleNode("/response");
            foreach (XmlNode node in response.ChildNodes)
            {
                map[node.Name] = node.InnerText;
            }

            // Rebuilds the signature from every child of /response. The returned _sign is skipped
            // by the underscore rule, and the two values are compared case-sensitively against
            // uppercase hex.
            if (map.ContainsKey("_sign") && map["_sign"].Equals(Build_mysign(map, key, "utf-8")))
            {
                return true;
            }
            return false;
        }

        //直充业务
        public int Direct(string out_trade_id, string product_id, int quantity, string account, string account_info, string client_ip, int expired_mini, ref string msg)
        {
            Dictionary<String, String> map = new Dictionary<string, string>();
            map["format"] = "xml";
            map["product_id"] = product_id;
            map["account"] = account;
            map["account_info"] = account_info;
            map["quantity"] = quantity.ToString();
            map["expired_mini"] = expired_mini.ToString();
            map["client_ip"] = client_ip;
            map["notify_url"] = notify_url;
            map["out_trade_id"] = out_trade_id;

            try
            {
                string resposeData = Post("Direct", map);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(resposeData);
                string code = doc.SelectSingleNode("/response/code").InnerText;
                msg = doc.SelectSingleNode("/response/msg").InnerText;

                // Codes 0000 and 0004 return 0 only if the reply signature checks out. Code -1
                // returns -1, and every other code returns 1, with msg taken from the reply.
                if (code =="0000" || code == "0004")//下单成功
                {
					#region 校验签名
					if (!VerifySign(doc))
                    {
                        // Caught just below, so a bad signature ends as -1 with this text in msg.
                        throw new Exception("返回数据校验错误");
                    }
					#endregion
                    return 0;
                }
                else if (code == "-1")//下单异常，但是订单存在
                {
                    return -1;
                }
                else
                {
                    return 1;
                }

            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="out_trade_id">订单号</param>
        /// <returns>接口返回响应码字符串,如果查询结果正常，还会附带 status，success_qty（成功数量）,fail_qty（失败数量）</returns>
        public string Query(string out_trade_id)
        {
            Dictionary<String, String> map = new Dictionary<string, string>();
            map["format"] = "xml";
            map["out_trade_id"] = out_trade_id;

            try
            {
                // The caller receives the raw XML, or an empty string after logging when the
                // request fails.
                return Post("Query", map);
            }
            catch (Exception ex)
            {
                CyriFen.Log.WriteLog(@"Temp\jiujiuDebug", ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// 验证异步通知
        /// </summary>
        /// <param name="map">异步通知接口post上来的数据</param>
        /// <param name="out_trade_id">返回订单号</param>
        /// <param name="success_qty">返回成功数量</param>
        /// <param name="fail_qty">返回失败数量</param>
        /// <param name="msg">返回提示信息</param>
        /// <returns>如果验证签名成功，且状态正常（success,fail） 则返回0.否则返回-1</returns>
        public int VerifyNotify(Dictionary<String, String> map, ref string out_trade_id, ref int success_qty, ref int fail_qty,ref string msg)
        {
            // Recomputes the signature from the posted fields, ignoring _sign and empty values.
            // Unlike VerifySign, the comparison here ignores case.
            string mysign = Build_mysign(map, key, "UTF-8");
            if (map.ContainsKey("_sign") && mysign.Equals(map["_sign"],StringComparison.OrdinalIgnoreCase))
            {
                out_trade_id = map.ContainsKey("out_trade_id") ? map["out_trade_id"] : "";
                string status = map.ContainsKey("status") ? map["status"] : "";
                if (status == "success" || status == "fail")
                {
                    // With status success or fail, success_qty and fail_qty must be present and
                    // numeric, otherwise the lookup or parse exception escapes this method.
                    success_qty = int.Parse(map["success_qty"]);
                    fail_qty = int.Parse(map["fail_qty"]);
                    return 0;
                }
                else
                {
                    msg = "未知状态:" + status;
                }
            }
            else
            {
                msg = "校验失败";
            }

            return -1;
        }
    }
}
