/*
 * Drives the WinAPI connect, login, pay and lookup calls for the "jiaofeitong" channel. It takes a
 * host and port from that channel's submit URL and its user and key from the channel settings. The
 * IsInitial and IsLogin flags and the mutex are static, so every instance shares one connection
 * state, and PhonePay and Search run one at a time across threads. Both public calls first retry
 * Initial and Login when a flag is false, then report -100 or -99 if that retry still failed.
 */
using CyriFen;
using System;
using System.Threading;

namespace TelOrderAuto {
    class JFT {
        static Mutex mux = new Mutex();
        TelApi api = new TelApi();

        public static bool IsInitial { get; set; }

        public static bool IsLogin { get; set; }

        public void Initial() {
            api = api.GetTelApi("jiaofeitong");
            string ip = "";
            int port = 0;
            string url = api.submiturl;
            // submiturl must be exactly "host:port"; "host:9000" splits into two parts. Any other
            // part count, such as a URL with a scheme, clears both flags and returns.
            string[] urlMsg = url.Split(':');
            if (urlMsg.Length != 2) {
                IsInitial=false;
                IsLogin = false;
                return;
            }


            ip = urlMsg[0];
            port = Convert.ToInt32(urlMsg[1]);
            // Connects only while not yet initialized, and InitNet returning 0 counts as success.
            // Later calls skip this until PhonePay clears IsInitial.
            if (!IsInitial&& urlMsg.Length==2) {
                IsInitial = WinAPI.InitNet(ip, port) == 0;
            }
        }

        public void Login() {
            string user = api.GetTelApi("jiaofeitong").user;

            string key = api.key;

            if (!IsInitial) {
                Initial();
            }
            // Login counts as done only when WinAPI.Login returns 0. Any other result leaves
            // IsLogin false, so the next PhonePay or Search tries again.
            IsLogin = WinAPI.Login(user, key) == 0;

        }

        public string PhonePay(string telName, int money, string orderNo) {
            string code = "";
            // Exceptions inside the try are caught, so control still reaches ReleaseMutex after a
            // failed call.
            mux.WaitOne();
            try {
                if (!IsInitial) {
                    Initial();
                }
                if (!IsLogin) {
                    Login();
                }
                // These negative codes come from this class, not from the library: -100 means
                // connecting still failed after the retry, and -99 means login failed.
                if (!IsInitial) {
                    code = "-100";
                }
                else if (!IsLogin) {
                    code = "-99";
                }
                else {
                    int trjnMainID = 0;
                    int errcode = -101;
                    // Only the result code is used. The provider's transaction id written back
                    // into trjnMainID is ignored.
                    errcode = WinAPI.PhonePay(telName, money, 1, orderNo, ref trjnMainID);

                    code = errcode.ToString();
                    if (errcode == -1) {//-1初始化失败
                        // Clearing both flags makes the next PhonePay or Search reconnect and log
                        // in again.
                        IsInitial = false;
                        IsLogin = false;
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLog(@"Temp\jiaofeitongDebug", ex.Message);
                // An exception yields an empty code, which Send.jiaofeitong treats as a failure
                // that completes the order with status -1.
                code = "";
            }
            mux.ReleaseMutex();
            return code;
            }
        public int Search(string orderNo) {
            int status = -100;
            mux.WaitOne();
            try {
                if (!IsInitial) {
                    Initial();
                }
                if (!IsLogin) {
                    Login();
                }

                if (!IsInitial) {
                    status = -100;
                }
                else if (!IsLogin) {
                    status = -99;
                }
                else {
                    // The library's status for the order number is returned unchanged.
                    status = WinAPI.GetRecordByThirdTrjn(orderNo);
                }
            }
            catch(Exception ex) {
                Log.WriteLog(@"Temp\jiaofeitongDebug", ex.Message);
                status = -100;
            }
            mux.ReleaseMutex();
            return status;
            }
        }
}
