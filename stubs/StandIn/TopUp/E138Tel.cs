// Stands in for the e138 top-up provider (Send.e138, Search.e138): POST /e138tel/send and /e138tel/query,
// verifyString = md5("fields&merchantKey=KEY") with the key given as "e138". Send codes 003 004 005 011 012 008;
// query 008 done, 007 failed, 009 open, 088 unknown.
namespace StandIn
{
    public static class E138Tel
    {
        public static void Register()
        {
            Program.Route("/e138tel/send", r =>
            {
                if (!TopUp.Has(r, "agentid", "orderid", "money", "telephonetype", "mobilenum", "verifyString")) return "003";
                string s = string.Format("agentid={0}&orderid={1}&money={2}&telephonetype={3}&mobilenum={4}", r["agentid"], r["orderid"], r["money"], r["telephonetype"], r["mobilenum"]);
                if (!Program.Signed(r["verifyString"], s + "&merchantKey=" + Program.Key("e138"))) return "004";
                switch (TopUp.Take("e138", r["orderid"], r["mobilenum"], r["money"]))
                {
                    case "money": return "005";
                    case "tel": return "012";
                    case "dup": return "011";
                }
                return "008";
            });
            Program.Route("/e138tel/query", r =>
            {
                if (!Program.Signed(r["verifyString"], "agentid=" + r["agentid"] + "&orderid=" + r["orderid"] + "&merchantKey=" + Program.Key("e138"))) return "004";
                var o = Program.Find("e138", r["orderid"]);
                return o == null ? "088" : o.State == "2" ? "008" : o.State == "3" ? "007" : "009";
            });
        }
    }
}
