/*
 * Answers a signed lookup of utility cities for a province and bill type. It checks that all
 * parameters are present, the site-wide API flag, the user's existence and signature, lock state,
 * per-user API flag and allowed IPs, in that order, so the first failing check decides the code.
 * It then posts a signed query to the lifeapi provider row with code 'e138' and turns a reply
 * beginning with "008" into a two-element XML document. Every failure writes a three-digit code
 * and logs it with the request's parameter string, and any exception becomes "007".
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CyriFen;

public partial class Search_LifeCity : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string user = Request["user"];
        string province = Request["province"];
        string type = Request["type"];
        string sign = Request["sign"];

        // The client must hash user, province and type in exactly this order, followed by &key=.
        // The string qian is used only in log lines.
        string signstr = string.Format("user={0}&province={1}&type={2}", user, province, type);
        string qian = signstr + "&sign=" + sign;

        try
        {
            #region 参数

            // 检查参数
            if (Utils.IsEmpty(user) || Utils.IsEmpty(province) || Utils.IsEmpty(type) || Utils.IsEmpty(sign))
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "001 参数信息不完整\t" + qian);
                Response.Write("001");
                ApplicationInstance.CompleteRequest();
                return;
            }

            // 获取站点信息
            DataRow config = DBHelper.ExecuteReader("select config_enableapi from cyrifen_config", true);
            // This is a bit test: the ApiLifeSearch bit must be set. For example, if ApiLifeSearch
            // were 4, a value of 6 gives 6&4=4 and passes, while 3 gives 0 and fails.
            if ((Convert.ToInt64(config["config_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "002 接口关闭\t" + qian);
                Response.Write("002");
                ApplicationInstance.CompleteRequest();
                return;
            }

            // 获取用户数据
            string getUserSQL = "select user_enableapi,user_isok,user_key,user_ip from cyrifen_user where user_code=@user_code";
            DataRow dataUser = DBHelper.ExecuteReader(getUserSQL, true, DBHelper.CreateParameter("user_code", user));
            // An unknown user returns 010, the same code a locked user gets below.
            if (dataUser == null)
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "010 用户不存在\t" + qian);
                Response.Write("010");
                ApplicationInstance.CompleteRequest();
                return;
            }
            string key = dataUser["user_key"].ToString();

            // 验证Sign
            string mySign = Utils.MD5(signstr + "&key=" + key).ToLower();
            // The signature runs before the status, permission and IP checks, so a bad signature
            // yields 004 even for a locked user. Because mySign is lowercased, the client must
            // send lowercase hex.
            if (sign != mySign)
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "004 数字签名不正确\t" + qian);
                Response.Write("004");
                ApplicationInstance.CompleteRequest();
                return;
            }

            // 用户状态
            if (!Convert.ToBoolean(dataUser["user_isok"]))
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "010 用户已锁定\t" + qian);
                Response.Write("010");
                ApplicationInstance.CompleteRequest();
                return;
            }

            // 用户权限
            if ((Convert.ToInt64(dataUser["user_enableapi"]) & app.ApiLifeSearch) != app.ApiLifeSearch)
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "002 接口关闭\t" + qian);
                Response.Write("002");
                ApplicationInstance.CompleteRequest();
                return;
            }

            // 用户IP
            if (!Utils.IsEmpty(dataUser["user_ip"].ToString()) && !Utils.IsClientIPIn(dataUser["user_ip"].ToString()))
            {
                Log.WriteSysLog("Temp/Search/LifeCity", "003 IP未被授权\t" + qian);
                Response.Write("003");
                ApplicationInstance.CompleteRequest();
                return;
            }
            #endregion

            #region 请求第三方接口

            // From the provider row, lifeapi_user becomes AgentId, lifeapi_key becomes MerchantKey
            // and lifeapi_extdata is the endpoint URL.
            DataRow apiMaster = DBHelper.ExecuteReader("select * from cyrifen_lifeapi where lifeapi_code='e138'", true);

            string getCityCodeSQL = "select city_areano from cyrifen_city where city_name=@city_name";
            string cityCode = DBHelper.ExecuteScalar(getCityCodeSQL, DBHelper.CreateParameter("city_name", province));
            string apiParams = string.Format("AgentId={0}&ProvinceID={1}&ChannelID={2}",
                apiMaster["lifeapi_user"].ToString(),
                GetLifeProvince(province),
                GetLifeType(type));
            // The provider checks VerifyString, which is the lowercased MD5 of the parameters plus
            // &MerchantKey=. Only the digest is posted, not the key.
            string verifystring = AES.MD5(apiParams + "&MerchantKey=" + apiMaster["lifeapi_key"].ToString()).ToLower();
            NetHelper net = new NetHelper();
            // The timeout is in milliseconds. A timeout or transport exception lands in the catch
            // block and yields "007".
            net.Timeout = 20000;
            net.Url = apiMaster["lifeapi_extdata"].ToString();
            net.Method = NetHelper.RequestMethod.POST;
            net.PostData = apiParams + "&VerifyString=" + verifystring;
            string backResult = net.SendRequest();
            if(backResult.StartsWith("008"))
            {
                // Fields 1 and 2 of the pipe-split reply become citycode and cityname. A reply
                // with fewer than three fields throws, which also ends in "007".
                string[] userparam = backResult.Split('|');
                string backXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root>" +
                    "<citycode>" + userparam[1] + "</citycode>" +
                    "<cityname>" + userparam[2] + "</cityname>" +
                    "</root>";
                Response.Write(backXML);
                ApplicationInstance.CompleteRequest();
                return;
            }

            #endregion

            // Any reply not starting with "008" falls through to here.
            Log.WriteSysLog("Temp/Search/LifeCity", "007 查询失败\t" + qian);
            Response.Write("007");
            ApplicationInstance.CompleteRequest();
            return;
        }
        catch (Exception ex)
        {
            // Unlike the plain failure above, this log line also carries the full exception text.
            Log.WriteSysLog("Temp/Search/LifeCity", "007 查询失败\t" + qian + "\t" + ex.ToString());
            Response.Write("007");
            ApplicationInstance.CompleteRequest();
            return;
        }
    }

    #region 转换公共参数
    // 转换类型
    private string GetLifeType(string type)
    {
        // Four fixed bill-type names map to channel codes. Any other value, including null,
        // returns an empty string, which sends an empty ChannelID.
        string code = "";
        switch (type)
        {
            case "水费":
                code = "001"; break;
            case "电费":
                code = "002"; break;
            case "燃气费":
                code = "003"; break;
            case "有线电视":
                code = "005"; break;
        }
        return code;
    }
    // 转换省份
    private string GetLifeProvince(string province)
    {
        // Listed province names map to the provider's two-digit codes. Any other value passes
        // through unchanged, so "北京市" becomes "01" and "01" stays "01".
        string code = "";
        switch (province)
        {
            case "北京市":
                code = "01"; break;
            case "辽宁省":
                code = "06"; break;
            case "上海市":
                code = "09"; break;
            case "江苏省":
                code = "10"; break;
            case "浙江省":
                code = "11"; break;
            case "安徽省":
                code = "12"; break;
            case "福建省":
                code = "13"; break;
            case "江西省":
                code = "14"; break;
            case "山东省":
                code = "15"; break;
            case "湖北省":
                code = "17"; break;
            case "湖南省":
                code = "18"; break;
            case "四川省":
                code = "22"; break;
            case "云南省":
                code = "24"; break;
            case "重庆市":
                code = "31"; break;
            default:
                code = province; break;
        }
        return code;
    }
    #endregion
}
