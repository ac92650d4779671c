/*
 * Base class for member pages. On load it reads the user cookies and redirects to the default page
 * when Code.IsLogin fails; otherwise it loads two money-add settings from the config row into
 * protected fields.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;

public class UsersBase : System.Web.UI.Page
{
    protected string user_code;
    protected string user_name;
    protected string user_id;
    protected string config_kefu;
    protected string config_moneyadd;
    protected string config_moneyaddtaobao;
    protected override void OnLoad(EventArgs e)
    {
        user_code = Utils.GetCookie("cyrifen_user_code") ?? "";
        user_name = Utils.GetCookie("cyrifen_user_name");
        user_id = Utils.GetCookie("cyrifen_user_id");
        if (!Code.IsLogin)
        {
            // Passing true ends the response, so the config query and the derived page's load code
            // do not run for users who are not logged in.
            Response.Redirect("../../Default.aspx", true);
            return;
        }

        DataRow row = DBHelper.ExecuteReader("select config_moneyadd,config_moneyaddtaobao from cyrifen_config", true);
        config_moneyadd = row["config_moneyadd"].ToString();
        config_moneyaddtaobao = row["config_moneyaddtaobao"].ToString();
        // Called last, so a derived page's Page_Load already sees the fields set.
        base.OnLoad(e);
    }
}
