/*
 * Changes rows of cyrifen_telorder and cyrifen_lifeorder for a logged-in caller, and records each
 * change by appending a line to the order's memo column. Each memo line is the local time, a tab,
 * the action, a tab, the login name and a newline, so the column builds up a running log. Status
 * updates either lock or unlock the order with a direct UPDATE, or pass the status to a completion
 * procedure. Channel switches look up the api's name, recompute profit from three price strings
 * and rewrite the order row. Every method returns a ReturnModel that starts as failure and turns
 * to success only when the database reports an updated row or a positive scalar.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using CyriFen;


/// <summary>
/// As in MoneyWS, the methods are script-callable and session-enabled.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class OrderWS : System.Web.Services.WebService
{
    public OrderWS()
    {
    }

    /// <summary>
    /// Handles status values "99" and "98" as lock and unlock directly in SQL. Every other value
    /// goes to cyrifen_TelOrderComplete.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TelOrderUpdate(
        string statu
        , string id
        )
    {
        // Failure is preset, so every return that does not overwrite it reports failure.
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        //group_memo Append pre
        string memoFollow = "";

        //group_memo Append 
        if (statu == "99")
        {
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t锁定订单" + "\t" + Code.login_name + "\n";

            // isnull keeps the log growing when the memo column is still null. In SQL Server,
            // appending to a null normally yields null, which would discard the new line.
            string strSQL2 = "update cyrifen_telorder set telorder_islock=1,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id";
            IDbDataParameter[] paraArray2 = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

            // The row count is the number of orders updated, so an id that matches nothing reports
            // failure.
            if (DBHelper.ExecuteNonQuery(strSQL2, paraArray2) > 0)
            {
                r.ReturnStr = "操作成功";
                r.ReturnBool = true;
                return r;
            }
            // The lock path ends here, so a statu of "99" never reaches cyrifen_TelOrderComplete.
            return r;
        }
        else if (statu == "98")
        {
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t解锁订单" + "\t" + Code.login_name + "\n";

            // Same statement as the lock path, but it sets telorder_islock to 0 and writes an
            // unlock memo.
            string strSQL2 = "update cyrifen_telorder set telorder_islock=0,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id";
            IDbDataParameter[] paraArray2 = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

            if (DBHelper.ExecuteNonQuery(strSQL2, paraArray2) > 0)
            {
                r.ReturnStr = "操作成功";
                r.ReturnBool = true;
                return r;
            }
            return r;
        }
        else
        {
            // Any other statu builds a status-change memo and falls through to the procedure
            // below.
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t置状态为：" + Code.ShowStatu(statu) + "\t" + Code.login_name + "\n";
        }

        string strSQL = "cyrifen_TelOrderComplete";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("statu",statu)
            , DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };
        // ExecuteScalar returns a string, and a null result converts to 0 and reports failure.
        int result = Convert.ToInt16(DBHelper.ExecuteScalar(strSQL, paraArray));

        if (result > 0)
        {
            r.ReturnStr = "操作成功";
            r.ReturnBool = true;
            return r;
        }
        else
        {
            return r;
        }
    }
    /// <summary>
    /// Moves the order to another telapi code, stores the new inner price and the recomputed
    /// profit, and resets both telorder_islock and telorder_statu to 0. LifeOrderChgApi leaves
    /// those two columns alone.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TelOrderChgApi(
        string telorder_api
        , string id
        , string priceinner
        , string fanli
        , string price
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;
        if (!Code.IsLogin)
        {
            return r;
        }

        // Convert.ToDecimal parses these strings with the server's current culture. A null becomes
        // 0, and text that is not a number throws before any SQL runs.
        decimal priceinnerDecimal = Convert.ToDecimal(priceinner);
        decimal fanliDecimal = Convert.ToDecimal(fanli);
        decimal priceDecimal = Convert.ToDecimal(price);
        // Profit is price minus fanli minus priceinner. For example, price 100, fanli 2 and
        // priceinner 95 give 3. A priceinner above price minus fanli gives a negative profit,
        // which is stored as is.
        decimal priceLiRun = priceDecimal - fanliDecimal - priceinnerDecimal;

        //获取API名称
        string strSQLTelApi = "select telapi_name from cyrifen_telapi where telapi_code=@telapi_code";
        IDbDataParameter[] parametersTelApi = new IDbDataParameter[]{
            DBHelper.CreateParameter("telapi_code",telorder_api)
        };
        // If no telapi matches the code, the name is null or empty, and C# concatenation leaves a
        // blank where the name would appear in the memo.
        string strTelApiName = DBHelper.ExecuteScalar(strSQLTelApi, parametersTelApi);

        //group_memo Append pre
        string memoFollow = "";

        //group_memo Append 
        string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        memoFollow = nowstr + "\t切换通道为：" + strTelApiName + "\t" + Code.login_name + "\n";

        string strSQL = "update cyrifen_telorder set telorder_islock=0,telorder_statu=0,telorder_api=@telorder_api,telorder_priceinner=@telorder_priceinner,telorder_lirun=@telorder_lirun,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("telorder_api",telorder_api)
            , DBHelper.CreateParameter("telorder_priceinner",priceinnerDecimal)
            , DBHelper.CreateParameter("telorder_lirun",priceLiRun)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

        // Success means at least one row was updated, so an unknown id reports failure even though
        // the name lookup ran.
        if (DBHelper.ExecuteNonQuery(strSQL, paraArray) > 0)
        {
            r.ReturnStr = "操作成功";
            r.ReturnBool = true;
            return r;
        }
        {
            return r;
        }
    }
    /// <summary>
    /// This is the same flow as TelOrderUpdate, applied to cyrifen_lifeorder and its procedure.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel LifeOrderUpdate(
        string statu
        , string id
        )
    {
        // The lock, unlock and fall-through branches below match TelOrderUpdate, including the
        // early returns for "99" and "98".
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        //group_memo Append pre
        string memoFollow = "";

        //group_memo Append 
        if (statu == "99")
        {
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t锁定订单" + "\t" + Code.login_name + "\n";

            string strSQL2 = "update cyrifen_lifeorder set lifeorder_islock=1,lifeorder_memo=isnull(lifeorder_memo,'') + @memo where id=@id";
            IDbDataParameter[] paraArray2 = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

            if (DBHelper.ExecuteNonQuery(strSQL2, paraArray2) > 0)
            {
                r.ReturnStr = "操作成功";
                r.ReturnBool = true;
                return r;
            }
            return r;
        }
        else if (statu == "98")
        {
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t解锁订单" + "\t" + Code.login_name + "\n";

            string strSQL2 = "update cyrifen_lifeorder set lifeorder_islock=0,lifeorder_memo=isnull(lifeorder_memo,'') + @memo where id=@id";
            IDbDataParameter[] paraArray2 = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

            if (DBHelper.ExecuteNonQuery(strSQL2, paraArray2) > 0)
            {
                r.ReturnStr = "操作成功";
                r.ReturnBool = true;
                return r;
            }
            return r;
        }
        else
        {
            string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            memoFollow = nowstr + "\t置状态为：" + Code.ShowStatu(statu) + "\t" + Code.login_name + "\n";
        }

        // Only statuses other than "99" and "98" reach cyrifen_LifeOrderComplete.
        string strSQL = "cyrifen_LifeOrderComplete";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("statu",statu)
            , DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };
        int result = Convert.ToInt16(DBHelper.ExecuteScalar(strSQL, paraArray));

        if (result > 0)
        {
            r.ReturnStr = "操作成功";
            r.ReturnBool = true;
            return r;
        }
        else
        {
            return r;
        }
    }
    /// <summary>
    /// Uses the same price parsing, profit formula and memo line as TelOrderChgApi, against the
    /// lifeapi and lifeorder tables.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel LifeOrderChgApi(
        string lifeorder_api
        , string id
        , string priceinner
        , string fanli
        , string price
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;
        if (!Code.IsLogin)
        {
            return r;
        }

        decimal priceinnerDecimal = Convert.ToDecimal(priceinner);
        decimal fanliDecimal = Convert.ToDecimal(fanli);
        decimal priceDecimal = Convert.ToDecimal(price);
        // For example, price 50, fanli 1 and priceinner 48 store a profit of 1.
        decimal priceLiRun = priceDecimal - fanliDecimal - priceinnerDecimal;

        //获取API名称
        string strSQLLifeApi = "select lifeapi_name from cyrifen_lifeapi where lifeapi_code=@lifeapi_code";
        IDbDataParameter[] parametersLifeApi = new IDbDataParameter[]{
            DBHelper.CreateParameter("lifeapi_code",lifeorder_api)
        };
        string strLifeApiName = DBHelper.ExecuteScalar(strSQLLifeApi, parametersLifeApi);

        //group_memo Append pre
        string memoFollow = "";

        //group_memo Append 
        string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        memoFollow = nowstr + "\t切换通道为：" + strLifeApiName + "\t" + Code.login_name + "\n";

        // Unlike the telorder version, this update changes only the api, the inner price, the
        // profit and the memo. The lock flag and status keep their current values.
        string strSQL = "update cyrifen_lifeorder set lifeorder_api=@lifeorder_api,lifeorder_priceinner=@lifeorder_priceinner,lifeorder_lirun=@lifeorder_lirun,lifeorder_memo=isnull(lifeorder_memo,'') + @memo where id=@id";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("lifeorder_api",lifeorder_api)
            , DBHelper.CreateParameter("lifeorder_priceinner",priceinnerDecimal)
            , DBHelper.CreateParameter("lifeorder_lirun",priceLiRun)
            , DBHelper.CreateParameter("memo",memoFollow)
        };

        // A count of zero, such as from an id that matches no order, leaves the preset failure.
        if (DBHelper.ExecuteNonQuery(strSQL, paraArray) > 0)
        {
            r.ReturnStr = "操作成功";
            r.ReturnBool = true;
            return r;
        }
        {
            return r;
        }
    }
}
