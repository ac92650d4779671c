using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CyriFen;
using TelOrderAuto;
using Xunit;
namespace Tests
{
    /// <summary>The order service's jobs (002_TelOrderAuto) behind the licence check: Send, Search and Common called on a site's thread, the providers' stand-in running.</summary>
    public class ServiceTests
    {
        readonly string u = "sv" + Guid.NewGuid().ToString("N").Substring(0, 10);
        static readonly Random rnd = new Random();

        public ServiceTests() { Support.AsSite(); }

        /// <summary>A channel row (the key given to the stand-in too), read back as the service reads it.</summary>
        static TelApi Api(string code, string send, string search, string extdata = "", int isok = 1)
        {
            string key = "k" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Support.Sql("delete from cyrifen_telapi where telapi_code=@c", "c", code);
            Support.Sql("insert into cyrifen_telapi(telapi_code,telapi_name,telapi_user,telapi_key,telapi_submiturl,telapi_searchurl,telapi_callbackurl,telapi_extdata,telapi_isok) values(@c,@n,'agent1',@k,@s,@q,@b,@e,@i)",
                "c", code, "n", code + "通道", "k", key, "s", send, "q", search, "b", Support.StandIn + "/notify", "e", extdata, "i", isok);
            Support.Post(Support.StandIn + "/_key", "name=" + code + "&key=" + key + (code == "esale" ? extdata : ""));
            return new TelApi().GetTelApi(code);
        }

        /// <summary>An order as the send loop hands it out (processing, locked), read into a TelOrder as MainServ does.</summary>
        TelOrder Order(string api, string apiall = null, string money = "50", decimal price = 49.8m, string tel = null, string cb = "http://127.0.0.1:1/cb")
        {
            tel = tel ?? "138" + rnd.Next(10000000, 99999999);
            Support.Sql("insert into cyrifen_telorder(telorder_orderno,telorder_serialno,telorder_user,telorder_operators,telorder_province,telorder_money,telorder_telno,telorder_api,telorder_apiall,telorder_price,telorder_fanli,telorder_callbackurl,telorder_statu,telorder_islock) values(@o,@s,@u,'移动','浙江',@m,@t,@a,@all,@p,0.2,@cb,1,1)",
                "o", Utils.CreateID, "s", "S" + Utils.CreateID, "u", u, "m", money, "t", tel, "a", api, "all", apiall ?? api, "p", price, "cb", cb);
            DataRow r = DBHelper.ExecuteReader("select * from cyrifen_telorder where telorder_user=@u order by id desc", true, Support.Ps(new object[] { "u", u }));
            return new TelOrder
            {
                id = r["id"].ToString(), operators = r["telorder_operators"].ToString(), province = r["telorder_province"].ToString(), orderno = r["telorder_orderno"].ToString(),
                money = Convert.ToDouble(r["telorder_money"]).ToString("f0"), telno = r["telorder_telno"].ToString(), user = u, api = api, apiall = r["telorder_apiall"].ToString(),
                price = Convert.ToDecimal(r["telorder_price"]), fanli = Convert.ToDecimal(r["telorder_fanli"]), serialno = r["telorder_serialno"].ToString(), callbackurl = r["telorder_callbackurl"].ToString()
            };
        }

        static DataRow Row(TelOrder o) { return DBHelper.ExecuteReader("select * from cyrifen_telorder where id=@id", true, Support.Ps(new object[] { "id", o.id })); }

        static void Price(string api, decimal price)
        {
            Support.Sql("insert into cyrifen_telpriceinner(telpriceinner_api,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price) values(@a,'移动','浙江',50,@p)", "a", api, "p", price);
        }

        [Theory]
        [InlineData("vmapay", "/vmapay/send", "/vmapay/query", "", "2")]
        [InlineData("lashou", "/lashou/send", "/lashou/query", "paypwd", "3")]
        [InlineData("e138", "/e138tel/send", "/e138tel/query", "", "2")]
        [InlineData("vbestpay", "/vbestpay/send", "/vbestpay/query", "", "3")]
        [InlineData("jiujiu", "/jiujiu/", "/jiujiu/", "42|浙江", "2")]
        [InlineData("esale", "/esale/send", "/esale/query", "ext1", "3")]
        [InlineData("shan", "/shan/", "/shan/", "", "2")]
        [InlineData("ejiaofei", "/ejiaofei/send", "/ejiaofei/query", "e10adc3949ba59abbe56e057f20f883e", "2")]
        [InlineData("jiaofeitong", "", "", "", "3")]
        public void Provider_SendAcceptsOrder_SearchEndsIt(string code, string send, string search, string extdata, string state)
        {
            TelApi api = code == "jiaofeitong" ? Api(code, "127.0.0.1:8090", "") : Api(code, Support.StandIn + send, Support.StandIn + search, extdata);
            TelOrder o = Order(code, tel: code == "jiaofeitong" && state == "3" ? "170" + rnd.Next(10000000, 99999999) : null);
            typeof(Send).GetMethod(code).Invoke(null, new object[] { o, api });
            DataRow r = Row(o);
            Assert.Equal("1", r["telorder_statu"].ToString());
            Assert.Equal("0", r["telorder_islock"].ToString());
            Assert.Contains(code + "通道 返回信息：", r["telorder_memo"].ToString());
            if (code != "jiaofeitong") Assert.Equal("ok", Support.Post(Support.StandIn + "/_order", "name=" + code + "&order=" + o.orderno + "&state=" + state));
            typeof(Search).GetMethod(code).Invoke(null, new object[] { o, api });
            Assert.Equal(state, Row(o)["telorder_statu"].ToString());
        }

