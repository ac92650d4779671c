using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The order procedures (db/02_orders.sql), called through DBHelper with the parameters their callers send.</summary>
    public class ProcedureTests
    {
        readonly string u = "op" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public ProcedureTests() { Support.AsSite(); }

        static int Call(string proc, params object[] nv) { return Convert.ToInt16(DBHelper.ExecuteScalar(proc, Ps(nv))); }

        static string Scalar(string sql, params object[] nv) { return DBHelper.ExecuteScalar(sql, Ps(nv)); }

        void User(string code, decimal moneylock, decimal moneyya = 0)
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_user(user_code,user_moneylock,user_moneyya,user_isok) values(@c,@m,@y,1)", Ps(new object[] { "c", code, "m", moneylock, "y", moneyya }));
        }

        decimal Lock(string code) { return Convert.ToDecimal(Scalar("select user_moneylock from cyrifen_user where user_code=@c", "c", code)); }

        /// <summary>A top-up order as Tel/Default.aspx sends it; returns the order id, or null when refused.</summary>
        string TelAdd(string serial, decimal price, string parent = "", string api = "")
        {
            int i = Call("cyrifen_TelOrderAdd", "@telorder_user", u, "@telorder_operators", "移动", "@telorder_province", "广东", "@telorder_city", "广州",
                "@telorder_money", "50", "@telorder_telno", "13800138000", "@telorder_orderno", Utils.CreateID, "@telorder_serialno", serial,
                "@telorder_api", api, "@telorder_apiall", api, "@telorder_apiallname", "", "@telorder_price", price, "@telorder_priceinner", 49m,
                "@telorder_fanli", 0.3m, "@telorder_parent", parent, "@telorder_lirun", 0.2m, "@telorder_callbackurl", "http://127.0.0.1/cb");
            return i > 0 ? Scalar("select id from cyrifen_telorder where telorder_serialno=@s", "s", serial) : null;
        }

        [Fact]
        public void TelOrderAdd_RefusedForShortBalance_TakesPriceWithLedgerRow()
        {
            User(u, 60m, 10m);
            string s = u + "a";
            Assert.Null(TelAdd(s, 50.5m));
            Assert.Equal(60m, Lock(u));
            Assert.NotNull(TelAdd(s, 49.5m));
            Assert.Equal(10.5m, Lock(u));
            Assert.Equal("49.5", Scalar("select ad_moneyfu from cyrifen_accountdetial where ad_account=49 and ad_user=@u and ad_usermount=10.5", "u", u));
            Assert.Null(TelAdd(s, 1m));
        }

        [Fact]
        public void TelOrderComplete_FailureRefundsOnce()
        {
            User(u, 100m);
            string id = TelAdd(u + "f", 49.5m);
            Assert.Equal(1, Call("cyrifen_TelOrderComplete", "id", id, "apino", null, "statu", 3, "memo", "fail\n"));
            Assert.Equal(0, Call("cyrifen_TelOrderComplete", "id", id, "apino", null, "statu", 3, "memo", "again\n"));
            Assert.Equal(0, Call("cyrifen_TelOrderComplete", "statu", "2", "id", id, "memo", "admin\n"));
            Assert.Equal(100m, Lock(u));
            Assert.Equal("3|fail\n", Scalar("select telorder_statu || '|' || telorder_memo from cyrifen_telorder where id=@id", "id", id));
        }

        [Fact]
        public void ServiceLoops_HandEachOrderOutOnce_FailedCallbackAgainAfterAMinute_SuccessPaysRebateAndChannel()
        {
            string parent = u + "p", api = u.Substring(0, 12);
            User(u, 100m);
            User(parent, 0m);
            DBHelper.ExecuteNonQuery("insert into cyrifen_telapi(telapi_code,telapi_money) values(@a,100)", DBHelper.CreateParameter("a", api));
            string id = TelAdd(u + "s", 49.5m, parent, api);
            Func<string, DataRow> mine = proc => DBHelper.ExecuteReader(proc).Rows.Cast<DataRow>().FirstOrDefault(r => r["id"].ToString() == id);

            DataRow row = mine("cyrifen_TelOrderGetSend");
            Assert.Equal("50", Convert.ToDouble(row["telorder_money"]).ToString("f0"));
            Assert.Equal(1, Convert.ToInt32(row["telorder_statu"]));
            Assert.Null(mine("cyrifen_TelOrderGetSend"));
            Assert.Null(mine("cyrifen_TelOrderGetCallBack"));

            Assert.Equal(1, Call("cyrifen_TelOrderComplete", "id", id, "apino", "P1", "statu", 2, "memo", "ok\n"));
            Assert.Equal("2", mine("cyrifen_TelOrderGetCallBack")["telorder_statu"].ToString());
            Assert.Null(mine("cyrifen_TelOrderGetCallBack"));
            // its callback failed (not called back, still locked): handed out again a minute after the hand-out
            Sql("update cyrifen_telorder set telorder_editdate=telorder_editdate-interval '61 seconds' where id=@id", "id", id);
            Assert.NotNull(mine("cyrifen_TelOrderGetCallBack"));
            Assert.Null(mine("cyrifen_TelOrderGetCallBack"));
            Assert.Equal(0.3m, Lock(parent));
            Assert.Equal("51", Scalar("select telapi_money from cyrifen_telapi where telapi_code=@a", "a", api));
        }

        [Fact]
        public void LifeOrder_MemberAdd_FailureRefundsOnce()
        {
            User(u, 30m);
            var info = new Dictionary<string, object> { { "lifeorder_user", u }, { "lifeorder_type", "电费" }, { "lifeorder_province", "广东" },
                { "lifeorder_city", "广州" }, { "lifeorder_company", "供电局" }, { "lifeorder_money", "20" }, { "lifeorder_api", "e138" },
                { "lifeorder_price", 20.2m }, { "lifeorder_priceinner", 19.8m }, { "lifeorder_fanli", 0m }, { "lifeorder_parent", "" }, { "lifeorder_lirun", 0.4m } };
            Assert.Equal(1, Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_LifeOrderAdd", DBHelper.CreateParameters(info))));
            Assert.Equal(9.8m, Lock(u));
            string id = Scalar("select id from cyrifen_lifeorder where lifeorder_user=@u", "u", u);
            Assert.Equal(1, Call("cyrifen_LifeOrderComplete", "statu", "3", "id", id, "memo", "m"));
            Assert.Equal(0, Call("cyrifen_LifeOrderComplete", "statu", "3", "id", id, "memo", "m"));
            Assert.Equal(30m, Lock(u));
        }

        [Fact]
        public void BankOrderComplete_PaysSettlementsOnce()
        {
            string api = u.Substring(0, 12), no = Utils.CreateID + u;
            User(u, 0m);
            DBHelper.ExecuteNonQuery("insert into cyrifen_bankapi(bankapi_code) values(@a)", DBHelper.CreateParameter("a", api));
            Assert.Equal(1, Call("cyrifen_BankOrderAdd", "@bankorder_orderno", no, "@bankorder_serialno", u, "@bankorder_user", u, "@bankorder_money", "100.00",
                "@bankorder_bank", "ICBC", "@bankorder_attach", "", "@bankorder_returnurl", "r", "@bankorder_callbackurl", "c", "@bankorder_api", api,
                "@bankorder_costget", 99.5m, "@bankorder_cost", 98.5m, "@bankorder_lirun", 0.5m, "@bankorder_fanli", 0m, "@bankorder_parent", ""));
            Assert.Equal(1, Call("cyrifen_BankOrderComplete", "@bankorder_orderno", no, "@bankorder_apino", "T1"));
            Assert.Equal(0, Call("cyrifen_BankOrderComplete", "@bankorder_orderno", no, "@bankorder_apino", "T1"));
            DataRow o = DBHelper.ExecuteReader("select * from cyrifen_bankorder where bankorder_orderno=@n", true, DBHelper.CreateParameter("n", no));
            Assert.Equal("100.00|2", o["bankorder_money"] + "|" + o["bankorder_statu"]);
            Assert.Equal("98.5", Scalar("select user_money from cyrifen_user where user_code=@u", "u", u));
            Assert.Equal("99.5", Scalar("select bankapi_money from cyrifen_bankapi where bankapi_code=@a", "a", api));
        }
    }
}
