using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using CyriFen;

namespace Tests
{
    /// <summary>What the tests share: the sites' and stand-in's addresses (scripts/env.sh), a site request for the test thread, HTTP calls.</summary>
    public static class Support
    {
        public const string Api = "http://127.0.0.1:8081", Admin = "http://127.0.0.1:8083", Member = "http://127.0.0.1:8085", StandIn = "http://127.0.0.1:8090";

        /// <summary>Gives the test thread a request for http://localhost/, as a site has, so that Config.Load lets DBHelper through.</summary>
        public static void AsSite()
        {
            // Under Mono a request needs the application's paths, and its first use hands ConfigurationManager to System.Web: keep the tests' own config, as a site keeps its web.config.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var cs = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object own = cs.GetValue(null);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            cs.SetValue(null, own);
        }

        /// <summary>DBHelper parameters from name, value pairs.</summary>
        public static IDbDataParameter[] Ps(params object[] nv)
        {
            var p = new IDbDataParameter[nv.Length / 2];
            for (int i = 0; i < p.Length; i++) p[i] = DBHelper.CreateParameter((string)nv[2 * i], nv[2 * i + 1]);
            return p;
        }

        public static int Sql(string sql, params object[] nv) { return DBHelper.ExecuteNonQuery(sql, Ps(nv)); }

        public static string Get(string url, CookieContainer cookies = null) { return Send(url, null, cookies); }

        public static string Post(string url, string form, CookieContainer cookies = null) { return Send(url, form, cookies); }

        /// <summary>Sends a GET (form null) or a form POST; returns the body, or throws WebException for an error status.</summary>
        public static string Send(string url, string form, CookieContainer cookies, string contentType = "application/x-www-form-urlencoded")
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = cookies;
            req.AllowAutoRedirect = false;
            req.Timeout = 60000;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = contentType;
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return (resp.StatusCode == HttpStatusCode.Found ? "REDIRECT " + resp.Headers["Location"] + "\n" : "") + r.ReadToEnd();
        }
    }
}
