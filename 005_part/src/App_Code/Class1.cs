/*
 * Script-callable web service that lets logged-in users look up and place phone top-up orders and
 * query and place utility-bill orders, plus a static helper class for the login check and for
 * mapping status, bill type and province values. Each web method first checks Code.IsLogin. It
 * then reads user and product rows through DBHelper with named parameters, returning an empty or
 * failure result as soon as a lookup misses or a rule fails. The two order methods check enable
 * bits in the global config and in the user row, verify the pay password, and work out sale,
 * inner, rebate and profit amounts. They add those amounts to the caller's dictionary and pass it
 * whole to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using System.Data;
using System.Xml;
using CyriFen;
using System.Web.Services.Protocols;

/// <summary>
///OrderWS 的摘要说明
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[ScriptService]
public class OrderWS : System.Web.Services.WebService
{

    public OrderWS()
    {
    }
    /// <summary>
    /// Returns the sale price, to two decimals, of the active product that matches the user's
    /// product model, operator, province and face value. It returns an empty string when the caller
    /// is not logged in or the user or product row is missing; a stored 49.5 comes back as "49.50".
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string showPrice(string telorder_user, string telorder_operators, string telorder_province, string telorder_money)
    {
        if (!Code.IsLogin)
        {
            return "";
        }
        string s = "select user_telmodel from cyrifen_user where user_code=@user_code";
        var sParams = new System.Data.IDbDataParameter[1];
        sParams[0] = DBHelper.CreateParameter("user_code", telorder_user);
        DataRow row = DBHelper.ExecuteReader(s, true, sParams);
        if (row == null)
        {
            return "";
        }
        s = "select top 1 telproduct_api,telproduct_price,telproduct_isokgo from cyrifen_telproduct where telproduct_user=@telproduct_user and telproduct_operators=@telproduct_operators and telproduct_province=@telproduct_province and telproduct_money=@telproduct_money and telproduct_isok=1";
        sParams = new System.Data.IDbDataParameter[4];
        // The user's user_telmodel chooses which product list applies, because product rows are
        // keyed by it through telproduct_user.
        sParams[0] = DBHelper.CreateParameter("telproduct_user", row["user_telmodel"].ToString());
        sParams[1] = DBHelper.CreateParameter("telproduct_operators", telorder_operators);
        sParams[2] = DBHelper.CreateParameter("telproduct_province", telorder_province);
        sParams[3] = DBHelper.CreateParameter("telproduct_money", telorder_money);
        row = DBHelper.ExecuteReader(s, true, sParams);
        if (row == null)
        {
            return "";
        }
        string price = row["telproduct_price"].ToString();
        return Convert.ToDecimal(price).ToString("f2");
    }

    /// <summary>
    /// Places a phone top-up in this order: enable bits, amount, pay password, product and channel,
    /// balance, inner cost and margin. It then appends the computed fields to paraInfo and runs the
    /// cyrifen_TelOrderAdd procedure; every early return keeps ReturnBool false and sets a message
    /// for the failed check.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel TelOrderAdd(Dictionary<string, object> paraInfo, string user_paypass)
    {
        // Starts as a failure result; only a positive count from the procedure turns it into
        // success.
        ReturnModel model = new ReturnModel();
        model.ReturnStr = "提交失败";
        model.ReturnBool = false;
        if (!Code.IsLogin)
        {
            return model;
        }
        DataRow row = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
        // Bit value 1 of config_enableapi switches front-end top-up on, so 17 passes and 16 fails;
        // the same bit is checked again on the user row.
        if ((Convert.ToInt64(row["config_enableapi"]) & 1) != 1)
        {
            model.ReturnStr = "前台充值关闭";
            return model;
        }

        // All four keys must be present in paraInfo, since the Dictionary indexer throws on a
        // missing key.
        string code = paraInfo["telorder_user"].ToString().Trim();
        string money = paraInfo["telorder_money"].ToString().Trim();
        string province = paraInfo["telorder_province"].ToString().Trim();
        string operators = paraInfo["telorder_operators"].ToString().Trim();
        int intMoney = 0;
        // The face value must be a positive whole number: "50" passes, while "50.5", "abc" and "0"
        // are refused. The later queries bind the trimmed string, not intMoney.
        if (!int.TryParse(money, out intMoney))
        {
            model.ReturnStr = "充值金额有误";
            return model;
        }
        if (intMoney <= 0)
        {
            model.ReturnStr = "充值金额有误";
            return model;
        }

        // The query compares this encrypted form against user_paypass, so no row means the code
        // and password did not match.
        user_paypass = AES.DESEncrypt(user_paypass, "CHANGEME");
        string s = "select user_enableapi,user_moneylock,user_moneyya,user_parent,user_telmodel from cyrifen_user where user_code=@user_code and user_paypass=@user_paypass";
        var sParams = new System.Data.IDbDataParameter[2];
        sParams[0] = DBHelper.CreateParameter("user_code", code);
        sParams[1] = DBHelper.CreateParameter("user_paypass", user_paypass);
        row = DBHelper.ExecuteReader(s, true, sParams);
        if (row == null)
        {
            model.ReturnStr = "支付密码错误";
            return model;
        }
        string parent = row["user_parent"].ToString().Trim();
        if ((Convert.ToInt64(row["user_enableapi"]) & 1) != 1)
        {
            model.ReturnStr = "前台充值关闭";
            return model;
        }
        // The product from the user's own model list always supplies the price, even when its
        // channel is replaced below.
        s = "select top 1 telproduct_api,telproduct_apiname,telproduct_price,telproduct_isokgo from cyrifen_telproduct where telproduct_user=@telproduct_user and telproduct_operators=@telproduct_operators and telproduct_province=@telproduct_province and telproduct_money=@telproduct_money and telproduct_isok=1";
        sParams = new System.Data.IDbDataParameter[4];
        sParams[0] = DBHelper.CreateParameter("telproduct_user", row["user_telmodel"].ToString());
        sParams[1] = DBHelper.CreateParameter("telproduct_operators", operators);
        sParams[2] = DBHelper.CreateParameter("telproduct_province", province);
        sParams[3] = DBHelper.CreateParameter("telproduct_money", money);
        DataRow productRow = DBHelper.ExecuteReader(s, true, sParams);
        if (productRow == null)
        {
            model.ReturnStr = "充值产品关闭";
            return model;
        }
        string api = productRow["telproduct_api"].ToString().Trim();
        string apiName = productRow["telproduct_apiname"].ToString().Trim();
        // If this product has no channel or telproduct_isokgo is false, the channel comes from a
        // fallback row instead; users without a model have no fallback and are refused.
        if (productRow["telproduct_api"].ToString().Trim() == ""
            || !Convert.ToBoolean(productRow["telproduct_isokgo"]))
        {
            if (row["user_telmodel"].ToString() == "")
            {
                model.ReturnStr = "充值产品关闭";
                return model;
            }
            // Fallback rows have an empty telproduct_user, and charindex matches when the stored
            // operator text occurs anywhere inside the requested operator string.
            s = "select top 1 telproduct_api,telproduct_apiname from cyrifen_telproduct where telproduct_user='' and charindex(telproduct_operators,@telproduct_operators)>0 and telproduct_province=@telproduct_province and telproduct_money=@telproduct_money and telproduct_isokgo=1 and telproduct_api<>''";
            sParams = new System.Data.IDbDataParameter[3];
            sParams[0] = DBHelper.CreateParameter("telproduct_operators", operators);
            sParams[1] = DBHelper.CreateParameter("telproduct_province", province);
            sParams[2] = DBHelper.CreateParameter("telproduct_money", money);
            DataRow productRow2 = DBHelper.ExecuteReader(s, true, sParams);
            if (productRow2 == null)
            {
                model.ReturnStr = "充值产品关闭";
                return model;
            }
            else
            {
                api = productRow2["telproduct_api"].ToString().Trim();
                apiName = productRow2["telproduct_apiname"].ToString().Trim();
            }
        }
        string apiAll = api;
        // telproduct_api may list several channels separated by commas. Only the first one drives
        // the inner-price lookup, while the full list is stored as telorder_apiall; for "a1,a2",
        // api becomes "a1".
        api = api.Split(',')[0];
        decimal price = Convert.ToDecimal(productRow["telproduct_price"]);
        // The available balance is user_moneylock minus user_moneyya; for example 100 - 20 = 80 is
        // below a price of 90, so the order is refused.
        if (Convert.ToDecimal(row["user_moneylock"]) - Convert.ToDecimal(row["user_moneyya"]) < price)
        {
            model.ReturnStr = "充值余额不足";
            return model;
        }
        // Looks up the inner cost of the chosen channel for this operator, province and amount.
        // The condition on telapi_isok requires a matching enabled row in cyrifen_telapi.
        s = "select top 1 telpriceinner_price from cyrifen_telpriceinner left join cyrifen_telapi on telapi_code=telpriceinner_api where telpriceinner_api=@telpriceinner_api and telpriceinner_operators=@telpriceinner_operators and telpriceinner_province=@telpriceinner_province and telpriceinner_money=@telpriceinner_money and telapi_isok=1";
        sParams = new System.Data.IDbDataParameter[4];
        sParams[0] = DBHelper.CreateParameter("telpriceinner_api", api);
        sParams[1] = DBHelper.CreateParameter("telpriceinner_operators", operators);
        sParams[2] = DBHelper.CreateParameter("telpriceinner_province", province);
        sParams[3] = DBHelper.CreateParameter("telpriceinner_money", money);
        DataRow priceRow = DBHelper.ExecuteReader(s, true, sParams);
        if (priceRow == null)
        {
            model.ReturnStr = "充值通道关闭";
            return model;
        }
        decimal innerPrice = Convert.ToDecimal(priceRow["telpriceinner_price"]);
        // parentPrice starts as the user's own price. It is replaced only when a parent is set and
        // both the parent user and its matching product row exist.
        decimal parentPrice = price;
        if (!Utils.IsEmpty(parent))
        {
            s = "select user_telmodel from cyrifen_user where user_code=@user_code";
            sParams = new System.Data.IDbDataParameter[1];
            sParams[0] = DBHelper.CreateParameter("user_code", parent);
            DataRow parentRow = DBHelper.ExecuteReader(s, true, sParams);
            s = "select top 1 telproduct_price from cyrifen_telproduct where telproduct_user=@telproduct_user and telproduct_operators=@telproduct_operators and telproduct_province=@telproduct_province and telproduct_money=@telproduct_money";
            sParams = new System.Data.IDbDataParameter[4];
            sParams[0] = DBHelper.CreateParameter("telproduct_user", parentRow == null ? "" : parentRow["user_telmodel"].ToString());
            sParams[1] = DBHelper.CreateParameter("telproduct_operators", operators);
            sParams[2] = DBHelper.CreateParameter("telproduct_province", province);
            sParams[3] = DBHelper.CreateParameter("telproduct_money", money);
            // When parentRow is null the product query is skipped, so the empty model bound above
            // is never used.
            DataRow ParentProductRow = parentRow == null ? null : DBHelper.ExecuteReader(s, true, sParams);
            if (ParentProductRow != null)
            {
                parentPrice = Convert.ToDecimal(ParentProductRow["telproduct_price"]);
            }
        }

        // Margin rule: users without a model need parentPrice of at least innerPrice, while users
        // with a model may go as low as 3 below. Parent 48 and inner 50 give -2, which is refused
        // for the first kind and accepted for the second.
        if ((parentPrice - innerPrice < 0 && row["user_telmodel"].ToString() == "") || (parentPrice - innerPrice < -3 && row["user_telmodel"].ToString() != ""))
        {
            model.ReturnStr = "充值通道关闭";
            return model;
        }
        // Dictionary.Add throws if the caller already sent any of these keys. The rebate is the
        // user's price minus the parent's, and the profit is the parent's price minus the inner
        // cost; with price 50, parent 49 and inner 48, both are 1.
        paraInfo.Add("telorder_api", api);
        paraInfo.Add("telorder_apiall", apiAll);
        paraInfo.Add("telorder_apiallname", apiName);
        paraInfo.Add("telorder_price", price);
        paraInfo.Add("telorder_priceinner", innerPrice);
        paraInfo.Add("telorder_fanli", price - parentPrice);
        paraInfo.Add("telorder_parent", parent);
        paraInfo.Add("telorder_lirun", parentPrice - innerPrice);
        // Every entry of paraInfo becomes a procedure parameter. The scalar result is read as a
        // count.
        int rowEffect = Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelOrderAdd", DBHelper.CreateParameters(paraInfo)));
        if (rowEffect > 0)
        {
            model.ReturnStr = "提交成功";
            model.ReturnBool = true;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Asks a remote service for the amount owed on a utility account. The request string is signed
    /// with the lowercase MD5 of the parameters plus "&amp;key=" and the account key, then posted.
    /// A reply containing "root" is parsed as XML for its username and money nodes; any other reply
    /// leaves the dictionary empty.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public Dictionary<string, string> getMoney(string lifeorder_type, string lifeorder_province, string lifeorder_city, string lifeorder_company, string lifeorder_userno)
    {
        Dictionary<string, string> Dic = new Dictionary<string, string>();
        if (!Code.IsLogin)
        {
            return Dic;
        }
        // This row, not the cookie user, supplies user_code and user_key for the signature.
        DataRow row = DBHelper.ExecuteReader("select user_code,user_enableapi,user_isok,user_key,user_ip from cyrifen_user where user_code='13800000000'", true);
        string signParam = "user={0}&type={1}&province={2}&city={3}&company={4}&userno={5}";
        // The string that is hashed is exactly the one posted before "&sign=", so the posted
        // fields and the signature always agree.
        signParam = string.Format(signParam, row["user_code"], lifeorder_type, lifeorder_province, lifeorder_city, lifeorder_company, lifeorder_userno);
        string sign = Utils.MD5(signParam + "&key=" + row["user_key"]);
        sign = sign.ToLower();
        NetHelper nh = new NetHelper();
        nh.Url = "http://api.payservice.example/Search/LifeQian.aspx";
        nh.Method = NetHelper.RequestMethod.POST;
        nh.PostData = signParam + "&sign=" + sign;
        string result = nh.SendRequest();
        if (result.Contains("root"))
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result);
            Dic.Add("username", xmlDoc.SelectSingleNode("/root/username").InnerText.Trim());
            Dic.Add("money", xmlDoc.SelectSingleNode("/root/money").InnerText.Trim());
        }
        return Dic;

    }

    /// <summary>
    /// Places a utility-bill payment. Unlike the top-up path it uses bit value 16 of the enable
    /// flags, accepts decimal amounts and prices by a per-unit rate, and multiplies every stored
    /// amount by the paid money.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public ReturnModel LifeOrderAdd(Dictionary<string, object> paraInfo, string user_paypass)
    {
        ReturnModel model = new ReturnModel();
        model.ReturnStr = "提交失败";
        model.ReturnBool = false;
        if (!Code.IsLogin)
        {
            return model;
        }
        DataRow row = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
        // For example, config_enableapi 17 passes this check and 1 fails it.
        if ((Convert.ToInt64(row["config_enableapi"]) & 16) != 16)
        {
            model.ReturnStr = "前台生活缴费关闭";
            return model;
        }
        // These keys are required, and lifeorder_api is also read further down.
        string code = paraInfo["lifeorder_user"].ToString().Trim();
        string type = paraInfo["lifeorder_type"].ToString().Trim();
        string province = paraInfo["lifeorder_province"].ToString().Trim();
        string city = paraInfo["lifeorder_city"].ToString().Trim();
        string company = paraInfo["lifeorder_company"].ToString().Trim();
        string money = paraInfo["lifeorder_money"].ToString().Trim();
        decimal orderMoney = 0;
        // Any positive decimal such as "12.34" is accepted; non-numeric or non-positive values are
        // refused.
        if (!decimal.TryParse(money, out orderMoney))
        {
            model.ReturnStr = "缴费金额有误";
            return model;
        }
        if (orderMoney <= 0)
        {
            model.ReturnStr = "缴费金额有误";
            return model;
        }
        user_paypass = AES.DESEncrypt(user_paypass, "CHANGEME");
        string s = "select user_enableapi,user_moneylock,user_parent,user_lifeprice from cyrifen_user where user_code=@user_code and user_paypass=@user_paypass";
        var sParams = new System.Data.IDbDataParameter[2];
        sParams[0] = DBHelper.CreateParameter("user_code", code);
        sParams[1] = DBHelper.CreateParameter("user_paypass", user_paypass);
        row = DBHelper.ExecuteReader(s, true, sParams);
        if (row == null)
        {
            model.ReturnStr = "支付密码错误";
            return model;
        }
        string parent = row["user_parent"].ToString().Trim();
        if ((Convert.ToInt64(row["user_enableapi"]) & 16) != 16)
        {
            model.ReturnStr = "前台生活缴费关闭";
            return model;
        }
        // Only user_moneylock is compared with the bill amount on this path; user_moneyya is not
        // selected.
        if (Convert.ToDecimal(row["user_moneylock"]) < orderMoney)
        {
            model.ReturnStr = "充值余额不足";
            return model;
        }

        // user_lifeprice is a rate applied to each unit of money, not a fixed price.
        decimal price = Convert.ToDecimal(row["user_lifeprice"]);
        s = "select lifeapi_price from cyrifen_lifeapi where lifeapi_code=@lifeapi_code";
        sParams = new System.Data.IDbDataParameter[1];
        sParams[0] = DBHelper.CreateParameter("lifeapi_code", paraInfo["lifeorder_api"].ToString());
        // A null scalar means there is no cyrifen_lifeapi row for the requested channel code, so
        // the channel counts as closed.
        string lifeapiPrice = DBHelper.ExecuteScalar(s, sParams);
        if (lifeapiPrice == null)
        {
            model.ReturnStr = "缴费通道关闭";
            return model;
        }
        decimal innerPrice = Convert.ToDecimal(lifeapiPrice);
        decimal parentPrice = price;
        if (!Utils.IsEmpty(parent))
        {
            s = "select user_lifeprice from cyrifen_user where user_code=@user_code";
            sParams = new System.Data.IDbDataParameter[1];
            sParams[0] = DBHelper.CreateParameter("user_code", parent);
            DataRow parentRow = DBHelper.ExecuteReader(s, true, sParams);
            if (parentRow != null)
            {
                parentPrice = Convert.ToDecimal(parentRow["user_lifeprice"]);
            }
        }
        // The parent's rate, or the user's own when no parent price was found, must not fall below
        // the channel's inner rate.
        if (parentPrice - innerPrice < 0)
        {
            model.ReturnStr = "缴费通道关闭";
            return model;
        }



        // Example: money 100, user rate 0.99, parent rate 0.98 and inner rate 0.97 give price 99,
        // inner 97, rebate 1 and profit 1. As on the top-up path, Add throws if a key already
        // exists.
        paraInfo.Add("lifeorder_price", price * Convert.ToDecimal(money));
        paraInfo.Add("lifeorder_priceinner", innerPrice * Convert.ToDecimal(money));
        paraInfo.Add("lifeorder_fanli", (price - parentPrice) * Convert.ToDecimal(money));
        paraInfo.Add("lifeorder_parent", parent);
        paraInfo.Add("lifeorder_lirun", (parentPrice - innerPrice) * Convert.ToDecimal(money));
        // The order succeeds only when the procedure's scalar converts to a count above zero.
        int rowEffect = Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_LifeOrderAdd", DBHelper.CreateParameters(paraInfo)));
        if (rowEffect > 0)
        {
            model.ReturnStr = "提交成功";
            model.ReturnBool = true;
            return model;
        }
        return model;

    }
}
/// <summary>
/// Static helpers shared by the web services and the member pages.
/// </summary>
public class Code
{
    /// <summary>
    /// Logged in means the cyrifen_user_code cookie is non-empty and equals the session value of
    /// the same name; a cookie of u1 with no session value gives false.
    /// </summary>
    public static bool IsLogin
    {
        get
        {
            if ((Utils.GetCookie("cyrifen_user_code") ?? "") == "" || Utils.GetCookie("cyrifen_user_code") != Utils.GetSession("cyrifen_user_code") as string)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Maps an order status code to its display text. "-1" and "0" share the waiting text, and any
    /// other value, including null, gives an empty string.
    /// </summary>
    public static string ShowStatu(string statu)
    {
        string strReturn = "";
        switch (statu)
        {
            case "-1":
            case "0":
                strReturn = "等待处理"; break;
            case "1":
                strReturn = "处理中"; break;
            case "2":
                strReturn = "处理成功"; break;
            case "3":
                strReturn = "处理失败"; break;
            case "4":
                strReturn = "部分退款"; break;
        }
        return strReturn;
    }

    /// <summary>
    /// Converts a bill type name to its three-digit code; names that are not listed give an empty
    /// string.
    /// </summary>
    public static string GetLifeType(string type)
    {
        string strReturn = "";
        switch (type)
        {
            case "水费":
                strReturn = "001"; break;
            case "电费":
                strReturn = "002"; break;
            case "燃气费":
                strReturn = "003"; break;
            case "有线电视":
                strReturn = "005"; break;
        }
        return strReturn;
    }

    /// <summary>
    /// Converts a province name to its two-digit code; unlike the other mappings, an unlisted name
    /// is returned unchanged rather than empty.
    /// </summary>
    public static string GetLifeProvince(string province)
    {
        string strReturn = "";
        switch (province)
        {
            case "北京市": strReturn = "01"; break;
            case "辽宁省": strReturn = "06"; break;
            case "上海市": strReturn = "09"; break;
            case "江苏省": strReturn = "10"; break;
            case "浙江省": strReturn = "11"; break;
            case "安徽省": strReturn = "12"; break;
            case "福建省": strReturn = "13"; break;
            case "江西省": strReturn = "14"; break;
            case "山东省": strReturn = "15"; break;
            case "湖北省": strReturn = "17"; break;
            case "湖南省": strReturn = "18"; break;
            case "四川省": strReturn = "22"; break;
            case "云南省": strReturn = "24"; break;
            case "重庆市": strReturn = "31"; break;
            default: strReturn = province; break;
        }
        return strReturn;
    }
}
