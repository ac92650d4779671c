/*
 * Builds the auto-submitting payment form for the gateway at Parameter["submiturl"], maps bank
 * codes, and fetches a server time value over HTTP. CreatePayFrom first calls GetGopayServerTime,
 * which goes through Get_Http. It then builds a bracketed signing string from selected fields plus
 * the merchant key, hashes it with CyriFen.Utils.MD5 and posts 26 fields through
 * Common.CreatePostUrl. Get_Http reports failure as a string starting with "错误：" rather than
 * throwing, and CreatePayFrom checks for that prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Net;
using System.ComponentModel.Design;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Resources;
using System.Threading;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;


using Com.Alipay;

/// <summary>
/// GoPay 的摘要说明。
/// </summary>
public class GoPay
{




    /// <summary>
    /// There is no try/catch here, unlike E138 and Ecpss. A missing apiuser, orderno, money,
    /// returnurl, callbackurl, cardno, bank, apikey or submiturl key throws KeyNotFoundException to
    /// the caller.
    /// </summary>
    public static string CreatePayFrom(Dictionary<string, string> Parameter)
    {
        string version = "2.1";                     // * 版本
        string charset = "2";                       // * 字符集编码
        string language = "1";                      // * 语言代码
        string signType = "1";                      // * 签名类型
        string tranCode = "8888";                   // * 交易代码
        string merchantID = Parameter["apiuser"];                   // * 商户号
        string merOrderNum = Parameter["orderno"];                  // * 商户订单号
        string tranAmt = Parameter["money"];
        string feeAmt = "0";                        // * 手续费金额
        string currencyType = "156";                // * 币种
        string frontMerUrl = Parameter["returnurl"];  // * 前台通知URL
        string backgroundMerUrl = Parameter["callbackurl"]; // * 后台通知URL
        DateTime datetime = DateTime.Now;			// * 交易日期时间
        // Uses the server's local clock, formatted as 14 digits from year down to second; the same
        // string is both signed and posted.
        string tranDateTime = datetime.ToString("yyyyMMddHHmmss");
        string virCardNoIn = Parameter["cardno"];     // * 银行卡号
        // tranIP is whatever CyriFen.Utils.GetServerIP returns, and it is both signed and posted.
        string tranIP = CyriFen.Utils.GetServerIP();					// * 客户端IP
        string isRepeatSubmit = "1";                // * 是否重复提交
        string goodsName = "在线支付";                     // * 商品名称
        string goodsDetail = "在线支付";                   // * 商品详情
        string buyerName = "";						// * 买家姓名
        string buyerContact = "";                   // * 买家联系方式
        string merRemark1 = "";                     // * 备注字段1
        string merRemark2 = "";                     // * 备注字段2
        string bankCode = Parameter["bank"];                    // * 银行代码
        string userType = "1";                      // * 用户类型
        string key = Parameter["apikey"];			// * 商户秘钥
        // This blocking HTTP call runs on every form build and can hold the request up to the
        // 10-second timeout in Get_Http.
        string gopayServerTime = GetGopayServerTime();  // * 服务器时间
        // On failure the error text is dropped, so both the signed and the posted gopayServerTime
        // are empty rather than carrying the message.
        if (gopayServerTime.StartsWith("错误：")) gopayServerTime = "";
        string signValue;                           // 签名值(直接连接在URL中回传)
        // Each field is written as name=[value] with no separator between pairs. orderId,
        // gopayOutOrderId and respCode are always empty, and the key goes last as VerficationCode,
        // so the text ends "respCode=[]gopayServerTime=[t]VerficationCode=[k]".
        string signMessage = "version=[" + version +
                            "]tranCode=[" + tranCode +
                            "]merchantID=[" + merchantID +
                            "]merOrderNum=[" + merOrderNum +
                            "]tranAmt=[" + tranAmt +
                            "]feeAmt=[" + feeAmt +
                            "]tranDateTime=[" + tranDateTime +
                            "]frontMerUrl=[" + frontMerUrl +
                            "]backgroundMerUrl=[" + backgroundMerUrl +
                            "]orderId=[" + "" + "]" +
                            "gopayOutOrderId=[" + "" + "]" +
                            "tranIP=[" + tranIP +
                            "]respCode=[" + "" +
                            "]gopayServerTime=[" + gopayServerTime +
                            "]VerficationCode=[" + key + "]";
        // The hex case is whatever CyriFen.Utils.MD5 returns, because no ToUpper or ToLower is
        // applied here.
        signValue = CyriFen.Utils.MD5(signMessage);

        // Posted but not signed: charset, language, signType, currencyType, virCardNoIn,
        // isRepeatSubmit, goodsName, goodsDetail, buyerName, buyerContact, merRemark1, merRemark2,
        // bankCode and userType. The key itself is never posted.
        Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
        sParaTemp.Add("version", version);
        sParaTemp.Add("charset", charset);
        sParaTemp.Add("language", language);
        sParaTemp.Add("signType", signType);
        sParaTemp.Add("tranCode", tranCode);
        sParaTemp.Add("merchantID", merchantID);
        sParaTemp.Add("merOrderNum", merOrderNum);
        sParaTemp.Add("tranAmt", tranAmt);
        sParaTemp.Add("feeAmt", feeAmt);
        sParaTemp.Add("currencyType", currencyType);
        sParaTemp.Add("frontMerUrl", frontMerUrl);
        sParaTemp.Add("backgroundMerUrl", backgroundMerUrl);
        sParaTemp.Add("tranDateTime", tranDateTime);
        sParaTemp.Add("virCardNoIn", virCardNoIn);
        sParaTemp.Add("tranIP", tranIP);
        sParaTemp.Add("isRepeatSubmit", isRepeatSubmit);
        sParaTemp.Add("goodsName", goodsName);
        sParaTemp.Add("goodsDetail", goodsDetail);
        sParaTemp.Add("buyerName", buyerName);
        sParaTemp.Add("buyerContact", buyerContact);
        sParaTemp.Add("merRemark1", merRemark1);
        sParaTemp.Add("merRemark2", merRemark2);
        sParaTemp.Add("bankCode", bankCode);
        sParaTemp.Add("userType", userType);
        sParaTemp.Add("gopayServerTime", gopayServerTime);
        sParaTemp.Add("signValue", signValue);
        return Common.CreatePostUrl(Parameter["submiturl"], sParaTemp, true);
    }


    /// <summary>
    /// 取得国付通的服务器时间
    /// </summary>
    public static string GetGopayServerTime()
    {
        // The timeout is in milliseconds, so 10 * 1000 waits up to 10 seconds; the result is
        // whatever Get_Http returns, error text included.
        return Get_Http("https://www.gopay.com.cn/PGServer/time", 10 * 1000);
    }


    /// <summary>
    /// Returns the response body, or "错误：" followed by the exception message when creating the
    /// request, connecting or reading fails. A non-success HTTP status also takes that path,
    /// because GetResponse raises it as a WebException.
    /// </summary>
    public static string Get_Http(string strUrl, int timeout)
    {
        string strResult;
        try
        {
            HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(strUrl);
            myReq.Timeout = timeout;
            using (HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse())
            using (Stream myStream = HttpWResp.GetResponseStream())
            using (StreamReader sr = new StreamReader(myStream, Encoding.Default))
            {
                StringBuilder strBuilder = new StringBuilder();
                // ReadLine strips line terminators, so a body "a\nb" comes back as "ab".
                // Encoding.Default decodes with the platform's default encoding.
                while (-1 != sr.Peek())
                {
                    strBuilder.Append(sr.ReadLine());
                }

                strResult = strBuilder.ToString();
            }
        }
        catch (Exception exp)
        {

            strResult = "错误：" + exp.Message;
        }

        return strResult;
    }


    public static string GetBank(string bank)
    {
        string banknumber = "";

        // Follows the same pass-through shape as the other GetBank methods but has 12 cases.
        // POSTGC has no case and returns the empty string, as does any unlisted code; ICBCB2C,
        // BOCB2C and COMM become ICBC, BOC and BOCOM.
        switch (bank)
        {
            case "CCB": //建设银行
                banknumber = "CCB";
                break;

            case "CMB": //招商银行
                banknumber = "CMB";
                break;

            case "ICBCB2C": //工商银行
                banknumber = "ICBC";
                break;

            case "BOCB2C": //中国银行
                banknumber = "BOC";
                break;

            case "ABC": //农行
                banknumber = "ABC";
                break;

            case "COMM": //中国交通银行
                banknumber = "BOCOM";
                break;

            case "CMBC": //中国民生银行
                banknumber = "CMBC";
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
                banknumber = "CEB";
                break;
            default:
                break;

        }

        return banknumber;
    }
}
