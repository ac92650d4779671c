using System;
using System.Collections.Generic;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The money and product procedures (db/03_money.sql), called through DBHelper as MoneyWS and ProductWS call them.</summary>
    public class MoneyProcedureTests
    {
        readonly string code = "mp" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public MoneyProcedureTests() { Support.AsSite(); }

        static int Call(string proc, params object[] nv) { return Convert.ToInt16(DBHelper.ExecuteScalar(proc, Ps(nv))); }

        static string Scalar(string sql, params object[] nv) { return DBHelper.ExecuteScalar(sql, Ps(nv)); }

        [Fact]
        public void MoneyLockModi_RefusesBelowZero()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_user(user_code,user_moneylock) values(@c,10)", DBHelper.CreateParameter("c", code));
            Assert.Equal(0, Call("cyrifen_MoneyLockModi", "user", code, "money", -10.01m, "login", "admin", "ad_account", 1, "memo", "x"));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("select user_moneylock from cyrifen_user where user_code=@c", "c", code)));
        }

        [Fact]
        public void TiXianComplete_SuccessTakesUserMoneyOnce()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_user(user_code,user_money) values(@c,50)", DBHelper.CreateParameter("c", code));
            string id = Scalar("insert into cyrifen_tixian(tixian_user,tixian_money) values(@c,30) returning id", "c", code);
            Assert.True(Call("cyrifen_TiXianComplete", "statu", "2", "id", id, "memo", "t\t置状态为：处理成功\tadmin\n") > 0);
            Assert.Equal(0, Call("cyrifen_TiXianComplete", "statu", "2", "id", id, "memo", "again\n"));
            Assert.Equal(20m, Convert.ToDecimal(Scalar("select user_money from cyrifen_user where user_code=@c", "c", code)));
            Assert.Equal("2", Scalar("select tixian_statu from cyrifen_tixian where id=@id", "id", id));
            Assert.Equal("admin", Scalar("select ad_login from cyrifen_accountdetial where ad_account=14 and ad_user=@c", "c", code));
        }

        [Fact]
        public void TelPriceInnerUpdate_AddsThenUpdatesThePrice()
        {
            var p = new Dictionary<string, object> { { "telpriceinner_api", code }, { "telpriceinner_operators", "移动" }, { "telpriceinner_province", "北京" }, { "telpriceinner_money", "10" }, { "telpriceinner_price", "9.8" } };
            Assert.Equal(1, Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelPriceInnerUpdate", DBHelper.CreateParameters(p))));
            p["telpriceinner_price"] = "9.75";
            Assert.Equal(1, Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelPriceInnerUpdate", DBHelper.CreateParameters(p))));
            Assert.Equal("1|9.75", Scalar("select count(*) || '|' || max(telpriceinner_price) from cyrifen_telpriceinner where telpriceinner_api=@a", "a", code));
        }

        [Fact]
        public void TelProductUpdateApi_SetsChannelsAndTheirNames()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_telapi(telapi_code,telapi_name) values(@c,'通道甲')", DBHelper.CreateParameter("c", code));
            var p = new Dictionary<string, object> { { "telproduct_user", code }, { "telproduct_operators", "联通" }, { "telproduct_province", "上海" }, { "telproduct_money", "20" }, { "telproduct_price", "19.9" } };
            Assert.Equal(1, Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelProductUpdate", DBHelper.CreateParameters(p))));
            p.Remove("telproduct_price");
            p["telproduct_api"] = code;
            Assert.Equal(1, Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelProductUpdateApi", DBHelper.CreateParameters(p))));
            Assert.Equal("19.9|通道甲|1", Scalar("select telproduct_price || '|' || telproduct_apiname || '|' || telproduct_isokgo from cyrifen_telproduct where telproduct_user=@u", "u", code));
        }
    }
}
