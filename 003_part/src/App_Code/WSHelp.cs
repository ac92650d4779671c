/*
 * Gives browser script generic access to cookies, session values, paging and table CRUD through
 * DALHelp and PageHelp. It also offers helpers that produce IDs, keys and encrypted passwords. The
 * data methods check Code.IsLogin and return an empty or false result when it fails. CreateID,
 * CreateKey and DESEncrypt have neither a login check nor session access. Table, key and column
 * names (abiao, bzhu, ziduanStr) travel as plain strings and reach DALHelp unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;

using CyriFen;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WSHelp : System.Web.Services.WebService
{
    //WebService读Cookie
    [System.Web.Services.WebMethod(EnableSession = true)]
    public string GetCookie(string key)
    {
        // A missing cookie comes back as an empty string instead of null.
        return Utils.GetCookie(key) ?? "";
    }
    //WebService写Cookie
    [System.Web.Services.WebMethod(EnableSession = true)]
    public void SetCookie(string key, string value)
    {
        Utils.SetCookie(key, value);
    }

    //WebService读Session
    [System.Web.Services.WebMethod(EnableSession = true)]
    public string GetSession(string key)
    {
        // Appending "" turns a null session value into an empty string and any other object into
        // its ToString text.
        return Utils.GetSession(key) + "";
    }

    //WebService写Session
    [System.Web.Services.WebMethod(EnableSession = true)]
    public void SetSession(string key, string value)
    {
        // Anonymous callers cannot write session values. The login id and captcha keys can never
        // be set here, because Default.aspx depends on both entries.
        if (!Code.IsLogin || key == "cyrifen_login_id" || key == "checkcode")
            return;
        Utils.SetSession(key, value);
    }

    //分页
    [System.Web.Services.WebMethod(EnableSession = true)]
    public PageHelp GetPage(int pageIndex, int pageSize, string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr, List<String> sumList)
    {
        // An anonymous caller gets a fresh PageHelp and no query is run.
        if (!Code.IsLogin)
            return new PageHelp();

        PageHelp pager = new PageHelp();
        pager.PageIndex = pageIndex;
        pager.PageSize = pageSize;
        pager.PageSelectBy(where, paraInfo, abiao, ziduanStr, orderStr, sumList);
        return pager;
    }


    //生成无级序号
    [System.Web.Services.WebMethod]
    public string CreateID()
    {
        return Utils.CreateID;
    }

    //生成GUID
    [System.Web.Services.WebMethod]
    public string CreateKey()
    {
        // Guid.ToString gives 36 characters in 8-4-4-4-12 form. Dropping the four dashes leaves 32
        // hex characters.
        return Guid.NewGuid().ToString().Replace("-", "");
    }

    //生成加密密码
    [System.Web.Services.WebMethod]
    public string DESEncrypt(string pass)
    {
        // Uses the same key as the login page, so the output has the form that the login query
        // compares with login_pass.
        return AES.DESEncrypt(pass, "CHANGEME");
    }

    //生成订单编号
    [System.Web.Services.WebMethod(EnableSession = true)]
    public int CreateOrder(string abiao, string orderName)
    {
        if (!Code.IsLogin)
            return 0;
        return DALHelp.CreateOrder(abiao, orderName);
    }

    //删除类
    [System.Web.Services.WebMethod(EnableSession = true)]
    public bool Delete(string bzhu, object key, string abiao)
    {
        if (!Code.IsLogin)
            return false;
        return DALHelp.Delete(bzhu, key, abiao);
    }

    //增加类
    [WebMethod(EnableSession = true)]
    public bool Insert(Dictionary<string, object> info, string abiao)
    {
        if (!Code.IsLogin)
            return false;
        return DALHelp.Insert(info, abiao);
    }

    //修改类
    [WebMethod(EnableSession = true)]
    public bool Update(Dictionary<string, object> info, string abiao, string bzhu)
    {
        if (!Code.IsLogin)
            return false;
        return DALHelp.Update(info, abiao, bzhu);
    }

    //查询单个类
    [WebMethod(EnableSession = true)]
    public Dictionary<string, object> SelectKey(string bzhu, object key, string abiao, string ziduanStr)
    {
        if (!Code.IsLogin)
            return new Dictionary<string, object>();
        return DALHelp.SelectKey(bzhu, key, abiao, ziduanStr);
    }
    //查询全部类
    [WebMethod(EnableSession = true)]
    public List<Dictionary<string, object>> SelectAll(string abiao, string orderStr, string ziduanStr)
    {
        if (!Code.IsLogin)
            return new List<Dictionary<string, object>>();
        return DALHelp.SelectAll(abiao, orderStr, ziduanStr);
    }

    //条件查询类
    [WebMethod(EnableSession = true)]
    public List<Dictionary<string, object>> SelectBy(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr)
    {
        if (!Code.IsLogin)
            return new List<Dictionary<string, object>>();
        return DALHelp.SelectBy(where, paraInfo, abiao, ziduanStr, orderStr);
    }
}
