using System;
using System.Collections.Generic;
using System.Data;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The money and product procedures (db/03_money.sql), called through DBHelper as MoneyWS and ProductWS call them.</summary>
    public class MoneyProcedureTests
    {
        static readonly Random Rnd = new Random();
        readonly string code = "mp" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public MoneyProcedureTests() { Support.AsSite(); }

        static int Call(string proc, params object[] nv) { return Convert.ToInt16(DBHelper.ExecuteScalar(proc, Ps(nv))); }

        static string Scalar(string sql, params object[] nv) { return DBHelper.ExecuteScalar(sql, Ps(nv)); }

        static int Account() { lock (Rnd) return Rnd.Next(100000, 999999); }

        [Fact]
        public void MoneyMove_WritesBothLedgerRows()
        {
            int chu = Account(), ru = Account();
            Assert.True(Call("cyrifen_MoneyMove", "money", 25.5m, "login", "admin", "ad_account_chu", chu, "ad_account_ru", ru) > 0);
            DataTable dt = DBHelper.ExecuteReader("select ad_account,ad_money,ad_moneyfu,ad_order from cyrifen_accountdetial where ad_account in (@a,@b) order by ad_money",
                DBHelper.CreateParameter("a", chu), DBHelper.CreateParameter("b", ru));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(chu, Convert.ToInt32(dt.Rows[0]["ad_account"]));
            Assert.Equal(25.5m, Convert.ToDecimal(dt.Rows[0]["ad_moneyfu"]));
            Assert.Equal(25.5m, Convert.ToDecimal(dt.Rows[1]["ad_money"]));
            Assert.Equal(dt.Rows[0]["ad_order"], dt.Rows[1]["ad_order"]);
        }

        [Fact]
        public void MoneyLockModi_RefusesBelowZero_MoneyLockAddWritesUserAndCompanyRows()
        {
            int acc = Account();
            DBHelper.ExecuteNonQuery("insert into cyrifen_user(user_code,user_moneylock) values(@c,10)", DBHelper.CreateParameter("c", code));
            Assert.Equal(0, Call("cyrifen_MoneyLockModi", "user", code, "money", -10.01m, "login", "admin", "ad_account", acc, "memo", "x"));
            Assert.True(Call("cyrifen_MoneyLockAdd", "user", code, "money", 90m, "login", "admin", "ad_account", acc, "memo", "dep") > 0);
            Assert.Equal(100m, Convert.ToDecimal(Scalar("select user_moneylock from cyrifen_user where user_code=@c", "c", code)));
            Assert.Equal(100m, Convert.ToDecimal(Scalar("select ad_usermount from cyrifen_accountdetial where ad_account=49 and ad_user=@c", "c", code)));
            Assert.Equal(90m, Convert.ToDecimal(Scalar("select ad_money from cyrifen_accountdetial where ad_account=@a", "a", acc)));
        }

        [Fact]
        public void BankApiTX_RefusedAboveChannelMoney()
        {
            int acc = Account();
            DBHelper.ExecuteNonQuery("insert into cyrifen_bankapi(bankapi_code,bankapi_money) values(@c,100)", DBHelper.CreateParameter("c", code));
            Assert.Equal(0, Call("cyrifen_BankApiTX", "bankapi", code, "money", 100.01m, "login", "admin", "ad_account", acc, "memo", "tx"));
            Assert.True(Call("cyrifen_BankApiTX", "bankapi", code, "money", 100m, "login", "admin", "ad_account", acc, "memo", "tx") > 0);
            Assert.Equal(0m, Convert.ToDecimal(Scalar("select bankapi_money from cyrifen_bankapi where bankapi_code=@c", "c", code)));
            Assert.Equal(100m, Convert.ToDecimal(Scalar("select ad_moneyfu from cyrifen_accountdetial where ad_account=10 and ad_user=@c", "c", code)));
            Assert.Equal(100m, Convert.ToDecimal(Scalar("select ad_money from cyrifen_accountdetial where ad_account=@a", "a", acc)));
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
