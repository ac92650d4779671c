using System;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;

namespace CyriFen
{
    /// <summary>Web and string helpers shared by the sites and the service.</summary>
    public class Utils
    {
        static readonly Random rnd = new Random();
        static long lastId;

        public static HttpRequest Request { get { return HttpContext.Current == null ? null : HttpContext.Current.Request; } }

        public static HttpResponse Response { get { return HttpContext.Current == null ? null : HttpContext.Current.Response; } }

        public static bool IsEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static string MD5(string s)
        {
            return AES.MD5(s);
        }

        public static string GetCookie(string key)
        {
            HttpCookie c = Request.Cookies[key];
            return c == null ? null : HttpUtility.UrlDecode(c.Value);
        }

        public static void SetCookie(string key, string value)
        {
            SetCookie(key, value, 0);
        }

        /// <summary>Sets a cookie for the given minutes (0: for the browser session); a null value deletes it.</summary>
        public static void SetCookie(string key, string value, int minutes)
        {
            HttpCookie c = new HttpCookie(key, HttpUtility.UrlEncode(value ?? ""));
            if (value == null) c.Expires = DateTime.Now.AddDays(-1);
            else if (minutes > 0) c.Expires = DateTime.Now.AddMinutes(minutes);
            Response.Cookies.Set(c);
        }

        public static object GetSession(string key)
        {
            return HttpContext.Current.Session[key];
        }

        public static void SetSession(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }

        public static string GetClientIP()
        {
            return Request.UserHostAddress;
        }

        /// <summary>Whether the client's address stands whole in the list (addresses apart by , ; | space or new line).</summary>
        public static bool IsClientIPIn(string list)
        {
            return Array.IndexOf(list.Split(',', ';', '|', ' ', '\r', '\n'), GetClientIP()) >= 0;
        }

        public static string GetServerIP()
        {
            return Request.ServerVariables["LOCAL_ADDR"];
        }

        /// <summary>A new numeric order number on each read: the time to the millisecond and two more digits, rising.</summary>
        public static string CreateID
        {
            get
            {
                long now = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff")) * 100, last, id;
                do { last = Interlocked.Read(ref lastId); id = Math.Max(now, last + 1); }
                while (Interlocked.CompareExchange(ref lastId, id, last) != last);
                return id.ToString();
            }
        }

        public static int CreateRnd(int min, int max)
        {
            lock (rnd) return rnd.Next(min, max + 1);
        }

        /// <summary>The text between the first start marker and the end marker after it, or "".</summary>
        public static string GetValue(string str, string start, string end)
        {
            int i = str.IndexOf(start);
            if (i < 0) return "";
            i += start.Length;
            int j = str.IndexOf(end, i);
            return j < 0 ? "" : str.Substring(i, j - i);
        }

        public static string GetMapPath(string path)
        {
            if (HttpContext.Current != null) return HttpContext.Current.Server.MapPath(path);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.StartsWith("~") ? path.Substring(1).TrimStart('/', '\\') : path);
        }

        /// <summary>Writes the rows' fields under the header cells as an Excel download and ends the response.</summary>
        public static void DataTableToOffice(DataTable dt, string[] fields, string header)
        {
            StringBuilder sb = new StringBuilder("<table border=\"1\"><tr>" + header + "</tr>");
            foreach (DataRow r in dt.Rows)
            {
                sb.Append("<tr>");
                foreach (string f in fields) sb.Append("<td>" + HttpUtility.HtmlEncode(r[f].ToString()) + "</td>");
                sb.Append("</tr>");
            }
            DataTableToOffice(sb.Append("</table>"));
        }

        public static void DataTableToOffice(StringBuilder table)
        {
            HttpResponse resp = Response;
            resp.Clear();
            resp.ContentType = "application/ms-excel";
            resp.ContentEncoding = Encoding.UTF8;
            resp.AppendHeader("Content-Disposition", "attachment;filename=" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
            resp.Write("<html><head><meta http-equiv=\"content-type\" content=\"application/ms-excel; charset=utf-8\"/></head><body>" + table + "</body></html>");
            resp.End();
        }

        /// <summary>The processor id where the machine shows one (Windows WMI), else "".</summary>
        public static string GetCpuInfo()
        {
            try { return Wmi(); }
            catch { return ""; }
        }

        static string Wmi()
        {
            foreach (System.Management.ManagementObject o in new System.Management.ManagementClass("Win32_Processor").GetInstances())
                return (o.Properties["ProcessorId"].Value ?? "").ToString();
            return "";
        }
    }
}
