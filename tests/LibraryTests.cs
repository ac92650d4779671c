using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using CyriFen;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void SigningAndDes()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", AES.MD5("abc"));
            Assert.Equal(AES.MD5("充值&key=k"), Utils.MD5("充值&key=k"));
            string enc = AES.DESEncrypt("Ab12充值");
            Assert.Equal("Ab12充值", AES.DESDecrypt(enc));
            string keyed = AES.DESEncrypt("secret", "CHANGEME");
            Assert.NotEqual(AES.DESEncrypt("secret"), keyed);
            Assert.Equal("secret", AES.DESDecrypt(keyed, "CHANGEME"));
            Assert.Equal("", AES.DESDecrypt(keyed));
            Assert.Equal("", AES.DESDecrypt(null));
            Assert.Equal("", AES.DESDecrypt("not hex"));
            Assert.Equal("", AES.DES3Decrypt(null, "a", "b", "c"));
            Assert.Equal("", AES.DES3Decrypt("Host=127.0.0.1;Port=55432", "a", "b", "c"));
        }

        [Fact]
        public void CookiesInASiteRequest()
        {
            Support.AsSite();
            try
            {
                Assert.Null(Utils.GetCookie("checkcode"));
                Utils.SetCookie("cyrifen_user_code", "13800000000", 600);
                HttpCookie c = Utils.Response.Cookies["cyrifen_user_code"];
                Assert.Equal("13800000000", c.Value);
                Assert.True(c.Expires > DateTime.Now.AddMinutes(590));
                Utils.SetCookie("cyrifen_user_code", null);
                Assert.True(Utils.Response.Cookies["cyrifen_user_code"].Expires < DateTime.Now);
                Assert.NotNull(Utils.GetCpuInfo());
            }
            finally { HttpContext.Current = null; }
            Assert.Null(Utils.Request);
        }

        [Fact]
        public void GetValue()
        {
            Assert.Equal("0", Utils.GetValue("<r><ErrCode>0</ErrCode></r>", "<ErrCode>", "</ErrCode>"));
            Assert.Equal("", Utils.GetValue("<r>ok</r>", "<result>", "</result>"));
        }

        [Fact]
        public void NetHelperGetAndPost()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            try
            {
                Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var ctx = http.GetContext();
                        Encoding enc = Encoding.GetEncoding(ctx.Request.QueryString["enc"] ?? "UTF-8");
                        string body = new StreamReader(ctx.Request.InputStream, enc).ReadToEnd();
                        byte[] reply = enc.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.Query + " " + body);
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                });
                var get = new NetHelper { Url = "http://127.0.0.1:" + port + "/s", Method = NetHelper.RequestMethod.GET, PostData = "a=1&b=2" };
                Assert.Equal("GET ?a=1&b=2 ", get.SendRequest());
                var post = new NetHelper { Url = "http://127.0.0.1:" + port + "/s?enc=GB2312", Method = NetHelper.RequestMethod.POST, PostData = "name=充值", Encode = "GB2312", Timeout = 20000 };
                Assert.Equal("POST ?enc=GB2312 name=充值", post.SendRequest());
            }
            finally { http.Stop(); }
        }

        [Fact]
        public void LogAppendsToTheDaysFile()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "LibraryTests");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Log.WriteSysLog("Temp/LibraryTests", "first");
            Log.WriteSysLog(@"Temp\LibraryTests", "second");
            string[] lines = File.ReadAllLines(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("\tfirst", lines[0]);
            Assert.EndsWith("\tsecond", lines[1]);
            Assert.True(DateTime.Now - DateTime.Parse(lines[0].Split('\t')[0]) < TimeSpan.FromMinutes(1));
        }
        [Fact]
        public void XmlHelperExample()
        {
            string file = Path.Combine(Path.GetTempPath(), "LibraryTests-notices.xml");
            File.WriteAllText(file, "<notices></notices>");
            Assert.True(XmlHelper.AddElement(file, "notices", "notice", new[] { "id", "title" }, new[] { "1", "Maintenance tonight" }));
            Assert.True(XmlHelper.AddElement(file, "notices", "notice", new[] { "id", "title" }, new[] { "2", "New prices" }));
            Assert.True(XmlHelper.UpdateElement(file, "notices", "id", "2", new[] { "title" }, new[] { "New prices from Monday" }));
            Assert.True(XmlHelper.DeleteNode(file, "notices", "id", "1"));
            var rows = XmlHelper.ReadXml(file).Rows;
            Assert.Equal(1, rows.Count);
            Assert.Equal("New prices from Monday", rows[0]["title"]);
            Assert.False(XmlHelper.AddElement(file, "missing", "notice", new[] { "id" }, new[] { "3" }));
            Assert.NotNull(Err.ErrString);
        }
    }
}
