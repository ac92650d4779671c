// Stands in for the jiujiu (99dou) top-up provider (_99douInterface: Huafei, Query): POST /jiujiu/?_charset=UTF-8 with
// method, partner and _sign = MD5 of the sorted non-empty fields not starting with "_" ("a=1&b=2" + KEY, upper case),
// key given as "jiujiu". Answers <response><code/><msg/>[<status/>]</response>: Huafei 0000 0001 0004 0005 0007;
// Query 0000 with status success/fail/processing, or 0012 unknown order.
using System.Linq;

namespace StandIn
{
    public static class Jiujiu
    {
        static string Resp(string code, string msg, string status = null)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><code>" + code + "</code><msg>" + msg + "</msg>" + (status == null ? "" : "<status>" + status + "</status>") + "</response>";
        }

        public static void Register()
        {
            Program.Route("/jiujiu", r =>
            {
                string s = string.Join("&", r.Form.AllKeys.Where(k => k != null && !k.StartsWith("_") && r.Form[k] != "").OrderBy(k => k, System.StringComparer.Ordinal).Select(k => k + "=" + r.Form[k]));
                if (!Program.Signed(r.Form["_sign"], s + Program.Key("jiujiu"))) return Resp("0005", "签名验证失败");
                string no = r.Form["out_trade_id"];
                if (r.Form["method"] == "Query")
                {
                    var o = Program.Find("jiujiu", no);
                    return o == null ? Resp("0012", "交易订单不存在") : Resp("0000", "", o.State == "2" ? "success" : o.State == "3" ? "fail" : "processing");
                }
                if (r.Form["method"] != "Huafei") return Resp("0009", "没有权限访问该服务");
                if (!TopUp.Has(r, "account", "value", "out_trade_id")) return Resp("0001", "参数错误");
                switch (TopUp.Take("jiujiu", no, r.Form["account"], r.Form["value"]))
                {
                    case "money": return Resp("0007", "没有该产品");
                    case "tel": return Resp("0001", "参数错误");
                    case "dup": return Resp("0004", "交易序号重复");
                }
                return Resp("0000", "提交成功");
            });
        }
    }
}
