using System;
using System.IO;
using System.Net;
using System.Text;

namespace CyriFen
{
    /// <summary>One HTTP request: a form POST of PostData, or a GET with PostData as the query string; SendRequest returns the reply body.</summary>
    public class NetHelper
    {
        public enum RequestMethod { GET, POST }

        public string Url { get; set; }
        public RequestMethod Method { get; set; }
        public string PostData { get; set; }
        /// <summary>Name of the request and reply encoding.</summary>
        public string Encode { get; set; }
        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }

        public NetHelper()
        {
            Encode = "UTF-8";
            Timeout = 100000;
        }

        public string SendRequest()
        {
            Encoding enc = Encoding.GetEncoding(Encode);
            string url = Url;
            if (Method == RequestMethod.GET && !string.IsNullOrEmpty(PostData)) url += (url.Contains("?") ? "&" : "?") + PostData;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = Method.ToString();
            req.Timeout = Timeout;
            if (Method == RequestMethod.POST)
            {
                byte[] d = enc.GetBytes(PostData ?? "");
                req.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = req.GetRequestStream()) s.Write(d, 0, d.Length);
            }
            using (WebResponse resp = req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream(), enc))
                return r.ReadToEnd();
        }
    }
}
