/*
 * Resends the payment callback for a bank order. BankOrderSendMsg loads the order by id and goes
 * on only if it belongs to the cookie user and has a callback URL. It then signs the order fields
 * with the owner's key, posts them to that URL and returns the full signed URL for display.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using CyriFen;
using System.Data;

/// <summary>
///SendMsgWS 的摘要说明
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[ScriptService]
public class SendMsgWS : System.Web.Services.WebService
{

    public SendMsgWS()
    {
    }

    [WebMethod(EnableSession = true)]
    public ReturnModel BankOrderSendMsg(string id)
    {
        ReturnModel model = new ReturnModel();
        model.ReturnBool = false;
        model.ReturnStr = "回调失败";
        if (!Code.IsLogin)
        {
            return model;
        }
        string s = "select * from cyrifen_bankorder where id=@id";
        var sParams = new System.Data.IDbDataParameter[1];
        sParams[0] = DBHelper.CreateParameter("@id", id);
        DataRow ItemRow = DBHelper.ExecuteReader(s, true, sParams);
        // An unknown id and an order owned by another user both fall through to the default
        // failure result.
        if (ItemRow != null && ItemRow["bankorder_user"].ToString() == Utils.GetCookie("cyrifen_user_code"))
        {
            if (ItemRow["bankorder_callbackurl"].ToString() == "")
            {
                model.ReturnStr = "没有回调地址";
                return model;
            }
            string callbackurl = ItemRow["bankorder_callbackurl"].ToString();
            string serialno = ItemRow["bankorder_serialno"].ToString();
            string user = ItemRow["bankorder_user"].ToString();
            string money = ItemRow["bankorder_money"].ToString();
            string statu = ItemRow["bankorder_statu"].ToString();
            string attach = ItemRow["bankorder_attach"].ToString();
            string sql = "select user_key from cyrifen_user where user_code=@user_code";
            System.Data.IDbDataParameter[] parameters =
            {
                    DBHelper.CreateParameter("@user_code", user)
            };
            DataRow UserRow = DBHelper.ExecuteReader(sql, true, parameters);
            if (UserRow == null)
            {
                return model;
            }
            string key = UserRow["user_key"].ToString();
            // The signature is the lowercase MD5 of this field string plus "&key=" and the user
            // key; the posted body is the field string followed by "&sign=" and the digest.
            string signParam = "serialno={0}&user={1}&money={2}&statu={3}&attach={4}";
            signParam = string.Format(signParam, serialno, user, money, statu, attach);
            string sign = AES.MD5(signParam + "&key=" + key);
            sign = sign.ToLower();
            NetHelper nh = new NetHelper();
            nh.Url = callbackurl;
            nh.Method = NetHelper.RequestMethod.POST;
            nh.PostData = signParam + "&sign=" + sign;
            // The reply is discarded, so ReturnBool becomes true once the call returns, whatever
            // the receiver answered.
            nh.SendRequest();
            model.ReturnBool = true;
            model.ReturnStr = callbackurl + "?" + signParam + "&sign=" + sign;
            return model;
        }
        return model;
    }
}
