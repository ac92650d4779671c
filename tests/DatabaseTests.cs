using System;
using System.Data;
using CyriFen;
using Xunit;

namespace Tests
{
    /// <summary>The SQL Server stand-in (stubs/SqlStandIn) on the given SQL forms, through DBHelper as the sites call it.</summary>
    public class DatabaseTests
    {
        static readonly string U = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public DatabaseTests() { Support.AsSite(); }

        static IDbDataParameter P(string name, object value) { return DBHelper.CreateParameter(name, value); }

        [Fact]
        public void TopCharindexAndMoneyGivenAsText()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_telproduct(telproduct_user,telproduct_operators,telproduct_province,telproduct_money,telproduct_price,telproduct_api) values (@u,'移动','广东',10,9.8,'a'),(@u,'移动','广东',10,9.7,'b'),(@u,'联通','广东',10,9.6,'c')", P("@u", U));
            DataTable dt = DBHelper.ExecuteReader("select top 1 telproduct_operators,telproduct_province,telproduct_api,telproduct_apiname,telproduct_price,telproduct_isokgo from cyrifen_telproduct where telproduct_user=@telproduct_user and charindex(telproduct_operators,@telproduct_operators)>0 and telproduct_province=@telproduct_province and telproduct_money=@telproduct_money and telproduct_isok=1",
                P("telproduct_user", U), P("telproduct_operators", "中国移动"), P("telproduct_province", "广东"), P("telproduct_money", "10"));
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("移动", dt.Rows[0]["telproduct_operators"]);
        }

        [Fact]
        public void DateAddCoversTheWholeEndDay()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_accountdetial(ad_user,ad_adddate) values (@u,'2024-01-05 15:00'),(@u,'2024-01-06 15:00')", P("u", U));
            string n = DBHelper.ExecuteScalar("select count(*) from cyrifen_accountdetial where ad_user=@u and ad_adddate>=@Strstart and ad_adddate<=DATEADD(DAY,1,@Strend)",
                P("u", U), P("Strstart", "2024-01-01"), P("Strend", "2024-01-05"));
            Assert.Equal("1", n);
        }

        [Fact]
        public void MemoAppendsToNullWithIsnullPlus()
        {
            string id = DBHelper.ExecuteScalar("insert into cyrifen_telorder(telorder_user,telorder_memo) values (@u,null) returning id", P("u", U));
            const string sql = "update cyrifen_telorder set telorder_islock=1,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id";
            Assert.Equal(1, DBHelper.ExecuteNonQuery(sql, P("memo", "a\n"), P("id", id)));
            DBHelper.ExecuteNonQuery(sql, P("memo", "b\n"), P("id", int.Parse(id)));
            Assert.Equal("a\nb\n", DBHelper.ExecuteScalar("select telorder_memo from cyrifen_telorder where id=@id", P("@id", id)));
        }

        [Fact]
        public void EnableApiBitsAndBoolAsBit()
        {
            DBHelper.ExecuteNonQuery("insert into cyrifen_user(user_code,user_enableapi) values (@u,2)", P("u", U));
            DataRow r = DBHelper.ExecuteReader("select (user_enableapi & power(2, 0)) as user_enableapi_1,(user_enableapi & power(2, 1)) as user_enableapi_2 from cyrifen_user where user_code=@StrNo", true, P("StrNo", U));
            Assert.Equal(0, Convert.ToInt32(r["user_enableapi_1"]));
            Assert.Equal(2, Convert.ToInt32(r["user_enableapi_2"]));
            DBHelper.ExecuteNonQuery("insert into cyrifen_lifeproduct(lifeproduct_user) values (@u)", P("u", U));
            Assert.Equal(1, DBHelper.ExecuteNonQuery("update cyrifen_lifeproduct set lifeproduct_isok=@lifeproduct_isok where lifeproduct_user=@lifeproduct_user", P("lifeproduct_user", U), P("lifeproduct_isok", false)));
            Assert.False(Convert.ToBoolean(DBHelper.ExecuteReader("select lifeproduct_isok from cyrifen_lifeproduct where lifeproduct_user=@u", true, P("u", U))[0]));
        }

        [Fact]
        public void ProcedureReturnValueAsSendMsgWSReadsIt()
        {
            string id = DBHelper.ExecuteScalar("insert into cyrifen_telorder(telorder_user,telorder_statu) values (@u,-1) returning id", P("u", U));
            try
            {
                IDbDataParameter param = DBHelper.CreateParameter("RETURN_VALUE", "");
                param.Direction = ParameterDirection.ReturnValue;
                DBHelper.ExecuteNonQuery("cyrifen_GetSystemMsg", param);
                Assert.Equal("1", param.Value.ToString());
            }
            finally { DBHelper.ExecuteNonQuery("delete from cyrifen_telorder where id=@id", P("id", id)); }
        }
    }
}
