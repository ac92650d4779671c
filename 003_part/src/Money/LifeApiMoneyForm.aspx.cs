/*
 * Login-guarded page through ManagerBase; its Page_Load does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Money_LifeApiMoneyForm : ManagerBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
}
