/*
 * Member page whose login check and config loading come entirely from UsersBase; its own load
 * handler is empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CyriFen;

public partial class Member_Money_TiXianList : UsersBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
