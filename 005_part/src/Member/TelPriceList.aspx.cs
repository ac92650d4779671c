/*
 * Code-behind for a UsersBase page whose Page_Load does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Member_TelPriceList : UsersBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
