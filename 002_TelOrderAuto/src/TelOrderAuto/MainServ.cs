/*
 * Runs as a Windows service with three background polling loops that share the IsRun flag and the
 * Refresh interval. The send loop reads orders from cyrifen_TelOrderGetSend and hands each one to
 * the Send method for its channel. The search loop does the same with cyrifen_TelOrderGetSearch
 * and the Search methods. The callback loop passes cyrifen_TelOrderGetCallBack rows to
 * Common.CallBack. Every handler is started with BeginInvoke, so a loop never waits for a
 * channel's reply. Orders whose channel cannot be found are closed at once through
 * cyrifen_TelOrderComplete with status -1.
 */
using CyriFen;
using System;
using System.ComponentModel;
using System.Data;
using System.ServiceProcess;
using System.Threading;

namespace TelOrderAuto
{
  public  class MainServ : ServiceBase
    {
      private IContainer components = null;

        /// <summary>
        /// 线程运行开关
        /// </summary>
        private bool IsRun = false;
        /// <summary>
        /// 刷新时间
        /// </summary>
        private short Refresh;

      /// <summary>
      /// 异步发送委托
      /// </summary>
      /// <param name="order"></param>
      /// <param name="api"></param>
      private delegate void AsyncTelOrderSendFunction(TelOrder order,TelApi api);

      /// <summary>
      /// 异步查询委托
      /// </summary>
      /// <param name="order"></param>
      /// <param name="api"></param>
      private delegate void AsyncTelOrderSearchFunction(TelOrder order, TelApi api);

      /// <summary>
      /// 异步回调委托
      /// </summary>
      /// <param name="order"></param>
      private delegate void AsyncTelOrderCallBackFunction(TelOrder order);

      /// <summary>
      /// Uses the usual designer pattern: the components container is disposed only on an explicit
      /// Dispose, not from a finalizer.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
          if (disposing && (components != null))
          {
              components.Dispose();
          }
          base.Dispose(disposing);
      }

      /// <summary>
      /// ServiceName identifies this service to the service control manager.
      /// </summary>
      private void InitializeComponent()
      {
          this.components = new System.ComponentModel.Container();
          this.ServiceName = "MainServ";
      }

      public MainServ()
      {
          InitializeComponent();
      }

