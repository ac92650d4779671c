// Stands in for every outside HTTP server the project calls (top-up providers, payment gateways, e138 bill query),
// on http://127.0.0.1:PORT/ (first argument, default 8090). Each protocol is a static class in its own file whose
// Register() adds its routes; tests give it keys (POST /_key name,key) and order results (POST /_order name,order,state).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace StandIn
{
    /// <summary>One request: the path, the query, the form read in the route's encoding, and the response.</summary>
    public class Req
    {
        public string Path, Body;
        public NameValueCollection Query, Form;
        public HttpListenerContext Ctx;
        /// <summary>A form field, else a query field.</summary>
        public string this[string name] { get { return Form[name] ?? Query[name]; } }
    }

    /// <summary>An order a protocol accepted; State "0" open, "2" done, "3" failed (set by POST /_order or a protocol's rule).</summary>
    public class Order { public string Tel, Money, State = "0"; }

    public static class Program
    {
        static readonly Dictionary<string, Tuple<Func<Req, string>, Encoding>> Routes = new Dictionary<string, Tuple<Func<Req, string>, Encoding>>();
        /// <summary>Keys by name, given by the tests.</summary>
        public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
        /// <summary>Orders by "protocol/order number".</summary>
        public static readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();

        /// <summary>Routes every path that starts with prefix to handler; the body is read and the answer written in enc (UTF-8 if null).</summary>
        public static void Route(string prefix, Func<Req, string> handler, Encoding enc = null)
        {
            Routes[prefix] = Tuple.Create(handler, enc ?? Encoding.UTF8);
        }

        public static string Key(string name) { lock (Keys) return Keys.ContainsKey(name) ? Keys[name] : null; }

        public static Order Find(string name, string no) { lock (Orders) { Order o; Orders.TryGetValue(name + "/" + no, out o); return o; } }

        /// <summary>Keeps a new order; false when the number is already taken.</summary>
        public static bool Add(string name, string no, Order o)
        {
            lock (Orders) { if (Orders.ContainsKey(name + "/" + no)) return false; Orders[name + "/" + no] = o; return true; }
        }

        /// <summary>Hex MD5 (lower case) of s in enc (UTF-8 if null).</summary>
        public static string Md5(string s, Encoding enc = null)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash((enc ?? Encoding.UTF8).GetBytes(s)).Select(b => b.ToString("x2")));
        }

        /// <summary>Whether sign is the MD5 of s, in either case.</summary>
        public static bool Signed(string sign, string s, Encoding enc = null) { return string.Equals(sign, Md5(s, enc), StringComparison.OrdinalIgnoreCase); }

        static void Main(string[] args)
        {
            Route("/_key", r => { lock (Keys) Keys[r["name"]] = r["key"]; return "ok"; });
            Route("/_order", r =>
            {
                var o = Find(r["name"], r["order"]);
                if (o == null) return "notfound";
                o.State = r["state"];
                return "ok";
            });
            Vmapay.Register(); Lashou.Register(); E138Tel.Register(); Vbestpay.Register();
            Jiujiu.Register(); Esale.Register(); Shan.Register(); Ejiaofei.Register();
            BillQuery.Register();
            Gateways.Register();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8090") + "/");
            listener.Start();
            Console.WriteLine("StandIn listening on " + listener.Prefixes.First());
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        static void Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                var route = Routes.Where(p => path.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.Key.Length).Select(p => p.Value).FirstOrDefault();
                string answer;
                Encoding enc = route == null ? Encoding.UTF8 : route.Item2;
                if (route == null) { ctx.Response.StatusCode = 404; answer = "no route " + path; }
                else
                {
                    string body = new StreamReader(ctx.Request.InputStream, enc).ReadToEnd();
                    var r = new Req { Path = path, Body = body, Ctx = ctx, Form = HttpUtility.ParseQueryString(body, enc), Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query, enc) };
                    answer = route.Item1(r) ?? "";
                }
                Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + answer);
                byte[] data = enc.GetBytes(answer);
                ctx.Response.ContentType = "text/plain; charset=" + enc.WebName;
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { ctx.Response.StatusCode = 500; } catch { }
            }
            finally { ctx.Response.Close(); }
        }
    }
}
