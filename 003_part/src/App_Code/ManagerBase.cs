/*
 * Base page for the admin pages: on load it copies the login cookies into fields and sends anyone
 * who fails Code.IsLogin back to the start page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CyriFen;

/// <summary>
///ManagerBase 的摘要说明
/// </summary>
public class ManagerBase : System.Web.UI.Page
{
    #region 属性
    protected string login_id;
    protected string login_name;
    #endregion

    #region 事件
    protected override void OnLoad(EventArgs e)
    {
        this.login_id = CyriFen.Utils.GetCookie("cyrifen_login_id") ?? "";
        this.login_name = CyriFen.Utils.GetCookie("cyrifen_login_name");
        if (!Code.IsLogin)
        {
            // Passing true ends the response, so base.OnLoad and the page's own Load handler never
            // run.
            Response.Redirect("../Default.aspx", true);
            return;
        }
        base.OnLoad(e);
    }
    #endregion
}
