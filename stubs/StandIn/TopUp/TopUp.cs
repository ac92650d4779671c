// Rules shared by the top-up providers' stand-ins (TopUp/*.cs): the face values and numbers they take, one order per number.
using System.Linq;

namespace StandIn
{
    public static class TopUp
    {
        static readonly string[] Faces = { "10", "20", "30", "50", "100", "200", "300", "500" };

        /// <summary>Keeps the order and gives null, or gives why it is refused: "money" (no such face value), "tel" (not a mobile number), "dup" (order number taken).</summary>
        public static string Take(string name, string no, string tel, string money)
        {
            if (!Faces.Contains(money)) return "money";
            if (tel == null || tel.Length != 11 || tel[0] != '1' || !tel.All(char.IsDigit)) return "tel";
            return Program.Add(name, no, new Order { Tel = tel, Money = money }) ? null : "dup";
        }

        /// <summary>Whether all the fields were sent.</summary>
        public static bool Has(Req r, params string[] names) { return names.All(n => !string.IsNullOrEmpty(r[n])); }
    }
}
