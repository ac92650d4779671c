/*
 * Logs out by clearing both login cookies and the session id that Code.IsLogin compares, then
 * redirects to the start page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Main_Exit : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        CyriFen.Utils.SetCookie("cyrifen_login_id", null);
        CyriFen.Utils.SetCookie("cyrifen_login_name", null);
        CyriFen.Utils.SetSession("cyrifen_login_id", null);
        Response.Redirect("../Default.aspx", false);
    }
}
