// Stands in for the shan top-up provider (Send.shan, Search.shan): POST /shan/ in GB2312, Action CZ (top up) or CX (query),
// Sign = MD5("ShtVer=01&Action=..&...&Password=KEY") with the key given as "shan". Answers a GB2312 query string:
// Errorcode 0000, 0001 missing field, 0002 bad sign, 0003 no such face value, 0004 bad number, 0005 order taken,
// 0011 unknown order; CX adds Orderstatu_int 16 done, 26 failed, 11 open.
using System.Text;

namespace StandIn
{
    public static class Shan
    {
        static string Ans(string code, string msg, string more = "") { return "Errorcode=" + code + more + "&Errormsg=" + msg; }

        public static void Register()
        {
            Encoding gb = Encoding.GetEncoding("GB2312");
            Program.Route("/shan", r =>
            {
                string key = Program.Key("shan"), no = r.Form["Orderid"], acc = r.Form["AgentAccount"];
                if (r.Form["Action"] == "CX")
                {
                    if (!Program.Signed(r.Form["Sign"], "ShtVer=01&Action=CX&AgentAccount=" + acc + "&Orderid=" + no + "&Password=" + key, gb)) return Ans("0002", "签名错误");
                    var o = Program.Find("shan", no);
                    return o == null ? Ans("0011", "订单不存在") : Ans("0000", "查询成功", "&Orderstatu_int=" + (o.State == "2" ? "16" : o.State == "3" ? "26" : "11"));
                }
                if (r.Form["Action"] != "CZ" || !TopUp.Has(r, "AgentAccount", "Phone", "Payment", "Orderid", "Sign")) return Ans("0001", "参数不完整");
                string s = string.Format("ShtVer=01&Action=CZ&AgentAccount={0}&Phone={1}&Payment={2}&Orderid={3}&RetUrl={4}&Password={5}", acc, r.Form["Phone"], r.Form["Payment"], no, r.Form["RetUrl"], key);
                if (!Program.Signed(r.Form["Sign"], s, gb)) return Ans("0002", "签名错误");
                switch (TopUp.Take("shan", no, r.Form["Phone"], r.Form["Payment"]))
                {
                    case "money": return Ans("0003", "不支持此面额");
                    case "tel": return Ans("0004", "号码错误");
                    case "dup": return Ans("0005", "订单号重复");
                }
                return Ans("0000", "提交成功");
            }, gb);
        }
    }
}
