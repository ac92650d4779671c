// Stands in for the vmapay top-up provider (Send.vmapay, Search.vmapay): POST /vmapay/send and /vmapay/query,
// sign = md5("fields&key=KEY") with the key given as "vmapay". Send codes 001 004 005 011 012 008; query 1 open, 2 done, 3 failed.
namespace StandIn
{
    public static class Vmapay
    {
        public static void Register()
        {
            Program.Route("/vmapay/send", r =>
            {
                if (!TopUp.Has(r, "user", "serialno", "money", "telno", "sign")) return "001";
                string s = string.Format("user={0}&serialno={1}&money={2}&telno={3}&callbackurl={4}", r["user"], r["serialno"], r["money"], r["telno"], r["callbackurl"]);
                if (!Program.Signed(r["sign"], s + "&key=" + Program.Key("vmapay"))) return "004";
                switch (TopUp.Take("vmapay", r["serialno"], r["telno"], r["money"]))
                {
                    case "money": return "005";
                    case "tel": return "012";
                    case "dup": return "011";
                }
                return "008";
            });
            Program.Route("/vmapay/query", r =>
            {
                if (!Program.Signed(r["sign"], "user=" + r["user"] + "&serialno=" + r["serialno"] + "&key=" + Program.Key("vmapay"))) return "004";
                var o = Program.Find("vmapay", r["serialno"]);
                return o == null ? "007" : o.State == "0" ? "1" : o.State;
            });
        }
    }
}
