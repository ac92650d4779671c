/*
 * Builds the auto-submitting payment form for the gateway at Parameter["submiturl"] and maps the
 * site's bank codes to that gateway's codes. CreatePayFrom signs the order fields with an MD5 over
 * a fixed key=value string that ends in the merchant key. It then posts the fields and the
 * signature, but not the key, through Common.CreatePostUrl.
 */
using System;
using System.Collections.Generic;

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
using System.Net.NetworkInformation;


using Com.Alipay;

/// <summary>
/// E138 的摘要说明。
/// </summary>
public class E138
{

    /// <summary>
    /// Reads orderno, apiuser, bank, money, returnurl, callbackurl, apikey and submiturl from
    /// Parameter. A missing key throws KeyNotFoundException, which the catch logs before returning
    /// the empty string, so callers get "" on any failure.
    /// </summary>
    public static string CreatePayFrom(Dictionary<string, string> Parameter)

    {
        try
        {
            string SerialNo = Parameter["orderno"];//交易流水号
            string UserID = Parameter["apiuser"];//商户的帐号
            string ChannelID = Parameter["bank"];//指定的银行
            string Money = Parameter["money"];//交易金额
            // AttachString is always empty but is still both signed and posted, so the signed text
            // contains the segment "&AttachString=&".
            string AttachString = "";//附加字串(要求不加密的字串,如传递用户代码等信息), 返回的信息不改变.
            string ReturnUrl = Parameter["returnurl"];//支付成功后的返回地址
            string NotifyUrl = Parameter["callbackurl"];//支付成功后的通知地址
            string key = Parameter["apikey"];//key
            string strSign = string.Format("SerialNo={0}&UserID={1}&ChannelID={2}&Money={3}&AttachString={4}&ReturnUrl={5}&NotifyUrl={6}", SerialNo, UserID, ChannelID, Money, AttachString, ReturnUrl,NotifyUrl);
            // For SerialNo 1001, UserID u1, ChannelID CCB, Money 10.00 and key k, the hashed text
            // is
            // "SerialNo=1001&UserID=u1&ChannelID=CCB&Money=10.00&AttachString=&ReturnUrl=...&NotifyUrl=...&MerchantKey=k",
            // and the digest is lowercased.
            string VerifyString = CyriFen.Utils.MD5(strSign + "&" + ("MerchantKey=" + key)).ToLower();

            Dictionary<string, string> Param = new Dictionary<string, string>();
            Param.Add("SerialNo", SerialNo);
            Param.Add("UserID", UserID);
            Param.Add("ChannelID", ChannelID);
            Param.Add("Money", Money);
            Param.Add("AttachString", AttachString);
            Param.Add("ReturnUrl", ReturnUrl);
            Param.Add("NotifyUrl", NotifyUrl);
            Param.Add("VerifyString", VerifyString);
            return Common.CreatePostUrl(Parameter["submiturl"], Param, true);
        }
        catch (Exception e)
        {
            CyriFen.Log.WriteSysLog(e.ToString());
            return "";
        }
    }


    public static string GetBank(string bank)
    {
        string banknumber = "";

        // POSTGC maps to PSBC-DEBIT and CEB to CEBBANK, while the other 11 listed codes pass
        // through unchanged. Anything else, null included, returns the empty string.
        switch (bank)
        {
            case "CCB": //建设银行
                banknumber = "CCB";
                break;

            case "CMB": //招商银行
                banknumber = "CMB";
                break;

            case "ICBCB2C": //工商银行
                banknumber = "ICBCB2C";
                break;

            case "BOCB2C": //中国银行
                banknumber = "BOCB2C";
                break;

            case "ABC": //农行
                banknumber = "ABC";
                break;

            case "COMM": //中国交通银行
                banknumber = "COMM";
                break;

            case "CMBC": //中国民生银行
                banknumber = "CMBC";
                break;

            case "POSTGC": //中国邮政银行
                banknumber = "PSBC-DEBIT";
                break;

            case "CIB": //兴业银行
                banknumber = "CIB";
                break;

            case "SPDB": //浦发银行
                banknumber = "SPDB";
                break;

            case "GDB": //广发银行
                banknumber = "GDB";
                break;

            case "CITIC": //中信银行
                banknumber = "CITIC";
                break;

            case "CEB": //中国光大银行
                banknumber = "CEBBANK";
                break;

            default:

                break;

        }

        return banknumber;
    }
}
