/*
 * Forwards a signed query for a userno at a given type, province, city and company to an upstream
 * service and relays the username and money it returns. The caller first passes the parameter,
 * API-switch, user, signature, account-flag and IP checks. An active shared product must then
 * match all four filters. The same fields are re-signed under a fixed upstream account's code and
 * key, POSTed, and the reply is rebuilt as this page's own XML. An upstream reply without "root"
 * gets 007, and so does any exception.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using CyriFen;

public partial class Life_SearchQian : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string user = Request["user"];
        string type = Request["type"];
        string province = Request["province"];
        string city = Request["city"];
        string company = Request["company"];
        string userno = Request["userno"];
        string sign = Request["sign"];
        // Six fields are signed in this fixed order, and all seven parameters, sign included, must
        // be non-empty.
        string signstr = string.Format("user={0}&type={1}&province={2}&city={3}&company={4}&userno={5}", user, type, province, city, company, userno);
        string sendstr = signstr + "&sign=" + sign;

        try
        {
            if (Utils.IsEmpty(user) || Utils.IsEmpty(type) || Utils.IsEmpty(province) || Utils.IsEmpty(city) || Utils.IsEmpty(company) || Utils.IsEmpty(userno) || Utils.IsEmpty(sign))
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "001 参数信息不完整\t" + sendstr);
                this.Response.Write("001");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            DataRow dr = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
            if ((Convert.ToInt64(dr["config_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // Only the enable bits, account flag, key and IP list are read from the caller's row.
            dr = DBHelper.ExecuteReader("select user_enableapi,user_isok,user_key,user_ip from cyrifen_user where user_code=@user_code", true, DBHelper.CreateParameter("user_code", user));
            if (dr == null)
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "010 用户不存在\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // The hash input is signstr plus "&key=" and the caller's key, for example
            // "user=a&type=1&province=P&city=C&company=X&userno=9&key=K".
            string key = dr["user_key"].ToString();
            //md5加密
            if (sign != Utils.MD5(signstr + "&key=" + key).ToLower())
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "004 数字签名不正确\t" + sendstr);
                this.Response.Write("004");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            if (!Convert.ToBoolean(dr["user_isok"]))
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "010 用户已锁定\t" + sendstr);
                this.Response.Write("010");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // Both the global bit test above and this per-user test use app.ApiLifeSearch, so a
            // user without those bits gets 002 even after a valid signature.
            if ((Convert.ToInt64(dr["user_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "002 接口关闭\t" + sendstr);
                this.Response.Write("002");
                this.ApplicationInstance.CompleteRequest();
                return;
            }
            // An empty user_ip allows every address; otherwise the client must be in the list.
            if (!Utils.IsEmpty(dr["user_ip"].ToString()) && !Utils.IsClientIPIn(dr["user_ip"].ToString()))
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "003 IP未被授权\t" + sendstr);
                this.Response.Write("003");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // This is an existence gate. If no active shared product with a non-empty
            // lifeproduct_api matches all four filters, 005 is written and no outbound request is
            // made.
            DataRow drlifeproduct = DBHelper.ExecuteReader("select top 1 lifeproduct_api from cyrifen_lifeproduct where lifeproduct_user='' and lifeproduct_type=@lifeproduct_type and lifeproduct_province=@lifeproduct_province and lifeproduct_city=@lifeproduct_city and lifeproduct_company=@lifeproduct_company and lifeproduct_isok=1 and lifeproduct_api<>''", true, DBHelper.CreateParameter("lifeproduct_type", type), DBHelper.CreateParameter("lifeproduct_province", province), DBHelper.CreateParameter("lifeproduct_city", city), DBHelper.CreateParameter("lifeproduct_company", company));
            if (drlifeproduct == null)
            {
                Log.WriteSysLog("Temp/LifeSearchQian", "005 没有对应产品\t" + sendstr);
                this.Response.Write("005");
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // The upstream call runs under this one fixed account row, not the caller's. If the
            // row is absent, indexing it throws and the caller gets 007.
            DataRow drapiuser = DBHelper.ExecuteReader("select user_code,user_enableapi,user_isok,user_key,user_ip from cyrifen_user where user_code='13800000000'", true);
            // The field order matches signstr, but the caller's code is replaced by the fixed
            // account's code, and the hash below uses that account's key.
            string extsign = string.Format("user={0}&type={1}&province={2}&city={3}&company={4}&userno={5}", drapiuser["user_code"], type, province, city, company, userno);
            string daoksign = Utils.MD5(extsign + "&key=" + drapiuser["user_key"]).ToLower();
            NetHelper nh = new NetHelper();
            nh.Url = "http://api.upstream.example/Search/LifeQian.aspx";
            nh.Method = NetHelper.RequestMethod.POST;
            nh.PostData = extsign + "&sign=" + daoksign;
            // The "root" test is a plain substring match. A body that contains the word but is not
            // XML reaches LoadXml, which throws and ends in 007.
            string tempstr = nh.SendRequest();
            if (tempstr.Contains("root"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(tempstr);

                // username is escaped with SecurityElement.Escape, so "A&B" becomes "A&amp;B";
                // money is copied as trimmed text. If either node is missing, SelectSingleNode
                // returns null, the access throws, and the caller gets 007.
                string result = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root>" + "<username>" + System.Security.SecurityElement.Escape(xmlDoc.SelectSingleNode("/root/username").InnerText.Trim()) + "</username>" + "<money>" + xmlDoc.SelectSingleNode("/root/money").InnerText.Trim() + "</money></root>";
                this.Response.Write(result);
                this.ApplicationInstance.CompleteRequest();
                return;
            }

            // This line is reached when the upstream body lacks "root"; it logs 007 without any
            // exception text.
            Log.WriteSysLog("Temp/LifeSearchQian", "007 查询失败\t" + sendstr);
            this.Response.Write("007");
            this.ApplicationInstance.CompleteRequest();
        }
        catch (Exception err)
        {
            Log.WriteSysLog("Temp/LifeSearchQian", "007 查询失败\t" + sendstr + "\t" + err.ToString());
            this.Response.Write("007");
            this.ApplicationInstance.CompleteRequest();
        }
    }
}
