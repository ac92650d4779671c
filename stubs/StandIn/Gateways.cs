// Stands in for the four payment gateways that Bank/Submit.aspx sends the payer to (bankapi_submiturl) and that call
// back Bank/<gateway>/CallBackUrl.aspx and send the payer to ReturnUrl.aspx: alipay, e138, ecpss, gopay.
// POST /gateway/<name> takes the auto-posted payment form, checks its signature with the key given as <name>
// (POST /_key) and holds the payment unpaid ("held <order>"). POST /gateway/_pay name,order pays it: posts the signed
// notification to the notify URL (alipay: GET with the query the page reads), then answers "notify <page's answer>" and
// sends the payer to the return URL (302; gopay: an auto-posting form, its page reads the form).
// GET /gateway/alipay?service=notify_verify&partner&notify_id answers "true" only for the notify ids it issued.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace StandIn
{
    public static class Gateways
    {
        static readonly Dictionary<string, NameValueCollection> Held = new Dictionary<string, NameValueCollection>();
        static readonly Dictionary<string, string> NotifyIds = new Dictionary<string, string>();

        public static void Register()
        {
            Program.Route("/gateway/_pay", Pay);
            Program.Route("/gateway/", r =>
            {
                string name = r.Path.Substring(9).ToLower(), key = Program.Key(name), no;
                var f = r.Form;
                bool ok;
                if (name == "alipay" && r["service"] == "notify_verify")
                    lock (NotifyIds) return NotifyIds.ContainsKey(r["notify_id"] ?? "") && NotifyIds[r["notify_id"]] == r["partner"] ? "true" : "false";
                if (key == null) return "unknown merchant";
                switch (name)
                {
                    case "alipay": no = f["out_trade_no"]; ok = f["sign"] == AlipaySign(f, key); break;
                    case "e138":
                        no = f["SerialNo"];
                        ok = Program.Signed(f["VerifyString"], string.Format("SerialNo={0}&UserID={1}&ChannelID={2}&Money={3}&AttachString={4}&ReturnUrl={5}&NotifyUrl={6}&MerchantKey={7}",
                            no, f["UserID"], f["ChannelID"], f["Money"], f["AttachString"], f["ReturnUrl"], f["NotifyUrl"], key));
                        break;
                    case "ecpss": no = f["BillNo"]; ok = Program.Signed(f["SignInfo"], string.Join("&", f["MerNo"], no, f["Amount"], f["ReturnURL"], key)); break;
                    case "gopay": no = f["merOrderNum"]; ok = Program.Signed(f["signValue"], GopayText(f, "", "", "", f["gopayServerTime"], key)); break;
                    default: return "no gateway " + name;
                }
                if (!ok || string.IsNullOrEmpty(no)) return "sign error";
                lock (Held)
                {
                    if (Held.ContainsKey(name + "/" + no)) return "repeated order";
                    Held[name + "/" + no] = f;
                }
                return "held " + no;
            });
        }

        /// <summary>Pays a held payment (again: a repeated notification) and sends the payer on.</summary>
        static string Pay(Req r)
        {
            string name = (r["name"] ?? "").ToLower(), no = r["order"], key = Program.Key(name), notifyUrl, returnUrl;
            NameValueCollection f;
            lock (Held) Held.TryGetValue(name + "/" + no, out f);
            if (f == null) return "notfound";
            var n = new NameValueCollection();
            NameValueCollection back = n;
            switch (name)
            {
                case "alipay":
                    string id = Guid.NewGuid().ToString("N");
                    lock (NotifyIds) NotifyIds[id] = f["partner"];
                    n.Add("notify_id", id); n.Add("notify_type", "trade_status_sync"); n.Add("out_trade_no", no);
                    n.Add("trade_no", "2" + no); n.Add("trade_status", "TRADE_SUCCESS"); n.Add("total_fee", f["total_fee"]);
                    n.Add("subject", f["subject"]); n.Add("extra_common_param", f["extra_common_param"]);
                    n.Add("sign", AlipaySign(n, key)); n.Add("sign_type", "MD5");
                    notifyUrl = f["notify_url"]; returnUrl = f["return_url"];
                    break;
                case "e138":
                    foreach (var k in new[] { "SerialNo", "UserID", "Money" }) n.Add(k, f[k]);
                    n.Add("Status", "2"); n.Add("AttachString", f["AttachString"]);
                    n.Add("VerifyString", Program.Md5(string.Format("SerialNo={0}&UserID={1}&Money={2}&Status=2&AttachString={3}&MerchantKey={4}", no, f["UserID"], f["Money"], f["AttachString"], key)));
                    notifyUrl = f["NotifyUrl"]; returnUrl = f["ReturnUrl"];
                    break;
                case "ecpss":
                    n.Add("BillNo", no); n.Add("Amount", f["Amount"]); n.Add("Succeed", "88"); n.Add("Result", "SUCCESS");
                    back = new NameValueCollection(n);
                    n.Add("SignMD5info", Program.Md5(string.Join("&", no, f["Amount"], "88", key)).ToUpper());
                    back.Add("SignMD5info", Program.Md5(string.Join("&", no, f["Amount"], "88", key, "SUCCESS")).ToUpper());
                    notifyUrl = f["AdviceURL"]; returnUrl = f["ReturnURL"];
                    break;
                default:
                    foreach (var k in new[] { "version", "charset", "language", "signType", "tranCode", "merchantID", "merOrderNum", "tranAmt", "feeAmt", "frontMerUrl", "backgroundMerUrl", "tranDateTime", "tranIP", "bankCode" }) n.Add(k, f[k]);
                    n.Add("respCode", "0000"); n.Add("orderId", "G" + no); n.Add("gopayOutOrderId", "G" + no); n.Add("tranFinishTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    n.Add("signValue", Program.Md5(GopayText(n, "G" + no, "G" + no, "0000", "", key)));
                    notifyUrl = f["backgroundMerUrl"]; returnUrl = f["frontMerUrl"];
                    break;
            }
            string answer = "notify " + Send(notifyUrl, Query(n), name == "alipay") + "\n";
            if (name == "gopay")
                return answer + "<form action=\"" + HttpUtility.HtmlAttributeEncode(returnUrl) + "\" method='post' id='frm'>"
                    + string.Concat(n.AllKeys.Select(k => "<input type='hidden' name=\"" + k + "\" value=\"" + HttpUtility.HtmlAttributeEncode(n[k]) + "\" />"))
                    + "</form><script type=\"text/javascript\">document.getElementById('frm').submit();</script>";
            r.Ctx.Response.StatusCode = 302;
            r.Ctx.Response.RedirectLocation = returnUrl + (returnUrl.Contains("?") ? "&" : "?") + Query(back);
            return answer;
        }

        /// <summary>Signs as Com.Alipay.Core: non-empty fields but sign and sign_type, sorted, key=value joined by &amp;, the key appended, MD5.</summary>
        static string AlipaySign(NameValueCollection f, string key)
        {
            var d = new SortedDictionary<string, string>();
            foreach (string k in f) if (k.ToLower() != "sign" && k.ToLower() != "sign_type" && !string.IsNullOrEmpty(f[k])) d[k.ToLower()] = f[k];
            return Program.Md5(string.Join("&", d.Select(p => p.Key + "=" + p.Value)) + key);
        }

        static string GopayText(NameValueCollection f, string orderId, string outId, string respCode, string serverTime, string key)
        {
            return "version=[" + f["version"] + "]tranCode=[" + f["tranCode"] + "]merchantID=[" + f["merchantID"] + "]merOrderNum=[" + f["merOrderNum"]
                + "]tranAmt=[" + f["tranAmt"] + "]feeAmt=[" + f["feeAmt"] + "]tranDateTime=[" + f["tranDateTime"] + "]frontMerUrl=[" + f["frontMerUrl"]
                + "]backgroundMerUrl=[" + f["backgroundMerUrl"] + "]orderId=[" + orderId + "]gopayOutOrderId=[" + outId + "]tranIP=[" + f["tranIP"]
                + "]respCode=[" + respCode + "]gopayServerTime=[" + serverTime + "]VerficationCode=[" + key + "]";
        }

        static string Query(NameValueCollection n)
        {
            return string.Join("&", n.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(n[k])));
        }

        /// <summary>The notification: a form POST, or a GET with the query; gives the page's answer.</summary>
        static string Send(string url, string data, bool get)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(get ? url + (url.Contains("?") ? "&" : "?") + data : url);
                req.Timeout = 60000;
                if (!get)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    byte[] d = Encoding.UTF8.GetBytes(data);
                    using (var s = req.GetRequestStream()) s.Write(d, 0, d.Length);
                }
                using (var resp = req.GetResponse())
                using (var rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return rd.ReadToEnd();
            }
            catch (WebException e) { return "error " + e.Message; }
        }
    }
}
