/*
 * Loads one payment-provider configuration row from the cyrifen_telapi table by its code and
 * exposes its columns as properties. GetTelApi fills the properties of the instance it is called
 * on and returns that same instance, so callers that share the static Instance also share whatever
 * row was loaded last.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CyriFen;

public class TelApi
{
    /// <summary>
    /// Shared instance. Each GetTelApi call on it overwrites the values from the previous load.
    /// </summary>
    public static TelApi Instance = new TelApi();
    public TelApi()
	{
    }
    public string code
    {
        get;
        set;
    }
    public string name
    {
        get;
        set;
    }
    public string user
    {
        get;
        set;
    }
    public string key
    {
        get;
        set;
    }
    public string submiturl
    {
        get;
        set;
    }
    public string searchurl
    {
        get;
        set;
    }
    public string callbackurl
    {
        get;
        set;
    }
    public string searchmoneyurl
    {
        get;
        set;
    }
    public string extdata
    {
        get;
        set;
    }
    public bool isok
    {
        get;
        set;
    }
    /// <summary>
    /// Returns null when no row matches, and leaves the properties unchanged in that case. Columns
    /// that hold DBNull become empty strings through ToString.
    /// </summary>
    public TelApi GetTelApi(string telapi_code)
    {
        string sql = "select id,telapi_code,telapi_name,telapi_user,telapi_key,telapi_submiturl,telapi_searchurl,telapi_callbackurl,telapi_searchmoneyurl,telapi_extdata,telapi_isok from cyrifen_telapi where telapi_code=@telapi_code";
        DataRow dr = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("telapi_code", telapi_code));
        if (dr != null)
        {
            code = dr["telapi_code"].ToString();
            name = dr["telapi_name"].ToString();
            user = dr["telapi_user"].ToString();
            key = dr["telapi_key"].ToString();
            submiturl = dr["telapi_submiturl"].ToString();
            searchurl = dr["telapi_searchurl"].ToString();
            callbackurl = dr["telapi_callbackurl"].ToString();
            searchmoneyurl = dr["telapi_searchmoneyurl"].ToString();
            extdata = dr["telapi_extdata"].ToString();
            isok = Convert.ToBoolean(dr["telapi_isok"]);
            // Returns this object rather than a new one, so the returned reference and the
            // instance the method was called on are the same.
            return this;
        }
        return null;
    }
}
