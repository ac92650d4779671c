// Stands in for the vbestpay top-up provider (Send.vbestpay, Search.vbestpay): POST /vbestpay/send and /vbestpay/query,
// sign = md5("fields&key=KEY") with the key given as "vbestpay". Answers <root><code/><msg/>...</root>: send 028 taken,
// 001 002 003 004 refused; query 099 with <statu> 成功/失败/处理中 and <apino>, or 005 unknown order.
namespace StandIn
{
    public static class Vbestpay
    {
        static string Root(string code, string msg, string more = "") { return "<root><code>" + code + "</code><msg>" + msg + "</msg>" + more + "</root>"; }

        public static void Register()
        {
            Program.Route("/vbestpay/send", r =>
            {
                if (!TopUp.Has(r, "agentid", "orderid", "usercode", "type", "money", "sign")) return Root("001", "参数不完整");
                string s = string.Format("agentid={0}&orderid={1}&usercode={2}&type={3}&province={4}&city={5}&company={6}&money={7}",
                    r["agentid"], r["orderid"], r["usercode"], r["type"], r["province"], r["city"], r["company"], r["money"]);
                if (!Program.Signed(r["sign"], s + "&key=" + Program.Key("vbestpay"))) return Root("002", "签名错误");
                switch (TopUp.Take("vbestpay", r["orderid"], r["usercode"], r["money"]))
                {
                    case "money": return Root("003", "不支持此面额");
                    case "tel": return Root("004", "号码错误");
                    case "dup": return Root("005", "订单号重复");
                }
                return Root("028", "提交成功");
            });
            Program.Route("/vbestpay/query", r =>
            {
                if (!Program.Signed(r["sign"], "agentid=" + r["agentid"] + "&orderid=" + r["orderid"] + "&key=" + Program.Key("vbestpay"))) return Root("002", "签名错误");
                var o = Program.Find("vbestpay", r["orderid"]);
                if (o == null) return Root("006", "订单不存在");
                return Root("099", o.State == "2" ? "充值成功" : o.State == "3" ? "充值失败" : "处理中",
                    "<statu>" + (o.State == "2" ? "成功" : o.State == "3" ? "失败" : "处理中") + "</statu><apino>VB" + r["orderid"] + "</apino>");
            });
        }
    }
}