      /// <summary>
      /// Each pass fetches a batch, dispatches every row without waiting, pauses 200 ms after each
      /// row, then sleeps Refresh seconds. With Refresh 5 and 10 rows, one pass takes about 2 s of
      /// dispatching plus 5 s of sleep.
      /// </summary>
      private void DoStart() {
          while (IsRun)
          {
              try
              {
                  // A null or empty table skips straight to the sleep.
                  DataTable table = DBHelper.ExecuteReader("cyrifen_TelOrderGetSend");
                  if (table != null && table.Rows.Count > 0)
                  {
                      foreach (DataRow Row in table.Rows)
                      {
                          TelOrder order = new TelOrder();
                          order.id = Row["id"].ToString();
                          order.operators = Row["telorder_operators"].ToString();
                          order.province = Row["telorder_province"].ToString();
                          order.orderno = Row["telorder_orderno"].ToString();
                          // Money is read as a double and formatted with "f0", so a stored 50.00
                          // becomes "50" and fractions are rounded to whole units. The Send
                          // methods put this string directly into requests and signatures. A
                          // DBNull here or in price or fanli throws, the outer catch logs it, and
                          // the rest of the batch waits for the next poll.
                          order.money = Convert.ToDouble(Row["telorder_money"]).ToString("f0");
                          order.telno = Row["telorder_telno"].ToString();
                          order.user = Row["telorder_user"].ToString();
                          // Trimming and lower-casing let the key match the lower-case case labels
                          // below; " VMAPay" becomes "vmapay". The Send methods also pass
                          // order.api to Common.BuilderErrorMsg.
                          order.api = Row["telorder_api"].ToString().Trim().ToLower();
                          order.apiall = Row["telorder_apiall"].ToString();
                          order.price = Convert.ToDecimal(Row["telorder_price"]);
                          order.fanli = Convert.ToDecimal(Row["telorder_fanli"]);

                          // strApi must be normalized the same way as order.api, because the
                          // switch uses strApi while the handlers use order.api.
                          string strApi = Row["telorder_api"].ToString().Trim().ToLower();
                          TelApi api = new TelApi();
                          // GetTelApi loads the channel settings by name. A null result, or isok
                          // being false, sends the order to the else branch.
                          api = api.GetTelApi(strApi);

                          if (api != null&&api.isok)
                          {
                              // A channel that is found and enabled but has no case here is
                              // neither dispatched nor completed in this pass.
                              switch (strApi)
                              {
                                  case "vmapay":
                                      AsyncTelOrderSendFunction function = new AsyncTelOrderSendFunction(Send.vmapay);
                                      // BeginInvoke runs the handler on a thread pool thread and
                                      // returns at once. It is called with no callback and no
                                      // EndInvoke, so each handler must record its own outcome and
                                      // catch its own exceptions. A new order and api object is
                                      // created for each row, so the handler has sole use of them.
                                      function.BeginInvoke(order, api, null, null);
                                      break;

                                  case "lashou":
                                      function = new AsyncTelOrderSendFunction(Send.lashou);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "e138":
                                      function = new AsyncTelOrderSendFunction(Send.e138);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "vbestpay":
                                      function = new AsyncTelOrderSendFunction(Send.vbestpay);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "jiujiu":
                                      function = new AsyncTelOrderSendFunction(Send.jiujiu);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "jiaofeitong":
                                      function = new AsyncTelOrderSendFunction(Send.jiaofeitong);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "esale":
                                      function = new AsyncTelOrderSendFunction(Send.esale);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "shan":
                                      function = new AsyncTelOrderSendFunction(Send.shan);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "ejiaofei":
                                      function = new AsyncTelOrderSendFunction(Send.ejiaofei);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                              }
                          }
                          else
                          {
                              // The memo is the current local time as yyyy-MM-dd HH:mm:ss, then a
                              // tab and the message, then a newline.
                              string memo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t没有找到相对应的充值通道\n";

                              // The order is closed in the database with statu -1 first, and then
                              // its orderno, user, telno, money and channel key are written,
                              // tab-separated, to the Send log.
                              DBHelper.ExecuteScalar("cyrifen_TelOrderComplete", 
                                  DBHelper.CreateParameter("statu", -1),
                                  DBHelper.CreateParameter("id", order.id),
                                  DBHelper.CreateParameter("memo", memo));

                              Log.WriteSysLog(@"Temp\Send", order.orderno + "\t" + order.user + "\t" + order.telno + "\t" + order.money 
                                  + "\t" + strApi + "\t没有相应的充值通道");
                          }
                          // The 200 ms pause spaces out dispatches, so a large batch does not
                          // start every channel request at the same moment.
                          Thread.Sleep(200);
                      }
                  }
              }
              catch (Exception ex)
              {
                  // Any exception ends the current batch, but the loop still sleeps and polls
                  // again, so one bad row does not stop the thread.
                  Log.WriteSysLog(@"Temp\Debug", ex.ToString());
              }

              // The sleep also runs after a failure, so the database is polled at most once per
              // Refresh seconds plus dispatch time.
              Thread.Sleep(1000 * Refresh);
          }
      }

