// Stands in for the lashou top-up provider (Send.lashou, Search.lashou): GET /lashou/send and /lashou/query,
// Sign = MD5(KEY + fields + KEY) with the key given as "lashou". Send answers <ErrCode>: 000 401 405 403 404 005;
// query 601 done, 602 failed, 600 open, 603 unknown.
namespace StandIn
{
    public static class Lashou
    {
        public static void Register()
        {
            Program.Route("/lashou/send", r =>
            {
                string key = Program.Key("lashou"), code = "000";
                if (!TopUp.Has(r, "UserID", "Phone", "Money", "OrderNo", "IsLocalPay", "PayPwd", "Sign")) code = "401";
                else if (!Program.Signed(r["Sign"], key + r["UserID"] + r["Phone"] + r["Money"] + r["OrderNo"] + r["IsLocalPay"] + r["PayPwd"] + key)) code = "405";
                else switch (TopUp.Take("lashou", r["OrderNo"], r["Phone"], r["Money"]))
                {
                    case "money": code = "403"; break;
                    case "tel": code = "404"; break;
                    case "dup": code = "005"; break;
                }
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Result><ErrCode>" + code + "</ErrCode></Result>";
            });
            Program.Route("/lashou/query", r =>
            {
                string key = Program.Key("lashou");
                if (!Program.Signed(r["Sign"], key + r["UserID"] + r["OrderNo"] + key)) return "405";
                var o = Program.Find("lashou", r["OrderNo"]);
                return o == null ? "603" : o.State == "2" ? "601" : o.State == "3" ? "602" : "600";
            });
        }
    }
}
