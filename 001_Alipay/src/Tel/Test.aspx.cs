/*
 * Defines a page whose load handler is empty, so its code-behind adds no behavior.
 */
using System;
using CyriFen;


public partial class Tel_Test : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
}