      /// <summary>
      /// Follows the same shape as DoStart for orders to query, with one difference: a channel only
      /// has to exist, because isok is not checked. A disabled channel therefore still has its
      /// orders queried.
      /// </summary>
      private void DoSearch()
      {
          while (IsRun)
          {
              try
              {
                  DataTable table = DBHelper.ExecuteReader("cyrifen_TelOrderGetSearch");
                  if (table != null && table.Rows.Count > 0)
                  {
                      foreach (DataRow Row in table.Rows)
                      {
                          TelOrder order = new TelOrder();
                          order.id = Row["id"].ToString();
                          order.operators = Row["telorder_operators"].ToString();
                          order.province = Row["telorder_province"].ToString();
                          order.orderno = Row["telorder_orderno"].ToString();
                          order.money = Convert.ToDouble(Row["telorder_money"]).ToString("f0");
                          order.telno = Row["telorder_telno"].ToString();
                          order.user = Row["telorder_user"].ToString();
                          order.api = Row["telorder_api"].ToString().Trim().ToLower();
                          order.apiall = Row["telorder_apiall"].ToString();
                          order.price = Convert.ToDecimal(Row["telorder_price"]);
                          order.fanli = Convert.ToDecimal(Row["telorder_fanli"]);

                          string strApi = Row["telorder_api"].ToString().Trim().ToLower();
                          TelApi api = new TelApi();
                          api = api.GetTelApi(strApi);

                          // Null is the only case that closes the order here; a found channel
                          // without a matching case is skipped.
                          if (api != null)
                          {
                              switch (strApi)
                              {
                                  case "vmapay":
                                      AsyncTelOrderSearchFunction function = new AsyncTelOrderSearchFunction(Search.vmapay);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "lashou":
                                      function = new AsyncTelOrderSearchFunction(Search.lashou);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "e138":
                                      function = new AsyncTelOrderSearchFunction(Search.e138);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "vbestpay":
                                      function = new AsyncTelOrderSearchFunction(Search.vbestpay);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "jiujiu":
                                      function = new AsyncTelOrderSearchFunction(Search.jiujiu);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "jiaofeitong":
                                      function = new AsyncTelOrderSearchFunction(Search.jiaofeitong);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "esale":
                                      function = new AsyncTelOrderSearchFunction(Search.esale);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "shan":
                                      function = new AsyncTelOrderSearchFunction(Search.shan);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                                  case "ejiaofei":
                                      function = new AsyncTelOrderSearchFunction(Search.ejiaofei);
                                      function.BeginInvoke(order, api, null, null);
                                      break;
                              }
                          }
                          else
                          {
                              // A missing channel closes the order with statu -1 and writes to the
                              // Search log instead of the Send log.
                              string memo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t没有找到相对应的查询通道\n";

                              DBHelper.ExecuteScalar("cyrifen_TelOrderComplete",
                                  DBHelper.CreateParameter("statu", -1),
                                  DBHelper.CreateParameter("id", order.id),
                                  DBHelper.CreateParameter("memo", memo));

                              Log.WriteSysLog(@"Temp\Search", order.orderno + "\t" + order.user + "\t" + order.telno + "\t" + order.money
                                  + "\t" + strApi + "\t没有相应的查询通道");
                          }
                          Thread.Sleep(200);
                      }
                  }
              }
              catch (Exception ex)
              {
                  Log.WriteSysLog(@"Temp\Debug", ex.ToString());
              }

              Thread.Sleep(1000 * Refresh);
          }
      }
      /// <summary>
      /// Performs no channel lookup. Each row only fills the fields a callback uses, and is passed
      /// to Common.CallBack asynchronously with the same 200 ms spacing.
      /// </summary>
      private void DoCallBack()
      {
          while (IsRun)
          {
              try
              {
                  DataTable table = DBHelper.ExecuteReader("cyrifen_TelOrderGetCallBack");
                  if (table != null && table.Rows.Count > 0)
                  {
                      foreach (DataRow Row in table.Rows)
                      {
                          TelOrder order = new TelOrder();
                          order.id = Row["id"].ToString();
                          order.callbackurl = Row["telorder_callbackurl"].ToString();
                          order.statu = Row["telorder_statu"].ToString();
                          order.serialno = Row["telorder_serialno"].ToString();
                          // The amount uses the same "f0" conversion as the other loops, so a
                          // callback reports 50.00 as "50".
                          order.money = Convert.ToDouble(Row["telorder_money"]).ToString("f0");
                          order.telno = Row["telorder_telno"].ToString();
                          order.user = Row["telorder_user"].ToString();


                          AsyncTelOrderCallBackFunction function = new AsyncTelOrderCallBackFunction(Common.CallBack);
                          function.BeginInvoke(order, null, null);

                          Thread.Sleep(200);
                      }
                  }
              }
              catch (Exception ex)
              {
                  Log.WriteSysLog(@"Temp\Debug", ex.ToString());
              }

              Thread.Sleep(1000 * Refresh);
          }
      }
      /// <summary>
      /// Logs the start, copies settings, then starts the loops. The loops read Refresh and IsRun
      /// from their first pass, so both must be set before any thread starts.
      /// </summary>
      protected override void OnStart(string[] args)
      {
          Log.WriteSysLog(@"Temp\Debug", "服务开始");

          // A Refresh of 0 makes every loop poll again with no pause between batches.
          this.Refresh = AppConfig.Instance.Refresh;
  
          // IsRun must be true before the threads start, or each while condition would fail at
          // once and the loop would exit.
          this.IsRun = true;
          Thread startThread = new Thread(new ThreadStart(DoStart));
          // Background threads do not keep the process alive once the service has stopped, even
          // while a loop is asleep.
          startThread.IsBackground = true;
          startThread.Start();


          Thread searchThread = new Thread(new ThreadStart(DoSearch));
          searchThread.IsBackground = true;
          searchThread.Start();


          Thread callBackThread = new Thread(new ThreadStart(DoCallBack));
          callBackThread.IsBackground = true;
          callBackThread.Start();
      }

      protected override void OnStop()
      {
          // The flag is only checked at the top of each loop. A loop that is mid-batch or
          // mid-sleep finishes that first, and handlers already started with BeginInvoke keep
          // running.
          this.IsRun = false;
          Log.WriteSysLog(@"Temp\Debug", "服务停止");
      }
  }
}
