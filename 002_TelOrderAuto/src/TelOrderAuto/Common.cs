/*
 * Records what a recharge channel returned for a telephone top-up order, moves the order on to the
 * next channel in its list when the status is 3, sends the signed result callback to the ordering
 * user, and turns channel result codes into readable text. TelOrderComplete is the central path.
 * For status 3 it walks the order's comma-separated channel list and appends a timestamped memo
 * line for every channel it passes over. It then either requeues the order on the first acceptable
 * channel or, once the list runs out, hands the order to the cyrifen_TelOrderComplete procedure.
 * WriteLog only appends a reply and releases the order lock, and the methods share state through
 * the order, user and channel tables and the text logs under Temp.
 */
using System;
using CyriFen;

namespace TelOrderAuto
{
    /// <summary>
    /// Static helpers with no fields. Callers pass in the loaded TelOrder, and every change is
    /// written straight to the database; the TelOrder object itself is never updated.
    /// </summary>
    public class Common
    {
        //状态更新内部处理
        public static void TelOrderComplete(TelOrder order, string telapi_code, string telapi_name, string strMsg, int statu) {
            // strLog holds the channel's raw reply as a memo line: time, tab, channel name, reply
            // and newline. It reaches the memo only once, either through the status-3 update below
            // or through the stored procedure, because the status-3 branch empties it right after
            // writing it.
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + telapi_name + " 返回信息：" + strMsg + "\n";
            // Reused for every system-written line about channel switching. Unlike the reply lines
            // in strLog, these end with a tab and a system marker.
            string strComplete = "";
            #region 代理更换
            //老接口返回，切换下一接口
            //代理更换（根据是否有可用通道）
            if (statu == 3)
            {                
                // Locks the order (telorder_islock=1) before the channel search, so it stays
                // locked while candidates are tried; only a successful switch below sets it back
                // to 0. isnull keeps the append working while the memo column is still NULL, since
                // in SQL Server NULL plus text yields NULL and the reply would be lost.
                DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_islock=1,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id",
                    DBHelper.CreateParameter("memo", strLog),
                    DBHelper.CreateParameter("id", order.id));
                // Cleared because the reply was just appended. Otherwise the stored procedure at
                // the end of the method would append the same line a second time once the channel
                // list is used up.
                strLog = "";
                // telapiOld is the cursor into the channel list. It starts at the channel that
                // just answered, and each rejected candidate becomes the new cursor so the next
                // pass looks one position further along.
                string telapiOld = telapi_code;
                // Set only on the two ways out: a successful switch, or no next channel. The three
                // skip paths leave it false, so the loop tries again from the advanced cursor.
                bool exitFor = false;
                //判断多次通道
                while (!exitFor)
                {
                    // Stays empty when no successor is found, which sends control to the else
                    // branch that ends the search.
                    string telapi_new = "";
                    // Split again on every pass although apiall does not change. The list is
                    // ordered, and the element after the cursor is the next candidate.
                    string[] telapi_arr = order.apiall.Split(',');
                    // The scan does not stop at the first match, so if a code appears more than
                    // once, the successor of its last occurrence that has a following element
                    // wins. Example: with apiall "a,b,c" and cursor "a" the result is "b". Cursor
                    // "c" has no next element, so the result is empty, and a cursor missing from
                    // the list also gives empty. With "a,b,a,c" and cursor "a", i=0 sets "b", then
                    // i=2 overwrites it with "c".
                    for (int i = 0; i < telapi_arr.Length; i++)
                    {
                        // The length test keeps i + 1 inside the array, so a match on the last
                        // element never reads past the end.
                        if (telapi_arr[i] == telapiOld && telapi_arr.Length > i + 1)
                        {
                            telapi_new = telapi_arr[i + 1];
                        }
                    }
                    //存在则切换
                    if (telapi_new != "")
                    {
                        //判断这条通道是否配置了同业价，如果没有同业价也直接跳转下一通道
                        System.Data.DataRow row = DBHelper.ExecuteReader("select telpriceinner_price,telapi_name,telapi_money,telapi_isok from cyrifen_telpriceinner left join cyrifen_telapi on telapi_code=telpriceinner_api where telpriceinner_api=@telpriceinner_api and telpriceinner_operators=@telpriceinner_operators and telpriceinner_province=@telpriceinner_province and telpriceinner_money=@telpriceinner_money"
                            , true,
                            DBHelper.CreateParameter("telpriceinner_api", telapi_new),
                            DBHelper.CreateParameter("telpriceinner_operators", order.operators),
                            DBHelper.CreateParameter("telpriceinner_province", order.province),
                            DBHelper.CreateParameter("telpriceinner_money", order.money)
                            );
                        // The query joins the inner price table to the channel table on the
                        // candidate channel code and filters by the order's operator, province and
                        // face value. No row means that combination has no inner price, so the
                        // candidate is skipped. The note uses the channel code because the
                        // readable name comes only from the row.
                        if (row == null)
                        {
                            strComplete = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + "自动切换通道为：" + telapi_new + "，由于通道不可用，继续走下一通道\tsystem\n";
                            DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_memo=isnull(telorder_memo,'') + @memo where id=@id",
                                DBHelper.CreateParameter("memo", strComplete),
                                DBHelper.CreateParameter("id", order.id));
                            // Advancing the cursor is what moves the loop past this candidate.
                            // Without it the scan would find the same successor on every pass.
                            telapiOld = telapi_new;
                        }
                        else
                        {
                            //通道名字
                            string telapi_new_name = row["telapi_name"].ToString();
                            //判断通道是否可用
                            if (!Convert.ToBoolean(row["telapi_isok"]))
                            {
                                // A priced channel whose telapi_isok flag is false is skipped as
                                // well. This note can use the readable channel name taken from the
                                // joined row.
                                strComplete = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + "自动切换通道为：" + telapi_new_name + "，由于通道不可用，继续走下一通道\tsystem\n";
                                DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_memo=isnull(telorder_memo,'') + @memo where id=@id",
                                    DBHelper.CreateParameter("memo", strComplete),
                                    DBHelper.CreateParameter("id", order.id));
                                // Same cursor advance as in the missing-price case.
                                telapiOld = telapi_new;
                            }
                            else
                            {
                                //新通道的省内价格
                                decimal priceInner = Convert.ToDecimal(row["telpriceinner_price"]);
                                //判断是否有返利，通道变更后如果价格比较大有可能盈利很多，这种通道不能选择
                                decimal fanli = order.fanli;
                                //销售价格
                                decimal sale_price = order.price;
                                //利润
                                decimal lirun = sale_price - fanli - priceInner;
                                //3是允许亏多少钱
                                if (lirun < -3)
                                {
                                    // Profit is the sale price minus the rebate minus the new
                                    // channel's inner price, and a loss of up to 3 is tolerated.
                                    // Example: price 100, fanli 1 and inner price 101.5 give -2.5,
                                    // so the channel is kept. An inner price of 103 gives -4,
                                    // below -3, so the channel is skipped. A loss of exactly 3
                                    // still passes, because the test is strictly less than.
                                    strComplete = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + "自动切换通道为：" + telapi_new_name + "，由于亏损太多，继续走下一通道\tsystem\n";
                                    DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_memo=isnull(telorder_memo,'') + @memo where id=@id",
                                        DBHelper.CreateParameter("memo", strComplete),
                                        DBHelper.CreateParameter("id", order.id));
                                    // Same cursor advance, so the next pass tries the channel
                                    // after the one rejected for loss.
                                    telapiOld = telapi_new;
                                }
                                else
                                {
                                    // Memo line for an accepted channel, carrying its readable
                                    // name and the system marker.
                                    strComplete = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + "自动切换通道为：" + telapi_new_name + "\tsystem\n";
                                    //再次进入重发模式
                                    string strSql = "update cyrifen_telorder set telorder_islock=0,telorder_statu=0,telorder_api=@telorder_api,telorder_priceinner=@telorder_priceinner,telorder_lirun=@telorder_lirun,telorder_memo=isnull(telorder_memo,'') + @memo where id=@id";
                                    // One statement releases the lock, resets telorder_statu to 0,
                                    // and stores the new channel, its inner price, the profit just
                                    // computed and the memo line. These fields therefore change
                                    // together for the requeued order.
                                    DBHelper.ExecuteNonQuery(strSql,
                                        DBHelper.CreateParameter("id", order.id),
                                        DBHelper.CreateParameter("telorder_api", telapi_new),
                                        DBHelper.CreateParameter("telorder_priceinner", priceInner),
                                        DBHelper.CreateParameter("telorder_lirun", lirun),
                                        DBHelper.CreateParameter("memo", strComplete)
                                    );
                                    exitFor = true;
                                    // Returning here skips the stored procedure and the channel
                                    // text log at the end of the method. A switched order gets
                                    // neither a completion call nor a log line in the channel
                                    // folder.
                                    return;
                                }
                            }
                        }

                    }
                    //不存在，则退出，记录上一次通道号
                    else
                    {
                        // Reached when the cursor is the last element or is not in the list at
                        // all. The note is appended, the lock set above is not cleared here, and
                        // control falls through to the procedure call with status 3 and the
                        // already emptied strLog.
                        strComplete = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + "所有通道已经走完" + "\tsystem\n";
                        DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_memo=isnull(telorder_memo,'') + @memo where id=@id",
                            DBHelper.CreateParameter("memo", strComplete),
                            DBHelper.CreateParameter("id", order.id));
                        exitFor = true;
                        // Leaves the while loop at once; exitFor being true would also end it at
                        // the next test.
                        break;
                    }
                }
            }
            #endregion
            // Every outcome except a successful channel switch reaches this call. The procedure
            // receives the order id, the channel's order number apino, the status and strLog,
            // which is empty for status 3 because its text was already appended. The scalar is a
            // string passed through Convert.ToInt16, so null becomes 0, while non-numeric or
            // out-of-range text throws and nothing after this line runs.
            int intResult = Convert.ToInt16(DBHelper.ExecuteScalar("cyrifen_TelOrderComplete",
                                                    DBHelper.CreateParameter("id", order.id),
                                                    DBHelper.CreateParameter("apino", order.apino),
                                                    DBHelper.CreateParameter("statu", statu),
                                                    DBHelper.CreateParameter("memo", strLog)
                                                    )
                                           );
            // A result of 0, including a null scalar, is written to the debug log. The method
            // still goes on to write the channel text log.
            if (intResult == 0)
            {
                Log.WriteSysLog(@"Temp\Debug", "修改充值订单状态出错");
            }
            // user_moneylock is read only so it can be added to the text log line.
            string userMoneyLock = DBHelper.ExecuteScalar("select user_moneylock from cyrifen_user where user_code=@user_code", DBHelper.CreateParameter("user_code", order.user));
            // Writes one tab-separated line into a folder named after the channel code. The user's
            // locked balance appears in brackets after the user code, so the log shows it at the
            // moment of completion.
            Log.WriteSysLog("Temp\\" + telapi_code, order.orderno + "\t" + order.user + "(" + userMoneyLock + ")\t" + order.telno + "\t" + order.money + "\t" + telapi_name + "\t返回：" + strMsg);
        }

        //回调
        public static void CallBack(TelOrder order) {
            // Any failure in the key lookup, the HTTP request or the flag update is caught and
            // written to the debug log, so the caller never sees a callback exception.
            // telorder_iscallbak is set only after SendRequest has returned.
            try
            {
                //获取用户KEY
                string user_key = DBHelper.ExecuteScalar("select user_key from cyrifen_user where user_code=@user_code", DBHelper.CreateParameter("user_code", order.user));
                // Fields are joined in a fixed order, e.g.
                // "user=u1&serialno=s9&telno=t1&money=50&statu=1". The signature below is computed
                // over exactly this string, so changing the order or the formatting of any value
                // changes the sign.
                string post_param = string.Format("user={0}&serialno={1}&telno={2}&money={3}&statu={4}", order.user, order.serialno, order.telno, order.money, order.statu);
                // The sign is the lowercase hex MD5 of the parameter string with "&key=" and the
                // user's stored key appended. Only the sign is sent; the key itself is not part of
                // postdata.
                string postSign = AES.MD5(post_param + "&key=" + user_key).ToLower();
                string postdata = post_param + "&sign=" + postSign ;
                CyriFen.NetHelper net = new CyriFen.NetHelper();
                // The callback URL stored on the order is used as it is, with GET as the method
                // and the signed string as the request data.
                net.Url = order.callbackurl;
                net.Method = CyriFen.NetHelper.RequestMethod.GET;
                net.PostData = postdata;
                string http_result = net.SendRequest();
                // The callback counts as done as soon as SendRequest returns. The response text is
                // not checked; it is only written to the log below.
                DBHelper.ExecuteNonQuery("update cyrifen_telorder set telorder_iscallbak=1 where id=@id", DBHelper.CreateParameter("id", order.id));
                // Logs the callback as a full URL with the signed query string and the receiver's
                // answer.
                CyriFen.Log.WriteSysLog("Temp\\CallBack", order.callbackurl + "?" + postdata + "\t返回：" + http_result);
            }
            catch (Exception ex)
            {
                // ex.ToString includes the stack trace, which helps place a failure between the
                // lookup, the request and the update.
                CyriFen.Log.WriteSysLog(@"Temp\Debug", ex.ToString());
            }
        }


        /// <summary>
        /// Appends a channel reply to the memo and releases the lock. Unlike TelOrderComplete, it
        /// never changes telorder_statu and never calls the completion procedure.
        /// </summary>
        public static void WriteLog(TelOrder order, string telapi_code,string telapi_name,string strMsg) {
            try
            {
                // telorder_editdate comes from the database clock through getdate(), while the
                // memo timestamp comes from the application clock. The two can differ if the
                // servers' clocks drift.
                string sqlLog = "update cyrifen_telorder set telorder_islock=0,telorder_editdate=getdate(),telorder_memo=isnull(telorder_memo,'')+@memo where id=@id ";
                DBHelper.ExecuteNonQuery(sqlLog,
                    DBHelper.CreateParameter("memo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + telapi_name + " 返回信息：" + strMsg + "\n"),
                    DBHelper.CreateParameter("id", order.id));
                // Uses the same line layout as the log in TelOrderComplete, without the user's
                // locked balance.
                Log.WriteSysLog("Temp\\" + telapi_code, order.orderno + "\t" + order.user + "\t" + order.telno + "\t" + order.money + "\t" + telapi_name + "\t返回：" + strMsg);
            }
            catch (Exception ex)
            {
                // On failure the exception text takes the place of the reply in the channel log.
                // The reply itself is then not recorded anywhere.
                Log.WriteSysLog("Temp\\" + telapi_code, order.orderno + "\t" + order.user + "\t" + order.telno + "\t" + order.money + "\t" + telapi_name + "\t" + ex.ToString());

            }
        }


        //返回结果
        public static string BuilderErrorMsg(string api, string errcode) {
            // A null code is handled before the channel switch. Its message is logged and returned
            // without the "code : message" layout used for every other result.
            if (errcode == null) {
                string nullstr = api + "异常，无返回代码,请人工核实";
                Log.WriteSysLog(@"Temp\Debug",nullstr);
                return api + "异常，无返回代码,请人工核实";
            }
            // errmsg starts as the untrimmed code. That is what an unknown api leaves in place and
            // what the default branches log before replacing it.
            string errmsg = errcode; 

            // Set only at the end of the try block or in the catch, so the method never returns
            // this empty initial value.
            string str="";
            try
            {
                // Trimming lets codes that carry spaces or line breaks match the case labels.
                // Matching is still exact and case-sensitive, so "SUCCESS" does not match
                // "success".
                errcode = errcode.Trim();
                // A code is only meaningful together with its channel. "001" means interface
                // closed for e138, incomplete parameters for vmapay and unknown user for lashou. A
                // null or unlisted api goes to the outer default.
                switch (api)
                {
                    case "e138":
                        switch (errcode)
                        {
                            case "001": errmsg = "接口关闭";
                                break;
                            case "002": errmsg = "IP未被授权";
                                break;
                            case "003": errmsg = "参数不完整";
                                break;
                            case "004": errmsg = "密钥串错误";
                                break;
                            case "005": errmsg = "没有对应产品，不支持此金额充值";
                                break;
                            case "006": errmsg = "余额不足";
                                break;
                            case "007": errmsg = "提交失败";
                                break;
                            case "008": errmsg = "提交成功";
                                break;
                            case "010": errmsg = "没有此用户或没开通接口业务 ";
                                break;
                            case "011": errmsg = "流水号已存在，请更换订单流水号";
                                break;
                            case "012": errmsg = "不支持此地区号码";
                                break;
                            default:
                                // Logs the raw code before errmsg is replaced, so unmapped codes
                                // can be collected.
                                Log.WriteSysLog(errmsg);
                                // The unmapped code is kept in the returned text, so the channel's
                                // reply stays traceable even without a mapping.
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    case "vmapay":
                        switch (errcode)
                        {
                            case "001": errmsg = "参数不完整";
                                break;
                            case "002": errmsg = "接口关闭";
                                break;
                            case "003": errmsg = "IP未被授权";
                                break;
                            case "004": errmsg = "签名错误";
                                break;
                            case "005": errmsg = "没有对应产品，不支持此金额充值";
                                break;
                            case "006": errmsg = "余额不足";
                                break;
                            case "007": errmsg = "提交失败";
                                break;
                            case "008": errmsg = "提交成功";
                                break;
                            case "010": errmsg = "没有此用户或已锁定 ";
                                break;
                            case "011": errmsg = "流水号已存在，请更换订单流水号";
                                break;
                            case "012": errmsg = "不支持该手机号充值";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    // esale answers with word codes instead of numbers, and the exact-match rule
                    // above applies to their letter case.
                    case "esale":
                        switch (errcode)
                        {
                            case "success": errmsg = "提交成功";
                                break;
                            case "lost": errmsg = "添加充值申请失败, 请使用查询接口核实订单是否已经存";
                                break;
                            case "sameorder": errmsg = "有相同订单号在充值队列中";
                                break;
                            case "ordererr": errmsg = "内部订单号格式错误";
                                break;
                            case "attrerr": errmsg = "参数异常";
                                break;
                            case "phoneerr": errmsg = "号码格式错误";
                                break;
                            case "moneyerr": errmsg = "充值金额格式错误";
                                break;
                            case "sellpriceerr": errmsg = "销售价格格式异常";
                                break;
                            case "dber": errmsg = "数据库连接异常 ,可能是 网络延时 或者 数据库异常";
                                break;
                            case "recordKeyerr": errmsg = "验证密匙错误";
                                break;
                            case "startTimeerr": errmsg = "起始时间参数异常";
                                break;
                            case "statuserr": errmsg = "用户接口未开放";
                                break;
                            case "signerr": errmsg = "用户数据签名标示异常";
                                break;
                            case "iperr": errmsg = "错误IP地址.需要开通IP绑定服务";
                                break;
                            case "nomoneyerr": errmsg = "用户预存款不足";
                                break;
                            case "phoneareaerr": errmsg = "充值号码与指定充值区域不符";
                                break;
                            case "areaerr": errmsg = "接口商未开通此区域面额或区域不支持请求的充值面额";
                                break;
                            case "areafix": errmsg = "区域面额维护导致";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    case "lashou":
                        switch (errcode)
                        {
                            case "000": errmsg = "提交成功";
                                break;
                            case "001": errmsg = "用户不存在";
                                break;
                            case "002": errmsg = "交易密码错误";
                                break;
                            case "003": errmsg = "用户已禁用";
                                break;
                            case "004": errmsg = "余额不足";
                                break;
                            case "005": errmsg = "订单号已存在";
                                break;
                            case "006": errmsg = "系统异常";
                                break;
                            case "101": errmsg = "数据库错误";
                                break;
                            case "201": errmsg = "IP拒绝访问";
                                break;
                            case "202": errmsg = "订单号格式错误 ";
                                break;
                            case "203": errmsg = "通知URL错误";
                                break;
                            case "301": errmsg = "暂无此面额缴费产品";
                                break;
                            case "303": errmsg = "地区维护";
                                break;
                            case "401": errmsg = "缺少参数";
                                break;
                            case "402": errmsg = "参数错误";
                                break;
                            case "403": errmsg = "充值金额错误";
                                break;
                            case "404": errmsg = "充值号码错误";
                                break;
                            case "405": errmsg = "签名错误";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    // zten uses four-digit codes. "0000" is success and every other listed code is
                    // a rejection.
                    case "zten":
                        switch (errcode)
                        {
                            case "0000":
                                errmsg = "提交成功";
                                break;
                            case "1100":
                                errmsg = "CPID错误";
                                break;
                            case "1000":
                                errmsg = "错误的交易类型";
                                break;
                            case "1001":
                                errmsg = "错误的号码运营商";
                                break;
                            case "1002":
                                errmsg = "错误的充值金额";
                                break;
                            case "1003":
                                errmsg = "错误的手机号码";
                                break;
                            case "1004":
                                errmsg = "省份编码错误";
                                break;
                            case "1005":
                                errmsg = "号码与运营商不匹配";
                                break;
                            case "1006":
                                errmsg = "错误的手机归属地";
                                break;
                            case "1007":
                                errmsg = "数字签名错误";
                                break;
                            case "1008":
                                errmsg = "错误的CP订单号 ";
                                break;
                            case "1009":
                                errmsg = "重复的订单提交";
                                break;
                            case "1010":
                                errmsg = "CP余额不足";
                                break;
                            case "1011":
                                errmsg = "该地区暂停充值服务";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    // Codes "0", "1", "2" and "9" describe recharge states (waiting, success, in
                    // progress, failed and refunded), while the 5xxx codes and 9999 are request
                    // errors.
                    case "shuka":
                        switch (errcode)
                        {
                            case "0":
                                errmsg = "等待充值";
                                break;
                            case "1":
                                errmsg = "充值成功";
                                break;
                            case "2":
                                errmsg = "充值中";
                                break;
                            case "9":
                                errmsg = "充值失败已退款";
                                break;
                            case "5001":
                                errmsg = "代理商不存在";
                                break;
                            case "5002":
                                errmsg = "代理商余额不足";
                                break;
                            case "5003":
                                errmsg = "此商品暂时不可购买";
                                break;
                            case "5004":
                                errmsg = "充值号码与所选商品不符";
                                break;
                            case "5005":
                                errmsg = "充值请求验证错误";
                                break;
                            case "5006":
                                errmsg = "代理商订单号重复";
                                break;
                            case "5007":
                                errmsg = "所查询的订单不存在";
                                break;
                            case "5008":
                                errmsg = "交易亏损不能充值";
                                break;
                            case "5009":
                                errmsg = "Ip不符";
                                break;
                            case "5010":
                                errmsg = "商品编号与充值金额不符";
                                break;
                            case "5011":
                                errmsg = "商品数量不支持";
                                break;
                            case "5012":
                                errmsg = "缺少必要参数或参数值不合法";
                                break;
                            case "9999":
                                errmsg = "未知错误,需进入平台查询核实";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;
                    
                    // Codes can be negative and are compared as exact strings, so "-01" or "+1"
                    // fall to the default branch.
                    case "jiaofeitong":
                        switch (errcode) 
                        {
                            case "-100": errmsg = "网络初始化失败";
                                break;
                            case "-99": errmsg = "用户登陆失败";
                                break;
                            case "0": errmsg = "提交成功";
                                break;
                            case "-1": errmsg = "失败";
                                break;
                            case "1": errmsg = "充值命令已发送，服务器未返回信息";
                                break;
                            case "2": errmsg = "运营商充值账户余额不足";
                                break;
                            case "3": errmsg = "账户余额不足";
                                break;
                            case "6": errmsg = "暂不支持该运营商的缴费";
                                break;
                            case "7": errmsg = "连接该运营商设备失败";
                                break;
                            case "8": errmsg = "同一号码在 2 分钟内不能重复充值";
                                break;
                            case "10": errmsg = "该帐号不能在此计算机缴费 ";
                                break;
                            case "11": errmsg = "第三方订单号重复";
                                break;
                            case "41":
                            case "42":
                            // "41", "42" and "43" share one message through empty case labels
                            // falling through to this one.
                            case "43": errmsg = "缴费通未知错误";
                                break;
                            case "44": errmsg = "用户未登陆";
                                break;
                            case "8270664": errmsg = "未初始化";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    case "tengyi":
                        switch (errcode) 
                        {
                            case "000": errmsg = "订单提交成功";
                                break;
                            case "001": errmsg = "无此合作商";
                                break;
                            case "002": errmsg = "合作商未开通权限";
                                break;
                            case "003": errmsg = "数据核验出错";
                                break;
                            // Codes 004, 006 and 008 map to an empty message, so the result reads
                            // e.g. "004 : " with nothing after the separator.
                            case "004": errmsg = "";
                                break;
                            case "005": errmsg = "充值号码不允许为空";
                                break;
                            case "006": errmsg = "";
                                break;
                            case "007": errmsg = "合作商订单号重复";
                                break;
                            case "008": errmsg = "";
                                break;
                            case "100": errmsg = "订单未处理";
                                break;
                            case "101": errmsg = "订单充值失败";
                                break;
                            case "102": errmsg = "订单处理中";
                                break;
                            case "103": errmsg = "订单充值成功";
                                break;
                            case "104": errmsg = "订单冲正";
                                break;
                            case "105": errmsg = "订单需人工核对";
                                break;
                            case "106": errmsg = "系统异常";
                                break;
                            case "107": errmsg = "订单不存在";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    // Codes are compared with their leading zeros, and the unlisted "0011" takes
                    // the default branch.
                    case "jiujiu":
                        switch (errcode)
                        {
                            case "0000": errmsg = "提交成功";
                                break;
                            case "0001": errmsg = "参数错误";
                                break;
                            case "0002": errmsg = "代理商ID不存在";
                                break;
                            case "0003": errmsg = "访问被拒绝";
                                break;
                            case "0004": errmsg = "交易序号重复";
                                break;
                            case "0005": errmsg = "签名验证失败";
                                break;
                            case "0006": errmsg = "余额不足";
                                break;
                            case "0007": errmsg = "没有该产品";
                                break;
                            case "0008": errmsg = "充值失败";
                                break;
                            case "0009": errmsg = "没有权限访问该服务";
                                break;
                            case "0010": errmsg = "超时取消充值";
                                break;
                            case "0012": errmsg = "交易订单不存在";
                                break;
                            case "-1": errmsg = "久久系统错误";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;

                    case "ejiaofei":
                        switch (errcode)
                        {
                            case "0": errmsg = "提交成功";
                                break;
                            case "1003": errmsg = "用户ID错误";
                                break;
                            case "1004": errmsg = "用户IP错误";
                                break;
                            case "1005": errmsg = "用户接口已关闭";
                                break;
                            case "1006": errmsg = "加密结果错误";
                                break;
                            case "1007": errmsg = "订单号不存在";
                                break;
                            case "1008": errmsg = "产品编号错误";
                                break;
                            case "1010": errmsg = "超过最大数量";
                                break;
                            case "1011": errmsg = "号码归属地未知";
                                break;
                            case "1013": errmsg = "手机对应的商品有误或者没有上架";
                                break;
                            case "1014": errmsg = "无法找到手机归属地";
                                break;
                            case "9999": errmsg = "易缴费系统错误";
                                break;
                            default:
                                Log.WriteSysLog(errmsg);
                                errmsg = "提交失败,失败信息" + errcode;
                                break;
                        }
                        break;
                    // An unknown api logs nothing and keeps errmsg as the original untrimmed code.
                    // Example: api "abc" with errcode " 7 " gives "7 :  7 ".
                    default:
                        break;
                }
                // Results read "code : message". Example: e138 with "006\r\n" is trimmed to "006",
                // so the result is "006 : " followed by the insufficient-balance text.
                str = errcode + " : " + errmsg;
            }
            catch (Exception ex)
            {
                // The api name and the full exception go to the debug log. The returned text
                // leaves out the code, so it cannot be told apart from the null-code result by
                // code.
                string errstr = api + " " + ex.ToString();
                CyriFen.Log.WriteSysLog(@"Temp\Debug", errstr);
                str = api + "异常，无返回代码";
            }
            // Never returns null, since every path assigns a concatenated string to str.
            return str;
        }
    }
}
