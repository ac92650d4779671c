// Stands in for the e138 bill-query API (lifeapi_extdata) asked by Search/LifeQian.aspx (amount owed) and
// Search/LifeCity.aspx (city codes): POST /e138bill, VerifyString = md5("fields&MerchantKey=KEY") with the key given
// as "e138bill". Tests give bills (POST /e138bill/_bill ChannelID,ProvinceID,CityID,UserNum,name,money) and cities
// (POST /e138bill/_city ChannelID,ProvinceID,code,name). Answers "008|name|money", "008|codes|names", 001 004 005.
using System.Collections.Generic;

namespace StandIn
{
    public static class BillQuery
    {
        static readonly Dictionary<string, string> Bills = new Dictionary<string, string>();
        static readonly Dictionary<string, List<string[]>> Cities = new Dictionary<string, List<string[]>>();

        public static void Register()
        {
            Program.Route("/e138bill/_bill", r => { lock (Bills) Bills[BillKey(r)] = r["name"] + "|" + r["money"]; return "ok"; });
            Program.Route("/e138bill/_city", r =>
            {
                lock (Cities)
                {
                    string k = r["ChannelID"] + "/" + r["ProvinceID"];
                    if (!Cities.ContainsKey(k)) Cities[k] = new List<string[]>();
                    Cities[k].Add(new[] { r["code"], r["name"] });
                }
                return "ok";
            });
            Program.Route("/e138bill", r =>
            {
                bool bill = r["UserNum"] != null;
                string s = bill
                    ? string.Format("AgentId={0}&ChannelID={1}&ProvinceID={2}&CityID={3}&UserNum={4}", r["AgentId"], r["ChannelID"], r["ProvinceID"], r["CityID"], r["UserNum"])
                    : string.Format("AgentId={0}&ProvinceID={1}&ChannelID={2}", r["AgentId"], r["ProvinceID"], r["ChannelID"]);
                if (string.IsNullOrEmpty(r["AgentId"]) || string.IsNullOrEmpty(r["ChannelID"]) || string.IsNullOrEmpty(r["ProvinceID"]) || bill && (string.IsNullOrEmpty(r["CityID"]) || r["UserNum"] == "")) return "001";
                string key = Program.Key("e138bill");
                if (key == null || !Program.Signed(r["VerifyString"], s + "&MerchantKey=" + key)) return "004";
                if (bill) lock (Bills) return Bills.ContainsKey(BillKey(r)) ? "008|" + Bills[BillKey(r)] : "005";
                lock (Cities)
                {
                    List<string[]> c;
                    if (!Cities.TryGetValue(r["ChannelID"] + "/" + r["ProvinceID"], out c)) return "005";
                    return "008|" + string.Join(",", c.ConvertAll(x => x[0])) + "|" + string.Join(",", c.ConvertAll(x => x[1]));
                }
            });
        }

        static string BillKey(Req r) { return r["ChannelID"] + "/" + r["ProvinceID"] + "/" + r["CityID"] + "/" + r["UserNum"]; }
    }
}
