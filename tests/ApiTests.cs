using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The API site's top-up and bill-payment pages (001 Tel/, Life/, Search/) through HTTP, on a merchant each test inserts.</summary>
    public class ApiTests
    {
        static readonly Random Rnd = new Random();
        readonly string u = "ap" + Guid.NewGuid().ToString("N").Substring(0, 10), key = Guid.NewGuid().ToString("N"), prov, city, tel;

        public ApiTests()
        {
            Support.AsSite();
            prov = "P" + u; city = "C" + u;
            lock (Rnd) tel = "13" + Rnd.Next(10000, 99999) + "0001";
            Sql("update cyrifen_config set config_enableapi=config_enableapi|34");
            Sql("insert into cyrifen_user(user_code,user_key,user_moneylock,user_isok,user_enableapi,user_telmodel,user_lifeprice) values(@u,@k,100,1,34,@u,0.99)", "u", u, "k", key);
            Sql("delete from cyrifen_mobile where phoneno=@p", "p", tel.Substring(0, 7));
            Sql("insert into cyrifen_mobile(phoneno,province,pcity,cardp) values(@p,@v,@c,'移动')", "p", tel.Substring(0, 7), "v", prov, "c", city);
            Sql("insert into cyrifen_telapi(telapi_code) values(@u)", "u", u);
            Sql("insert into cyrifen_telproduct(telproduct_user,telproduct_operators,telproduct_province,telproduct_money,telproduct_price,telproduct_api,telproduct_apiname) values(@u,'移动',@v,50,49.5,@a,'A,X')", "u", u, "v", prov, "a", u + ",x");
            Sql("insert into cyrifen_telpriceinner(telpriceinner_api,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price) values(@u,'移动',@v,50,49)", "u", u, "v", prov);
            Sql("insert into cyrifen_lifeapi(lifeapi_code,lifeapi_price) values(@u,0.98)", "u", u);
            Sql("insert into cyrifen_lifeproduct(lifeproduct_type,lifeproduct_province,lifeproduct_city,lifeproduct_company,lifeproduct_api) values('水费',@v,@c,'Co',@u)", "u", u, "v", prov, "c", city);
        }

        static DataRow Row(string sql, string code) { return DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("c", code)); }

        /// <summary>Posts the fields (as the page signs them, values unencoded) and their sign under key k (the merchant's if null).</summary>
        string Api(string page, string fields, string k = null)
        {
            string form = string.Join("&", fields.Split('&').Select(f => f.Substring(0, f.IndexOf('=') + 1) + HttpUtility.UrlEncode(f.Substring(f.IndexOf('=') + 1))));
            return Support.Post(Support.Api + page, form + "&sign=" + Utils.MD5(fields + "&key=" + (k ?? key)));
        }

        string Tel(string sn, string money = "50", string telno = null, string user = null, string k = null)
        {
            return Api("/Tel/Default.aspx", "user=" + (user ?? u) + "&serialno=" + sn + "&money=" + money + "&telno=" + (telno ?? tel) + "&callbackurl=http://127.0.0.1/cb", k);
        }

        string Life(string sn, string money = "50", string company = "Co")
        {
            return Api("/Life/Default.aspx", "user=" + u + "&serialno=" + sn + "&type=水费&province=" + prov + "&city=" + city + "&company=" + company + "&money=" + money + "&userno=88&callbackurl=http://127.0.0.1/cb");
        }

        [Fact]
        public void TelOrder_Placed_StandsOpenWithChannelsAndPrices_BalanceTaken()
        {
            Assert.Equal("008", Tel(u));
            DataRow o = Row("select * from cyrifen_telorder where telorder_serialno=@c", u);
            Assert.Equal(0, Convert.ToInt32(o["telorder_statu"]));
            Assert.Equal(new object[] { u, u + ",x", "A,X", "移动", prov, city }, new[] { o["telorder_api"], o["telorder_apiall"], o["telorder_apiallname"], o["telorder_operators"], o["telorder_province"], o["telorder_city"] });
            Assert.Equal(new[] { 49.5m, 49m, 0m, 0.5m }, new[] { "price", "priceinner", "fanli", "lirun" }.Select(c => Convert.ToDecimal(o["telorder_" + c])));
            Assert.Equal(50.5m, Convert.ToDecimal(Row("select user_moneylock from cyrifen_user where user_code=@c", u)[0]));
            Assert.Equal(49.5m, Convert.ToDecimal(Row("select ad_moneyfu from cyrifen_accountdetial where ad_account=49 and ad_user=@c and ad_usermount=50.5", u)[0]));
        }

        [Fact]
        public void TelSearch_GivesOrderStateAndBalance()
        {
            Sql("insert into cyrifen_telorder(telorder_user,telorder_serialno,telorder_statu) values(@u,@u,0),(@u,@s,3)", "u", u, "s", u + "b");
            Assert.Equal("1", Api("/Tel/Search.aspx", "user=" + u + "&serialno=" + u));
            Assert.Equal("3", Api("/Tel/Search.aspx", "user=" + u + "&serialno=" + u + "b"));
            Assert.Equal("005", Api("/Tel/Search.aspx", "user=" + u + "&serialno=none"));
            Assert.Equal("100.00", Api("/Tel/SearchMoneyLock.aspx", "user=" + u));
        }

        [Fact]
        public void TelOrder_RefusesMerchant_MissingField_UnknownUser_BadSign_ClosedFlags_Ip_Locked()
        {
            Assert.Equal("001", Tel(u, telno: ""));
            Assert.Equal("010", Tel(u, user: u + "x"));
            Assert.Equal("004", Tel(u, k: "wrong"));
            Sql("update cyrifen_user set user_enableapi=32 where user_code=@u", "u", u);
            Assert.Equal("002", Tel(u));
            Sql("update cyrifen_user set user_enableapi=2,user_ip='10.9.9.9' where user_code=@u", "u", u);
            Assert.Equal("003", Tel(u));
            Sql("update cyrifen_user set user_ip='',user_isok=0 where user_code=@u", "u", u);
            Assert.Equal("010", Tel(u));
            Sql("update cyrifen_user set user_isok=1 where user_code=@u", "u", u);
            try
            {
                Sql("update cyrifen_config set config_enableapi=config_enableapi & ~2");
                Assert.Equal("002", Tel(u));
            }
            finally { Sql("update cyrifen_config set config_enableapi=config_enableapi|2"); }
            Assert.Equal(0, Convert.ToInt32(Row("select count(*) from cyrifen_telorder where telorder_user=@c", u)[0]));
        }

        [Fact]
        public void TelOrder_RefusesOrder_UsedSerial_UnknownNumber_NoProduct_ShortBalance_Failure()
        {
            Assert.Equal("008", Tel(u));
            Assert.Equal("011", Tel(u));
            Assert.Equal("012", Tel(u + "2", telno: "1000000"));
            Assert.Equal("005", Tel(u + "3", money: "30"));
            Assert.Equal("012", Tel(u + "4", telno: "13"));
            Sql("update cyrifen_user set user_moneyya=10 where user_code=@u", "u", u);
            Assert.Equal("006", Tel(u + "5"));
            Assert.Equal(50.5m, Convert.ToDecimal(Row("select user_moneylock from cyrifen_user where user_code=@c", u)[0]));
        }

        [Fact]
        public void TelOrder_UnderParent_RebateAndProfitFromParentPrice_RefusedBelowCostLessThree()
        {
            Sql("insert into cyrifen_user(user_code,user_telmodel) values(@p,@p)", "p", u + "p");
            Sql("update cyrifen_user set user_parent=@p where user_code=@u", "p", u + "p", "u", u);
            Sql("insert into cyrifen_telproduct(telproduct_user,telproduct_operators,telproduct_province,telproduct_money,telproduct_price) values(@p,'移动',@v,50,48)", "p", u + "p", "v", prov);
            Assert.Equal("008", Tel(u));
            DataRow o = Row("select * from cyrifen_telorder where telorder_serialno=@c", u);
            Assert.Equal(new[] { 1.5m, -1m }, new[] { o["telorder_fanli"], o["telorder_lirun"] }.Select(Convert.ToDecimal));
            Assert.Equal(u + "p", o["telorder_parent"]);
            Sql("update cyrifen_telproduct set telproduct_price=45.9 where telproduct_user=@p", "p", u + "p");
            Assert.Equal("005", Tel(u + "2"));
            Sql("update cyrifen_user set user_parent=@p where user_code=@u", "p", u + "gone", "u", u);
            Assert.Equal("008", Tel(u + "3"));
            Assert.Equal(0m, Convert.ToDecimal(Row("select telorder_fanli from cyrifen_telorder where telorder_serialno=@c", u + "3")[0]));
        }

        [Fact]
        public void IpAllowList_EveryPageTakesOnlyWholeListedAddresses()
        {
            string q = "user=" + u + "&type=水费&province=" + prov, c = q + "&city=" + city;
            string[] calls = { "/Tel/Default.aspx", "user=" + u + "&serialno=" + u + "&money=50&telno=" + tel + "&callbackurl=http://127.0.0.1/cb", "/Tel/Search.aspx", "user=" + u + "&serialno=" + u,
                "/Tel/SearchMoneyLock.aspx", "user=" + u, "/Life/Default.aspx", "user=" + u + "&serialno=" + u + "&type=水费&province=" + prov + "&city=" + city + "&company=Co&money=50&userno=88&callbackurl=http://127.0.0.1/cb",
                "/Life/Search.aspx", "user=" + u + "&serialno=" + u, "/Life/SearchMoneyLock.aspx", "user=" + u, "/Life/SearchProvince.aspx", "user=" + u + "&type=水费", "/Life/SearchCity.aspx", q,
                "/Life/SearchCompany.aspx", c, "/Life/SearchQian.aspx", c + "&company=Co&userno=88", "/Search/LifeQian.aspx", c + "&company=Co&userno=88", "/Search/LifeCity.aspx", "user=" + u + "&province=" + prov + "&type=水费" };
            foreach (string ips in new[] { "127.0.0.10,10.0.0.1", "10.0.0.1, 127.0.0.1" })
            {
                Sql("update cyrifen_user set user_ip=@i where user_code=@u", "i", ips, "u", u);
                for (int i = 0; i < calls.Length; i += 2)
                    Assert.Equal(calls[i] + (ips.StartsWith("127") ? " 003" : ""), calls[i] + (Api(calls[i], calls[i + 1]) == "003" ? " 003" : ""));
            }
        }

        [Fact]
        public void LifeOrder_Placed_StandsOpenWithPrices_BalanceTaken()
        {
            Assert.Equal("008", Life(u));
            DataRow o = Row("select * from cyrifen_lifeorder where lifeorder_serialno=@c", u);
            Assert.Equal(new object[] { 0, u, "水费", prov, city, "Co", "88" }, new[] { Convert.ToInt32(o["lifeorder_statu"]), o["lifeorder_api"], o["lifeorder_type"], o["lifeorder_province"], o["lifeorder_city"], o["lifeorder_company"], o["lifeorder_userno"] });
            Assert.Equal(new[] { 49.5m, 49m, 0m, 0.5m }, new[] { "price", "priceinner", "fanli", "lirun" }.Select(c => Convert.ToDecimal(o["lifeorder_" + c])));
            Assert.Equal(50.5m, Convert.ToDecimal(Row("select user_moneylock from cyrifen_user where user_code=@c", u)[0]));
        }

        [Fact]
        public void LifeOrder_Refuses_UsedSerial_BadMoney_ShortBalance_NoProduct_FlagOtherThan32()
        {
            Assert.Equal("008", Life(u));
            Assert.Equal("011", Life(u));
            Assert.Equal("012", Life(u + "2", money: "abc"));
            Assert.Equal("006", Life(u + "3", money: "60"));
            Assert.Equal("005", Life(u + "4", company: "none"));
            Sql("update cyrifen_user set user_enableapi=2 where user_code=@u", "u", u);
            Assert.Equal("002", Life(u + "5"));
        }

        [Fact]
        public void LifeSearch_GivesOrderStateAndBalance()
        {
            Sql("insert into cyrifen_lifeorder(lifeorder_user,lifeorder_serialno,lifeorder_statu) values(@u,@u,2)", "u", u);
            Assert.Equal("2", Api("/Life/Search.aspx", "user=" + u + "&serialno=" + u));
            Assert.Equal("005", Api("/Life/Search.aspx", "user=" + u + "&serialno=none"));
            Assert.Equal("100.00", Api("/Life/SearchMoneyLock.aspx", "user=" + u));
        }

        [Fact]
        public void LifeLists_ProvinceCityCompany_EachOnce()
        {
            Sql("insert into cyrifen_lifeproduct(lifeproduct_type,lifeproduct_province,lifeproduct_city,lifeproduct_company,lifeproduct_api) values('水费',@v,@c,'Co',@u),('水费',@v,@c,'Co2',@u),('水费',@v,@c,'Off','')", "u", u, "v", prov, "c", city);
            const string x = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root>";
            Assert.Contains("<row>" + prov + "</row>", Api("/Life/SearchProvince.aspx", "user=" + u + "&type=水费"));
            Assert.Equal(x + "<row>" + city + "</row></root>", Api("/Life/SearchCity.aspx", "user=" + u + "&type=水费&province=" + prov));
            string co = Api("/Life/SearchCompany.aspx", "user=" + u + "&type=水费&province=" + prov + "&city=" + city);
            Assert.Equal(new[] { "Co", "Co2" }, Regex.Matches(co, "<row>(.*?)</row>").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(r => r));
            Sql("update cyrifen_user set user_enableapi=2 where user_code=@u", "u", u);
            Assert.Equal("002", Api("/Life/SearchCompany.aspx", "user=" + u + "&type=水费&province=" + prov + "&city=" + city));
        }

        /// <summary>Points e138 (lifeapi) at the stand-in's bill-query API with a fresh agent and key, and gives the stand-in the key.</summary>
        void BillApi()
        {
            string k = Guid.NewGuid().ToString("N");
            Sql("delete from cyrifen_lifeapi where lifeapi_code='e138'");
            Sql("insert into cyrifen_lifeapi(lifeapi_code,lifeapi_user,lifeapi_key,lifeapi_extdata) values('e138',@u,@k,@x)", "u", u, "k", k, "x", Support.StandIn + "/e138bill");
            Support.Post(Support.StandIn + "/_key", "name=e138bill&key=" + k);
        }

        [Fact]
        public void SearchQian_AmountOwed_AskedOfUpstreamLifeQian()
        {
            BillApi();
            Sql("delete from cyrifen_user where user_code='13800000000'");
            Sql("insert into cyrifen_user(user_code,user_key,user_isok,user_enableapi) values('13800000000',@k,1,32)", "k", u);
            Sql("insert into cyrifen_city(city_name,city_areano) values(@c,'0571')", "c", city);
            Support.Post(Support.StandIn + "/e138bill/_bill", "ChannelID=001&ProvinceID=" + prov + "&CityID=0571&UserNum=" + u + "&name=" + HttpUtility.UrlEncode("张三") + "&money=88.50");
            string q = "user=" + u + "&type=水费&province=" + prov + "&city=" + city + "&company=Co&userno=";
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><root><username>张三</username><money>88.50</money></root>", Api("/Life/SearchQian.aspx", q + u));
            Assert.Equal("007", Api("/Life/SearchQian.aspx", q + "nobill"));
            Assert.Equal("005", Api("/Life/SearchQian.aspx", q.Replace("company=Co", "company=none") + u));
        }

        [Fact]
        public void LifeCity_CityCodesFromBillApi()
        {
            BillApi();
            Support.Post(Support.StandIn + "/e138bill/_city", "ChannelID=002&ProvinceID=" + prov + "&code=010&name=" + HttpUtility.UrlEncode("北京"));
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><root><citycode>010</citycode><cityname>北京</cityname></root>", Api("/Search/LifeCity.aspx", "user=" + u + "&province=" + prov + "&type=电费"));
            Assert.Equal("007", Api("/Search/LifeCity.aspx", "user=" + u + "&province=" + prov + "&type=水费"));
        }
    }
}
