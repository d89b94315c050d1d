/*
 * Starts the WinForms application and holds the process-wide state the rest of the program reads:
 * the parsed device library, the web bridge and the two message handlers taken from it, the
 * idle/busy and load/online status, and a mutex for socket sends. Main runs InitResource before it
 * creates MainForm, so every one of these statics is set before any form code runs. When a
 * command-line argument is given, the first one goes to MainForm.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using IOConfigTool.common;
using IOConfigTool.util;

namespace IOConfigTool
{
    public static class Program
    {
        /// <summary>
        /// 工作状态: 同一时刻只进行一个设备操作
        /// </summary>
        public enum WORK_STATUS
        {
            IDLE,
            BUSY
        }

        /// <summary>
        /// 系统步骤: 加载工程(文件模式) / 在线(扫描或上载成功)
        /// </summary>
        public enum SYSTEM_STEP_STATUS
        {
            STEP_LOADPRO,
            STEP_ONLINE
        }

        /// <summary>
        /// 软件版本信息(发送到web)
        /// </summary>
        public class SoftwareInfo
        {
            public string version { get; set; }
        }

        public static ParseXML configXml;
        public static Bridge webBridge;
        public static PackageConfigData getPackageConfigData;
        public static AnalysisLowerComputerMsg getAnalysisLCMsg;
        public static WORK_STATUS workStatus = WORK_STATUS.IDLE;
        public static SYSTEM_STEP_STATUS sysStepStatus = SYSTEM_STEP_STATUS.STEP_LOADPRO;
        /// <summary>
        /// Created without an owner (false), so each sender must acquire it and release it around
        /// its own send.
        /// </summary>
        public static Mutex sockSendLock = new Mutex(false);
        public static bool SysIsOnline = false;
        public static bool needRefreshCouplerData = false;

        /// <summary>
        /// 应用程序的主入口点。参数: 工程文件路径(可选)
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Must come before MainForm is built, because the form can read configXml and
            // webBridge as soon as it exists.
            InitResource();
            // Only args[0] is used and any further arguments are ignored.
            Application.Run(args.Length > 0 ? new MainForm(args[0]) : new MainForm());
        }

        /// <summary>
        /// 按顺序加载: 配置, 日志, 语言, 设备库, web桥接对象
        /// </summary>
        public static void InitResource()
        {
            // The language loaded two lines below comes from PublicPrarm.curLanguageType, which is
            // read only after GetConfigIni has run.
            PublicPrarm.GetConfigIni();
            log4net.Config.XmlConfigurator.Configure();
            TranslationManagerUtil.LoadLanguageFile(PublicPrarm.curLanguageType);
            configXml = new ParseXML();
            configXml.InitXmlDoc();
            webBridge = new Bridge();
            // Both handlers come from the one Bridge instance, so they can only be taken after
            // webBridge has been created.
            getAnalysisLCMsg = webBridge.GetAnalysisLowerComputerMsg();
            getPackageConfigData = webBridge.GetPackageConfigData();
        }
    }
}
