namespace AliPay
{
    public class KEN
    {
        public static string MD5(string str)
        {
            return CyriFen.Utils.MD5(str);
        }
    }
}
