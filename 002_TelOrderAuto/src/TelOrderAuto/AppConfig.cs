/*
 * Reads the Refresh app setting once, when the static Instance is created, and shares that value.
 * MainServ multiplies it by 1000 to get a sleep in milliseconds.
 */
using System.Configuration;
using System;
using System.Security.Cryptography;

namespace TelOrderAuto
{
    /// <summary>
    /// 应用程序配置
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 刷新时间
        /// </summary>
        public short Refresh { get; set; }

        private AppConfig()
        { // 初始化变量
            // 读取AppSettings设置

            // 刷新时间
            this.Refresh = Convert.ToInt16(ConfigurationManager.AppSettings["Refresh"]);

        }

        public static AppConfig Instance = new AppConfig(); //实例初始化
    }
}
