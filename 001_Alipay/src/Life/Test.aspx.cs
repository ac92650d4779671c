/*
 * Page with an empty Page_Load, so it adds no behaviour of its own.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using CyriFen;

public partial class Life_Test : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
