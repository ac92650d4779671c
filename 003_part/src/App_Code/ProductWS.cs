/*
 * Session-enabled script web methods for bulk edits of product and price tables: copying, deleting
 * and clearing bank and phone products, running the phone update procedures, and setting the
 * channel or on/off switch of life-payment products. Each method checks Code.IsLogin first and
 * returns 0 when it is false. Otherwise it builds a command and passes it to DBHelper, returning
 * that call's result. The methods share no state, so each call stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;

using CyriFen;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class ProductWS :System.Web.Services.WebService
{
    public ProductWS()
    {
    }
    //银行产品批量添加
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int BankProductCopy(string user)
    {
        // A caller who is not logged in gets 0. A successful call that matches no rows also
        // returns 0, so the value alone does not show which case occurred.
        if (!Code.IsLogin)
            return 0;
        // Copies every row whose bankproduct_user equals an empty string into new rows owned by
        // the given user. Code, name, price and api are kept and bankproduct_isok is forced to 1.
        // The source rows are left unchanged, so calling this twice for one user inserts the
        // copies twice.
        string myCommandText = "Insert into cyrifen_bankproduct(bankproduct_code,bankproduct_name,bankproduct_price,bankproduct_api,bankproduct_isok,bankproduct_user) select bankproduct_code,bankproduct_name,bankproduct_price,bankproduct_api,1,@bankproduct_user from cyrifen_bankproduct where bankproduct_user=''";
        var dic = new Dictionary<string, object>();
        dic.Add("bankproduct_user", user);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(dic));
    }
    //银行产品批量删除
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int BankProductDeletes(string user)
    {
        if (!Code.IsLogin)
            return 0;
        // Removes every bank product of that user, including the rows BankProductCopy created for
        // them.
        string myCommandText = "delete from cyrifen_bankproduct where bankproduct_user=@bankproduct_user";
        var dic = new Dictionary<string, object>();
        dic.Add("bankproduct_user", user);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(dic));
    }

    //手机产品批量删除
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelProductDeletes(string user, string operators, string money)
    {
        if (!Code.IsLogin)
            return 0;
        // A row is removed only when user, operator and money all match. Money arrives as a string
        // and is bound as one.
        string myCommandText = "delete from cyrifen_telproduct where telproduct_user=@telproduct_user and telproduct_operators=@telproduct_operators and telproduct_money=@telproduct_money";
        var dic = new Dictionary<string, object>();
        dic.Add("telproduct_user", user);
        dic.Add("telproduct_operators", operators);
        dic.Add("telproduct_money", money);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(dic));

    }

    //手机产品批量清库存
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelProductClearApi(string user, string operators, string money)
    {
        if (!Code.IsLogin)
            return 0;
        // Instead of deleting, this blanks telproduct_api and sets telproduct_isokgo to 0 for the
        // same three-way match that TelProductDeletes uses. The product rows themselves stay in
        // place.
        string myCommandText = "update cyrifen_telproduct set telproduct_api='',telproduct_isokgo=0 where telproduct_user=@telproduct_user and telproduct_operators=@telproduct_operators and telproduct_money=@telproduct_money";
        var dic = new Dictionary<string, object>();
        dic.Add("telproduct_user", user);
        dic.Add("telproduct_operators", operators);
        dic.Add("telproduct_money", money);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(dic));
    }


    //更新手机销售表产品((存储过程)
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelProductUpdates(Dictionary<string, object> paraInfo)
    {
        if (!Code.IsLogin)
            return 0;
        string myCommandText = "cyrifen_TelProductUpdate";
        // The keys of paraInfo are passed on unchanged as the parameter set. Convert.ToInt16 turns
        // a null scalar into 0 and throws OverflowException outside -32768..32767.
        return Convert.ToInt16(DBHelper.ExecuteScalar(myCommandText, DBHelper.CreateParameters(paraInfo)));
    }

    //更新手机销售表产品接口
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelProductUpdatesApi(Dictionary<string, object> paraInfo)
    {
        if (!Code.IsLogin)
            return 0;

        string myCommandText = "cyrifen_TelProductUpdateApi";
        return Convert.ToInt16(DBHelper.ExecuteScalar(myCommandText, DBHelper.CreateParameters(paraInfo)));
    }


    //添加一个手机采购价格
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelPriceInnerUpdates(Dictionary<string, object> paraInfo)
    {
        if (!Code.IsLogin)
            return 0;
        string myCommandText = "cyrifen_TelPriceInnerUpdate";
        return Convert.ToInt16(DBHelper.ExecuteScalar(myCommandText, DBHelper.CreateParameters(paraInfo)));
    }
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int TelPriceInnerDeletes(string telapi, string operators, string money)
    {
        if (!Code.IsLogin)
            return 0;
        // Keys on the channel api together with operator and money, rather than on a user as the
        // telproduct methods do.
        string myCommandText = "delete from cyrifen_telpriceinner where telpriceinner_api=@telpriceinner_api and telpriceinner_operators=@telpriceinner_operators and telpriceinner_money=@telpriceinner_money";
        var dic = new Dictionary<string, object>();
        dic.Add("telpriceinner_api", telapi);
        dic.Add("telpriceinner_operators", operators);
        dic.Add("telpriceinner_money", money);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(dic));

    }

    //生活缴费产品批量设置接口
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int LifeAllSetApi(string where, Dictionary<string, object> paraInfo, string api)
    {
        if (!Code.IsLogin)
            return 0;
        DALHelp.CheckSql("cyrifen_lifeproduct", where);
        // The where text follows the SET clause after a single space, so it must carry its own
        // WHERE keyword. An empty string leaves the update unfiltered.
        string myCommandText = "update cyrifen_lifeproduct set lifeproduct_api=@lifeproduct_api " + where;
        // Dictionary.Add throws ArgumentException if paraInfo already holds lifeproduct_api, and a
        // null paraInfo throws before any update runs.
        paraInfo.Add("lifeproduct_api", api);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(paraInfo));
    }

    //生活缴费产品批量设置开关
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int LifeAllSetIsok(string where, Dictionary<string, object> paraInfo, bool isok)
    {
        if (!Code.IsLogin)
            return 0;
        DALHelp.CheckSql("cyrifen_lifeproduct", where);
        string myCommandText = "update cyrifen_lifeproduct set lifeproduct_isok=@lifeproduct_isok " + where;
        // Has the same constraints as LifeAllSetApi: where supplies its own WHERE, and paraInfo
        // must not already contain lifeproduct_isok.
        paraInfo.Add("lifeproduct_isok", isok);
        return DBHelper.ExecuteNonQuery(myCommandText, DBHelper.CreateParameters(paraInfo));
    }
}
