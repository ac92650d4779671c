/*
 * Static login helpers and a status lookup shared by the pages: IsLogin compares the login-id
 * cookie with its session copy, login_name reads the name cookie, and ShowStatu turns a status
 * code into a display label.
 */
using System.Web;
using System.Web.UI.HtmlControls;
using CyriFen;

/// <summary>
///Code 的摘要说明
/// </summary>
public class Code
{
    /// <summary>
    /// 页面是否登录
    /// </summary>
    public static bool IsLogin
    {
        get
        {
            // The user counts as logged in only when the cookie is non-empty and equals the
            // session value; a missing or non-string session entry becomes null via as, so the
            // comparison fails.
            if ((Utils.GetCookie("cyrifen_login_id") ?? "") == "" || Utils.GetCookie("cyrifen_login_id") != Utils.GetSession("cyrifen_login_id") as string)
            {
                return false;
            }
            return true;            
        }
    }
    /// <summary>
    /// 当前登录用户名
    /// </summary>
    public static string login_name
    {
        get
        {
            return Utils.GetCookie("cyrifen_login_name") ?? "";
        }
    }
    /// <summary>
    /// 显示状态
    /// </summary>
    /// <param name="statu"></param>
    /// <returns></returns>
    public static string ShowStatu(string statu)
    {
        string showstr = "";
        // Codes -1 to 4 map to labels: abnormal, waiting, processing, success, failure, partial
        // refund. Any other value, null included, falls to default and returns an empty string.
        switch (statu)
        {
            case "-1":
                showstr = "异常";
                break;
            case "0":
                showstr = "等待处理";
                break;
            case "1":
                showstr = "处理中";
                break;
            case "2":
                showstr = "处理成功";
                break;
            case "3":
                showstr = "处理失败";
                break;
            case "4":
                showstr = "部分退款";
                break;
            default:
                break;
        }
        return showstr;
    }
}
