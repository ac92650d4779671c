/*
 * Builds the auto-submitting payment form for the gateway at Parameter["submiturl"] and maps the
 * site's bank codes to that gateway's codes. CreatePayFrom reads its inputs under the gateway's
 * own field names, signs a subset of them with an uppercase MD5 and posts them through
 * Common.CreatePostUrl.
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
/// Ecpss 的摘要说明。
/// </summary>
public class Ecpss
{


    /// <summary>
    /// Expects MerNo, BillNo, Amount, defaultBankNumber, ReturnURL, AdviceURL, apikey, orderTime
    /// and submiturl, spelled this way rather than with the lowercase names E138 reads. A missing
    /// one is caught and logged, and the method returns the empty string.
    /// </summary>
    public static string CreatePayFrom(Dictionary<string, string> Parameter)
    {
        try
        {
            string MerNo = Parameter["MerNo"];
            string BillNo = Parameter["BillNo"];
            string Amount = Parameter["Amount"];
            string defaultBankNumber = Parameter["defaultBankNumber"];
            string ReturnURL = Parameter["ReturnURL"];
            string AdviceURL = Parameter["AdviceURL"];
            string signkey = Parameter["apikey"];
            string orderTime = Parameter["orderTime"];


            // Only MerNo, BillNo, Amount and ReturnURL are signed, joined by & with the key last,
            // e.g. "M1&B1&10.00&...&k", and the digest is uppercased. defaultBankNumber, orderTime
            // and AdviceURL are posted unsigned.
            string strSign = string.Format("{0}&{1}&{2}&{3}&{4}", MerNo, BillNo, Amount, ReturnURL, signkey);
            string SignInfo = CyriFen.Utils.MD5(strSign).ToUpper();




            Dictionary<string, string> Param = new Dictionary<string, string>();
            Param.Add("MerNo", MerNo);
            Param.Add("BillNo", BillNo);
            Param.Add("defaultBankNumber", defaultBankNumber);
            Param.Add("Amount", Amount);
            Param.Add("orderTime", orderTime);
            Param.Add("ReturnURL", ReturnURL);
            Param.Add("AdviceURL", AdviceURL);
            Param.Add("SignInfo", SignInfo);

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

        // ICBCB2C, BOCB2C, COMM, POSTGC and CITIC are renamed to ICBC, BOCSH, BOCOM, PSBC and
        // CNCB. The other 8 listed codes pass through, and any other input returns the empty
        // string.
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
                banknumber = "BOCSH";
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

            case "POSTGC": //中国邮政银行
                banknumber = "PSBC";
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
                banknumber = "CNCB";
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
