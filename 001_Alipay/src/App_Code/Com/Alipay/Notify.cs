using System.Collections.Generic;
using CyriFen;

namespace Com.Alipay
{
    /// <summary>支付宝通知验证：签名正确，且网关确认 notify_id 是它发出的</summary>
    public class Notify
    {
        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            Config cfg = Config.Instance;
            if (sign != Core.BuildMysign(Core.FilterPara(inputPara), cfg.Key, cfg.SignType, cfg.Charset))
                return false;
            NetHelper hp = new NetHelper();
            hp.Url = cfg.SubmitUrl;
            hp.Method = NetHelper.RequestMethod.GET;
            hp.PostData = "service=notify_verify&partner=" + System.Web.HttpUtility.UrlEncode(cfg.Partner) + "&notify_id=" + System.Web.HttpUtility.UrlEncode(notify_id);
            return hp.SendRequest() == "true";
        }
    }
}
