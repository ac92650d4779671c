/*
 * Wraps a native library's network and recharge functions and tracks connection and login state in
 * two static flags. Open must succeed before the other native calls are used. It runs InitNet and
 * then Login, each only until it first returns 0. Repeated calls return the remembered login state
 * without calling the library again.
 */
using System.Runtime.InteropServices;
public class WinAPI
{
	#region 魔铠话费充值
    /// <summary>
    /// Shared by the whole process. Only Open and the public setters change them, so calling
    /// CloseNet alone does not reset them.
    /// </summary>
    private static bool aoliisrun=false;
    private static bool aoliislogin = false;
    public static bool AoLiIsRun
    {
        get { return aoliisrun; }
        set { aoliisrun = value; }
    }
    public static bool AoLiIsLogin
    {
        get { return aoliislogin; }
        set { aoliislogin = value; }
    }
    [DllImport("ThirdAPI.dll")]
    public static extern int InitNet(string aServerIP, int aPort);
    [DllImport("ThirdAPI.dll")]
    public static extern int Login(string aLoginName, string aLoginPW);
    /// <summary>
    /// aTrjnMainID is passed by reference, so the native function can write a value back into the
    /// caller's variable.
    /// </summary>
    [DllImport("ThirdAPI.dll")]
    public static extern int PhonePay(string aPhoneNum, int aPayMoney, int aCityID, string aThirdTrjn, ref int aTrjnMainID);
    [DllImport("ThirdAPI.dll")]
    public static extern int GetRecord(string aBeginDate, string aEndDate, string aPhoneNum);
    [DllImport("ThirdAPI.dll")]
    public static extern int GetRecordByTrjnMainID(int aTrjnMainID);
    [DllImport("ThirdAPI.dll")]
    public static extern int GetRecordByThirdTrjn(string aThirdTrjn);
    [DllImport("ThirdAPI.dll")]
    public static extern int GetAccunt(ref int aAccountYE);
    [DllImport("ThirdAPI.dll")]
    public static extern int GetCusInf(string aTel, string aCusName, ref int aCusYE);
    [DllImport("ThirdAPI.dll")]
    public static extern int CloseNet();
    /// <summary>
    /// 打开连接
    /// </summary>
    /// <param name="aServerIP">IP地址</param>
    /// <param name="aPort">端口</param>
    /// <param name="aLoginName">登录名</param>
    /// <param name="aLoginPW">密码</param>
    /// <returns>true:成功；false:失败</returns>
    public static bool Open(string aServerIP, int aPort, string aLoginName, string aLoginPW)
    {
        // Starts from the current login state so an already logged-in session returns true at
        // once. For example, a first call where InitNet and Login both return 0 sets both flags
        // and returns true. A later call skips both native calls.
        bool returnvalue = AoLiIsLogin;
        if (AoLiIsRun == false)
        {
            int initnetres = InitNet(aServerIP, aPort);
            if (initnetres == 0)
            {
                AoLiIsRun = true;
            }
            else
            {
                return false;
            }
        }
        if (AoLiIsRun)
        {
            if (AoLiIsLogin == false)
            {
                // If Login fails, AoLiIsRun stays true, so the next Open skips InitNet and only
                // retries Login.
                int loginres = Login(aLoginName, aLoginPW);
                if (loginres == 0)
                {
                    AoLiIsLogin = true;
                    returnvalue = true;
                }
                else
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return returnvalue;
    }
	#endregion
}
