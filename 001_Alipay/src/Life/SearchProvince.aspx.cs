/*
 * Lists, as XML, the distinct provinces that have active shared products of a requested type. It
 * is the first step before the city list, which takes one of these provinces as input. The signed
 * request passes the parameter, API-switch, user, signature, account-flag and IP checks, each
 * refusal writing its own code. The product table is then grouped by province into one row element
 * each. Exceptions are logged and answered with 007.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using CyriFen;

public partial class Life_SearchProvince : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string user = Request["user"];
        string type = Request["type"];
        string sign = Request["sign"];
        // The signature covers "user=..&type=.." in this order; province is not part of this
        // request.
        string signstr = string.Format("user={0}&type={1}", user, type);
        string sendstr = signstr + "&sign=" + sign;

        try
        {
            if (Utils.IsEmpty(type) || Utils.IsEmpty(user) || Utils.IsEmpty(sign))
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "001 参数信息不完整\t" + sendstr);
                this.Response.Write("001");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            DataRow dr = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
            // The global config must carry every bit of app.ApiLifeSearch; clearing any of those
            // bits turns this page off for all users with 002.
            if ((Convert.ToInt64(dr["config_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            dr = DBHelper.ExecuteReader("select user_moneylock,user_enableapi,user_parent,user_isok,user_key,user_ip,user_telmodel from cyrifen_user where user_code=@user_code", true, DBHelper.CreateParameter("user_code", user));
            if (dr == null)
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "010 用户不存在\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // For user=a, type=2 and key K, the expected sign is the lowercase MD5 hex of
            // "user=a&type=2&key=K".
            string key = dr["user_key"].ToString();
            //md5加密
            if (sign != Utils.MD5(signstr + "&key=" + key).ToLower())
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "004 数字签名不正确\t" + sendstr);
                this.Response.Write("004");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // Locked accounts get 010, the same code as an unknown user code.
            if (!Convert.ToBoolean(dr["user_isok"]))
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "010 用户已锁定\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // The user's own enable bits must also include app.ApiLifeSearch; the global switch
            // alone is not enough.
            if ((Convert.ToInt64(dr["user_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // The IP list is optional: when it is empty, any client address may call.
            if (!Utils.IsEmpty(dr["user_ip"].ToString()) && !Utils.IsClientIPIn(dr["user_ip"].ToString()))
            {
                Log.WriteSysLog("Temp/LifeSearchProvince", "003 IP未被授权\t" + sendstr);
                this.Response.Write("003");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // The filters match the city query minus the province condition: shared, active rows
            // with a non-empty lifeproduct_api, grouped so each province appears once.
            DataTable dt = DBHelper.ExecuteReader("select lifeproduct_province from cyrifen_lifeproduct where lifeproduct_user='' and lifeproduct_type=@lifeproduct_type and lifeproduct_isok=1 and lifeproduct_api<>'' group by lifeproduct_province", DBHelper.CreateParameter("lifeproduct_type", type));
            string result = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root>";
            foreach (DataRow drp in dt.Rows)
            {
                // Provinces are written as stored. If no product of this type qualifies, the
                // response is an empty root element, not 005.
                result += "<row>" + drp["lifeproduct_province"].ToString() + "</row>";
            }
            result += "</root>";

            this.Response.Write(result);
            this.ApplicationInstance.CompleteRequest();
        }
        catch (Exception err)
        {
            Log.WriteSysLog("Temp/LifeSearchProvince", "007 查询失败\t" + sendstr + "\t" + err.ToString());
            this.Response.Write("007");
            this.ApplicationInstance.CompleteRequest();
        }
    }
}
