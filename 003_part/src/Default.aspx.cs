/*
 * Handles the login form post and does nothing on GET. It checks the captcha issued by
 * CreateImage, looks up the account using the encrypted password and rejects unapproved accounts.
 * It then records the login time and IP, sets the login cookies and session, and redirects to the
 * main page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using CyriFen;

public partial class _Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        if (Request.HttpMethod == "POST")
        {
            string code = Request.Form["login_code"];
            string pass = Request.Form["login_pass"];
            string yzm = Request.Form["checkcode"];
            string check = Utils.GetCookie("checkcode"), issued = Utils.GetSession("checkcode") as string;
            // The session captcha is cleared before the check, so each issued code can be tried
            // only once.
            Utils.SetSession("checkcode", null);

            // The cookie must exist and equal the session copy, and the typed code must match its
            // decryption ignoring case. On failure Response.End stops the request before the login
            // query runs.
            if (check == null || check != issued || (yzm ?? "").ToLower() != AES.DESDecrypt(check).Trim().ToLower())
            {
                Response.Write("<script language='javascript'>alert('验证码输入错误！');window.history.go(-1)</script>");
                Response.End();
            }

            // Uses the same key as WSHelp.DESEncrypt, so the query compares directly against the
            // stored encrypted password.
            pass = AES.DESEncrypt(pass, "CHANGEME");
            var dic = new Dictionary<string, object>();
            string strsql = "select * from cyrifen_login where login_code=@login_code and login_pass=@login_pass";
            var para = new Dictionary<string, object>();
            para.Add("login_code", code);
            para.Add("login_pass", pass);
            dic = DALHelp.SelectOne(strsql, DBHelper.CreateParameters(para));



            // An empty dictionary means no row matched, and it is reported as a wrong name or
            // password.
            if (dic.Count > 0)
            {
                if (!Convert.ToBoolean(dic["login_isok"]))
                {
                    Response.Write("<script language='javascript'>alert('帐号没有审核！');window.history.go(-1)</script>");
                    Response.End(); 
                }
                strsql = "update cyrifen_login set login_logindate=getdate(),login_loginip=@login_loginip where login_code=@login_code";
                DBHelper.ExecuteNonQuery(strsql, DBHelper.CreateParameter("login_code", code), DBHelper.CreateParameter("login_loginip", Utils.GetClientIP()));

                
                
                // The session login id is the key that WSHelp.SetSession refuses to overwrite.
                Utils.SetCookie("cyrifen_login_id", dic["id"].ToString(), 600);
                Utils.SetCookie("cyrifen_login_name", dic["login_name"].ToString(), 600);
                Utils.SetSession("cyrifen_login_id", dic["id"].ToString());


                Response.Redirect("Main/Main.aspx");
                Response.End();
            }
            else
            {
                Response.Write("<script language='javascript'>alert('登陆名或密码错误！');window.history.go(-1)</script>");
                Response.End();
            }
        }
    }
}
