/*
 * Serves a captcha image. On each load RndNum draws four random digits or letters and stores their
 * encrypted form in both a cookie and the session for the login page to compare.
 * CreateCheckCodeImage then renders the plain text as a GIF and writes it straight to the
 * response. Each request replaces both stored values, so only the latest image can be answered.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


using CyriFen;


public partial class CreateImage : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        CreateCheckCodeImage(RndNum());
    }
    /// <summary>
    /// 生成随机数字字母
    /// </summary>
    private string RndNum()
    {
        string strNum = string.Empty;
        byte[] buffer = new byte[4];
        int code;
        using (System.Security.Cryptography.RandomNumberGenerator r = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            for (int i = 0; i < 4; i++)
            {
                r.GetBytes(buffer);
                // Masking with int.MaxValue clears the sign bit, so code is never negative and the
                // modulo results below stay in range.
                code = BitConverter.ToInt32(buffer, 0) & int.MaxValue;
                char c;
                // Parity picks digit or letter, and half the value picks which one. Code 24 is
                // even and 12 % 10 = 2 gives '2'; code 7 is odd and 7/2 = 3 gives 'D'.
                if (code % 2 == 0)
                    c = (char)('0' + code / 2 % 10);
                else
                    c = (char)('A' + code / 2 % 26);

                strNum = strNum + c.ToString();
            }
        }
        // The encrypted value is stored twice so that Default.aspx can require the cookie to equal
        // the session copy before decrypting it.
        string check = AES.DESEncrypt(strNum.ToUpper());
        Utils.SetCookie("checkcode", check, 2);
        Utils.SetSession("checkcode", check);
        return strNum;
    }
    /// <summary>
    /// 创建图片验证码
    /// </summary>
    /// <param name="checkCode"></param>
    private void CreateCheckCodeImage(string checkCode)
    {
        if (checkCode == null || checkCode.Trim() == string.Empty)
            return;

        // The width follows the code length: 4 characters × 12.5 = 50 pixels wide, by 22 pixels
        // high.
        System.Drawing.Bitmap image = new System.Drawing.Bitmap((int)Math.Ceiling((checkCode.Length * 12.5)), 22);
        Graphics g = Graphics.FromImage(image);

        try
        {
            //生成随机生成器
            Random random = new Random();

            //清空图片背景色
            g.Clear(Color.White);

            //画图片的干扰线
            for (int i = 0; i < 25; i++)
            {
                int x1 = random.Next(image.Width);
                int x2 = random.Next(image.Width);
                int y1 = random.Next(image.Height);
                int y2 = random.Next(image.Height);

                g.DrawLine(Pens.Silver, x1, y1, x2, y2);
            }

            Font font = new System.Drawing.Font("Arial", 12, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic));
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height),
             Color.Blue, Color.DarkRed, 1.2f, true);
            g.DrawString(checkCode, font, brush, 2, 2);
            font.Dispose();
            brush.Dispose();

            //画图片的前景干扰点
            for (int i = 0; i < 100; i++)
            {
                int x = random.Next(image.Width);
                int y = random.Next(image.Height);

                // A random int serves as ARGB, so the alpha of each dot varies too.
                image.SetPixel(x, y, Color.FromArgb(random.Next()));
            }

            //画图片的边框线
            g.DrawRectangle(Pens.Silver, 0, 0, image.Width - 1, image.Height - 1);

            //保存图片数据
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Gif);

            //输出图片流
            Response.ClearContent();
            Response.ContentType = "image/Gif";
            Response.BinaryWrite(stream.ToArray());
        }
        finally
        {
            // The Graphics and Bitmap are released even if drawing or writing the response throws.
            g.Dispose();
            image.Dispose();
        }
    }
}
