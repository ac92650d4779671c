/*
 * Page inheriting the ManagerBase login redirect, with an empty load handler.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyriFen;

public partial class Money_TelApiAdd : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
}
