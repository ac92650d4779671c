/*
 * Code-behind class for a page; its Page_Load handler is empty and it declares nothing else.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using CyriFen;


public partial class Tel_SearchMoneyLock : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
