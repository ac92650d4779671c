/*
 * Declares a ManagerBase page whose Page_Load is empty, so this class adds no server-side logic of
 * its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Product_TelPriceForm : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
}
