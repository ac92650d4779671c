/*
 * Handles the payment gateway's server-side notification. It reads the posted fields and rebuilds
 * a bracketed plain string that ends with the merchant key taken from cyrifen_bankapi. It hashes
 * that string with AES.MD5 and compares the result with signValue. Only when they match and
 * respCode is "0000" does it look up the order by merOrderNum and complete it, unless its status
 * is already 2. It then forwards a signed form post to the order's callback URL, using the owning
 * user's key. It replies RespCode=0000 when the order exists and 9999 when it does not, and writes
 * nothing when the hash or the response code fails.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;

using CyriFen;

public partial class Bank_gopay_CallBackUrl : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		string version = Request.Form["version"];
		string charset = Request.Form["charset"];
		string language = Request.Form["language"];
		string signType = Request.Form["signType"];
		string tranCode = Request.Form["tranCode"];
		string merchantID = Request.Form["merchantID"];
		string merOrderNum = Request.Form["merOrderNum"];
		string tranAmt = Request.Form["tranAmt"];
		string feeAmt = Request.Form["feeAmt"];
		string frontMerUrl = Request.Form["frontMerUrl"];
		string backgroundMerUrl = Request.Form["backgroundMerUrl"];


		string tranDateTime = Request.Form["tranDateTime"];
		string tranIP = Request.Form["tranIP"];
		string respCode = Request.Form["respCode"];
		string msgExt = Request.Form["msgExt"];
		string orderId = Request.Form["orderId"];
		string gopayOutOrderId = Request.Form["gopayOutOrderId"];
		string bankCode = Request.Form["bankCode"];
		string tranFinishTime = Request.Form["tranFinishTime"];
		string merRemark1 = Request.Form["merRemark1"];
		string merRemark2 = Request.Form["merRemark2"];
		string signValue = Request.Form["signValue"];

		//商户私钥
		DataRow dr = DBHelper.ExecuteReader("Select top 1 bankapi_key from cyrifen_bankapi where bankapi_code='gopay'", true);
		string mercPrivateKey = dr["bankapi_key"].ToString();

		//验签
		string plain = "version=[" + version + "]tranCode=[" + tranCode + "]" +
				"merchantID=[" + merchantID + "]merOrderNum=[" + merOrderNum + "]" +
				"tranAmt=[" + tranAmt + "]feeAmt=[" + feeAmt + "]tranDateTime=[" + tranDateTime + "]" +
				"frontMerUrl=[" + frontMerUrl + "]backgroundMerUrl=[" + backgroundMerUrl + "]" +
				"orderId=[" + orderId + "]gopayOutOrderId=[" + gopayOutOrderId + "]" +
				"tranIP=[" + tranIP + "]respCode=[" + respCode + "]";
		// gopayServerTime is appended with an empty value. The field order, names and brackets of
		// this string must match the text the gateway hashed, or the hash will never equal
		// signValue.
		plain += "gopayServerTime=[]";

		// The key is appended last, under the name VerficationCode spelled as written here, so it
		// is part of the hashed text without ever being posted.
		plain += "VerficationCode=[" + mercPrivateKey + "]";


		string signValueL = AES.MD5(plain);


		//后台通知
		if (signValueL.Equals(signValue) && respCode.Equals("0000"))
		{
			DataRow drOrderQuery = DBHelper.ExecuteReader("select * from cyrifen_bankorder where bankorder_orderno=@bankorder_orderno", true, DBHelper.CreateParameter("@bankorder_orderno", merOrderNum));
			if (drOrderQuery != null)
			{
				string bankorder_callbackurl = drOrderQuery["bankorder_callbackurl"].ToString();
				string bankorder_serialno = drOrderQuery["bankorder_serialno"].ToString();
				string bankorder_user = drOrderQuery["bankorder_user"].ToString();
				string bankorder_money = drOrderQuery["bankorder_money"].ToString();
				string bankorder_statu = drOrderQuery["bankorder_statu"].ToString();
				string bankorder_attach = drOrderQuery["bankorder_attach"].ToString();
				dr = DBHelper.ExecuteReader("select user_key from cyrifen_user where user_code=@user_code", true, DBHelper.CreateParameter("@user_code", bankorder_user));
				string userkey = dr["user_key"].ToString();

				// Status "2" marks a completed order, so repeated notifications do not run the
				// stored procedure again. The merchant callback below is still sent on every
				// notification.
				if (!bankorder_statu.Equals("2"))
					DBHelper.ExecuteScalar("cyrifen_BankOrderComplete", DBHelper.CreateParameter("@bankorder_orderno", merOrderNum), DBHelper.CreateParameter("@bankorder_apino", orderId));
				// The status is set to "2" so the signed payload reports completion even though
				// the row was read before the procedure ran.
				bankorder_statu = "2";
				string toSign = "serialno={0}&user={1}&money={2}&statu={3}&attach={4}";
				toSign = string.Format(toSign, bankorder_serialno, bankorder_user, bankorder_money, bankorder_statu, bankorder_attach);
				// For example, "serialno=A1&user=u&money=10&statu=2&attach=x&key=K" is hashed and
				// lower-cased, and the key itself is left out of the posted data.
				string sign = AES.MD5(toSign + "&key=" + userkey).ToLower();
				NetHelper nh = new NetHelper();
				nh.Url = bankorder_callbackurl;
				nh.Method = NetHelper.RequestMethod.POST;
				nh.PostData = toSign + "&sign=" + sign;
				nh.SendRequest();
				// The gateway gets its reply only after the forward request returns; JumpURL is
				// left empty.
				Response.Write("RespCode=0000|JumpURL=");
			}
			else
			{
				Response.Write("RespCode=9999|JumpURL=");
			}
		}
	}
}
