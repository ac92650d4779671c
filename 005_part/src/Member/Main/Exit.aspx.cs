/*
 * Logs out on load by nulling the member cookies and session key, then redirecting home.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;

public partial class Member_Main_Exit : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Utils.SetCookie("cyrifen_user_code", null);
        Utils.SetCookie("cyrifen_user_name", null);
        Utils.SetCookie("cyrifen_user_id", null);
        Utils.SetSession("cyrifen_user_code", null);

        // Passing false lets the request finish instead of aborting the thread.
        Response.Redirect("../../Default.aspx", false);
    }
}
