/*
 * Reports a merchant's locked balance as text with two decimals. It runs the same ordered checks
 * and three-digit codes as the order status query, minus the order lookup. The signature covers
 * only "user=<code>" plus the user's key. Any exception writes "007".
 */
using System;
using System.Data;
using CyriFen;

public partial class Tel_SearchMoneyLock : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string user = Request["user"];
        string sign = Request["sign"];
        // With no serial number, the signed text is only "user=<code>", e.g.
        // "user=u1&key=<user_key>".
        string signstr = string.Format("user={0}", user);
        string paraString = signstr + "&sign=" + sign;

        try
        {
            #region 验证

            if (Utils.IsEmpty(user) || Utils.IsEmpty(sign))
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "001 参数信息不完整\t" + paraString);
                Response.Write("001");
                ApplicationInstance.CompleteRequest();
                return;
            }

            #region 平台接口状态检测
            DataRow dr = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
            if ((Convert.ToInt64(dr["config_enableapi"]) & 2) != 2)
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "002 接口关闭\t" + paraString);
                Response.Write("002");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            string SQL = "select user_moneylock,user_enableapi,user_parent,user_isok,user_key,user_ip,user_telmodel from cyrifen_user where user_code=@user_code";
            DataRow drUser = DBHelper.ExecuteReader(SQL, true, DBHelper.CreateParameter("user_code", user));

            #region 判断用户是否存在
            if (drUser == null)
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "010 用户不存在\t" + paraString);
                Response.Write("010");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            #region 验证数字签名
            string userKey = drUser["user_key"].ToString();
            // Lower-case hex compared case-sensitively, as in the order status query.
            string mysign = Utils.MD5(signstr + "&key=" + userKey).ToLower();
            if (sign != mysign)
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "004 数字签名不正确\t" + paraString);
                Response.Write("004");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            #region 验证用户状态
            if (!Convert.ToBoolean(drUser["user_isok"]))
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "010 用户已锁定\t" + paraString);
                Response.Write("010");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            #region 判断用户API开关
            if ((Convert.ToInt64(drUser["user_enableapi"]) & 2) != 2)
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "002 接口关闭\t" + paraString);
                Response.Write("002");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            #region 验证IP
            // An empty user_ip skips the address check; a non-empty one must contain the caller's
            // address per Utils.IsClientIPIn.
            if (!Utils.IsEmpty(drUser["user_ip"].ToString()) && !Utils.IsClientIPIn(drUser["user_ip"].ToString()))
            {
                Log.WriteSysLog("Temp/TelSearchMoneyLock", "003 IP未被授权\t" + paraString);
                Response.Write("003");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion
            #endregion

            // "f2" rounds to two places using the current culture's decimal separator, e.g. 12.5
            // becomes "12.50".
            Response.Write(Convert.ToDecimal(drUser["user_moneylock"]).ToString("f2"));
            ApplicationInstance.CompleteRequest();
            return;
        }
        catch (Exception ex)
        {
            // A null user_moneylock or any database failure lands here.
            Log.WriteSysLog("Temp/TelSearchMoneyLock", "007 查询失败\t" + paraString + "\t" + ex.ToString());
            Response.Write("007");
            ApplicationInstance.CompleteRequest();
            return;
        }
    }
}
