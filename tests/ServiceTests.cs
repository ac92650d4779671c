using System;
using System.Data;
using System.Net;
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

        static IDbDataParameter[] Ps(object[] nv)
        {
            var p = new IDbDataParameter[nv.Length / 2];
            for (int i = 0; i < p.Length; i++) p[i] = DBHelper.CreateParameter((string)nv[2 * i], nv[2 * i + 1]);
            return p;
        }

        static void Sql(string sql, params object[] nv) { DBHelper.ExecuteNonQuery(sql, Ps(nv)); }

        /// <summary>A channel row (the key given to the stand-in too), read back as the service reads it.</summary>
        static TelApi Api(string code, string send, string search, string extdata = "", int isok = 1)
        {
            string key = "k" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("delete from cyrifen_telapi where telapi_code=@c", "c", code);
            Sql("insert into cyrifen_telapi(telapi_code,telapi_name,telapi_user,telapi_key,telapi_submiturl,telapi_searchurl,telapi_callbackurl,telapi_extdata,telapi_isok) values(@c,@n,'agent1',@k,@s,@q,@b,@e,@i)",
                "c", code, "n", code + "通道", "k", key, "s", send, "q", search, "b", Support.StandIn + "/notify", "e", extdata, "i", isok);
            Support.Post(Support.StandIn + "/_key", "name=" + code + "&key=" + key + (code == "esale" ? extdata : ""));
            return new TelApi().GetTelApi(code);
        }

        /// <summary>An order as the send loop hands it out (processing, locked), read into a TelOrder as MainServ does.</summary>
        TelOrder Order(string api, string apiall = null, string money = "50", decimal price = 49.8m, string tel = null)
        {
            tel = tel ?? "138" + rnd.Next(10000000, 99999999);
            Sql("insert into cyrifen_telorder(telorder_orderno,telorder_serialno,telorder_user,telorder_operators,telorder_province,telorder_money,telorder_telno,telorder_api,telorder_apiall,telorder_price,telorder_fanli,telorder_callbackurl,telorder_statu,telorder_islock) values(@o,@s,@u,'移动','浙江',@m,@t,@a,@all,@p,0.2,@cb,1,1)",
                "o", Utils.CreateID, "s", "S" + Utils.CreateID, "u", u, "m", money, "t", tel, "a", api, "all", apiall ?? api, "p", price, "cb", "http://127.0.0.1:1/cb");
            DataRow r = DBHelper.ExecuteReader("select * from cyrifen_telorder where telorder_user=@u order by id desc", true, Ps(new object[] { "u", u }));
            return new TelOrder
            {
                id = r["id"].ToString(), operators = r["telorder_operators"].ToString(), province = r["telorder_province"].ToString(), orderno = r["telorder_orderno"].ToString(),
                money = Convert.ToDouble(r["telorder_money"]).ToString("f0"), telno = r["telorder_telno"].ToString(), user = u, api = api, apiall = r["telorder_apiall"].ToString(),
                price = Convert.ToDecimal(r["telorder_price"]), fanli = Convert.ToDecimal(r["telorder_fanli"]), serialno = r["telorder_serialno"].ToString(), callbackurl = r["telorder_callbackurl"].ToString()
            };
        }

        static DataRow Row(TelOrder o) { return DBHelper.ExecuteReader("select * from cyrifen_telorder where id=@id", true, Ps(new object[] { "id", o.id })); }

        static void Price(string api, decimal price)
        {
            Sql("insert into cyrifen_telpriceinner(telpriceinner_api,telpriceinner_operators,telpriceinner_province,telpriceinner_money,telpriceinner_price) values(@a,'移动','浙江',50,@p)", "a", api, "p", price);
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
    }
}
