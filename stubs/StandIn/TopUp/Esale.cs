// Stands in for the esale top-up provider (Send.esale, Search.esale): POST /esale/send and /esale/query,
// RecordKey = first 16 of MD5(fields + KEY + EXTDATA), upper case; the test gives "esale" the key followed by extdata.
// Answers <root><result/>[<payResult/>]</root>: send success attrerr recordKeyerr areaerr phoneerr sameorder;
// query success with payResult 4 done, 5 failed, 2 open, or lost for an unknown order.
namespace StandIn
{
    public static class Esale
    {
        static string Rk(string s) { return Program.Md5(s + Program.Key("esale")).Substring(0, 16).ToUpper(); }

        public static void Register()
        {
            Program.Route("/esale/send", r =>
            {
                string res = "success";
                if (!TopUp.Has(r, "UserNumber", "InOrderNumber", "OutOrderNumber", "PhoneNumber", "PhoneMoney", "StartTime", "RecordKey")) res = "attrerr";
                else if (r["RecordKey"] != Rk(r["UserNumber"] + r["InOrderNumber"] + r["OutOrderNumber"] + r["PhoneNumber"] + r["Province"] + r["City"]
                    + r["PhoneClass"] + r["PhoneMoney"] + r["SellPrice"] + r["StartTime"] + r["TimeOut"])) res = "recordKeyerr";
                else switch (TopUp.Take("esale", r["OutOrderNumber"], r["PhoneNumber"], r["PhoneMoney"]))
                {
                    case "money": res = "areaerr"; break;
                    case "tel": res = "phoneerr"; break;
                    case "dup": res = "sameorder"; break;
                }
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><result>" + res + "</result></root>";
            });
            Program.Route("/esale/query", r =>
            {
                string res = "success", pay = "";
                var o = Program.Find("esale", r["OutOrderNumber"]);
                if (r["RecordKey"] != Rk(r["UserNumber"] + r["InOrderNumber"] + r["OutOrderNumber"] + r["QueryType"])) res = "recordKeyerr";
                else if (o == null) res = "lost";
                else pay = "<payResult>" + (o.State == "2" ? "4" : o.State == "3" ? "5" : "2") + "</payResult>";
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><result>" + res + "</result>" + pay + "</root>";
            });
        }
    }
}
