/*
 * Exposes script-callable web methods for browser code to read and write cookies and session
 * values, generate identifiers, encrypt a string, and run generic table reads, writes and paged
 * queries. Most data methods first check Code.IsLogin and, when it is false, return an empty or
 * default value instead of calling DALHelp. Paging builds a PageHelp, sets its index and size,
 * then lets PageSelectBy fill it. EnableSession on those methods makes the current session
 * available to the Utils and Code calls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using CyriFen;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WSHelp : System.Web.Services.WebService
{       
    /// <summary>
    /// 获得cookie
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string GetCookie(string key)
    {
        // A missing cookie comes back as an empty string, so script callers never receive null.
        return Utils.GetCookie(key) ?? "";
    }

    /// <summary>
    /// 赋cookie
    /// </summary>
    [WebMethod(EnableSession = true)]
    public void SetCookie(string key, string value)
    {
        Utils.SetCookie(key, value);
    }

    /// <summary>
    /// 获取session
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string GetSession(string key)
    {
        // Concatenating with "" turns a null session value into an empty string and any other
        // stored object into its ToString text.
        return Utils.GetSession(key) + "";
    }

    /// <summary>
    /// 设置session
    /// </summary>
    [WebMethod(EnableSession = true)]
    public void SetSession(string key, string value)
    {
        // The write is dropped without any signal when no one is logged in, and the two named keys
        // can never be set through this method.
        if (!Code.IsLogin || key == "cyrifen_user_code" || key == "checkcode")
        {
            return;
        }
        Utils.SetSession(key, value);
    }
   

    #region 通用查询带分页
    /// <summary>
    /// 获得分页
    /// </summary>
    /// <param name="pageIndex">第几页 从1开始</param>
    /// <param name="pageSize">每页的数量</param>
    /// <param name="where">查询条件</param>
    /// <param name="paraInfo">查询参数</param>
    /// <param name="abiao">表名</param>
    /// <param name="ziduanStr">字段</param>
    /// <param name="orderStr">排序</param>
    [WebMethod(EnableSession = true)]
    public PageHelp GetPage(int pageIndex, int pageSize, string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr, List<string> sumList)
    {
        if (!Code.IsLogin)
        {
            // A PageHelp with default values is returned and no query runs.
            return new PageHelp() { };
        }
        PageHelp pageObj = new PageHelp();
        pageObj.PageIndex = pageIndex;
        pageObj.PageSize = pageSize;
        // PageIndex and PageSize are set first because PageSelectBy runs on this same object; the
        // parameter doc says pageIndex counts from 1.
        pageObj.PageSelectBy(where, paraInfo, abiao, ziduanStr, orderStr,sumList);
        return pageObj;
    }
    #endregion
    /// <summary>
    /// 生成 id
    /// </summary>
    [WebMethod]
    public string CreateID()
    {
        return Utils.CreateID;
    }

    /// <summary>
    /// 简易key 
    /// </summary>
    [WebMethod]
    public string CreateKey()
    {
        // Removing the dashes leaves the 32 hex digits, so "3f2504e0-4f89-11d3-9a0c-0305e82c3301"
        // becomes "3f2504e04f8911d39a0c0305e82c3301".
        return Guid.NewGuid().ToString().Replace("-", "");
    }


    /// <summary>
    /// 加密字符串
    /// </summary>
    [WebMethod]
    public string DESEncrypt(string pass)
    {

        return AES.DESEncrypt(pass, "CHANGEME");

    }


    /// <param name="abiao">表名</param>
    /// <param name="orderName">排序字段</param>
    [WebMethod(EnableSession = true)]
    public int CreateOrder(string abiao, string orderName)
    {
        if (!Code.IsLogin)
        {
            // When not logged in, 0 is returned, which callers cannot tell apart from a 0 returned
            // by DALHelp.CreateOrder.
            return 0;
        }
        return DALHelp.CreateOrder(abiao, orderName);
    }

    #region 通用操作
    /// <summary>
    /// 删除数据
    /// </summary>
    [WebMethod(EnableSession = true)]
    public bool Delete(string bzhu, object key, string abiao)
    {
        // Here and in Insert and Update, false means either no login or a false result from
        // DALHelp; the two cases look the same to the caller.
        if (!Code.IsLogin)
        {
            return false;
        }
        return DALHelp.Delete(bzhu, key, abiao);
    }
    /// <summary>
    /// 添加数据
    /// </summary>
    [WebMethod(EnableSession = true)]
    public bool Insert(Dictionary<string, object> info, string abiao)
    {
        if (!Code.IsLogin)
        {
            return false;
        }

        return DALHelp.Insert(info, abiao);
    }

    /// <summary>
    /// 修改
    /// </summary>
    [WebMethod(EnableSession = true)]
    public bool Update(Dictionary<string, object> info, string abiao, string bzhu)
    {
        if (!Code.IsLogin)
        {
            return false;
        }
        return DALHelp.Update(info, abiao, bzhu);
    }
    [WebMethod(EnableSession = true)]
    public Dictionary<string, object> SelectKey(string bzhu, object key, string abiao, string ziduanStr)
    {
        if (!Code.IsLogin)
        {
            // An empty dictionary looks to the caller the same as a lookup that found no row.
            return new Dictionary<string, object>();
        }
        return DALHelp.SelectKey(bzhu, key, abiao, ziduanStr);
    }


    [WebMethod(EnableSession = true)]
    public List<Dictionary<string, object>> SelectAll(string abiao, string orderStr, string ziduanStr)
    {
        if (!Code.IsLogin)
        {
            // An empty list stands for no login, so the caller cannot tell it apart from a table
            // with no rows.
            return new List<Dictionary<string, object>>();
        }
        return DALHelp.SelectAll(abiao, orderStr, ziduanStr);
    }


    [WebMethod(EnableSession = true)]
    public List<Dictionary<string, object>> SelectBy(string where, Dictionary<string, object> paraInfo, string abiao, string ziduanStr, string orderStr)
    {
        if (!Code.IsLogin)
        {
            // An empty list is returned without running the query when no one is logged in.
            return new List<Dictionary<string, object>>();
        }
        return DALHelp.SelectBy(where, paraInfo, abiao, ziduanStr, orderStr);
    }
    
    #endregion
}
