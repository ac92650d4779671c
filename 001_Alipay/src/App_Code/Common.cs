/*
 * Renders HTML forms that carry payment parameters as hidden inputs to a gateway URL. The two
 * CreatePostUrl overloads build a POST form with id frm, from either a dictionary or a query
 * string, and add an auto-submit script only when asked. BuildFormHtml takes the method as an
 * argument and always adds the submit script. Every action, method, name and value passes through
 * HttpUtility.HtmlAttributeEncode before it is placed in a double-quoted attribute.
 */
using System.Collections.Generic;
using System.Text;

using System.ComponentModel.Design;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Resources;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Collections.Specialized;


using Com.Alipay;




public class Common
{

    /// <summary>
    /// 生成自动post表单提交.
    /// </summary>
    /// <param name="submiturl"></param>
    /// <param name="para"></param>
    /// <param name="IsAutoPost"></param>
    /// <returns></returns>
    public static string CreatePostUrl(string submiturl, Dictionary<string, string> para, bool IsAutoPost)
    {
        StringBuilder buffer = new StringBuilder();
        buffer.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlAttributeEncode(submiturl));
        foreach (KeyValuePair<string, string> i in para)
        {
            // Each input is followed by a newline, which the string overload does not emit.
            buffer.AppendFormat("<input type='hidden' name=\"{0}\" value=\"{1}\" />\n", HttpUtility.HtmlAttributeEncode(i.Key), HttpUtility.HtmlAttributeEncode(i.Value));
        }
        buffer.Append("</form>");
        // The script finds the form by id 'frm', so if two such forms end up on one page only the
        // first is submitted.
        if (IsAutoPost)
        {
            buffer.Append("<script type=\"text/javascript\">document.getElementById('frm').submit();</script>");
        }
        return buffer.ToString();
    }


    /// <summary>
    /// 自动跳转到支付接口
    /// 使用String 拼接URL
    /// 使用HttpUtility.ParseQueryString 解析拼接字符串
    /// </summary>
    /// <param name="GetWay">提交的第三方支付URL</param>
    /// <param name="paraData">拼接好GET或POST字符串</param>
    /// <param name="IsAutoPost"></param>
    /// <returns></returns>
    public static string CreatePostUrl(string GetWay, string paraData, bool IsAutoPost)
    {
        // Preallocates 1024 * 512 = 524,288 characters for the builder.
        StringBuilder buffer = new StringBuilder(1024 * 512);
        buffer.AppendFormat("<form action=\"{0}\" method='post' id='frm'>", HttpUtility.HtmlAttributeEncode(GetWay));

        // ParseQueryString URL-decodes names and values, so "b=x%20y" posts b as "x y". A name
        // given twice, as in "a=1&a=2", is read back by paraNameVal[key] as the comma-joined
        // "1,2".
        NameValueCollection paraNameVal = HttpUtility.ParseQueryString(paraData);
        foreach (string key in paraNameVal)
        {
            buffer.AppendFormat("<input type='hidden' name=\"{0}\" value=\"{1}\" />", HttpUtility.HtmlAttributeEncode(key), HttpUtility.HtmlAttributeEncode(paraNameVal[key]));
        }

        buffer.Append("</form>");
        if (IsAutoPost)
        {
            buffer.Append("<script type=\"text/javascript\">document.getElementById('frm').submit();</script>");
        }
        return buffer.ToString();
    }


    /// <summary>
    /// 生成自动跳转的HTML文本.
    /// </summary>
    /// <param name="dicPara">请求参数数组.</param>
    /// <param name="gateway">网关地址.</param>
    /// <param name="strMethod">请求方法.</param>
    /// <returns>自动跳转的HTML文本.</returns>
    public static string BuildFormHtml(Dictionary<string, string> dicPara, string gateway, string strMethod)
    {
        StringBuilder sbHtml = new StringBuilder();

        sbHtml.AppendFormat("<form id='myfrm' name='myfrm' action=\"{0}\" method=\"{1}\">", HttpUtility.HtmlAttributeEncode(gateway), HttpUtility.HtmlAttributeEncode(strMethod));

        foreach (KeyValuePair<string, string> temp in dicPara)
        {
            sbHtml.AppendFormat("<input type='hidden' name=\"{0}\" value=\"{1}\"/>", HttpUtility.HtmlAttributeEncode(temp.Key), HttpUtility.HtmlAttributeEncode(temp.Value));
        }

        //submit按钮控件请不要含有name属性
        sbHtml.Append("</form>");
        // Unlike CreatePostUrl, this submit is unconditional, and it locates the form through
        // document.forms by its name 'myfrm'.
        sbHtml.Append("<script>document.forms['myfrm'].submit();</script>");

        return sbHtml.ToString();
    }
}
