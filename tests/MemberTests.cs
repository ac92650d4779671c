using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The member site (005): login, gate, exports and its script services through HTTP, on a member each test inserts.</summary>
    public class MemberTests
    {
        readonly string u = "mb" + Guid.NewGuid().ToString("N").Substring(0, 10), prov, city;
        readonly CookieContainer c = new CookieContainer();

        public MemberTests()
        {
            Support.AsSite();
            prov = "P" + u; city = "C" + u;
            string pass = Json(Ws("/WSHelp.asmx/DESEncrypt", "{\"pass\":\"pw\"}", null)), pay = AES.DESEncrypt("pay", "CHANGEME");
            Sql("update cyrifen_config set config_enableapi=config_enableapi|17,config_moneyadd=@u", "u", u);
            Sql("insert into cyrifen_user(user_code,user_name,user_pass,user_paypass,user_moneylock,user_isok,user_enableapi,user_telmodel,user_lifeprice,user_key) values(@u,@n,@p,@q,100,1,17,@u,0.99,@u)", "u", u, "n", "N" + u, "p", pass, "q", pay);
            Sql("insert into cyrifen_telapi(telapi_code) values(@u)", "u", u);
            Sql("insert into cyrifen_telproduct(telproduct_user,telproduct_operators,telproduct_province,telproduct_money,telproduct_price,telproduct_api,telproduct_apiname) values(@u,'移动',@v,50,49.5,@u,'A')", "u", u, "v", prov);
            Sql("insert into cyrifen_telpriceinner(telpriceinner_api,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price) values(@u,'移动',@v,50,49)", "u", u, "v", prov);
            Sql("insert into cyrifen_lifeapi(lifeapi_code,lifeapi_price) values(@u,0.98)", "u", u);
        }

        static string Scalar(string sql, string v) { return DBHelper.ExecuteScalar(sql, DBHelper.CreateParameter("c", v)); }

        static string Ws(string path, string json, CookieContainer cc) { return Support.Send(Support.Member + path, json, cc, "application/json; charset=utf-8"); }

        static string Json(string d) { return Regex.Match(d, "^\\{\"d\":\"(.*)\"\\}$").Groups[1].Value; }

        /// <summary>Asks CreateImage.aspx for a code, reads it from the cookie as Default.aspx does, and posts the login form.</summary>
        string Login(string pass = "pw", string code = null)
        {
            Support.Get(Support.Member + "/CreateImage.aspx", c);
            code = code ?? AES.DESDecrypt(c.GetCookies(new Uri(Support.Member))["checkcode"].Value);
            return Support.Post(Support.Member + "/Default.aspx", "tbName=" + u + "&tbPass=" + pass + "&tbChkCode=" + code, c);
        }

        string Order(string pay = "pay")
        {
            return Ws("/OrderWS.asmx/TelOrderAdd", "{\"paraInfo\":{\"telorder_user\":\"" + u + "\",\"telorder_money\":\"50\",\"telorder_province\":\"" + prov + "\",\"telorder_operators\":\"移动\",\"telorder_telno\":\"13900000001\"},\"user_paypass\":\"" + pay + "\"}", c);
        }

        [Fact]
        public void Login_SetsCookies_SendsToMain_ExitLogsOut()
        {
            Assert.Contains("<title>" + DBHelper.ExecuteScalar("select config_webtitle from cyrifen_config") + "</title>", Support.Get(Support.Member + "/Default.aspx"));
            Assert.StartsWith("REDIRECT /Member/Main/Main.aspx", Login());
            Assert.Equal(u, c.GetCookies(new Uri(Support.Member))["cyrifen_user_code"].Value);
            Assert.NotNull(Scalar("select user_logindate from cyrifen_user where user_code=@c", u));
            Assert.Contains("N" + u + " " + u + " " + u, Support.Get(Support.Member + "/Member/Main/Main.aspx", c));
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Member + "/Member/Main/Exit.aspx", c));
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Member + "/Member/Main/Main.aspx", c));
        }

        [Fact]
        public void Login_RefusesWrongCode_WrongPassword_LockedMember()
        {
            Assert.Contains("验证码输入错误", Login(code: "none"));
            Assert.Contains("登陆名或密码错误", Login("bad"));
            Sql("update cyrifen_user set user_isok=0 where user_code=@u", "u", u);
            Assert.Contains("帐号没有审核", Login());
            Assert.Empty(c.GetCookies(new Uri(Support.Member)).Cast<Cookie>().Where(k => k.Name == "cyrifen_user_code"));
            // a drawn code serves one login: posted again it is refused, and so is an empty code with no picture drawn
            Sql("update cyrifen_user set user_isok=1 where user_code=@u", "u", u);
            Assert.StartsWith("REDIRECT", Login());
            string form = "tbName=" + u + "&tbPass=pw&tbChkCode=";
            Assert.Contains("验证码输入错误", Support.Post(Support.Member + "/Default.aspx", form + AES.DESDecrypt(c.GetCookies(new Uri(Support.Member))["checkcode"].Value), c));
            Assert.Contains("验证码输入错误", Support.Post(Support.Member + "/Default.aspx", form, new CookieContainer()));
        }

        [Fact]
        public void MemberPages_RenderMemberAndConfig_Reg_Answers()
        {
            Login();
            foreach (string p in new[] { "Main/Desk", "Main/LifeOrder", "Main/NoticeShow", "TelPriceList", "Money/TiXianForm", "Money/TiXianList", "System/KaForm", "System/KaList", "System/MyUserForm", "System/UserList", "Money/DetialList" })
                Assert.Contains("N" + u + " " + u + " " + u, Support.Get(Support.Member + "/Member/" + p + ".aspx", c));
            Support.Get(Support.Member + "/Reg.aspx");
        }

        [Fact]
        public void Gate_VisitorNotLoggedIn_SentToLogin_WebMethodsEmpty_PostedExportNotSent()
        {
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Member + "/Member/Money/TiXianList.aspx", c));
            Assert.Equal("{\"d\":[]}", Ws("/WSHelp.asmx/SelectAll", "{\"abiao\":\"cyrifen_user\",\"orderStr\":\"\",\"ziduanStr\":\"user_code\"}", c));
            Assert.Equal("{\"d\":\"\"}", Ws("/OrderWS.asmx/showPrice", "{\"telorder_user\":\"" + u + "\",\"telorder_operators\":\"移动\",\"telorder_province\":\"" + prov + "\",\"telorder_money\":\"50\"}", c));
            Assert.Contains("\"ReturnStr\":\"提交失败\"", Order());
            Assert.Equal("0", Scalar("select count(*) from cyrifen_telorder where telorder_user=@c", u));
            Assert.Equal("{\"d\":0}", Ws("/WSHelp.asmx/CreateOrder", "{\"abiao\":\"cyrifen_user\",\"orderName\":\"id\"}", c));
            // a login cookie and session entry written through WSHelp, not by the login, let nobody in
            Ws("/WSHelp.asmx/SetCookie", "{\"key\":\"cyrifen_user_code\",\"value\":\"" + u + "\"}", c);
            Ws("/WSHelp.asmx/SetSession", "{\"key\":\"cyrifen_user_code\",\"value\":\"" + u + "\"}", c);
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Member + "/Member/Money/TiXianList.aspx", c));
            Assert.Equal("{\"d\":[]}", Ws("/WSHelp.asmx/SelectAll", "{\"abiao\":\"cyrifen_user\",\"orderStr\":\"\",\"ziduanStr\":\"user_code\"}", c));
            Login();
            string xls = Export("DetialList", new CookieContainer());
            Assert.StartsWith("REDIRECT /Default.aspx", xls);
            Assert.DoesNotContain("<table", xls);
        }

        [Fact]
        public void WSHelp_LoggedIn_SelectsRows()
        {
            Login();
            Assert.Contains("\"user_name\":\"N" + u + "\"", Ws("/WSHelp.asmx/SelectBy", "{\"where\":\"where user_code=@c\",\"paraInfo\":{\"c\":\"" + u + "\"},\"abiao\":\"cyrifen_user\",\"ziduanStr\":\"user_name\",\"orderStr\":\"\"}", c));
        }

        /// <summary>Opens a Member/Money list logged in, then posts its export (the __ fields it rendered, today's dates, btnExplor) with the cookies in post.</summary>
        string Export(string p, CookieContainer post)
        {
            string page = Support.Member + "/Member/Money/" + p + ".aspx", form = Support.Get(page, c);
            string hidden = string.Concat(Regex.Matches(form, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(m.Groups[2].Value) + "&"));
            return Support.Post(page, hidden + "startdate=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&enddate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&adtype=&keyfield=&keyword=&btnExplor=" + HttpUtility.UrlEncode("导出"), post);
        }

        [Fact]
        public void Exports_DownloadOwnLedgerRows()
        {
            Sql("insert into cyrifen_accountdetial(ad_account,ad_user,ad_order,ad_memo) values(14,@u,'O14',''),(49,@u,'O49',''),(14,'other','X14',''),(49,'other','X49','')", "u", u);
            Login();
            foreach (string p in new[] { "DetialList", "LockDetialList" })
            {
                string xls = Export(p, c);
                string mine = p == "DetialList" ? "O14" : "O49";
                Assert.Contains("<th>订单号</th>", xls);
                Assert.Contains("<td>" + mine + "</td>", xls);
                Assert.Equal(1, Regex.Matches(xls, "<td>[OX]\\d\\d</td>").Count);
            }
        }

        [Fact]
        public void ShowPrice_MembersPrice_EmptyWithoutPrice()
        {
            Login();
            string q = "{\"telorder_user\":\"" + u + "\",\"telorder_operators\":\"移动\",\"telorder_province\":\"" + prov + "\",\"telorder_money\":\"";
            Assert.Equal("{\"d\":\"49.50\"}", Ws("/OrderWS.asmx/showPrice", q + "50\"}", c));
            Assert.Equal("{\"d\":\"\"}", Ws("/OrderWS.asmx/showPrice", q + "30\"}", c));
            Assert.Equal("{\"d\":\"\"}", Ws("/OrderWS.asmx/showPrice", q.Replace(u + "\",\"telorder_operators", "none\",\"telorder_operators") + "50\"}", c));
        }

        [Fact]
        public void TelOrderAdd_PlacesOrder_TakesBalance()
        {
            Login();
            Assert.Contains("\"ReturnBool\":true", Order());
            DataRow o = DBHelper.ExecuteReader("select * from cyrifen_telorder where telorder_user=@c", true, DBHelper.CreateParameter("c", u));
            Assert.Equal(new object[] { u, "13900000001", 49.5m, 49m, 0.5m }, new object[] { o["telorder_api"], o["telorder_telno"], o["telorder_price"], o["telorder_priceinner"], o["telorder_lirun"] });
            Assert.Equal("50.5", Scalar("select user_moneylock from cyrifen_user where user_code=@c", u));
            // a parent account that no longer exists gives no rebate
            Sql("update cyrifen_user set user_parent='gone' where user_code=@u", "u", u);
            Assert.Contains("\"ReturnBool\":true", Order());
            Assert.Equal("0", Scalar("select max(telorder_fanli)::int from cyrifen_telorder where telorder_user=@c", u));
        }

        [Fact]
        public void TelOrderAdd_Refused_WrongPayPass_ShortBalance_ClosedFlag()
        {
            Login();
            Assert.Contains("支付密码错误", Order("bad"));
            Sql("update cyrifen_user set user_moneylock=49 where user_code=@u", "u", u);
            Assert.Contains("充值余额不足", Order());
            Sql("update cyrifen_user set user_moneylock=100,user_enableapi=16 where user_code=@u", "u", u);
            Assert.Contains("前台充值关闭", Order());
            Assert.Equal("0", Scalar("select count(*) from cyrifen_telorder where telorder_user=@c", u));
        }

        [Fact]
        public void GetMoney_AmountOwed_FromUpstreamLifeQian()
        {
            string k = Guid.NewGuid().ToString("N");
            Sql("delete from cyrifen_lifeapi where lifeapi_code='e138'");
            Sql("insert into cyrifen_lifeapi(lifeapi_code,lifeapi_user,lifeapi_key,lifeapi_extdata) values('e138',@u,@k,@x)", "u", u, "k", k, "x", Support.StandIn + "/e138bill");
            Support.Post(Support.StandIn + "/_key", "name=e138bill&key=" + k);
            Sql("update cyrifen_config set config_enableapi=config_enableapi|32");
            Sql("delete from cyrifen_user where user_code='13800000000'");
            Sql("insert into cyrifen_user(user_code,user_key,user_isok,user_enableapi) values('13800000000',@k,1,32)", "k", u);
            Sql("insert into cyrifen_city(city_name,city_areano) values(@c,'0571')", "c", city);
            Support.Post(Support.StandIn + "/e138bill/_bill", "ChannelID=001&ProvinceID=" + prov + "&CityID=0571&UserNum=" + u + "&name=" + HttpUtility.UrlEncode("张三") + "&money=88.50");
            Login();
            string d = Ws("/OrderWS.asmx/getMoney", "{\"lifeorder_type\":\"水费\",\"lifeorder_province\":\"" + prov + "\",\"lifeorder_city\":\"" + city + "\",\"lifeorder_company\":\"Co\",\"lifeorder_userno\":\"" + u + "\"}", c);
            Assert.Equal("{\"d\":{\"username\":\"张三\",\"money\":\"88.50\"}}", d);
        }

        [Fact]
        public void LifeOrderAdd_PlacesOrder_PricedPerUnit()
        {
            Login();
            string json = "{\"paraInfo\":{\"lifeorder_user\":\"" + u + "\",\"lifeorder_type\":\"水费\",\"lifeorder_province\":\"" + prov + "\",\"lifeorder_city\":\"" + city + "\",\"lifeorder_company\":\"Co\",\"lifeorder_userno\":\"88\",\"lifeorder_money\":\"50\",\"lifeorder_api\":\"" + u + "\"},\"user_paypass\":\"pay\"}";
            Assert.Contains("\"ReturnBool\":true", Ws("/OrderWS.asmx/LifeOrderAdd", json, c));
            Assert.Equal(49.5m, Convert.ToDecimal(Scalar("select lifeorder_price from cyrifen_lifeorder where lifeorder_user=@c", u)));
            Assert.Equal("50.50", Scalar("select user_moneylock from cyrifen_user where user_code=@c", u));
            Assert.Contains("缴费通道关闭", Ws("/OrderWS.asmx/LifeOrderAdd", json.Replace("api\":\"" + u, "api\":\"none").Replace("\"50\"", "\"10\""), c));
            Assert.Equal("1", Scalar("select count(*) from cyrifen_lifeorder where lifeorder_user=@c", u));
        }

        [Fact]
        public void CreateExcel_DownloadsSelectedRowsUnderHeaders()
        {
            Sql("insert into cyrifen_accountdetial(ad_account,ad_user,ad_order) values(49,@u,'E1')", "u", u);
            Login();
            string xls = Ws("/ExcelWS.asmx/CreateExcel", "{\"where\":\"where ad_user=@c\",\"paraInfo\":{\"c\":\"" + u + "\"},\"abiao\":\"cyrifen_accountdetial\",\"ziduanStr\":\"ad_order\",\"orderStr\":\"\",\"headerInfo\":{\"ad_order\":\"订单号\"}}", c);
            Assert.Contains("<tr><th>订单号</th></tr><tr><td>E1</td></tr></table>", xls);
        }

        [Fact]
        public void BankOrderSendMsg_ResendsSignedNotification()
        {
            int port = new Random().Next(20000, 30000);
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            var got = l.GetContextAsync().ContinueWith(t => { string b = new StreamReader(t.Result.Request.InputStream).ReadToEnd(); t.Result.Response.Close(); return b; });
            Sql("insert into cyrifen_bankorder(bankorder_serialno,bankorder_user,bankorder_money,bankorder_statu,bankorder_attach,bankorder_callbackurl) values(@u,@u,10,2,'at',@b)", "u", u, "b", "http://127.0.0.1:" + port + "/n");
            Sql("insert into cyrifen_bankorder(bankorder_serialno,bankorder_user,bankorder_callbackurl) values(@u,'other',@b)", "u", u + "o", "b", "http://127.0.0.1:" + port + "/n");
            Login();
            string id = Scalar("select id from cyrifen_bankorder where bankorder_serialno=@c", u);
            Assert.Contains("\"ReturnStr\":\"回调失败\"", Ws("/SendMsgWS.asmx/BankOrderSendMsg", "{\"id\":\"" + Scalar("select id from cyrifen_bankorder where bankorder_serialno=@c", u + "o") + "\"}", c));
            Assert.Contains("\"ReturnBool\":true", Ws("/SendMsgWS.asmx/BankOrderSendMsg", "{\"id\":\"" + id + "\"}", c));
            Assert.True(got.Wait(30000));
            l.Stop();
            string fields = "serialno=" + u + "&user=" + u + "&money=10&statu=2&attach=at";
            Assert.Equal(fields + "&sign=" + AES.MD5(fields + "&key=" + u), got.Result);
        }
    }
}
