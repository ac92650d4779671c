using System;
using System.Data;
using System.Linq;
using CyriFen;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The service loops' hand-out procedures (db/02_orders.sql), called through DBHelper as MainServ calls them.</summary>
    public class ProcedureTests
    {
        readonly string u = "op" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public ProcedureTests() { Support.AsSite(); }

        static int Call(string proc, params object[] nv) { return Convert.ToInt16(DBHelper.ExecuteScalar(proc, Ps(nv))); }

        static string Scalar(string sql, params object[] nv) { return DBHelper.ExecuteScalar(sql, Ps(nv)); }

        void User(string code, decimal moneylock) { Sql("insert into cyrifen_user(user_code,user_moneylock,user_isok) values(@c,@m,1)", "c", code, "m", moneylock); }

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
    }
}
