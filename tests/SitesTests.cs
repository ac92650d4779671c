using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>The three sites as scripts/sites.sh serves them: every page and web service compiles and answers.</summary>
    public class SitesTests
    {
        public static IEnumerable<object[]> Urls()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "001_Alipay"))) root = root.Parent;
            string[] sites = { "001_Alipay", Support.Api, "003_part", Support.Admin, "005_part", Support.Member };
            for (int i = 0; i < sites.Length; i += 2)
            {
                string dir = Path.Combine(root.FullName, sites[i], "src");
                foreach (var f in Directory.GetFiles(dir, "*.as?x", SearchOption.AllDirectories).OrderBy(f => f))
                    yield return new object[] { sites[i + 1] + "/" + f.Substring(dir.Length + 1).Replace('\\', '/') };
            }
        }

        [Theory, MemberData(nameof(Urls))]
        public void AnswersWithoutCompileError(string url)
        {
            bool service = url.EndsWith(".asmx");
            // A service is asked for its script proxy: its help page (SOAP) cannot describe Dictionary parameters.
            int code = Fetch(service ? url + "/js" : url, null, out string body);
            Assert.DoesNotMatch(@"Compilation Error|Parser Error|Configuration Error|error CS\d{4}", body);
            if (service) Assert.Contains(".prototype", body);
            // A gateway page with no bankapi row throws from its own (compiled) code: that 500 is the page's, not the site's.
            Assert.True(code == 200 || code == 302 || code == 500 && body.Contains("object): App_Web_"), code + " " + body);
        }

        [Fact]
        public void ScriptServiceAnswersJsonOverPost()
        {
            Assert.Equal(200, Fetch(Support.Admin + "/WSHelp.asmx/CreateKey", "{}", out string body));
            Assert.Matches("^\\{\"d\":\"[0-9a-f]{32}\"\\}$", body);
        }

        static int Fetch(string url, string json, out string body)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.AllowAutoRedirect = false;
            req.Timeout = 300000;
            if (json != null)
            {
                req.Method = "POST";
                req.ContentType = "application/json; charset=utf-8";
                byte[] data = Encoding.UTF8.GetBytes(json);
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                body = r.ReadToEnd();
                return (int)resp.StatusCode;
            }
        }
    }
}
