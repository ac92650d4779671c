using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The admin site (003) through HTTP as the browser uses it: login and its gate, the Excel exports, the staff script services; on a staff account and data each test inserts.</summary>
    public class AdminTests
    {
        static readonly Random Rnd = new Random();
        readonly string u = "h" + Guid.NewGuid().ToString("N").Substring(0, 10), x, login;
        readonly int acc;
        readonly CookieContainer cc;

        public AdminTests()
        {
            Support.AsSite();
            x = u + "x";
            lock (Rnd) acc = Rnd.Next(100000, int.MaxValue);
            Staff(u, 1);
            cc = Login(u, "pw" + u, out login);
        }

        static string One(string sql, string code, int a = 0) { return DBHelper.ExecuteScalar(sql, DBHelper.CreateParameter("c", code), DBHelper.CreateParameter("a", a)); }

        /// <summary>A script-service call as the browser makes it (JSON POST, ' for "); the answer's {"d":...} text.</summary>
        string Ws(string method, string json, CookieContainer c = null)
        {
            return Support.Send(Support.Admin + "/" + method, json.Replace('\'', '"'), c ?? cc, "application/json; charset=utf-8");
        }

        const string Done = "{\"d\":{\"ReturnBool\":true,\"ReturnStr\":\"操作成功\"}}", Failed = "{\"d\":{\"ReturnBool\":false,\"ReturnStr\":\"操作失败\"}}";

        /// <summary>A staff row whose password is WSHelp.DESEncrypt's output (password "pw" + code).</summary>
        void Staff(string code, int isok)
        {
            string pass = Regex.Match(Ws("WSHelp.asmx/DESEncrypt", "{'pass':'pw" + code + "'}", new CookieContainer()), "\"d\":\"(\\w+)\"").Groups[1].Value;
            Sql("insert into cyrifen_login(login_code,login_name,login_pass,login_isok) values(@c,@n,@p,@k)", "c", code, "n", "N" + code, "p", pass, "k", isok);
        }

        /// <summary>Draws the code (CreateImage.aspx), reads it from its cookie as Default.aspx does, and posts the login form.</summary>
        static CookieContainer Login(string code, string pass, out string body, string check = null)
        {
            var c = new CookieContainer();
            Support.Get(Support.Admin + "/CreateImage.aspx", c);
            check = check ?? AES.DESDecrypt(HttpUtility.UrlDecode(c.GetCookies(new Uri(Support.Admin))["checkcode"].Value));
            body = Support.Post(Support.Admin + "/Default.aspx", "login_code=" + code + "&login_pass=" + pass + "&checkcode=" + check.ToLower(), c);
            return c;
        }

        /// <summary>Opens the page, then posts its form with the fields and the __VIEWSTATE/__EVENTVALIDATION it rendered and the btnExplor button.</summary>
        string Export(string page, string form, CookieContainer post = null)
        {
            string html = Support.Get(Support.Admin + "/" + page + ".aspx", cc);
            foreach (Match m in Regex.Matches(html, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form += "&" + m.Groups[1].Value + "=" + HttpUtility.UrlEncode(m.Groups[2].Value);
            return Support.Post(Support.Admin + "/" + page + ".aspx", form + "&btnExplor=" + HttpUtility.UrlEncode("导出"), post ?? cc);
        }

        [Fact]
        public void Login_SetsCookiesAndSendsToMain_ExitLogsOut()
        {
            Assert.StartsWith("REDIRECT /Main/Main.aspx", login);
            var ck = cc.GetCookies(new Uri(Support.Admin));
            Assert.Equal(new[] { One("select id from cyrifen_login where login_code=@c", u), "N" + u }, new[] { ck["cyrifen_login_id"].Value, ck["cyrifen_login_name"].Value });
            Assert.NotNull(One("select login_logindate from cyrifen_login where login_code=@c", u));
            Assert.DoesNotContain("REDIRECT", Support.Get(Support.Admin + "/Main/Main.aspx", cc));
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Admin + "/Main/Exit.aspx", cc));
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Admin + "/Main/Main.aspx", cc));
        }

        [Fact]
        public void Login_RefusesWrongCode_WrongPassword_UnapprovedAccount()
        {
            Staff(x, 0);
            string[] bodies = { "", "", "" };
            var c = new[] { Login(u, "pw" + u, out bodies[0], "-"), Login(u, "bad", out bodies[1]), Login(x, "pw" + x, out bodies[2]) };
            Assert.Equal(new[] { "验证码输入错误！", "登陆名或密码错误！", "帐号没有审核！" }, bodies.Select(b => Regex.Match(b, "alert\\('(.*?)'\\)").Groups[1].Value));
            Assert.All(c, k => Assert.Null(k.GetCookies(new Uri(Support.Admin))["cyrifen_login_id"]));
            // a drawn code serves one login: posted again it is refused, and so is an empty code with no picture drawn
            string form = "login_code=" + u + "&login_pass=pw" + u + "&checkcode=", code = AES.DESDecrypt(HttpUtility.UrlDecode(cc.GetCookies(new Uri(Support.Admin))["checkcode"].Value));
            Assert.Contains("验证码输入错误！", Support.Post(Support.Admin + "/Default.aspx", form + code.ToLower(), cc));
            Assert.Contains("验证码输入错误！", Support.Post(Support.Admin + "/Default.aspx", form, new CookieContainer()));
        }

        [Fact]
        public void Gate_SendsVisitorToLogin_ServicesAnswerEmpty()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "003_part"))) root = root.Parent;
            string dir = Path.Combine(root.FullName, "003_part", "src");
            var pages = Directory.GetFiles(dir, "*.aspx.cs", SearchOption.AllDirectories).Where(f => File.ReadAllText(f).Contains(": ManagerBase"))
                .Select(f => f.Substring(dir.Length + 1, f.Length - dir.Length - 4).Replace('\\', '/')).Concat(new[] { "Main/Main.aspx" }).ToList();
            Assert.True(pages.Count > 30);
            var none = new CookieContainer();
            Assert.All(pages, p => Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Admin + "/" + p, none)));
            Sql("insert into cyrifen_user(user_code) values(@u)", "u", u);
            Assert.StartsWith("REDIRECT /Default.aspx\n<html><head><title>Object moved", Export("System/UserList", "keyfield=user_code&keyword=" + u, none));
            int id = Convert.ToInt32(DBHelper.ExecuteScalar("insert into cyrifen_telorder(telorder_user) values(@c) returning id", DBHelper.CreateParameter("c", u)));
            Assert.Equal(new[] { "{\"d\":[]}", "{\"d\":{}}", "{\"d\":false}", "{\"d\":{\"PageIndex\":0,\"PageSize\":0,\"RowCount\":0,\"PageCount\":0,\"Rows\":[],\"Sums\":{}}}", Failed, Failed, "{\"d\":0}", "{\"d\":{\"ReturnBool\":false,\"ReturnStr\":\"\"}}", "{\"d\":{\"ReturnBool\":false,\"ReturnStr\":\"回调失败\"}}" }, new[] {
                Ws("WSHelp.asmx/SelectAll", "{'abiao':'cyrifen_login','orderStr':'','ziduanStr':'*'}", none),
                Ws("WSHelp.asmx/SelectKey", "{'bzhu':'user_code','key':'" + u + "','abiao':'cyrifen_user','ziduanStr':'*'}", none),
                Ws("WSHelp.asmx/Delete", "{'bzhu':'user_code','key':'" + u + "','abiao':'cyrifen_user'}", none),
                Ws("WSHelp.asmx/GetPage", "{'pageIndex':1,'pageSize':5,'where':'','paraInfo':{},'abiao':'cyrifen_user','ziduanStr':'*','orderStr':'order by id','sumList':[]}", none),
                Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'99','id':'" + id + "'}", none),
                Ws("MoneyWS.asmx/MoneyMove", "{'money':1,'ad_account_chu':" + acc + ",'ad_account_ru':" + (acc - 1) + "}", none),
                Ws("ProductWS.asmx/BankProductDeletes", "{'user':'" + u + "'}", none),
                Ws("SendMsgWS.asmx/GetSystemMsg", "{}", none),
                Ws("SendMsgWS.asmx/BankOrderSendMsg", "{'id':'1'}", none) });
            Assert.Equal("{\"d\":0}", Ws("WSHelp.asmx/CreateOrder", "{'abiao':'cyrifen_login','orderName':'id'}", none));
            // a login cookie and session entry written through WSHelp, not by the login, let nobody in
            string staff = One("select id from cyrifen_login where login_code=@c", u);
            Ws("WSHelp.asmx/SetCookie", "{'key':'cyrifen_login_id','value':'" + staff + "'}", none);
            Ws("WSHelp.asmx/SetSession", "{'key':'cyrifen_login_id','value':'" + staff + "'}", none);
            Assert.StartsWith("REDIRECT /Default.aspx", Support.Get(Support.Admin + "/Main/Main.aspx", none));
            Assert.Equal("{\"d\":[]}", Ws("WSHelp.asmx/SelectAll", "{'abiao':'cyrifen_login','orderStr':'','ziduanStr':'*'}", none));
            Assert.Equal("0|0|1", One("select max(telorder_islock)||'|'||(select count(*) from cyrifen_accountdetial where ad_account=@a)||'|'||(select count(*) from cyrifen_user where user_code=@c) from cyrifen_telorder where telorder_user=@c", u, acc));
        }

        const string Dates = "startdate=2026-03-01&enddate=2026-03-02&";

        [Theory]
        [InlineData("Money/AccountDetialList", "insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(14,@u,@u,@d),(49,@x,@u,@d)", Dates + "ad_account=14&keyfield=ad_user&keyword=", "<th>余额</th><th>用户</th>")]
        [InlineData("Money/MoneyDetialList", "insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(14,@u,@u,@d),(49,@x,@u,@d)", Dates + "keyfield=ad_user&keyword=", "<th>余额</th><th>代理号</th><th>描述</th>")]
        [InlineData("Money/MoneyLockDetialList", "insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(49,@u,@u,@d),(14,@x,@u,@d)", Dates + "keyfield=ad_user&keyword=", "<th>代理号</th><th>操作员</th>")]
        [InlineData("Money/BankApiDetialList", "insert into cyrifen_bankapi(bankapi_code) values(@u);insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(10,@u,@u,@d),(10,@x,@x,@d)", Dates + "bankapi=", "<th>网银通道</th>")]
        [InlineData("Money/TelApiDetialList", "insert into cyrifen_telapi(telapi_code) values(@u);insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(11,@u,@u,@d),(11,@x,@x,@d)", Dates + "telapi=", "<th>充值通道</th>")]
        [InlineData("Money/LifeApiDetialList", "insert into cyrifen_lifeapi(lifeapi_code) values(@u);insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(9,@u,@u,@d),(9,@x,@x,@d)", Dates + "lifeapi=", "<th>生活缴费通道</th>")]
        [InlineData("Order/TelOrderList", "insert into cyrifen_telorder(telorder_orderno,telorder_user,telorder_statu,telorder_adddate) values(@u,@u,2,@d),(@x,@u,3,@d)", Dates + "telorder_statu=2&keyfield=telorder_user&keyword=", "<th>充值手机</th><th>订单状态</th>")]
        [InlineData("Order/LifeOrderList", "insert into cyrifen_lifeorder(lifeorder_orderno,lifeorder_user,lifeorder_type,lifeorder_adddate) values(@u,@u,'W',@d),(@x,@u,'E',@d)", Dates + "lifeorder_type=W&keyfield=lifeorder_user&keyword=", "<th>缴费单位</th><th>缴费金额</th>")]
        [InlineData("Order/BankOrderList", "insert into cyrifen_bankorder(bankorder_orderno,bankorder_user,bankorder_statu,bankorder_adddate) values(@u,@u,2,@d),(@x,@u,0,@d)", Dates + "bankorder_statu=2&keyfield=bankorder_user&keyword=", "<th>流水号</th><th>客户订单号</th>")]
        [InlineData("Product/TelPriceList", "insert into cyrifen_province2(province_name) values(@u);insert into cyrifen_telproduct(telproduct_user,telproduct_operators,telproduct_province,telproduct_money,telproduct_price,telproduct_isok) values(@u,'联通',@u,30,29.5,1)", "user=", "<th colspan=\"5\">联通</th>")]
        [InlineData("Product/TelPriceInnerList", "insert into cyrifen_province2(province_name) values(@u);insert into cyrifen_telpriceinner(telpriceinner_api,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price) values(@u,'联通',@u,30,29.5)", "telapi=", "<th colspan=\"5\">电信</th>")]
        [InlineData("Product/LifeList", "insert into cyrifen_lifeproduct(lifeproduct_user,lifeproduct_company,lifeproduct_isok) values(@u,@u,1),(@u,@x,0)", "user=", "<th>缴费类型</th><th>省份</th>")]
        [InlineData("System/UserList", "insert into cyrifen_user(user_code) values(@u),(@x)", "keyfield=user_code&keyword=", "<th>代理号</th><th>姓名</th>")]
        public void Export_PostsButton_DownloadsSelectedRowsUnderHeader(string page, string sql, string form, string head)
        {
            Sql(sql, "u", u, "x", x, "d", new DateTime(2026, 3, 2));
            try
            {
                string xls = Export(page, form + u);
                Assert.StartsWith("<html><head><meta http-equiv=\"content-type\" content=\"application/ms-excel; charset=utf-8\"/></head><body><table", xls);
                Assert.Contains(head, xls);
                Assert.Contains(">" + u + "<", xls);
                Assert.DoesNotContain(x, xls);
                if (page.StartsWith("Product/Tel")) Assert.Contains("<th width='70'>" + u + "</th>" + string.Concat(Enumerable.Repeat("<td width='70'>&nbsp;</td>", 7)) + "<td width='70'>29.500</td>", xls);
            }
            finally { Sql("delete from cyrifen_province2 where province_name=@u", "u", u); }
        }

        [Fact]
        public void Export_TakesBothEndDatesWhole_NoDatesNoRows()
        {
            Sql("insert into cyrifen_accountdetial(ad_account,ad_order,ad_user,ad_adddate) values(14,@a,@u,'2026-03-01 00:00'),(14,@b,@u,'2026-03-05 23:00'),(14,@c,@u,'2026-03-06 00:01'),(14,@z,@u,'2026-02-28 23:59')",
                "u", u, "a", u + "a", "b", u + "b", "c", u + "c", "z", u + "z");
            string xls = Export("Money/MoneyDetialList", "startdate=2026-03-01&enddate=2026-03-05&keyfield=ad_user&keyword=" + u);
            Assert.Equal(new[] { u + "b", u + "a" }, Regex.Matches(xls, "<tr><td>(\\w+)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.DoesNotContain("<td>", Export("Money/MoneyDetialList", "startdate=&enddate=2026-03-05&keyfield=ad_user&keyword=" + u));
        }

        [Fact]
        public void WSHelp_RowsPagesKeysCookiesAndSession()
        {
            Assert.Equal("{\"d\":true}", Ws("WSHelp.asmx/Insert", "{'info':{'user_code':'" + u + "','user_name':'A','user_money':3},'abiao':'cyrifen_user'}"));
            Assert.Equal("{\"d\":true}", Ws("WSHelp.asmx/Insert", "{'info':{'user_code':'" + x + "','user_name':'B','user_money':4},'abiao':'cyrifen_user'}"));
            Assert.Equal("{\"d\":true}", Ws("WSHelp.asmx/Update", "{'info':{'user_code':'" + u + "','user_name':'C'},'abiao':'cyrifen_user','bzhu':'user_code'}"));
            Assert.Equal("{\"d\":{\"user_name\":\"C\"}}", Ws("WSHelp.asmx/SelectKey", "{'bzhu':'user_code','key':'" + u + "','abiao':'cyrifen_user','ziduanStr':'user_name'}"));
            Assert.Equal("{\"d\":[{\"user_name\":\"C\"},{\"user_name\":\"B\"}]}", Ws("WSHelp.asmx/SelectBy", "{'where':'where user_code like @c','paraInfo':{'c':'" + u + "%'},'abiao':'cyrifen_user','ziduanStr':'user_name','orderStr':'order by user_code'}"));
            Assert.Contains("{\"login_code\":\"" + u + "\"}", Ws("WSHelp.asmx/SelectAll", "{'abiao':'cyrifen_login','orderStr':'order by id','ziduanStr':'login_code'}"));
            Assert.Equal("{\"d\":{\"PageIndex\":2,\"PageSize\":1,\"RowCount\":2,\"PageCount\":2,\"Rows\":[{\"user_code\":\"" + x + "\"}],\"Sums\":{\"user_money\":7}}}",
                Ws("WSHelp.asmx/GetPage", "{'pageIndex':2,'pageSize':1,'where':'where user_code like @c','paraInfo':{'c':'" + u + "%'},'abiao':'cyrifen_user','ziduanStr':'user_code','orderStr':'order by user_code','sumList':['user_money']}"));
            Assert.Equal("{\"d\":true}", Ws("WSHelp.asmx/Delete", "{'bzhu':'user_code','key':'" + x + "','abiao':'cyrifen_user'}"));
            Assert.Equal("{\"d\":false}", Ws("WSHelp.asmx/Delete", "{'bzhu':'user_code','key':'" + x + "','abiao':'cyrifen_user'}"));
            int id = Convert.ToInt32(One("select id from cyrifen_login where login_code=@c", u)), next = int.Parse(Regex.Match(Ws("WSHelp.asmx/CreateOrder", "{'abiao':'cyrifen_login','orderName':'id'}"), "\\d+").Value);
            Assert.InRange(next, id + 1, Convert.ToInt32(One("select max(id)+1 from cyrifen_login", u)));
            Assert.Matches("^\\{\"d\":\"\\d{19}\"\\}$", Ws("WSHelp.asmx/CreateID", "{}"));
            Ws("WSHelp.asmx/SetCookie", "{'key':'k" + u + "','value':'v 1'}");
            Ws("WSHelp.asmx/SetSession", "{'key':'s','value':'w'}");
            Assert.Equal(new[] { "{\"d\":\"v 1\"}", "{\"d\":\"w\"}", "{\"d\":\"\"}" }, new[] { Ws("WSHelp.asmx/GetCookie", "{'key':'k" + u + "'}"), Ws("WSHelp.asmx/GetSession", "{'key':'s'}"), Ws("WSHelp.asmx/GetSession", "{'key':'s'}", new CookieContainer()) });
        }

        int Order(string table, decimal price)
        {
            return Convert.ToInt32(DBHelper.ExecuteScalar("insert into cyrifen_" + table + "order(" + table + "order_user," + table + "order_orderno," + table + "order_price," + table + "order_statu) values(@c,@c,@p,1) returning id",
                DBHelper.CreateParameter("c", u), DBHelper.CreateParameter("p", price)));
        }

        [Fact]
        public void OrderWS_StateThroughProcedure_ChannelSwitch_WithMemoLines()
        {
            Sql("insert into cyrifen_user(user_code,user_moneylock) values(@u,5);insert into cyrifen_telapi(telapi_code,telapi_name) values(@u,'TA');insert into cyrifen_lifeapi(lifeapi_code,lifeapi_name) values(@u,'LA')", "u", u);
            int t = Order("tel", 10), l = Order("life", 20);
            Assert.Equal(new[] { Done, Failed, Done, Done, Done, Failed }, new[] {
                Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'3','id':'" + t + "'}"),
                Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'3','id':'" + t + "'}"),
                Ws("OrderWS.asmx/TelOrderChgApi", "{'telorder_api':'" + u + "','id':'" + t + "','priceinner':'9','fanli':'0.2','price':'10'}"),
                Ws("OrderWS.asmx/LifeOrderUpdate", "{'statu':'3','id':'" + l + "'}"),
                Ws("OrderWS.asmx/LifeOrderChgApi", "{'lifeorder_api':'" + u + "','id':'" + l + "','priceinner':'19','fanli':'0','price':'20'}"),
                Ws("OrderWS.asmx/LifeOrderUpdate", "{'statu':'2','id':'" + l + "'}") });
            Assert.Equal("35", One("select user_moneylock::int from cyrifen_user where user_code=@c", u));
            Assert.Equal("0|0|" + u + "|9|0.8", One("select telorder_statu||'|'||telorder_islock||'|'||telorder_api||'|'||telorder_priceinner||'|'||telorder_lirun from cyrifen_telorder where telorder_user=@c", u));
            Assert.Equal("3|" + u + "|19|1", One("select lifeorder_statu||'|'||lifeorder_api||'|'||lifeorder_priceinner||'|'||lifeorder_lirun from cyrifen_lifeorder where lifeorder_user=@c", u));
            Assert.Matches("^\\S+ \\S+\t置状态为：处理失败\tN" + u + "\n\\S+ \\S+\t切换通道为：TA\tN" + u + "\n$", One("select telorder_memo from cyrifen_telorder where telorder_user=@c", u));
            Assert.EndsWith("\t切换通道为：LA\tN" + u + "\n", One("select lifeorder_memo from cyrifen_lifeorder where lifeorder_user=@c", u));
        }

        [Fact]
        public void OrderWS_99Locks_98Unlocks_StateUntouched()
        {
            int t = Order("tel", 10), l = Order("life", 10);
            Assert.Equal(Done, Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'99','id':'" + t + "'}"));
            Assert.Equal(Done, Ws("OrderWS.asmx/LifeOrderUpdate", "{'statu':'99','id':'" + l + "'}"));
            Assert.Equal("1|1|1|1", One("select telorder_islock||'|'||telorder_statu||'|'||l.lifeorder_islock||'|'||l.lifeorder_statu from cyrifen_telorder, cyrifen_lifeorder l where telorder_user=@c and lifeorder_user=@c", u));
            Assert.Equal(Done, Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'98','id':'" + t + "'}"));
            Assert.Equal(Done, Ws("OrderWS.asmx/LifeOrderUpdate", "{'statu':'98','id':'" + l + "'}"));
            Assert.Equal("0|1|0|1", One("select telorder_islock||'|'||telorder_statu||'|'||l.lifeorder_islock||'|'||l.lifeorder_statu from cyrifen_telorder, cyrifen_lifeorder l where telorder_user=@c and lifeorder_user=@c", u));
            Assert.Matches("^\\S+ \\S+\t锁定订单\tN" + u + "\n\\S+ \\S+\t解锁订单\tN" + u + "\n$", One("select telorder_memo from cyrifen_telorder where telorder_user=@c", u));
            Assert.Equal(Failed, Ws("OrderWS.asmx/TelOrderUpdate", "{'statu':'99','id':'-1'}"));
        }

        [Fact]
        public void MoneyWS_EachMethodMovesItsBalanceThroughItsProcedure()
        {
            Sql("insert into cyrifen_user(user_code,user_money,user_moneylock) values(@u,10,10);insert into cyrifen_bankapi(bankapi_code,bankapi_money) values(@u,100);insert into cyrifen_telapi(telapi_code,telapi_money) values(@u,100);insert into cyrifen_lifeapi(lifeapi_code,lifeapi_money) values(@u,100);insert into cyrifen_tixian(tixian_user,tixian_money) values(@u,3)", "u", u);
            string tx = One("select id from cyrifen_tixian where tixian_user=@c", u), a = ",'ad_account':" + acc + ",'memo':'m'}", k = "'" + u + "','money':";
            string[] calls = { "TiXianUpdate", "{'statu':'2','id':'" + tx + "'}", "MoneyModi", "{'user':" + k + "5" + a, "MoneyLockModi", "{'user':" + k + "-2" + a, "MoneyLockAdd", "{'user':" + k + "4" + a,
                "BankApiMoneyModi", "{'bankapi':" + k + "5,'memo':'m'}", "BankApiTX", "{'bankapi':" + k + "55" + a, "TelApiMoneyModi", "{'telapi':" + k + "5,'memo':'m'}", "TelApiAdd", "{'telapi':" + k + "6" + a,
                "LifeApiMoneyModi", "{'lifeapi':" + k + "-5,'memo':'m'}", "LifeApiAdd", "{'lifeapi':" + k + "7" + a,
                "MoneySend", "{'money':2,'ad_account_chu':" + acc + ",'ad_account_ru':" + (acc - 1) + "}", "MoneyFund", "{'money':1,'ad_account_chu':" + acc + ",'ad_account_ru':" + (acc - 1) + "}",
                "MoneyPingzheng", "{'money_chu':1,'money_ru':3,'ad_account_chu':" + acc + ",'ad_account_ru':" + (acc - 1) + "}" };
            for (int i = 0; i < calls.Length; i += 2) Assert.Equal(calls[i] + Done, calls[i] + Ws("MoneyWS.asmx/" + calls[i], calls[i + 1]));
            Assert.Equal("12|12|50|111|102|2", One("select user_money::int||'|'||user_moneylock::int||'|'||bankapi_money::int||'|'||telapi_money::int||'|'||lifeapi_money::int||'|'||(select tixian_statu from cyrifen_tixian where tixian_user=@c) from cyrifen_user, cyrifen_bankapi, cyrifen_telapi, cyrifen_lifeapi where user_code=@c and bankapi_code=@c and telapi_code=@c and lifeapi_code=@c", u));
            // the company account takes each user move, the opposite of each channel move, and gives what the transfers move out
            Assert.Equal("5,-2,4,55,-6,-7,-2,-1,-1|2,1,3", One("select string_agg(case when ad_account=@a then (ad_money-ad_moneyfu)::int::text end,',' order by id)||'|'||string_agg(case when ad_account=@a-1 then (ad_money-ad_moneyfu)::int::text end,',' order by id) from cyrifen_accountdetial where ad_account in (@a,@a-1) and ad_login=@c", "N" + u, acc));
        }

        [Fact]
        public void MoneyWS_MoveWritesTwoLedgerRowsUnderOneOrder()
        {
            Assert.Equal(Done, Ws("MoneyWS.asmx/MoneyMove", "{'money':7.5,'ad_account_chu':" + acc + ",'ad_account_ru':" + (acc - 1) + "}"));
            var rows = DBHelper.ExecuteReader("select ad_order,ad_account,ad_money,ad_moneyfu,ad_login,ad_memo from cyrifen_accountdetial where ad_account in (@a,@b) order by ad_account desc", DBHelper.CreateParameter("a", acc), DBHelper.CreateParameter("b", acc - 1)).Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(rows[0]["ad_order"], rows[1]["ad_order"]);
            Assert.Equal(new object[] { 0m, 7.5m, 7.5m, 0m, "N" + u, "N" + u }, new[] { rows[0]["ad_money"], rows[0]["ad_moneyfu"], rows[1]["ad_money"], rows[1]["ad_moneyfu"], rows[0]["ad_login"], rows[1]["ad_login"] });
        }

        [Fact]
        public void MoneyWS_BankApiTXRefusesAboveTheChannelsMoney()
        {
            Sql("insert into cyrifen_bankapi(bankapi_code,bankapi_money) values(@u,100)", "u", u);
            string a = "','ad_account':" + acc + ",'memo':'m'}";
            Assert.Equal("{\"d\":{\"ReturnBool\":false,\"ReturnStr\":\"可提现余额不足\"}}", Ws("MoneyWS.asmx/BankApiTX", "{'bankapi':'" + u + "','money':'100.01" + a));
            Assert.Equal("{\"d\":{\"ReturnBool\":false,\"ReturnStr\":\"提现金额必须大于0\"}}", Ws("MoneyWS.asmx/BankApiTX", "{'bankapi':'" + u + "','money':'0" + a));
            Assert.Equal("100|0", One("select bankapi_money::int||'|'||(select count(*) from cyrifen_accountdetial where ad_user=@c) from cyrifen_bankapi where bankapi_code=@c", u));
            Assert.Equal(Done, Ws("MoneyWS.asmx/BankApiTX", "{'bankapi':'" + u + "','money':'100" + a));
            Assert.Equal("0|2", One("select bankapi_money::int||'|'||(select count(*) from cyrifen_accountdetial where ad_user=@c) from cyrifen_bankapi where bankapi_code=@c", u));
        }

        [Fact]
        public void ProductWS_PricesChannelsAndBatches()
        {
            string k = "'telproduct_user':'" + u + "','telproduct_operators':'移动','telproduct_money':'50','telproduct_province':'" + u + "'", g = "{'user':'" + u + "','operators':'移动','money':'50'}";
            Sql("insert into cyrifen_bankproduct(bankproduct_user,bankproduct_code,bankproduct_isok) values('',@u,0);insert into cyrifen_lifeproduct(lifeproduct_user,lifeproduct_isok) values(@u,1),(@u,1)", "u", u);
            try
            {
                Func<string, string> p = s => One(s, u);
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelProductUpdates", "{'paraInfo':{" + k + ",'telproduct_price':'49.5','telproduct_isok':1}}"));
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelProductUpdatesApi", "{'paraInfo':{" + k + ",'telproduct_api':'" + u + "','telproduct_isokgo':1}}"));
                Assert.Equal("49.5|" + u + "|1", p("select telproduct_price||'|'||telproduct_api||'|'||telproduct_isokgo from cyrifen_telproduct where telproduct_user=@c"));
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelProductClearApi", g));
                Assert.Equal("|0", p("select telproduct_api||'|'||telproduct_isokgo from cyrifen_telproduct where telproduct_user=@c"));
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelProductDeletes", g));
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelPriceInnerUpdates", "{'paraInfo':{" + k.Replace("telproduct_user", "telpriceinner_api").Replace("telproduct", "telpriceinner") + ",'telpriceinner_price':'49'}}"));
                Assert.Equal("49", p("select telpriceinner_price from cyrifen_telpriceinner where telpriceinner_api=@c"));
                Assert.Equal("{\"d\":1}", Ws("ProductWS.asmx/TelPriceInnerDeletes", g.Replace("'user'", "'telapi'")));
                Assert.Equal("0|0", p("select count(*)||'|'||(select count(*) from cyrifen_telpriceinner where telpriceinner_api=@c) from cyrifen_telproduct where telproduct_user=@c"));
                string copied = Ws("ProductWS.asmx/BankProductCopy", "{'user':'" + u + "'}");
                Assert.Equal("1", p("select bankproduct_isok from cyrifen_bankproduct where bankproduct_user=@c and bankproduct_code=@c"));
                Assert.Equal(copied, Ws("ProductWS.asmx/BankProductDeletes", "{'user':'" + u + "'}"));
                Assert.Equal("{\"d\":2}", Ws("ProductWS.asmx/LifeAllSetApi", "{'where':'where lifeproduct_user=@u','paraInfo':{'u':'" + u + "'},'api':'A'}"));
                Assert.Equal("{\"d\":2}", Ws("ProductWS.asmx/LifeAllSetIsok", "{'where':'where lifeproduct_user=@u','paraInfo':{'u':'" + u + "'},'isok':false}"));
                Assert.Equal("A0|A0", p("select string_agg(lifeproduct_api||lifeproduct_isok,'|') from cyrifen_lifeproduct where lifeproduct_user=@c"));
            }
            finally { Sql("delete from cyrifen_bankproduct where bankproduct_user='' and bankproduct_code=@u", "u", u); }
        }

        [Fact]
        public void SendMsgWS_AlertSound_BankOrderNotificationSentAgain()
        {
            Sql("insert into cyrifen_telorder(telorder_user,telorder_statu) values(@u,-1)", "u", u);
            try { Assert.Equal("{\"d\":{\"ReturnBool\":true,\"ReturnStr\":\"exception.mp3\"}}", Ws("SendMsgWS.asmx/GetSystemMsg", "{}")); }
            finally { Sql("delete from cyrifen_telorder where telorder_user=@u", "u", u); }
            var tl = new TcpListener(IPAddress.Loopback, 0); tl.Start(); int port = ((IPEndPoint)tl.LocalEndpoint).Port; tl.Stop();
            string url = "http://127.0.0.1:" + port + "/cb";
            Sql("insert into cyrifen_user(user_code,user_key) values(@u,'K');insert into cyrifen_bankorder(bankorder_orderno,bankorder_serialno,bankorder_user,bankorder_money,bankorder_statu,bankorder_attach,bankorder_callbackurl) values(@u,@u,@u,12.5,2,'at',@c),(@x,@x,@u,1,2,'','')", "u", u, "x", x, "c", url);
            using (var l = new HttpListener())
            {
                l.Prefixes.Add("http://127.0.0.1:" + port + "/"); l.Start();
                var got = Task.Run(() => { var c = l.GetContext(); string b = new StreamReader(c.Request.InputStream).ReadToEnd(); c.Response.Close(); return c.Request.HttpMethod + " " + b; });
                string data = "serialno=" + u + "&user=" + u + "&money=12.5&statu=2&attach=at", sign = Utils.MD5(data + "&key=K").ToLower();
                Assert.Equal("{\"d\":{\"ReturnBool\":true,\"ReturnStr\":\"" + url + "?" + data + "&sign=" + sign + "\"}}", Ws("SendMsgWS.asmx/BankOrderSendMsg", "{'id':'" + One("select id from cyrifen_bankorder where bankorder_orderno=@c", u) + "'}"));
                Assert.True(got.Wait(10000));
                Assert.Equal("POST " + data + "&sign=" + sign, got.Result);
            }
            Assert.Contains("没有回调地址", Ws("SendMsgWS.asmx/BankOrderSendMsg", "{'id':'" + One("select id from cyrifen_bankorder where bankorder_orderno=@c", x) + "'}"));
        }
    }
}
