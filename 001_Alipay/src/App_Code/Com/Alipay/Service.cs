using System.Collections.Generic;

namespace Com.Alipay
{
    /// <summary>支付宝即时到账：签名并生成自动提交到网关的表单</summary>
    public class Service
    {
        public string Create_direct_pay_by_user(SortedDictionary<string, string> sParaTemp)
        {
            Config cfg = Config.Instance;
            sParaTemp.Add("service", "create_direct_pay_by_user");
            sParaTemp.Add("partner", cfg.Partner);
            sParaTemp.Add("seller_email", cfg.Seller);
            sParaTemp.Add("return_url", cfg.ReturnUrl);
            sParaTemp.Add("notify_url", cfg.NotifyUrl);
            sParaTemp.Add("_input_charset", cfg.Charset);
            Dictionary<string, string> para = Core.FilterPara(sParaTemp);
            para.Add("sign", Core.BuildMysign(para, cfg.Key, cfg.SignType, cfg.Charset));
            para.Add("sign_type", cfg.SignType);
            return Common.BuildFormHtml(para, cfg.SubmitUrl, "post");
        }
    }
}
