/*
 * Produces the MD5 signature for a set of request parameters. FilterPara drops the sign fields and
 * empty values and lowercases the keys. CreateLinkString joins what remains as key=value pairs
 * separated by &. BuildMysign appends the merchant key to that string and hands it to Sign for
 * hashing. LogResult writes a text entry to a log.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using CyriFen;


namespace Com.Alipay {
    /// <summary>
    /// 类名：Core
    /// 功能：支付宝接口公用函数类
    /// 详细：该类是请求、通知返回两个文件所调用的公用函数核心处理文件
    /// </summary>
    public class Core {
        public Core() {
        }

        #region 除去数组中的空值和签名参数

        /// <summary>
        /// 除去数组中的空值和签名参数
        /// </summary>
        /// <param name="dicArrayPre">过滤前的参数组</param>
        /// <returns>过滤后的参数组</returns>
        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre) {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre) {
                // Keys are compared and stored lowercased, so "Sign" is dropped too. Two input
                // keys that differ only in case, such as "Total" and "total", map to the same key,
                // and Add throws ArgumentException.
                if (temp.Key.ToLower() != "sign" && temp.Key.ToLower() != "sign_type" && temp.Value != "" && temp.Value != null) {
                    dicArray.Add(temp.Key.ToLower(), temp.Value);
                }
            }

            return dicArray;
        }
        #endregion

        #region 把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串

        /// <summary>
        /// 把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串
        /// </summary>
        /// <param name="dicArray">需要拼接的数组</param>
        /// <returns>拼接完成以后的字符串</returns>
        public static string CreateLinkString(Dictionary<string, string> dicArray) {
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray) {
                prestr.Append(temp.Key + "=" + temp.Value + "&");
            }

            //去掉最後一個&字符
            int nLen = prestr.Length;
            // On an empty dictionary nLen is 0 and Remove(-1, 1) throws
            // ArgumentOutOfRangeException, so at least one pair is required.
            prestr.Remove(nLen - 1, 1);

            return prestr.ToString();
        }
        #endregion

        #region 生成签名结果
        /// <summary>
        /// 生成签名结果
        /// </summary>
        /// <param name="prestr">已排序要签名的字符串</param>
        /// <returns>签名结果字符串</returns>
        public static string BuildMysign(Dictionary<string, string> dicArray, string key, string sign_type, string _input_charset) {
            string prestr = CreateLinkString(dicArray); //把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串
            // The key is appended with no separator: for {a=1, b=2} and key "k" the hashed text is
            // "a=1&b=2k".
            prestr = prestr + key;
            //把拼接后的字符串再与安全校验码直接连接起来
            return Sign(prestr, sign_type, _input_charset);
        }

        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="sign_type">签名类型 DSA、RSA</param>
        /// <returns>签名结果</returns>
        public static string Sign(string prestr, string sign_type, string _input_charset) {
            StringBuilder sb = new StringBuilder(32);
            // Any sign_type other than MD5 (compared case-insensitively) leaves sb empty, so the
            // method returns the empty string.
            if (sign_type.ToUpper() == "MD5") {
                MD5 md5 = new MD5CryptoServiceProvider();
                // Encoding.GetEncoding throws ArgumentException for a charset name it does not
                // recognise; Config supplies "utf-8".
                byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(prestr));
                for (int i = 0; i < t.Length; i++) {
                    // Each of the 16 hash bytes becomes two lowercase hex digits, e.g. 0x0A gives
                    // "a", padded to "0a", so the result is 32 characters.
                    sb.Append(t[i].ToString("x").PadLeft(2, '0'));
                }
            }

            return sb.ToString();
        }
        #endregion

        #region 写日志，方便测试（看网站需求，也可以改成把记录存入数据库）
        /// <summary>
        /// 写日志，方便测试（看网站需求，也可以改成把记录存入数据库）
        /// </summary>
        /// <param name="sWord">要写入日志里的文本内容</param>
        public static void LogResult(string sWord) {
            // The entry goes to the Temp\alipayLog log through CyriFen.Log.
            Log.WriteSysLog("Temp\\alipayLog", sWord);
        }
        #endregion
    }
}
