/*
 * Two logged-in-only script methods that return a ReturnModel. One polls a stored procedure for
 * the newest system alert and maps its return code to a sound file name. The other re-posts a bank
 * order's result to that order's callback address, signed with the order owner's user_key. Both
 * start from a failed model and set ReturnBool to true only on their success path.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data;

using CyriFen;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class SendMsgWS : System.Web.Services.WebService
{
    public SendMsgWS()
    {
    }

    //获取最新系统提示
    [System.Web.Services.WebMethod(EnableSession = true)]
    public ReturnModel GetSystemMsg()
    {
        ReturnModel rm = new ReturnModel();
        rm.ReturnBool = false;
        rm.ReturnStr = "";
        if (!Code.IsLogin)
            return rm;

        // The procedure's result comes from a ReturnValue-direction parameter, so it can be read
        // only after ExecuteNonQuery has run.
        IDbDataParameter param = DBHelper.CreateParameter("RETURN_VALUE", "");
        param.Direction = ParameterDirection.ReturnValue;
        DBHelper.ExecuteNonQuery("cyrifen_GetSystemMsg", param);
        string ret = param.Value.ToString();
        if (ret != "0")
        {
            // Codes 1 to 4 select a sound file. Any other non-zero code still sets ReturnBool to
            // true but leaves ReturnStr empty.
            switch (ret)
            {
                case "1": rm.ReturnStr = "exception.mp3"; break;
                case "2": rm.ReturnStr = "addbank.mp3"; break;
                case "3": rm.ReturnStr = "paybank.mp3"; break;
                case "4": rm.ReturnStr = "exception_1.mp3"; break;
            }
            rm.ReturnBool = true;
            return rm;
        }
        return rm;
    }

    //重新执行失败代收回调
    [System.Web.Services.WebMethod(EnableSession = true)]
    public ReturnModel BankOrderSendMsg(string id)
    {
        ReturnModel rm = new ReturnModel();
        rm.ReturnBool = false;
        rm.ReturnStr = "回调失败";
        if (!Code.IsLogin)
            return rm;

        // A missing order keeps the default failure text. An order without a callback address
        // returns its own message before the key lookup.
        DataRow dr = DBHelper.ExecuteReader("select * from cyrifen_bankorder where id=@id", true, DBHelper.CreateParameter("@id", id));
        if (dr != null)
        {
            if (dr["bankorder_callbackurl"].ToString() == "")
            {
                rm.ReturnStr = "没有回调地址";
                return rm;
            }
            String Url = dr["bankorder_callbackurl"].ToString();
            String serialno = dr["bankorder_serialno"].ToString();
            String user = dr["bankorder_user"].ToString();
            String money = dr["bankorder_money"].ToString();
            String statu = dr["bankorder_statu"].ToString();
            String attach = dr["bankorder_attach"].ToString();
            DataRow userRow = DBHelper.ExecuteReader("select user_key from cyrifen_user where user_code=@user_code", true, DBHelper.CreateParameter("@user_code", user));
            if (userRow == null)
                return rm;
            String key = userRow["user_key"].ToString();
            // The fields are hashed in this fixed order, e.g.
            // serialno=S1&user=U1&money=10&statu=2&attach= with '&key=' and the user_key appended.
            // The key is used only for hashing, and the lowercased MD5 is sent as sign, so the
            // receiver must rebuild the same order to verify it.
            string datapost = string.Format("serialno={0}&user={1}&money={2}&statu={3}&attach={4}", serialno, user, money, statu, attach);
            string signpost = CyriFen.AES.MD5(datapost + "&key=" + key).ToLower();
            NetHelper request = new NetHelper();
            request.Url = Url;
            request.Method = NetHelper.RequestMethod.POST;
            request.PostData = datapost + "&sign=" + signpost;
            request.SendRequest();

            // ReturnBool becomes true once the POST has been sent, whatever the remote reply.
            // ReturnStr echoes the URL and signed data in query form.
            rm.ReturnBool = true;
            rm.ReturnStr = Url + "?" + datapost + "&sign=" + signpost;
            return rm;
        }
        return rm;
    }
}
