using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CyriFen
{
    /// <summary>Signing and DES helpers. DES output is upper-case hex; input that cannot be decrypted gives "".</summary>
    public class AES
    {
        const string DefaultKey = "CyriFen";

        /// <summary>MD5 of the UTF-8 text, lower-case hex.</summary>
        public static string MD5(string s)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        static DESCryptoServiceProvider Des(string key)
        {
            byte[] k = Encoding.ASCII.GetBytes(MD5(key).Substring(0, 8));
            return new DESCryptoServiceProvider { Key = k, IV = k };
        }

        public static string DESEncrypt(string text)
        {
            return DESEncrypt(text, DefaultKey);
        }

        public static string DESEncrypt(string text, string key)
        {
            byte[] d = Encoding.UTF8.GetBytes(text);
            using (var des = Des(key))
                return string.Concat(des.CreateEncryptor().TransformFinalBlock(d, 0, d.Length).Select(b => b.ToString("X2")));
        }

        public static string DESDecrypt(string text)
        {
            return DESDecrypt(text, DefaultKey);
        }

        public static string DESDecrypt(string text, string key)
        {
            try
            {
                byte[] d = Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
                using (var des = Des(key))
                    return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(d, 0, d.Length));
            }
            catch { return ""; }
        }

        /// <summary>Triple DES (ECB) of base64 data with the key k1|k2|k3, each cut or padded to 8 bytes.</summary>
        public static string DES3Decrypt(string data, string k1, string k2, string k3)
        {
            try
            {
                byte[] key = new[] { k1, k2, k3 }.SelectMany(k => Encoding.UTF8.GetBytes(k).Concat(new byte[8]).Take(8)).ToArray();
                byte[] d = Convert.FromBase64String(data);
                using (var des = new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB })
                    return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(d, 0, d.Length));
            }
            catch { return ""; }
        }
    }
}
