/*
 * Answers a signed status query for one order. It reads user, serialno and sign from the request
 * and checks, in a fixed order, the required parameters, the global API switch, the user row, the
 * MD5 signature, the account flag, the user's own API switch and the optional IP allow-list. At
 * the first failed check it writes that check's three-digit code and stops. If every check passes,
 * the order's status number is the whole response body. Any exception is logged with the request
 * string and answered with 007.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using CyriFen;

public partial class Life_Search : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string user = Request["user"];
        string serialno = Request["serialno"];
        string sign = Request["sign"];
        // The caller must sign exactly "user=...&serialno=..." in this field order, built from the
        // decoded request values, or the comparison below fails; sendstr below exists only for the
        // log lines.
        string signstr = string.Format("user={0}&serialno={1}", user, serialno);
        string sendstr = signstr + "&sign=" + sign;

        try
        {
            if (Utils.IsEmpty(serialno) || Utils.IsEmpty(user) || Utils.IsEmpty(sign))
            {
                Log.WriteSysLog("Temp/LifeSearch", "001 参数信息不完整\t" + sendstr);
                this.Response.Write("001");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            DataRow dr = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
            // Bitwise gate: the call is allowed only when every bit of app.ApiLifeSearch is also
            // set in config_enableapi. If dr is null here, indexing it throws and the catch
            // answers 007.
            if ((Convert.ToInt64(dr["config_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearch", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            dr = DBHelper.ExecuteReader("select user_moneylock,user_enableapi,user_parent,user_isok,user_key,user_ip,user_telmodel from cyrifen_user where user_code=@user_code", true, DBHelper.CreateParameter("user_code", user));
            if (dr == null)
            {
                Log.WriteSysLog("Temp/LifeSearch", "010 用户不存在\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // The expected sign is the lowercase hex MD5 of signstr plus "&key=" and the stored
            // key; for user=a, serialno=9 and key K the hash input is "user=a&serialno=9&key=K".
            // The != compare is case-sensitive, so an uppercase hex sign gets 004.
            string key = dr["user_key"].ToString();
            //md5加密
            if (sign != Utils.MD5(signstr + "&key=" + key).ToLower())
            {
                Log.WriteSysLog("Temp/LifeSearch", "004 数字签名不正确\t" + sendstr);
                this.Response.Write("004");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // This check runs after the signature, so a request with a bad sign gets 004 before
            // the account's state is looked at; locked and missing users both answer 010.
            if (!Convert.ToBoolean(dr["user_isok"]))
            {
                Log.WriteSysLog("Temp/LifeSearch", "010 用户已锁定\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            if ((Convert.ToInt64(dr["user_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearch", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // An empty user_ip means no IP restriction; otherwise Utils.IsClientIPIn decides
            // whether the caller's address is allowed.
            if (!Utils.IsEmpty(dr["user_ip"].ToString()) && !Utils.IsClientIPIn(dr["user_ip"].ToString()))
            {
                Log.WriteSysLog("Temp/LifeSearch", "003 IP未被授权\t" + sendstr);
                this.Response.Write("003");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // Both serialno and the caller's user code must match, so an order belonging to
            // another user is reported as 005, the same as a missing one.
            DataRow drlifeorder = DBHelper.ExecuteReader("select lifeorder_statu from cyrifen_lifeorder where lifeorder_serialno=@lifeorder_serialno and lifeorder_user=@lifeorder_user", true, DBHelper.CreateParameter("lifeorder_serialno", serialno), DBHelper.CreateParameter("lifeorder_user", user));
            if (drlifeorder == null)
            {
                Log.WriteSysLog("Temp/LifeSearch", "005 没有对应订单号\t" + sendstr);
                this.Response.Write("005");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            short statu = Convert.ToInt16(drlifeorder["lifeorder_statu"]);
            // A status below 1 is reported as 1: a stored 0 or -1 writes "1", while a stored 3
            // writes "3". A null status makes Convert.ToInt16 throw, which ends in 007.
            if (statu < 1) { statu = 1; }
            this.Response.Write(statu.ToString());
            this.ApplicationInstance.CompleteRequest();
        }
        catch (Exception err)
        {
            Log.WriteSysLog("Temp/LifeSearch", "007 查询失败\t" + sendstr + "\t" + err.ToString());
            this.Response.Write("007");
            this.ApplicationInstance.CompleteRequest();
        }
    }
}
