// Stands in for the ejiaofei top-up provider (Send.ejiaofei, Search.ejiaofei): POST /ejiaofei/send and /ejiaofei/query,
// userkey = MD5("userid..pwd..orderid..[face..account..amount..]" + KEY), upper case, key given as "ejiaofei".
// Answers <response><orderid/><Porderid/><error/>[<state/>]</response>: error 0, 1006 bad key, 1008 no such face value,
// 1011 bad number, 9999 order taken, 1007 unknown order; state 0 open, 1 done, 2 failed.
namespace StandIn
{
    public static class Ejiaofei
    {
        static string Resp(string no, string error, string state = null)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><response><orderid>" + no + "</orderid><Porderid>" + (error == "0" ? "EJ" + no : "") + "</Porderid><error>" + error + "</error>"
                + (state == null ? "" : "<state>" + state + "</state>") + "</response>";
        }

        public static void Register()
        {
            Program.Route("/ejiaofei/send", r =>
            {
                string no = r["orderid"];
                string s = string.Format("userid{0}pwd{1}orderid{2}face{3}account{4}amount{5}{6}", r["userid"], r["pwd"], no, r["face"], r["account"], r["amount"], Program.Key("ejiaofei"));
                if (!Program.Signed(r["userkey"], s)) return Resp(no, "1006");
                switch (TopUp.Take("ejiaofei", no, r["account"], r["face"]))
                {
                    case "money": return Resp(no, "1008");
                    case "tel": return Resp(no, "1011");
                    case "dup": return Resp(no, "9999");
                }
                return Resp(no, "0");
            });
            Program.Route("/ejiaofei/query", r =>
            {
                string no = r["orderid"];
                if (!Program.Signed(r["userkey"], "userid" + r["userid"] + "pwd" + r["pwd"] + "orderid" + no + Program.Key("ejiaofei"))) return Resp(no, "1006");
                var o = Program.Find("ejiaofei", no);
                return o == null ? Resp(no, "1007") : Resp(no, "0", o.State == "2" ? "1" : o.State == "3" ? "2" : "0");
            });
        }
    }
}
