using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>Online payment (001 Bank/) through HTTP: Default, Submit, the four gateways' stand-in, CallBackUrl and ReturnUrl.</summary>
    public class BankTests : IDisposable
    {
        static readonly string[][] Channels = { new[] { "alipay", "alipay", "ALIPAY" }, new[] { "e138", "e138", "B6E138" }, new[] { "ecpss", "Ecpss", "B6ECPSS" }, new[] { "gopay", "gopay", "B6GOPAY" } };
        readonly string u = "bk" + Guid.NewGuid().ToString("N").Substring(0, 10), key = Guid.NewGuid().ToString("N");
        readonly HttpListener merchant = new HttpListener();
        readonly List<string> notified = new List<string>();
        readonly string cb;

        public BankTests()
        {
            Support.AsSite();
            Sql("update cyrifen_config set config_enableapi=config_enableapi|8");
            Sql("insert into cyrifen_user(user_code,user_key,user_isok,user_enableapi,user_bankprice,user_alipayprice,user_parent) values(@u,@k,1,8,0.99,0.98,@p),(@p,'',1,8,0.992,0.985,'')", "u", u, "k", key, "p", u + "p");
            foreach (var c in Channels)
            {
                string dir = Support.Api + "/Bank/" + c[1] + "/";
                Sql("delete from cyrifen_bankapi where bankapi_code=@c; delete from cyrifen_bankproduct where bankproduct_code=@b", "c", c[0], "b", c[2]);
                Sql("insert into cyrifen_bankapi(bankapi_code,bankapi_user,bankapi_key,bankapi_price,bankapi_submiturl,bankapi_returnurl,bankapi_callbackurl,bankapi_extdata) values(@c,@n,@k,0.995,@s,@r,@b,'seller')",
                    "c", c[0], "n", "m-" + c[0], "k", "key-" + c[0], "s", Support.StandIn + "/gateway/" + c[0], "r", dir + "ReturnUrl.aspx", "b", dir + "CallBackUrl.aspx");
                Sql("insert into cyrifen_bankproduct(bankproduct_code,bankproduct_api) values(@b,@c)", "b", c[2], "c", c[0]);
                Support.Post(Support.StandIn + "/_key", "name=" + c[0] + "&key=key-" + c[0]);
            }
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            cb = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            merchant.Prefixes.Add(cb);
            merchant.Start();
            merchant.BeginGetContext(Heard, null);
        }

        void Heard(IAsyncResult ar)
        {
            try
            {
                var ctx = merchant.EndGetContext(ar);
                lock (notified) notified.Add(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                ctx.Response.Close();
                merchant.BeginGetContext(Heard, null);
            }
            catch (Exception) { }
        }

        public void Dispose() { merchant.Close(); }

        static DataRow Order(string sn) { return DBHelper.ExecuteReader("select * from cyrifen_bankorder where bankorder_serialno=@s", true, DBHelper.CreateParameter("s", sn)); }

        decimal Money(string user) { return Convert.ToDecimal(DBHelper.ExecuteScalar("select user_money from cyrifen_user where user_code=@u", DBHelper.CreateParameter("u", user))); }

        /// <summary>The merchant's signed request to a Bank page (sign under key k, the merchant's if null).</summary>
        string Merchant(string page, string sn, string bank, string k = null)
        {
            string f = "serialno=" + sn + "&user=" + u + "&bank=" + bank + "&money=10.00&attach=at&returnurl=" + cb + "ret&callbackurl=" + cb + "notify";
            string form = string.Join("&", f.Split('&').Select(x => x.Substring(0, x.IndexOf('=') + 1) + HttpUtility.UrlEncode(x.Substring(x.IndexOf('=') + 1))));
            return Support.Post(Support.Api + "/Bank/" + page, form + "&sign=" + Utils.MD5(f + "&key=" + (k ?? key)));
        }

        /// <summary>The auto-posting form of a page: its action and its fields, url-encoded.</summary>
        static Tuple<string, string> Form(string html)
        {
            var fields = Regex.Matches(html, "name=[\"']([^\"']*)[\"'](?: id=\"\\w+\")? value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)));
            return Tuple.Create(HttpUtility.HtmlDecode(Regex.Match(html, "action=\"([^\"]*)\"").Groups[1].Value), string.Join("&", fields));
        }

        static Dictionary<string, string> Fields(string query) { var q = HttpUtility.ParseQueryString(query); return q.AllKeys.ToDictionary(k => k, k => q[k]); }

        bool MerchantSigned(Dictionary<string, string> f, string sn)
        {
            return f["serialno"] == sn && f["sign"] == Utils.MD5(string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}&key={5}", sn, u, f["money"], f["statu"], f["attach"], key));
        }

        /// <summary>From Default.aspx to the gateway's held payment; gives the order number.</summary>
        string ToGateway(string sn, string[] c)
        {
            var submit = Form(Merchant("Default.aspx", sn, c[2]));
            Assert.Equal("Submit.aspx", submit.Item1);
            var gw = Form(Support.Post(Support.Api + "/Bank/Submit.aspx", submit.Item2));
            Assert.Equal(Support.StandIn + "/gateway/" + c[0], gw.Item1);
            string no = Order(sn)["bankorder_orderno"].ToString();
            Assert.Equal("held " + no, Support.Post(gw.Item1, gw.Item2));
            return no;
        }

        string Pay(string ch, string no) { return Support.Post(Support.StandIn + "/gateway/_pay", "name=" + ch + "&order=" + no); }

        [Fact]
        public void Submit_RecordsOrderWithCostRebateAndProfit()
        {
            string chooser = Merchant("Default.aspx", u, "");
            Assert.Contains("<select name=\"bank\"", chooser);
            var submit = Form(Support.Post(Support.Api + "/Bank/Default.aspx", Form(chooser).Item2 + "&bank=ALIPAY"));
            Assert.Equal("Submit.aspx", submit.Item1);
            var gw = Form(Support.Post(Support.Api + "/Bank/Submit.aspx", submit.Item2));
            DataRow o = Order(u);
            Assert.Equal(new[] { u, u + "p", "ALIPAY", "alipay", "at", cb + "notify", cb + "ret", "0" }, new[] { "user", "parent", "bank", "api", "attach", "callbackurl", "returnurl", "statu" }.Select(c => o["bankorder_" + c].ToString()));
            Assert.Equal(new[] { 10m, 9.8m, 9.95m, 0.1m, 0.05m }, new[] { "money", "cost", "costget", "lirun", "fanli" }.Select(c => Convert.ToDecimal(o["bankorder_" + c])));
            Assert.Contains("out_trade_no=" + o["bankorder_orderno"], gw.Item2);
            Assert.Equal("007", Merchant("Submit.aspx", u, "ALIPAY"));
        }

        [Theory]
        [InlineData(0), InlineData(1), InlineData(2), InlineData(3)]
        public void Payment_NotifyCompletesOrderAndNotifiesMerchant_ReturnSendsPayerOn(int i)
        {
            string[] c = Channels[i];
            string no = ToGateway(u, c);
            Assert.Equal(0, Convert.ToInt32(Order(u)["bankorder_statu"]));
            string paid = Pay(c[0], no);
            Assert.Matches("notify (success|ok|RespCode=0000)", paid);
            Assert.Equal(2, Convert.ToInt32(Order(u)["bankorder_statu"]));
            Assert.Equal(c[0] == "alipay" ? 9.8m : 9.9m, Money(u));
            lock (notified) Assert.True(MerchantSigned(Fields(notified.Single()), u));
            string back = paid.Contains("REDIRECT ") ? Support.Get(Regex.Match(paid, "REDIRECT (\\S+)").Groups[1].Value) : Support.Post(Form(paid).Item1, Form(paid).Item2);
            var ret = Form(back);
            Assert.Equal(cb + "ret", ret.Item1);
            var f = Fields(ret.Item2);
            Assert.True(MerchantSigned(f, u) && f["statu"] == "2");
        }

        [Fact]
        public void BadSignature_RefusedAtDefaultAndSubmit_SecondNotifyCompletesOnce()
        {
            Assert.Equal("数字签名不正确", Merchant("Default.aspx", u, "B6E138", "bad"));
            Assert.Equal("006", Merchant("Submit.aspx", u, "B6E138", "bad"));
            Assert.Null(Order(u));
            string no = ToGateway(u, Channels[1]);
            Pay("e138", no);
            Pay("e138", no);
            Assert.Equal(9.9m, Money(u));
            Assert.Equal(9.95m, Convert.ToDecimal(DBHelper.ExecuteScalar("select bankapi_money from cyrifen_bankapi where bankapi_code='e138'")));
            Assert.Equal(1, Convert.ToInt32(DBHelper.ExecuteScalar("select count(*) from cyrifen_accountdetial where ad_order=@o and ad_user=@u", DBHelper.CreateParameter("o", no), DBHelper.CreateParameter("u", u))));
        }

        [Theory]
        [InlineData("alipay", "out_trade_no={0}&trade_no=1&trade_status=TRADE_SUCCESS&notify_id=x&sign=bad&sign_type=MD5")]
        [InlineData("e138", "SerialNo={0}&UserID=m-e138&Money=10.00&Status=2&AttachString=&VerifyString=bad")]
        [InlineData("Ecpss", "BillNo={0}&Amount=10.00&Succeed=88&Result=SUCCESS&SignMD5info=BAD")]
        [InlineData("gopay", "merOrderNum={0}&tranAmt=10.00&respCode=0000&orderId=1&signValue=bad")]
        public void CallBack_WithBadSignature_Refused(string dir, string notify)
        {
            var c = Channels.First(x => x[1] == dir);
            string no = ToGateway(u, c), url = Support.Api + "/Bank/" + dir + "/CallBackUrl.aspx";
            string answer = dir == "alipay" ? Support.Get(url + "?" + string.Format(notify, no)) : Support.Post(url, string.Format(notify, no));
            Assert.DoesNotMatch("success|ok|0000", answer);
            Assert.Equal(0, Convert.ToInt32(Order(u)["bankorder_statu"]));
        }

        [Fact]
        public void ClosedFlag_RefusesPayment()
        {
            Sql("update cyrifen_user set user_enableapi=2 where user_code=@u", "u", u);
            Assert.Equal("商户网银接口关闭", Merchant("Default.aspx", u, "B6GOPAY"));
            Assert.Equal("002", Merchant("Submit.aspx", u, "B6GOPAY"));
            Assert.Null(Order(u));
        }
    }
}
