/*
 * Holds the Alipay merchant settings as one shared instance. The constructor reads the row whose
 * bankapi_code is "alipay" from cyrifen_bankapi and copies the merchant ID, key, seller account
 * and the return, notify and submit URLs into fields. It then sets charset, sign type and
 * transport to literal values. Callers reach these values through Instance and its properties.
 * GetBank is a separate static lookup: it passes through the bank codes it lists and yields an
 * empty string for anything else.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using CyriFen;

namespace Com.Alipay
{
    /// <summary>
    /// Config 的摘要说明
    /// </summary>
    public class Config
    {
        /// <summary>
        /// The constructor is private, so the only instance is the one built for Instance. That
        /// happens during static initialization of the type, on its first use, so the database is
        /// queried just once and later edits to the table are not seen until the application domain
        /// restarts. Any exception thrown here reaches callers as a TypeInitializationException.
        /// </summary>
        private Config()
        {


            string sql = "select bankapi_user,bankapi_key,bankapi_submiturl,bankapi_returnurl,bankapi_callbackurl,bankapi_extdata from cyrifen_bankapi where bankapi_code=@bankapi_code";

            System.Data.DataRow dr = DBHelper.ExecuteReader(sql, true, DBHelper.CreateParameter("bankapi_code", "alipay"));


            // The seller account is taken from the bankapi_extdata column, not from a column of
            // its own.
            partner = dr["bankapi_user"].ToString(); // 商户ID
            key = dr["bankapi_key"].ToString();            // 商户KEY，效验时用
            seller_email = dr["bankapi_extdata"].ToString();  // 支付宝账号

            var host = Utils.Request.ServerVariables["HTTP_HOST"].ToLower();

            return_url = dr["bankapi_returnurl"].ToString();    // 返回URL
            notify_url = dr["bankapi_callbackurl"].ToString();  // 通知URL
            submit_url = dr["bankapi_submiturl"].ToString();     // Post提交URL

            input_charset = "utf-8";    // 字符编码格式 目前支持 gbk 或 utf-8
            sign_type = "MD5";          // 加密方式 不需修改
            transport = "http";         // 访问模式
        }

        // 商户ID
        private string partner = "";

        /// <summary>
        /// Partner, Key and Seller have public setters, so a write through Instance changes the
        /// value every later caller sees.
        /// </summary>
        public string Partner
        {
            get { return partner; }
            set { partner = value; }
        }

        // 商户私钥
        private string key = "";

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        // 卖家账号
        private string seller_email = "";

        public string Seller
        {
            get { return seller_email; }
            set { seller_email = value; }
        }

        // 返回URL
        private string return_url = "";

        public string ReturnUrl
        {
            get { return return_url; }
        }

        // 通知URL
        private string notify_url = "";

        public string NotifyUrl
        {
            get { return notify_url; }
        }

        // Post提交URL
        private string submit_url = "";

        public string SubmitUrl
        {
            get { return submit_url; }
        }

        // 字符编码格式
        private string input_charset = "";

        public string Charset
        {
            get { return input_charset; }
        }

        // 加密方式
        private string sign_type = "";

        public string SignType
        {
            get { return sign_type; }
        }

        // 访问模式
        private string transport = "";

        public string Transport
        {
            get { return transport; }
        }

        public static Config Instance = new Config();

        /// <summary>
        /// 将接口的银行代码转换为支付宝的银行代码
        /// </summary>
        public static string GetBank(string bank)
        {
            // Maps each of the 13 listed codes to itself, e.g. "CMB" returns "CMB". An unlisted
            // code, a case mismatch such as "cmb", or null falls through every case and returns
            // the empty string.
            string retBank = "";
            switch (bank)
            {
                case "CCB": //建设银行
                    retBank = "CCB";
                    break;
                case "CMB": //招商银行
                    retBank = "CMB";
                    break;

                case "ICBCB2C": //工商银行
                    retBank = "ICBCB2C";
                    break;

                case "BOCB2C": //中国银行
                    retBank = "BOCB2C";
                    break;

                case "ABC": //农行
                    retBank = "ABC";
                    break;

                case "COMM": //中国交通银行
                    retBank = "COMM";
                    break;

                case "CMBC": //中国民生银行
                    retBank = "CMBC";
                    break;

                case "POSTGC": //中国邮政银行
                    retBank = "POSTGC";
                    break;

                case "CIB": //兴业银行
                    retBank = "CIB";
                    break;

                case "SPDB": //浦发银行
                    retBank = "SPDB";
                    break;

                case "GDB": //广发银行
                    retBank = "GDB";
                    break;

                case "CITIC": //中信银行
                    retBank = "CITIC";
                    break;

                case "CEB": //中国光大银行
                    retBank = "CEB";
                    break;

            }

            return retBank;
        }
    }
}