        [Fact]
        public void Jiaofeitong_LogsInAgainWithTheChannelsAccount_OpenSessionStaysOpen()
        {
            TelApi api = Api("jiaofeitong", "127.0.0.1:8090", "");
            Send.jiaofeitong(Order("jiaofeitong"), api);
            typeof(Send).Assembly.GetType("TelOrderAuto.JFT").GetProperty("IsLogin").SetValue(null, false);
            TelOrder o = Order("jiaofeitong");
            Send.jiaofeitong(o, api);
            Assert.Equal("1", Row(o)["telorder_statu"].ToString());
            Assert.True(WinAPI.Open("127.0.0.1", 8090, "agent1", "k"));
            Assert.True(WinAPI.Open("127.0.0.1", 8090, "agent1", "k"));
        }

        [Fact]
        public void Send_BadSignatureRefusedByProvider_EndsOrder()
        {
            TelApi api = Api("vmapay", Support.StandIn + "/vmapay/send", Support.StandIn + "/vmapay/query");
            Support.Post(Support.StandIn + "/_key", "name=vmapay&key=otherkey");
            TelOrder o = Order("vmapay");
            Send.vmapay(o, api);
            DataRow r = Row(o);
            Assert.Equal("-1", r["telorder_statu"].ToString());
            Assert.Contains("vmapay通道 返回信息：004 : 签名错误", r["telorder_memo"].ToString());
        }

        [Fact]
        public void Send_AmountRefusedByProvider_EndsOrderWith3()
        {
            TelApi api = Api("e138", Support.StandIn + "/e138tel/send", Support.StandIn + "/e138tel/query");
            TelOrder o = Order("e138", money: "40");
            Send.e138(o, api);
            DataRow r = Row(o);
            Assert.Equal("3", r["telorder_statu"].ToString());
            Assert.Contains("005 : 没有对应产品，不支持此金额充值", r["telorder_memo"].ToString());
            Assert.Contains("所有通道已经走完", r["telorder_memo"].ToString());
        }

        [Fact]
        public void TelOrderComplete_Failed_SwitchesToNextPricedChannel()
        {
            string a = u + "a", b = u + "b", c = u + "c";
            Api(b, "", ""); Api(c, "", "");
            Price(c, 49m);
            TelOrder o = Order(a, a + "," + b + "," + c);
            Common.TelOrderComplete(o, a, "A", "007 : 提交失败", 3);
            DataRow r = Row(o);
            Assert.Equal(new[] { "0", "0", c, "49", "0.6" }, new[] { "telorder_statu", "telorder_islock", "telorder_api", "telorder_priceinner", "telorder_lirun" }.Select(f => r[f].ToString()));
            Assert.Contains("自动切换通道为：" + b + "，由于通道不可用", r["telorder_memo"].ToString());
            Assert.Contains("自动切换通道为：" + c + "通道\tsystem", r["telorder_memo"].ToString());
        }

        [Fact]
        public void TelOrderComplete_SkipsClosedAndLossChannels_EndsWhenNoneLeft()
        {
            string a = u + "a", b = u + "b", c = u + "c";
            Api(b, "", "", isok: 0); Api(c, "", "");
            Price(b, 49m); Price(c, 54m);
            TelOrder o = Order(a, a + "," + b + "," + c);
            Common.TelOrderComplete(o, a, "A", "007 : 提交失败", 3);
            DataRow r = Row(o);
            Assert.Equal("3", r["telorder_statu"].ToString());
            Assert.Equal(a, r["telorder_api"].ToString());
            string memo = r["telorder_memo"].ToString();
            Assert.Contains("A 返回信息：007 : 提交失败", memo);
            Assert.Contains(b + "通道，由于通道不可用", memo);
            Assert.Contains(c + "通道，由于亏损太多", memo);
            Assert.Contains("所有通道已经走完", memo);
        }

        [Fact]
        public void CallBack_CallsMerchantWithSignedQuery_MarksOrderCalledBack()
        {
            Support.Sql("insert into cyrifen_user(user_code,user_key,user_isok) values(@u,'mkey',1)", "u", u);
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)t.LocalEndpoint).Port + "/";
            t.Stop();
            var h = new HttpListener();
            h.Prefixes.Add(url);
            h.Start();
            var got = Task.Run(() =>
            {
                var c = h.GetContext();
                c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("ok"), 0, 2);
                c.Response.Close();
                return c.Request.Url.Query;
            });
            TelOrder o = Order("vmapay", cb: url + "cb");
            Common.CallBack(new TelOrder { id = o.id, callbackurl = o.callbackurl, statu = "2", serialno = o.serialno, money = o.money, telno = o.telno, user = u });
            h.Stop();
            string p = "user=" + u + "&serialno=" + o.serialno + "&telno=" + o.telno + "&money=50&statu=2";
            Assert.Equal("?" + p + "&sign=" + AES.MD5(p + "&key=mkey"), got.Result);
            Assert.Equal("1", Row(o)["telorder_iscallbak"].ToString());
        }

        [Fact]
        public void BuilderErrorMsg_GivesCodeWithProviderMessage()
        {
            Assert.Equal("008 : 提交成功", Common.BuilderErrorMsg("e138", " 008"));
            Assert.Equal("0006 : 余额不足", Common.BuilderErrorMsg("jiujiu", "0006"));
            Assert.Equal("shan异常，无返回代码,请人工核实", Common.BuilderErrorMsg("shan", null));
        }

        [Fact]
        public void BuilderErrorMsg_UnknownCode_SaysSubmitFailedWithCode()
        {
            Assert.Equal("999 : 提交失败,失败信息999", Common.BuilderErrorMsg("vmapay", "999"));
        }
    }
}
