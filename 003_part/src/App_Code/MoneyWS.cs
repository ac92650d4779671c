/*
 * Exposes session-enabled, script-callable web methods that change balances, frozen funds, api
 * entries and record statuses by calling one stored procedure each. Every method takes the same
 * path: it builds a ReturnModel preset to failure and returns it at once when Code.IsLogin is
 * false. Otherwise it packs its inputs into named parameters, runs the procedure through
 * DBHelper.ExecuteScalar, and marks the model a success only when the scalar converts to a number
 * above zero. BankApiTX is the only method that checks anything before its procedure: the amount
 * must be positive and covered by the stored bankapi_money. Everything else about each change is
 * left to the procedures. The class holds no fields, so calls share no state and can come in any
 * order.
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
/// ScriptService lets browser script call these methods with JSON as well as SOAP, and
/// EnableSession on each method makes session state available during the call.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class MoneyWS : System.Web.Services.WebService
{
    public MoneyWS()
    {
    }

    /// <summary>
    /// Sets the status of record id through cyrifen_TiXianComplete, and gives the procedure a memo
    /// line describing the change. statu and id stay strings. Unlike the other methods, the login
    /// name travels only inside the memo and not as its own parameter.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TiXianUpdate(
        string statu
        , string id
        )
    {
        // The result starts as a failure, so every early return reports failure and only the
        // success branch overwrites both fields.
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        // Without a login the method returns the failure result and runs no SQL.
        if (!Code.IsLogin)
        {
            return r;
        }

        //group_memo Append pre
        string nowstr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // The memo line is the local time, a tab, the label Code.ShowStatu gives for statu, a tab,
        // the login name and a newline. The trailing newline keeps each appended entry on its own
        // line.
        string memoFollow = nowstr + "\t置状态为：" + Code.ShowStatu(statu) + "\t" + Code.login_name + "\n";

        string strSQL = "cyrifen_TiXianComplete";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("statu",statu)
            , DBHelper.CreateParameter("id",id)
            , DBHelper.CreateParameter("memo",memoFollow)
        };
        // ExecuteScalar returns a string here. Convert.ToInt16 turns a null into 0, which falls to
        // the failure branch, while text that is not a whole number, or one outside the Int16
        // range, throws instead of returning a result.
        int result = Convert.ToInt16(DBHelper.ExecuteScalar(strSQL, paraArray));

        // Any positive value counts as success, and 0 or a negative value keeps the preset
        // failure. The same rule closes every method in this class.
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
    /// Adjusts a user's balance through cyrifen_MoneyModi. The login name is passed so the procedure
    /// can record who made the change. The sign and range of money are not checked here.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyModi(
        string user
        , decimal money
        , int ad_account
        , string memo
        )
    {
        // Same failure preset and login gate as TiXianUpdate.
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // The procedure receives the target user, the amount, the caller's login, the ad_account
        // id and the caller's memo text. Unlike TiXianUpdate, no timestamped memo is built here.
        string strSQL = "cyrifen_MoneyModi";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("user",user)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
        };
        // A null result converts to 0 and reports failure. A positive result reports success.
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
    /// Changes a user's frozen funds through cyrifen_MoneyLockModi. It has the same parameters and
    /// success rule as MoneyModi.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyLockModi(
        string user
        , decimal money
        , int ad_account
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // Only the procedure name differs from MoneyModi. Any difference in effect lies in
        // cyrifen_MoneyLockModi.
        string strSQL = "cyrifen_MoneyLockModi";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("user",user)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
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
    /// Adds to a user's frozen funds through cyrifen_MoneyLockAdd. The amount is passed on
    /// unchecked.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyLockAdd(
        string user
        , decimal money
        , int ad_account
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // The parameter list is identical to MoneyModi and MoneyLockModi, so a change to one list
        // usually has to be mirrored in the other two.
        string strSQL = "cyrifen_MoneyLockAdd";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("user",user)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
        };
        // Success again means a scalar above zero.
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
    /// Changes the bankapi entry with the given code through cyrifen_BankApiMoneyModi. No
    /// ad_account is sent, so the procedure gets only the code, the amount, the login and the memo.
    /// The amount is passed on unchecked, unlike in BankApiTX.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel BankApiMoneyModi(
        string bankapi
        , decimal money
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // These four parameters are the same shape that TelApiMoneyModi and LifeApiMoneyModi use
        // for their own codes.
        string strSQL = "cyrifen_BankApiMoneyModi";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("bankapi",bankapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("memo",memo)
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
    /// Takes money out of a bankapi entry through cyrifen_BankApiTX after two checks. Each check
    /// returns its own message instead of the generic failure text, so the caller can tell the
    /// reasons apart.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel BankApiTX(
        string bankapi
        , decimal money
        , int ad_account
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // Zero and negative amounts are refused, so every amount that is compared or sent on below
        // is positive.
        if (money <= 0)
        {
            r.ReturnStr = "提现金额必须大于0";
            return r;
        }

        //判断余额是否足够
        string strSQLBankApi = "select bankapi_money from cyrifen_bankapi where bankapi_code=@bankapi_code";
        // Reads bankapi_money for the entry whose bankapi_code matches the bankapi argument.
        DataRow bankapimodel = DBHelper.ExecuteReader(strSQLBankApi, true, new IDbDataParameter[]{
            DBHelper.CreateParameter("bankapi_code",bankapi)
        });
        // An equal balance passes. With a stored 100, a money of 100 goes on to the procedure,
        // while 100.01 is refused with the shortfall message.
        if (Convert.ToDecimal(bankapimodel["bankapi_money"]) < money)
        {
            r.ReturnStr = "可提现余额不足";
            return r;
        }

        // The procedure call takes the same parameters as MoneyModi, with the bankapi code in
        // place of the user.
        string strSQL = "cyrifen_BankApiTX";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("bankapi",bankapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
        };
        // Success means a positive scalar, as in the other methods.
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
    /// Mirrors BankApiMoneyModi for a telapi code. The amount is passed to cyrifen_TelApiMoneyModi
    /// with the login and memo, and no ad_account.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TelApiMoneyModi(
        string telapi
        , decimal money
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        string strSQL = "cyrifen_TelApiMoneyModi";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("telapi",telapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("memo",memo)
        };
        // A null scalar becomes 0 and reports failure.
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
    /// Passes a telapi code, the amount, the login, the ad_account and the memo to
    /// cyrifen_TelApiAdd. No amount check is made here.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TelApiAdd(
        string telapi
        , decimal money
        , int ad_account
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        string strSQL = "cyrifen_TelApiAdd";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("telapi",telapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
        };
        // Same success rule as the other methods.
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
    /// Mirrors TelApiMoneyModi for a lifeapi code and cyrifen_LifeApiMoneyModi.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel LifeApiMoneyModi(
        string lifeapi
        , decimal money
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // No ad_account is sent, matching the other *MoneyModi api methods.
        string strSQL = "cyrifen_LifeApiMoneyModi";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("lifeapi",lifeapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("memo",memo)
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
    /// Mirrors TelApiAdd for a lifeapi code and cyrifen_LifeApiAdd, including the ad_account
    /// parameter.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel LifeApiAdd(
        string lifeapi
        , decimal money
        , int ad_account
        , string memo
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        string strSQL = "cyrifen_LifeApiAdd";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("lifeapi",lifeapi)
            , DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account", ad_account)
            , DBHelper.CreateParameter("memo",memo)
        };
        // Success again requires a positive scalar.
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
    /// Moves money between two accounts. chu is the source account and ru is the destination.
    /// Amount and account checks are left to cyrifen_MoneyMove.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyMove(
        decimal money
        , int ad_account_chu
        , int ad_account_ru
        )
    {
        // Same failure preset and login gate as the other methods.
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        string strSQL = "cyrifen_MoneyMove";
        // No memo is sent. The procedure gets only the amount, the caller's login and the two
        // account ids.
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account_chu", ad_account_chu)
            , DBHelper.CreateParameter("ad_account_ru", ad_account_ru)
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
    /// Sends money between two accounts through cyrifen_MoneySend. It takes the same parameters as
    /// MoneyMove.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneySend(
        decimal money
        , int ad_account_chu
        , int ad_account_ru
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // The parameter list is identical to MoneyMove and MoneyFund.
        string strSQL = "cyrifen_MoneySend";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account_chu", ad_account_chu)
            , DBHelper.CreateParameter("ad_account_ru", ad_account_ru)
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
    /// Transfers between two accounts through cyrifen_MoneyFund. It takes the same parameters as
    /// MoneyMove.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyFund(
        decimal money
        , int ad_account_chu
        , int ad_account_ru
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // Only the procedure name separates this call from MoneyMove and MoneySend.
        string strSQL = "cyrifen_MoneyFund";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("money",money)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account_chu", ad_account_chu)
            , DBHelper.CreateParameter("ad_account_ru", ad_account_ru)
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
    /// Sends separate amounts for the outgoing side (money_chu) and the incoming side (money_ru) to
    /// cyrifen_MoneyPingzheng, so the two sides can differ. Nothing here ties them together or
    /// checks their signs.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel MoneyPingzheng(
        decimal money_chu
        , decimal money_ru
        , int ad_account_chu
        , int ad_account_ru
        )
    {
        ReturnModel r = new ReturnModel();
        r.ReturnStr = "操作失败";
        r.ReturnBool = false;

        if (!Code.IsLogin)
        {
            return r;
        }

        // Both amounts, the login and both account ids go to the procedure. No memo is sent.
        string strSQL = "cyrifen_MoneyPingzheng";
        IDbDataParameter[] paraArray = new IDbDataParameter[] {
            DBHelper.CreateParameter("money_chu",money_chu)
            , DBHelper.CreateParameter("money_ru",money_ru)
            , DBHelper.CreateParameter("login",Code.login_name)
            , DBHelper.CreateParameter("ad_account_chu", ad_account_chu)
            , DBHelper.CreateParameter("ad_account_ru", ad_account_ru)
        };
        // A positive scalar marks success, and a null one becomes 0 and reports failure.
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
}
