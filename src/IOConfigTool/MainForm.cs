/*
 * Hosts a WebView2 page that acts as the whole user interface of the I/O configuration tool, and
 * connects that page to the device, project, upgrade and XML helpers. The page posts JSON strings
 * carrying a "key". DealWebPostMsg dispatches on that key to a helper, and each reply goes back
 * through PostWebMessageAsJson. The timerTick timer, hooked to TimerRefeshData in
 * InitializeComponent, drives periodic warning polling, online/offline detection, process-data
 * refresh and upgrade progress reports. Program.workStatus and Program.sockSendLock keep those
 * polls from overlapping with handler work. Device scans run as thread-pool tasks and report back
 * through the GetDiscoverDevice event, which UpDeviceData marshals onto the UI thread. Much of the
 * state is shared through the static mainForm, Program fields and PublicPrarm flags, and several
 * handlers reuse the same instance fields.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using IOConfigTool.service;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ProjectStruc;
using CCWin;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
using System.Text.RegularExpressions;
using Timer = System.Windows.Forms.Timer;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Drawing.Drawing2D;
using IOConfigTool.model;
using IOConfigTool.model.coupler;
using IOConfigTool.model.monitor;
using IOConfigTool.model.module;
using IOConfigTool.model.system;
using IOConfigTool.control;
using IOConfigTool.common;
using IOConfigTool.dto;
using IOConfigTool.dto.device;
using IOConfigTool.dto.web;
using IOConfigTool.dto.web.xml;
using IOConfigTool.dto.web.EtherCAT;
using static IOConfigTool.dto.device.CouplerDTO;
using IOConfigTool.util;
using static IOConfigTool.util.ErrorManagement;
using IOConfigTool.model.EtherCAT;


namespace IOConfigTool
{
    public partial class MainForm : Skin_Mac
    {
        /// <summary>
        /// Created by InitializeAsync or InitializeNewAsync. Its CoreWebView2 is only usable after
        /// EnsureCoreWebView2Async has completed, and every PostWebMessageAsJson call in this class
        /// goes through it.
        /// </summary>
        public WebView2 webView;
        /// <summary>
        /// Splash image that fills the form while the page loads. WebViewNavigationCompleted hides
        /// it once navigation has succeeded.
        /// </summary>
        public PictureBox backImg;
        /// <summary>
        /// Set to the current instance by either constructor before InstallWebview2Async is
        /// started, because that static helper and updateUpgradProcessBar reach the form through
        /// this field.
        /// </summary>
        public static MainForm mainForm;
        /// <summary>
        /// Signature for reporting scan results: the JSON to post to the page, then the log-bar
        /// type and text that UpDeviceData shows.
        /// </summary>
        public delegate void DiscoverDevice(string discoverDevicesInfo, string type, string info);
        /// <summary>
        /// Takes only a key string. AnalysisNotiseEvent is the handler, and it recognises
        /// "GetFrontedStructData" and "GetFrontedStructDataToCheckOnline".
        /// </summary>
        public delegate void MessageEventHandler(string message);
        /// <summary>
        /// Local page under the startup folder. Navigation to it starts only after the WebView2
        /// environment has been created.
        /// </summary>
        public string urlpath = Application.StartupPath + @"\build\index.html";
        /// <summary>
        /// Shared serial service instance. The closeProBtn handler closes it when the current
        /// connection is serial.
        /// </summary>
        SerialService serialService = SerialService.serialServiceInstance;
        /// <summary>
        /// Result of the last full topology check done in AnalysisNotiseEvent. closeProBtn resets
        /// it to true, and it feeds PublicPrarm.consistented.
        /// </summary>
        bool consistented = true;
        /// <summary>
        /// Page id of the module whose status was last requested. RefreshCurPage and
        /// RefreshProcedureData reuse it for later refreshes without a new request.
        /// </summary>
        private string publicWebModuleID = string.Empty;
        /// <summary>
        /// One log writer for this form. It writes log files and, through SetWebLogBarMsg, the log
        /// bar on the page.
        /// </summary>
        WriteLog writeLog = new WriteLog();
        /// <summary>
        /// Carries out coupler-side operations: Profinet and EtherCAT identify/config/state,
        /// topology checks, compatible-node connect and switch reboot.
        /// </summary>
        CouplerControl couplerControl = new CouplerControl();
        /// <summary>
        /// Handles the compatible-node XML list, import, update, delete and init requests.
        /// </summary>
        XmlNodeControl xmlNodeControl = new XmlNodeControl();
        /// <summary>
        /// Builds the status-page payload (statusDatas) for one module, and initialises the module
        /// table after a scan.
        /// </summary>
        PackageStatusMonitor packageStatusMonitor = new PackageStatusMonitor();
        /// <summary>
        /// Polls device warnings. RefreshWarnData treats its return value as the online/offline
        /// signal.
        /// </summary>
        PackageWarningData packageWarningData = new PackageWarningData();
        /// <summary>
        /// Loads firmware files and runs upgrades. Its file dialog is used by importFileBtn.
        /// </summary>
        OpenUpgradeFile openUpgradeFile = new OpenUpgradeFile();
        OpenProject openProject = new OpenProject();
        SaveProject saveProject = new SaveProject();
        /// <summary>
        /// Counts timer ticks so that RefreshWarnData does real work only once every cycleTimes
        /// ticks.
        /// </summary>
        public int warnTimerCount = 0;
        /// <summary>
        /// Counts timer ticks so that upgrade progress is reported only every tenth tick.
        /// </summary>
        public int upgradTimerCount = 0;
        /// <summary>
        /// Starts true, so the first successful warning poll runs the "back online" branch: it
        /// refreshes the page, checks debug mode and writes the Timer_1 log.
        /// </summary>
        bool isOffLine = true;//系统是否离线
        /// <summary>
        /// Set when the system drops offline, so that on reconnection the page structure is checked
        /// again with GetFrontedStructData.
        /// </summary>
        bool needCheckTopology = false;
        /// <summary>
        /// Percentage placed in every upgrateResult message that updateUpgradProcessBar posts.
        /// </summary>
        public int upgradPersent = 0;
        /// <summary>
        /// Result code of the last upgrade. 0 selects the success sequence in
        /// updateUpgradProcessBar, and any other value selects the failure report. It is reset to
        /// -1 after each final report.
        /// </summary>
        public int upgradPersentRet = -1;
        /// <summary>
        /// Upgrade reporting state. INIT posts nothing, STARTING posts progress on every tenth
        /// tick, and END posts the final result and then returns to INIT.
        /// </summary>
        public enum UPGRAD_STATUS
        {
            INIT = 0,
            STARTING,
            END
        }
        /// <summary>
        /// Current upgrade state, read and reset by updateUpgradProcessBar.
        /// </summary>
        public UPGRAD_STATUS upgradingFile = UPGRAD_STATUS.INIT;

        /// <summary>
        /// Reference width and height that MainForm_Resize divides the current size by to get the
        /// scale factors passed to setControls.
        /// </summary>
        private float x;
        private float y;
        /// <summary>
        /// Log-bar type and text shared by many handlers and scan tasks. Each path sets them just
        /// before it uses them, so their values are only meaningful right after assignment.
        /// </summary>
        public string logType;
        public string log;
        /// <summary>
        /// Raw string of the message being handled. Several handlers pass the whole string on to a
        /// controller instead of only the data part.
        /// </summary>
        private string msgFromWeb;
        /// <summary>
        /// Module context (MAC, name, IP) of the status page. These stay null until the first
        /// RequestStatusData, and RefreshProcedureData does nothing while any of them is null.
        /// </summary>
        private string moduleMac;
        private int moduleId;
        private int moduleIONum;
        private string ipAddr;
        private string moduleName;
        private string moduleStatus;
        /// <summary>
        /// Value of the "key" property of the current web message, which selects the branch in
        /// DealWebPostMsg.
        /// </summary>
        private string keyValue;
        /// <summary>
        /// The "data" property of the current web message, as text. It is forced empty for a few
        /// keys. If a message has no data property, the value from the previous message is kept.
        /// </summary>
        private string data;
        /// <summary>
        /// Upgrade-file dialog result, posted back to the page after a file is chosen.
        /// </summary>
        UpgradeFileInfo returnToWebMsg;
        /// <summary>
        /// Project data returned by the open-project dialog and posted to the page.
        /// </summary>
        SendProData returnWebMsg;
        /// <summary>
        /// proData message built from a project file when the form is opened with a project path.
        /// </summary>
        SendProData sendProData;
        /// <summary>
        /// Assigned from the EtherCAT service singleton by ScanByEtherCATAsync. RefreshWarnData
        /// reuses it to re-initialise EtherCAT after a reconnect.
        /// </summary>
        private EtherCatService etherCatService;
        /// <summary>
        /// Label and type of the last project object parsed, overwritten by each object matched in
        /// a loop.
        /// </summary>
        public string labelPro;
        public string typePro;
        /// <summary>
        /// System.Timers.Timer, so CleanUpLogFiles runs on a thread-pool thread and not on the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer logCleanupTimer;
        public string statusCode;
        /// <summary>
        /// Cursor position inside the drag panel when the button went down. PanelMouseMove measures
        /// its movement from this point.
        /// </summary>
        private Point mPoint;
        /// <summary>
        /// Status values sent in systemStatus messages: "1" for online and "0" for offline.
        /// </summary>
        public const string SystemOnline = "1";
        public const string SystemOffline = "0";
        /// <summary>
        /// Number of consecutive failed warning polls that is tolerated. With the count starting at
        /// 0, the third failed poll in a row (queryNum 0→1, 1→2, then 2 ≥ 2) marks the system
        /// offline.
        /// </summary>
        public const int queryLimitNum = 2;
        /// <summary>
        /// Consecutive failed poll count. It is reset to 0 by any successful poll and after
        /// declaring offline.
        /// </summary>
        public static int queryNum = 0;
        /// <summary>
        /// Online state last posted to the page. SendSystemStatus posts only when it changes, and
        /// scans reset it to false so that the next online state is sent again.
        /// </summary>
        private bool lastSystemStatus = false;
        /// <summary>
        /// Set when an EtherCAT system goes offline. While it is true, warning polling is skipped
        /// and RefreshWarnData retries EtherCAT initialisation.
        /// </summary>
        private bool needECInit = false;
        /// <summary>
        /// Tick divider for warning polls. With the WinForms timer default interval of 100 ms (the
        /// interval is not changed in InitializeComponent), that is one poll every 500 ms.
        /// </summary>
        private int cycleTimes = 5;
        /// <summary>
        /// Last systemStatus message built by SendSystemStatus.
        /// </summary>
        public SystemStatusSendToWeb systemStatusSendToWeb;

        //窗体和控件高度
        public const int windowWidth = 1200;
        /// <summary>
        /// Title-bar layout in pixels. The drag panel starts at x = 285 and is 805 wide, which
        /// leaves 110 for the right-side buttons: 285 + 805 + 110 = 1200 = windowWidth.
        /// MainForm_SizeChanged keeps that split when the form is resized.
        /// </summary>
        public const int topLeftBtnWidth = 285;
        public const int topRightBtnWidth = 110;
        public const int topDraggablePanelWidth = 805;
        public const int topDraggablePanelHeight = 34;


        /// <summary>
        /// Raised by the scan tasks with the result JSON and log text. The constructor subscribes
        /// UpDeviceData.
        /// </summary>
        public event DiscoverDevice GetDiscoverDevice;
        /// <summary>
        /// Raised with a key to trigger a page-structure check. The constructor subscribes
        /// AnalysisNotiseEvent.
        /// </summary>
        public event MessageEventHandler NoticeEvent;
        /// <summary>
        /// Win32 message that sets a window icon. Its wParam is 1 for the large icon and 0 for the
        /// small icon.
        /// </summary>
        private const int WM_SETICON = 0x80;
        /// <summary>
        /// Holds the whole text of the project file read in WebViewNavigationCompleted.
        /// </summary>
        private string line;
        /// <summary>
        /// Transparent drag strip laid over the page's title area. It is created only after the
        /// first successful navigation.
        /// </summary>
        public TransparentPanel panel;
        /// <summary>
        /// Project file to load once the page is ready. Only InitializeNewAsync sets it, so the
        /// plain constructor leaves it null and no project is loaded.
        /// </summary>
        public string newWindowProPath;
        public const int XML_PARAMETERS_VALUE_NUM = 4;
        public static WebView2 webView21;


        /// <summary>
        /// Win32 SendMessage, used by OnLoad to assign the large and small icons.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        /// <summary>
        /// 可拖动标题栏鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanelMouseDown(object sender, MouseEventArgs e)
        {
            // Saves the offset for dragging and tells the page the mouse went down on the title
            // strip. This requires CoreWebView2 to exist, which holds because the panel is created
            // only after navigation.
            mPoint = new Point(e.X, e.Y);
            webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(new ResponseVO("BankMouseDown", "OperateSuccessed"))); //发送回调信息
        }
        /// <summary>
        /// 可拖动标题栏鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanelMouseMove(object sender, MouseEventArgs e)
        {
            // Drags only while the left button is held. The form moves by the cursor's movement
            // within the panel, for example from (10,5) to (30,8), which moves the form 20 right
            // and 3 down.
            if (e.Button == MouseButtons.Left)
            {
                // The panel moves with the form, so the offset stays relative to mPoint and the
                // drag does not drift.
                this.Location = new Point(this.Location.X + e.X - mPoint.X, this.Location.Y + e.Y - mPoint.Y);
            }
        }
        private void PanelMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking the title strip restores the unscaled 1200×847 size, whatever the
            // current DPI is.
            this.Width = MainForm.windowWidth;
            this.Height = 847;
        }
        /// <summary>
        /// 初始化定时器
        /// </summary>
        private void InitializeLogCleanupTimer()
        {
            // Checks the log folder every 10 seconds. AutoReset keeps it repeating until the form
            // goes away.
            logCleanupTimer = new System.Timers.Timer();
            logCleanupTimer.Interval = TimeSpan.FromSeconds(10).TotalMilliseconds;
            logCleanupTimer.Elapsed += CleanupTimerElapsed;
            logCleanupTimer.AutoReset = true;
            logCleanupTimer.Start();
        }
        private void CleanupTimerElapsed(object sender, EventArgs e)
        {
            // Runs on the timer's thread-pool thread.
            CleanUpLogFiles();
        }
        private void setTag(Control cons)
        {
            // Walks the control tree recursively and saves each control's original geometry in Tag
            // as "width;height;left;top;fontSize", for example "100;20;10;5;9". setControls later
            // scales from this baseline.
            foreach (Control con in cons.Controls)
            {
                con.Tag = con.Width + ";" + con.Height + ";" + con.Left + ";" + con.Top + ";" + con.Font.Size;
                if (con.Controls.Count > 0)
                    setTag(con);
            }
        }
        private void setControls(float newx, float newy, Control cons)
        {
            // Rescales every tagged control from its saved baseline rather than from its current
            // size, so repeated resizes do not add up rounding errors. Controls whose Tag is null
            // are skipped, along with their children.
            foreach (Control con in cons.Controls)
            {
                if (con.Tag == null)
                {
                    continue;
                }
                // Indexes 0–4 follow the order written by setTag.
                string[] mytag = con.Tag.ToString()?.Split(';');
                //根据窗体缩放的比例确定控件的值

                con.Width = Convert.ToInt32(Convert.ToSingle(mytag?[0]) * newx);//宽度
                con.Height = Convert.ToInt32(Convert.ToSingle(mytag?[1]) * newy);//高度
                con.Left = Convert.ToInt32(Convert.ToSingle(mytag?[2]) * newx);//左边距
                con.Top = Convert.ToInt32(Convert.ToSingle(mytag?[3]) * (newy));//顶边距

                float fontsize = Convert.ToSingle(mytag?[4]) * newy;
                // A font size of 0 or below would be rejected by Font, so in that case the current
                // font is kept.
                if (fontsize > 0) //字体大小不被破坏
                    con.Font = new System.Drawing.Font(con.Font.Name, fontsize, con.Font.Style, con.Font.Unit);
                con.Focus();//如果Focus()在你不想获得焦点Focus的控件里面，去掉可提速，因为调用Focus即可以获得焦点。
                if (con.Controls.Count > 0)
                    setControls(newx, newy, con);
            }
        }
        /// <summary>
        /// 加载显示窗体时，设置窗体的图标
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // Sets the icons after the base load so that both the taskbar and the caption show the
            // Icon chosen in the constructor.
            base.OnLoad(e);
            //设置任务栏和窗体左上角的图标
            SendMessage(Handle, WM_SETICON, 1, Icon.Handle.ToInt32()); //大图标
            SendMessage(Handle, WM_SETICON, 0, Icon.Handle.ToInt32()); //小图标

        }

        /// <summary>
        /// 获取系统窗口的缩放比例
        /// </summary>
        /// <returns></returns>
        public float GetWinScaling()
        {
            //获取系统dpi，在不同的分辨率下，系统设置的缩放比例不同，那么dpi会发生变化
            var dpi = this.DeviceDpi;

            //========== 根据系数设置缩放比例x和y，width，height的系统的缩放比例都是一样的所以==========
            // ========== winScaling可以直接用来设置小部件的宽，高，和控件的宽，高==========
            if (dpi == 96)//100%缩放比例
            {
                // Maps the DPI of the form to a scale factor: 96→1, 120→1.25, 144→1.5. The callers
                // multiply window sizes by this value.
                return  1;
            }

            if (dpi == 120) //125%缩放比例
            {
                return 1.25f;
            }

            if (dpi == 144)//150%缩放比例
            {
                return  1.5f;
            }

            // 168 DPI (175%) is treated as 2. Any DPI not listed above, such as 192 or 108, also
            // returns 2.
            if (dpi == 168)//175%缩放比例，175%后继续是200%
            {
                return 2;
            }
            return 2;
        }
        /// <summary>
        /// 窗口缩放比例
        /// </summary>
        /// <param name="winScale"></param>
        /// <returns></returns>
        public float GetWebScaling(float winScale)
        {
            // Converts the window scale into a WebView2 zoom factor. The page is shrunk as the
            // system scaling rises: 1→1, 1.25 and 1.5→0.8, 2 and any other value→0.7. The equality
            // tests are exact because the inputs are the literal constants returned by
            // GetWinScaling.
            if (winScale == 1)
            {//100%缩放比例
                return 1;
            }

            if (winScale == 1.25f) //125%缩放比例
            {
                return 0.8f;
            }

            if (winScale == 1.5f)//150%缩放比例
            {
                return 0.8f;
            }

            if (winScale == 2)//175%缩放比例，175%后继续是200%
            {
                return 0.7f;
            }
            return 0.7f;
        }

        /// <summary>
        /// 切换显示器或分辨率时，重新检测窗口的相关属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEventsDisplaySettingsChanged(object? sender, EventArgs e)
        {
            // ===========获取可用屏幕的宽和高，设置为主窗体的最大宽高=============
            var rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // When the display changes, the size is re-derived: the working area becomes the
            // maximum size, 1200×847 becomes the minimum, and the opening size is scaled. At 144
            // DPI the form becomes 1800×1270, because 847 × 1.5 = 1270.5 is truncated.
            MaximumSize = new Size(rect.Width, rect.Height);
            //窗体最小化宽高
            MinimumSize = new Size(MainForm.windowWidth, 847);
            //窗体打开时的宽高
            Size = new Size((int)(windowWidth * GetWinScaling()), (int)(847 * GetWinScaling()));

            //===webview2窗口缩放：因为webview2窗口会自适应系统窗口大小，故这里只需要设置系统窗口的缩放比例即可==========
            webView.ZoomFactor = GetWebScaling(GetWinScaling());
        }

        /// <summary>
        /// 在窗口显示出来后，控件动态缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Scale factors relative to the reference size in x and y, passed to setControls for
            // every tagged control.
            float newx = (this.Width) / x;
            float newy = this.Height / y;
            setControls(newx, newy, this);


        }


        /// <summary>
        /// Builds the form in a fixed order. The controls and the tick timer come first, then size
        /// limits from the primary screen, then the background and icon. The page host starts next,
        /// and the event subscriptions come last. The tick timer is enabled in InitializeComponent,
        /// but TimerRefeshData does nothing while PublicPrarm.timerEnable is false or webView is
        /// null.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            //实例化定时器
            InitializeLogCleanupTimer();
            // Double buffering for a flicker-free repaint while the form is resized.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            //针对4K等高清分辨率时的窗体大小自适配
            //获取屏幕的可用空间并设置窗体的最大的高度和宽度
            var rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The form can never be larger than the primary screen's working area.
            MaximumSize = new Size(rect.Width, rect.Height);
           
            // Minimum size 1300×847. The opening size at 125% is 1625×1058, because 847 × 1.25 =
            // 1058.75 is truncated.
            MinimumSize = new Size(1300, 847);//窗体最小化宽高
            //设置窗体的默认大小
            Size = new Size((int)(1300 * GetWinScaling()), (int)(847 * GetWinScaling()));//窗体打开时的宽高

            //监听系统屏幕的分辨率切换事件
            SystemEvents.DisplaySettingsChanged += SystemEventsDisplaySettingsChanged;
            // PublicPrarm.displayType picks the image and icon set: 1 and 2 each have their own
            // resources. For any other value no image is shown and the icon is left unchanged.
            Bitmap imgBackgorund=null;
            if (IOConfigTool.common.PublicPrarm.displayType == 1)
            {
                imgBackgorund = IOConfigTool.Properties.Resources.BackgroundImage;
                this.Icon = IOConfigTool.Properties.Resources.softwareLogo;
            }else if (IOConfigTool.common.PublicPrarm.displayType == 2)
            {
                imgBackgorund = IOConfigTool.Properties.Resources.BackgroundImage_neu;
                this.Icon = IOConfigTool.Properties.Resources.softwareLogo_neu;
            }
            
            // Caption text comes from the translation table key Main_SoftName.
            Text = TranslationManagerUtil.GenerateLog("Main_SoftName");
            ShowInTaskbar = true;
            //任务栏显示

            this.ResizeRedraw = true;
            // Splash shown while the page loads. Dock = Fill then governs its bounds, so the
            // Left/Top values computed below are replaced by the docked layout.
            backImg = new PictureBox();
            //设置图片位置和大小
            int backImgWidth = backImg.Width;
            int backImgHeight = backImg.Height;
            int panelWidth = Width;
            int panelHeight = Height;
            backImg.Left = (panelWidth - backImgWidth) / 3;
            backImg.Top = (panelHeight - backImgHeight) / 3;
            backImg.Dock = DockStyle.Fill;
            backImg.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // AutoSize keeps the image at its natural size inside the filled area.
            backImg.SizeMode = PictureBoxSizeMode.AutoSize;
            backImg.Image = imgBackgorund;
            // 将背景图片添加到窗体中
            Controls.Add(backImg);
            //包解析类需要获取监控数据
            packageStatusMonitor.SetLowerComputerMsg(ref Program.getAnalysisLCMsg);
            packageStatusMonitor.packageConfigData = Program.getPackageConfigData;
            //升级文件需要获取下位机数据
            openUpgradeFile.SetLowerComputerMsg(ref Program.getAnalysisLCMsg);
            //预警需要数据
            packageWarningData.packageConfigData = Program.getPackageConfigData;
            // Double buffering is enabled on the form itself in addition to the control styles set
            // above.
            this.DoubleBuffered = true;
            // Must be set before InstallWebview2Async runs, because that static method writes to
            // mainForm.Text and mainForm.label1.
            mainForm = this;
            // async void: returns at its first await, so webView already exists here but
            // CoreWebView2 is not ready yet when the constructor continues.
            InitializeAsync();
            // Hidden by default. InstallWebview2Async shows it with a message only when the
            // WebView2 runtime is missing.
            label1.Visible = false;

            //安装webview2插件
            InstallCheck.InstallWebview2Async();

            // Limits maximising to the working area so that the maximised form does not cover the
            // taskbar.
            MaximizedBounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea; //修复全屏/Win+D问题

            // Scan tasks raise GetDiscoverDevice from worker threads, and UpDeviceData marshals
            // the result to the UI thread.
            GetDiscoverDevice += UpDeviceData;
            //事件通知
            NoticeEvent += AnalysisNotiseEvent;

            //网络数据解析类，包初始化之后的log没有输出，需要使用委托来联系这两个类
            PackageConfigData.GetLogToweb += UpLogToweb;
            // Routes log messages from the package parser, the UDP layer and the upgrade helper to
            // this form's log bar. The subscriptions are static, so they refer to this form
            // instance.
            nsUdpComm.UdpComm.GetLogToweb += UpLogToweb;
            OpenUpgradeFile.GetLogToweb += UpLogToweb;
            // Writes a start banner to the log. The compile time in it comes from the assembly
            // file's last write time.
            writeLog.WriteLogInfo("\r\n***************************************************************************\r\n                              IOConfigTool                                 \r\n***************************************************************************\r\n                      CompileTime:" + GetCompileVersion() + "              \r\n                      SvnCommit:2.0.5_6_284                \r\n***************************************************************************\r\n");
        }

        /// <summary>
        /// Variant used when the form is opened with a project file path. It follows the same steps
        /// as the default constructor, but calls InitializeNewAsync(data) so the project loads
        /// after navigation, and it logs any startup exception instead of throwing it.
        /// </summary>
        public MainForm(string data)
        {
            try
            {
                InitializeComponent();
                //实例化定时器
                InitializeLogCleanupTimer();
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                //针对4K等高清分辨率时的窗体大小自适配
                //获取屏幕的可用空间并设置窗体的最大的高度和宽度
                var rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                MaximumSize = new Size(rect.Width, rect.Height);

                MinimumSize = new Size(1300, 847);//窗体最小化宽高
                                                  //设置窗体的默认大小
                Size = new Size((int)(1300 * GetWinScaling()), (int)(847 * GetWinScaling()));//窗体打开时的宽高

                //监听系统屏幕的分辨率切换事件
                SystemEvents.DisplaySettingsChanged += SystemEventsDisplaySettingsChanged;

                Bitmap imgBackgorund = null;
                if (IOConfigTool.common.PublicPrarm.displayType == 1)
                {
                    imgBackgorund = IOConfigTool.Properties.Resources.BackgroundImage;
                    this.Icon = IOConfigTool.Properties.Resources.softwareLogo;
                }
                else if (IOConfigTool.common.PublicPrarm.displayType == 2)
                {
                    imgBackgorund = IOConfigTool.Properties.Resources.BackgroundImage_neu;
                    this.Icon = IOConfigTool.Properties.Resources.softwareLogo_neu;
                }
                Text = TranslationManagerUtil.GenerateLog("Main_SoftName");
                ShowInTaskbar = true;
                //任务栏显示

                this.ResizeRedraw = true;
                backImg = new PictureBox();
                //设置图片位置和大小
                int backImgWidth = backImg.Width;
                int backImgHeight = backImg.Height;
                int panelWidth = Width;
                int panelHeight = Height;
                backImg.Left = (panelWidth - backImgWidth) / 3;
                backImg.Top = (panelHeight - backImgHeight) / 3;
                backImg.Dock = DockStyle.Fill;
                backImg.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                backImg.SizeMode = PictureBoxSizeMode.AutoSize;

                backImg.Image =imgBackgorund;
                // 将背景图片添加到窗体中
                Controls.Add(backImg);
                //包解析类需要获取监控数据
                packageStatusMonitor.SetLowerComputerMsg(ref Program.getAnalysisLCMsg);
                packageStatusMonitor.packageConfigData = Program.getPackageConfigData;
                //升级文件需要获取下位机数据
                openUpgradeFile.SetLowerComputerMsg(ref Program.getAnalysisLCMsg);
                //预警需要数据
                packageWarningData.packageConfigData = Program.getPackageConfigData;
                this.DoubleBuffered = true;
                mainForm = this;
                // Passes the project path on. It is stored in newWindowProPath once the page host
                // is ready.
                InitializeNewAsync(data);
                label1.Visible = false;

                //安装webview2插件
                InstallCheck.InstallWebview2Async();

                MaximizedBounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea; //修复全屏/Win+D问题

                GetDiscoverDevice += UpDeviceData;
                //事件通知
                NoticeEvent += AnalysisNotiseEvent;

                //网络数据解析类，包初始化之后的log没有输出，需要使用委托来联系这两个类
                PackageConfigData.GetLogToweb += UpLogToweb;
                nsUdpComm.UdpComm.GetLogToweb += UpLogToweb;
                OpenUpgradeFile.GetLogToweb += UpLogToweb;
                writeLog.WriteLogInfo("\r\n***************************************************************************\r\n                              IOConfigTool                                 \r\n***************************************************************************\r\n                      CompileTime:" + GetCompileVersion() + "              \r\n                      SvnCommit:2.0.5_6_284                \r\n***************************************************************************\r\n");
            }
            catch (Exception ex)
            {
                // A failure at any step leaves the form partly built. Only the error is logged.
                writeLog.WriteLogError(ex);
            }
        }
        /// <summary>
        /// Runs after each page navigation. On success it hides the splash, colours the caption and
        /// adds the drag strip. It then hides the page scrollbars, and if a project path was given
        /// it parses the file and posts it as proData. On failure it only logs the WebView2 error
        /// status.
        /// </summary>
        private void WebViewNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                backImg.Visible = false;
                // Caption colours are set to the same blue as the drag panel below, so the title
                // area looks continuous.
                CaptionBackColorBottom = System.Drawing.Color.FromArgb(54, 98, 227);
                CaptionBackColorTop = System.Drawing.Color.FromArgb(54, 98, 227);

                // 创建一个面板控件作为可拖动的区域//可拖动标题栏
                //先叠加 
                panel = new TransparentPanel();
                // 设置面板的位置和大小
                panel.Location = new System.Drawing.Point(MainForm.topLeftBtnWidth, 0);
                // The strip starts after the left buttons (x = 285) and is 805×34 pixels.
                // MainForm_SizeChanged later adjusts its width.
                panel.Size = new System.Drawing.Size(MainForm.topDraggablePanelWidth, MainForm.topDraggablePanelHeight);
                // 设置面板的背景颜色
                Color panelColor = Color.FromArgb(255, 54, 98, 227);
                panel.BackColor = panelColor;
                Controls.Add(panel);
                // Must be above the WebView, or the page would receive the mouse events instead of
                // the drag handlers.
                panel.BringToFront();
                //绑定该面板的按下移动双击事件
                panel.MouseDown += PanelMouseDown;
                panel.MouseMove += PanelMouseMove;
                panel.MouseDoubleClick += PanelMouseDoubleClick;
                // Hides the page's scrollbars. The form, not the page, handles sizing.
                webView.CoreWebView2.ExecuteScriptAsync($"document.body.style.overflow = 'hidden';");//隐藏滚动条

                // Non-null only for a form built with the project-path constructor.
                if (newWindowProPath != null)
                {
                    try
                    {
                        // The whole file is read in one ReadToEnd call, and the loop exits after
                        // its first pass through the break.
                        using (StreamReader reader = new StreamReader(newWindowProPath))
                        {
                            // Starts a new project list, so data from an earlier project is
                            // discarded.
                            OpenProject.proDataList = new List<StructObject>();
                            while ((line = reader.ReadToEnd()) != null)
                            {
                                // Uses .NET balancing groups to match complete top-level {…}
                                // objects, including nested braces. For "{a:{b}}{c}" it yields
                                // "{a:{b}}" and "{c}".
                                var pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
                                // Line breaks are removed first, so the objects are matched as one
                                // continuous string.
                                MatchCollection matches = Regex.Matches(line.Replace("\r\n", ""), pattern);
                                sendProData = new SendProData();
                                foreach (Match match in matches)
                                {
                                    // Every object must have label and type properties. A missing
                                    // one makes ToString throw, and the catch below only logs it.
                                    JObject obj = (JObject)JsonConvert.DeserializeObject(match.Value);
                                    labelPro = obj["label"].ToString();
                                    typePro = obj["type"].ToString();
                                    StructObject structObj = JsonConvert.DeserializeObject<StructObject>(match.Value);
                                    OpenProject.proDataList.Add(structObj);
                                }
                                // One proData message carries the full list of parsed project
                                // objects.
                                sendProData = new SendProData("proData", OpenProject.proDataList);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        writeLog.WriteLogError(ex);
                    }
                    // Posted after the try block, so it runs even when reading failed, with
                    // whatever sendProData holds at that point.
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(sendProData)); //发送数据
                }
            }
            else
            {
                // Logs the navigation error status through the Main_2 translation.
                var errer = e.WebErrorStatus.ToString()??"";
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Main_2", errer));
            }
        }
        /// <summary>
        /// Builds the page host. It creates the WebView2 control, docks it to fill the form and
        /// sets the zoom. It then creates a browser environment with its own user-data folder,
        /// waits for CoreWebView2, navigates to the local page, exposes Program.webBridge to script
        /// and subscribes to page messages.
        /// </summary>
        private async void InitializeAsync()
        {
            webView = new WebView2();
            Controls.Add(webView);
            // 设置WebView控件的大小和位置
            webView.Width = Width - 2; // 比窗口小2，防止光标超过窗口
            webView.Height = Height - 2;
            // 设置WebView控件的初始Dock属性为Fill充满窗体
            webView.Dock = DockStyle.Fill;
            webView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Subscribed before the Source is set, so the first navigation's completion is not
            // missed.
            webView.NavigationCompleted += WebViewNavigationCompleted;

            //===webview2窗口缩放：因为webview2窗口会自适应系统窗口大小，故这里只需要设置系统窗口的缩放比例即可==========
            webView.ZoomFactor = GetWebScaling(GetWinScaling());

            //启用可拖动标题栏
            var arg = "--enable-features=msWebView2EnableDraggableRegions";
            // Turns on WebView2 draggable-region support through a browser argument.
            var opts = new CoreWebView2EnvironmentOptions(additionalBrowserArguments: arg);
            // The user-data folder is temp\<user name>\<random number>, so each launch normally
            // gets a fresh folder. The folders are not removed here.
            Random rnd = new Random();
            string subFolder = rnd.Next().ToString();
            var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), Environment.UserName ?? "", subFolder), opts);
            // After this await completes, CoreWebView2 is non-null, and the settings, navigation
            // and host object below can be used.
            await webView.EnsureCoreWebView2Async(env);

            // Turns off browser accelerator keys and shortcuts, so keys such as reload do not act
            // on the page.
            webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;//禁用加速键和浏览器快捷键
            webView.Source = new Uri(urlpath);
            // Exposes Program.webBridge to page script under the name "Bridge".
            webView.CoreWebView2.AddHostObjectToScript("Bridge", Program.webBridge); //用于发送ui.json中的代码

            //从网页读收到的消息
            webView.CoreWebView2.WebMessageReceived += DealWebPostMsg;
        }
        /// <summary>
        /// Same setup as InitializeAsync, plus storing the project path that
        /// WebViewNavigationCompleted loads.
        /// </summary>
        private async void InitializeNewAsync(string data)
        {
            webView = new WebView2();
            Controls.Add(webView);
            // 设置WebView控件的大小和位置
            webView.Size = new Size(Width - 2, Height - 2); // 比窗口小2，防止光标超过窗口
            // 设置WebView控件的初始Dock属性为Fill充满窗体
            webView.Dock = DockStyle.Fill;
            webView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; //修复Webview2不随窗口缩放的问题

            webView.NavigationCompleted += WebViewNavigationCompleted;

            //===webview2窗口缩放：因为webview2窗口会自适应系统窗口大小，故这里只需要设置系统窗口的缩放比例即可==========
            webView.ZoomFactor = GetWebScaling(GetWinScaling());

            //启用可拖动标题栏
            var arg = "--enable-features=msWebView2EnableDraggableRegions";
            var opts = new CoreWebView2EnvironmentOptions(additionalBrowserArguments: arg);
            Random rnd = new Random();
            string subFolder = rnd.Next().ToString();
            var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), Environment.UserName ?? "", subFolder), opts);
            await webView.EnsureCoreWebView2Async(env);

            webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;//禁用加速键和浏览器快捷键
            webView.Source = new Uri(urlpath);
            webView.CoreWebView2.AddHostObjectToScript("Bridge", Program.webBridge); //用于发送ui.json中的代码

            //从网页读收到的消息
            webView.CoreWebView2.WebMessageReceived += DealWebPostMsg;
            // Assigned after navigation has been requested. The completion event is raised later
            // on this same UI thread, so the path is already set when the handler reads it.
            this.newWindowProPath = data;

        }

        #region 从网页接收到数据后的逻辑步骤
        /// <summary>
        /// Handles every page message. It reads the JSON string, takes "key", and fills this.data
        /// from "data" unless the key ignores data. It then runs the one matching branch, and most
        /// branches reply with PostWebMessageAsJson. async void: every exception, including those
        /// after awaits, ends in the outer catch.
        /// </summary>
        private async void DealWebPostMsg(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            try
            {
                //默认日志框发送的数据类型
                this.logType = "Info";
                // The page must post a JSON string, not an object, because the string form is what
                // gets parsed below.
                this.msgFromWeb = args.TryGetWebMessageAsString();
                JObject obj = (JObject)JsonConvert.DeserializeObject(msgFromWeb);
                // Every message must carry a key. Without one, ToString on the null token throws
                // into the outer catch.
                this.keyValue = obj["key"].ToString();
                writeLog.WriteLogInfo("postMessage request: " + this.keyValue + "\r\n" + msgFromWeb);
                //为了兼容其他界面的代码，导出界面，切换解析模式按钮的数据格式
                if (keyValue == "openProBtn" || keyValue == "closeProBtn" || keyValue == "openAndCreatePro"
                    || keyValue == "StopRefreshProcedureData" || keyValue == "GetNodeXmlInfos")
                {
                    // These keys carry data in a form the handlers below do not read, so data is
                    // forced empty for them.
                    this.data = "";
                }
                else if (obj.ContainsKey("data"))
                {
                    this.data = obj["data"].ToString();
                };

                // Status-page request. For each module object in data it records the module
                // context and refreshes that module's process data, then posts statusDatas. After
                // the loop it enables the periodic refresh in RefreshProcedureData.
                if (this.keyValue == "RequestStatusData")
                {
                    //设置当前页状态
                    PublicPrarm.curPageIndex = PageIndex.Status;
                    //点击模块之后的操作--刷新参数
                    string pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
                    // Same balanced-brace matching as for project files: each top-level object is
                    // one module.
                    MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), pattern);
                    string webModuleID=string.Empty;
                    foreach (Match match in matches)
                    {
                        JObject objData = (JObject)JsonConvert.DeserializeObject(match.Value);
                        webModuleID = objData["id"].ToString();
                        //刷新name
                        moduleName = objData["label"].ToString();
                        ipAddr = "";
                        moduleMac = "";
                        // IP and MAC are used only when the system is online or the topology is
                        // flagged inconsistent. Otherwise the refresh runs with empty strings.
                        if (Program.SysIsOnline || !PublicPrarm.consistented)
                        {
                            ipAddr = objData["ip"].ToString();
                            moduleMac = objData["macAddr"].ToString();
                        }
                        //防止设备冲突，添加一个wait;
                        if (Program.workStatus == Program.WORK_STATUS.BUSY)
                        {
                            // Returns from the whole handler, so the needRefreshCouplerData flag
                            // after the loop is not set on this path.
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("System_Busy"));
                            return;
                        }
                        publicWebModuleID = webModuleID;
                        // BUSY makes TimerRefeshData skip polling until the refresh returns. The
                        // outer catch resets it to IDLE if the refresh throws.
                        Program.workStatus = Program.WORK_STATUS.BUSY;
                        packageStatusMonitor.RefreshProcedureDataSendToWeb(moduleName, moduleMac, webModuleID, ipAddr);
                        Program.workStatus = Program.WORK_STATUS.IDLE;
                        // One statusDatas message is posted per module object.
                        webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(packageStatusMonitor.statusDatas)); //发送数据
                    }

                    log = TranslationManagerUtil.GenerateLog("UpOrDown_6");
                    writeLog.WriteLogInfo(log);
                    // From now on RefreshProcedureData sends updates for this module on each tick.
                    Program.needRefreshCouplerData = true;
                }
                else if (this.keyValue == "StopRefreshProcedureData")
                {
                    // Stops the periodic status refresh. The module context is kept for later
                    // refreshes.
                    Program.needRefreshCouplerData = false;
                    log = TranslationManagerUtil.GenerateLog("UpOrDown_7");
                    writeLog.WriteLogInfo(log);
                }
                else if (this.keyValue == "importFileBtn")
                {
                    // Import-file request. data must include label, type, id and deviceID. The
                    // id's "*" suffix selects a coupler or an I/O module, whose configured device
                    // name then replaces the label.
                    dynamic jsonObject = JsonConvert.DeserializeObject<dynamic>(data);
                    //文件导入
                    if (jsonObject == null)
                    {
                        return;
                    }
                    string destModuleName = (string)jsonObject.label;
                    string destdeviceType = jsonObject.type;
                    string id = (string)jsonObject.id;
                    if (CCWin.SkinControl.GeneralUtil.IsNullOrEmpty(destModuleName))
                    {
                        return;
                    }
                    if (CCWin.SkinControl.GeneralUtil.IsNullOrEmpty(id))
                    {
                        return;
                    }
                    uint deviceID = jsonObject.deviceID;
                    // An id such as "5*1" means a coupler. "5*2" or "5" means an I/O module, and
                    // the lookup then uses that module's basicInfo.
                    if (id.Split('*').Length == 2 && id.Split('*')[1] == "1")
                    {
                        destModuleName = Program.configXml.FindCouplerById(deviceID).deviceName;
                    }
                    else
                    {
                        destModuleName = Program.configXml.FindIoModuleById(deviceID).basicInfo.deviceName;
                    }

                    //取得文件信息
                    Task<UpgradeFileInfo> taskFileInfo = openUpgradeFile.ShowDialogAsync(destModuleName, destdeviceType);
                    returnToWebMsg = await taskFileInfo;

                    // An empty path or file name (for example after a cancel) ends the request
                    // without a reply to the page.
                    if ((taskFileInfo.Result.data.filePath == string.Empty) || (taskFileInfo.Result.data.fileName == string.Empty))
                    {
                        return;
                    }

                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(returnToWebMsg)); //发送数据

                    // Logs the chosen file path in the log bar and in the log file.
                    log = TranslationManagerUtil.GenerateLog("Export_1", returnToWebMsg.data.filePath);
                    writeLog.SetWebLogBarMsg(this.logType, log);
                    writeLog.WriteLogInfo(log);
                }


                //toolBar 图标点击打开 
                else if (keyValue == "openProBtn")
                {
                    // Open-project dialog. The result is posted, and the log shows the label of
                    // its first item, so data must have at least one entry.
                    Task<SendProData> taskProData = openProject.MainPageFirstShowDialogAsync();
                    returnWebMsg = await taskProData;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(returnWebMsg)); //发送数据
                    log = TranslationManagerUtil.GenerateLog("Main_3", returnWebMsg.data[0].label);
                    writeLog.SetWebLogBarMsg(this.logType, log);
                    writeLog.WriteLogInfo(log);
                }
                else if (keyValue == "closeProBtn")
                {
                    //返回登录页面，全局关定时器
                    PublicPrarm.timerEnable = false;
                    //清空页面主站的数据
                    Program.getPackageConfigData.Dispose();
                    //清空status页面下位机数据
                    packageStatusMonitor.ClearModulePublicInfo();

                    
                    // Project close: timers are off and the master data and status data are
                    // cleared. The consistency flag is reset and an empty warning list is posted,
                    // so the page shows no stale warnings.
                    consistented = true;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(new PackageWarningData.WarnStatus("warnStatus", new List<string>()))); //发送数据
                    // The serial port is closed only for a serial connection.
                    if (PublicPrarm.communicateType == CommunicateType.Serial)
                    {
                        serialService.Close();
                    }
                    // Must come before debugged is cleared. SetWebDubugBtnAsync returns at once
                    // when PublicPrarm.debugged is false, and that check runs synchronously before
                    // its first await.
                    SetWebDubugBtnAsync();
                    PublicPrarm.debugged = false;
                    // Returns the step state to project loading and drops the communication type,
                    // so the next scan chooses it again.
                    Program.sysStepStatus = Program.SYSTEM_STEP_STATUS.STEP_LOADPRO;
                    PublicPrarm.communicateType = CommunicateType.None;
                    needECInit = false;
                }

                else if (string.Equals(this.keyValue, "openAndCreatePro"))
                {
                    //新建窗口
                    Task<SendProData> taskOpenPro = openProject.OpenNewProjectShowDialog();
                    // The dialog task is not awaited, so the log line is written while the dialog
                    // is still open.
                    log = TranslationManagerUtil.GenerateLog("Main_4");
                    writeLog.SetWebLogBarMsg(this.logType, log);
                    writeLog.WriteLogInfo(log);
                }
                //协议解析/bus/mac 识别耦合器（界面不需要这个，因为耦合器配置可以自行搜索到）
                else if (this.keyValue == "ProfinetDeviceIdentify")
                {
                    // The whole message is passed through. The controller's responseMsg is already
                    // JSON and is posted unchanged.
                    Task<TaskObject> taskObject = couplerControl.ProfinetDeviceScanAsync(msgFromWeb);
                    TaskObject responseData=await taskObject;
                    string responseToWeb = taskObject.Result.responseMsg;
                    webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                }
                else if (this.keyValue == "SetProfinetDeviceConfig")
                {
                    // Applies the Profinet configuration from the page and relays the controller's
                    // JSON reply.
                    Task<TaskObject> taskObject = couplerControl.SetProfinetDeviceConfigAsync(msgFromWeb);
                    TaskObject responseData = await taskObject;
                    webView.CoreWebView2.PostWebMessageAsJson(responseData.responseMsg);
                }
                else if (this.keyValue == "scanDevice")
                {
                    // Scan request. radio selects Ethernet, EtherCAT or serial, and each scan runs
                    // in a new thread-pool task. The communication type is set as soon as the task
                    // starts, before the scan result is known.
                    dynamic objFromWeb = JsonConvert.DeserializeObject(data);

                    string communicationType = objFromWeb.radio;
                    
                    // Cleared so that the next online state is posted again by SendSystemStatus
                    // after the scan.
                    lastSystemStatus = false;

                    //使用托管任务代替子线程，这样不会造成内存溢出
                    if (communicationType == "ethernet")
                    {
                        // data is passed as task state. ScanAsync is async void, so the task
                        // finishes at its first await while the scan continues on its own.
                        Task scantest = new Task(state => ScanAsync((string)state), data);
                        scantest.Start();
                        PublicPrarm.communicateType = CommunicateType.Ethernet;
                    }
                    else if (communicationType == "ethercat")
                    {
                        Task scantest = new Task(ScanByEtherCATAsync);
                        scantest.Start();
                        PublicPrarm.communicateType = CommunicateType.EtherCAT;
                    }
                    else
                    {
                        // Any radio value other than "ethernet" or "ethercat" is treated as a
                        // serial scan.
                        Task scanTask = new Task(state => ScanBySerialPortAsync((string)state), data);
                        scanTask.Start();
                        PublicPrarm.communicateType = CommunicateType.Serial;
                    }

                }
                //EtherCAT Setting ： EtherCAT初始化
                else if (keyValue == "EtherCATInit")
                {
                    // EtherCAT initialisation. On success the communication type becomes EtherCAT,
                    // and on failure the popup text goes to the log bar as an error. The reply is
                    // posted in both cases.
                    Task<EtherCATInitResVO> etherCATInitResVO = couplerControl.EterCATInitAsync(msgFromWeb);
                    await etherCATInitResVO;
                    EtherCATInitResVO etherCATInitResToWeb = etherCATInitResVO.Result;
                    if (etherCATInitResToWeb.popUpWindow.status != "OperateSuccessed")
                    {
                        writeLog.SetWebLogBarMsg("Error", etherCATInitResToWeb.popUpWindow.infoMsg);
                    }
                    else
                    {
                        PublicPrarm.communicateType = CommunicateType.EtherCAT;
                    }
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(etherCATInitResToWeb)); //发送数据
                }
                //EtherCAT Setting ： EtherCAT 扫描判断
                else if (keyValue == "EtherCATDeviceIdentify")
                {
                    // Identifies the EtherCAT devices from the page parameters and posts the scan
                    // result object.
                    Task<EthercatDevicesScanResVO> etherCATDevicesScanResVO = couplerControl.EterCATDeviceScanAsync(msgFromWeb);
                    await etherCATDevicesScanResVO;
                    EthercatDevicesScanResVO ethercatDevicesScanResVOToWeb = etherCATDevicesScanResVO.Result;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(ethercatDevicesScanResVOToWeb)); //发送数据
                }
                //EtherCAT Setting ： EtherCAT 配置
                else if (keyValue == "SetEtherCATDeviceConfig")
                {
                    // Writes the EtherCAT device configuration and posts the controller's result.
                    Task<EthercatConfigResVO> setEcConfigResVO = couplerControl.SetEtherCATDeviceConfigAsync(msgFromWeb);
                    await setEcConfigResVO;
                    EthercatConfigResVO ethercatConfigResVOToWeb = setEcConfigResVO.Result;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(ethercatConfigResVOToWeb)); //发送数据
                }
                //EtherCAT Setting ： EtherCAT 设置从站状态
                else if (keyValue == "SetEtherCATDeviceState")
                {
                    // Sets an EtherCAT slave state, and the next branch reads it back. Both post
                    // an EcCouplerStateResVO.
                    Task<EcCouplerStateResVO> ecCouplerStateVO = couplerControl.SetEtherCATDeviceStateAsync(msgFromWeb);
                    await ecCouplerStateVO;
                    EcCouplerStateResVO ecCouplerStateResVOToWeb = ecCouplerStateVO.Result;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(ecCouplerStateResVOToWeb)); //发送数据
                }
                //EtherCAT Setting ： EtherCAT 获取从站状态
                else if (keyValue == "GetEtherCATDeviceState")
                {
                    Task<EcCouplerStateResVO> ecCouplerStateVO = couplerControl.GetEtherCATDeviceStateAsync(msgFromWeb);
                    await ecCouplerStateVO;
                    EcCouplerStateResVO ecCouplerStateResVOToWeb = ecCouplerStateVO.Result;
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(ecCouplerStateResVOToWeb)); //发送数据
                }
                //耦合器配置页面的写入PLC按钮点击后的事件
                else if (keyValue == "uploadConfigBtn")
                {
                    // "Write to PLC" on the coupler page. Module names in the serialized reply are
                    // reformatted by FormatModuleName before posting.
                    Task<ManualConfiguration.ManualReturnMsg> taskObject = couplerControl.GetCouplerConfigInfoAsync(data, keyValue);
                    ManualConfiguration.ManualReturnMsg returnMsg = await taskObject;
                    var deviceDataToWeb = JsonSerializer.Serialize(returnMsg);
                    deviceDataToWeb = Program.webBridge.analysisMsg.FormatModuleName(deviceDataToWeb);
                    webView.CoreWebView2.PostWebMessageAsJson(deviceDataToWeb);
                }
                //耦合器配置界面的写入文件按钮
                else if (this.keyValue == "startUpgradeBtn")
                {
                    // Upgrades are refused in debug mode, with an error in the log bar and no
                    // reply to the page.
                    if (PublicPrarm.debugged)
                    {
                        writeLog.SetWebLogBarMsg("Error", TranslationManagerUtil.GenerateLog("UpgradeForbiddenInDebugged"));
                        return;
                    }
                    // id and macAddr are required. filePath may be missing, in which case null is
                    // passed to LoadFile.
                    JObject moduleObject = JObject.Parse(data);
                    string filePath = moduleObject["filePath"]?.ToString();
                    string webModuleIdx = moduleObject["id"].ToString();
                    string macAddr = moduleObject["macAddr"].ToString();
                    byte[] fileArr = openUpgradeFile.LoadFile(filePath);
                    //防止设备冲突，添加一个wait;
                    if (Program.workStatus == Program.WORK_STATUS.BUSY)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("System_Busy"));
                        return;
                    }
                    //获取id对应的下位机ID 发送下位机ID给前台
                    IOModuleObject IoModuleObject = null;
                    CouplerObject couplerObj = null;
                    int delayTime = 0;
                    int timeOut = 0;

                    // A return value of 0 means both objects were found. The coupler type sets the
                    // timing: CT adds a 7500 ms delay, M3 uses the serial upgrade timeout, and any
                    // other type uses a 1500 ms timeout. For example, a CT coupler gets delay 7500
                    // and timeout 1500.
                    if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, webModuleIdx.ToString(),  ref couplerObj, ref IoModuleObject) == 0)
                    {
                        if (couplerObj.couplerType == "CT")
                        {
                            delayTime = 7500;
                        }
                        if (couplerObj.couplerType == "M3")
                        {
                            timeOut = (int)SerialService.SerialFuncNumTimeOut.upgrade;
                        }
                        else
                        { 
                            timeOut = 1500;
                        }
                    }
                    else
                    {
                        // Module not found: log an error and stop before any upgrade task is
                        // created.
                        logType = "Error";
                        log = TranslationManagerUtil.GenerateLog("FindCouplerInfo");
                        writeLog.SetWebLogBarMsg(this.logType, log);
                        writeLog.WriteLogInfo(log);
                        return;
                    }

                    // Switch modules are upgraded by their network location (parent station,
                    // parent port, switch station) instead of by a module index.
                    if (IoModuleObject != null && IoModuleObject.productType == ModuleProductType.SWITCH)
                    {
                        IOConfigTool.dto.device.CouplerDTO.SwitchLocationInfo switchLocationInfo = default(IOConfigTool.dto.device.CouplerDTO.SwitchLocationInfo);
                        SwitchModuleObject switchModuleObject = GetSwitchLocationInfo(IoModuleObject);
                        if (switchModuleObject != null)
                        {
                            switchLocationInfo.ParentStationNum = switchModuleObject.ParentNodeID;
                            switchLocationInfo.ParentPortNum = switchModuleObject.ParentPortNum;
                            switchLocationInfo.SwitchStationNum = (byte)switchModuleObject.logicStationNum;
                        }
                        else
                        {
                            // A module marked as a switch that is not a SwitchModuleObject cannot
                            // be located, so the upgrade is reported as failed.
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeFail"));
                            writeLog.SetWebLogBarMsg("Error", TranslationManagerUtil.GenerateLog("UpgradeFail"));
                            return;
                        }
                        // The upgrade runs on a pool thread. Progress and the result reach the
                        // page through upgradPersent and upgradingFile, which
                        // updateUpgradProcessBar polls.
                        Task taskUpgradeSwitchFile = new Task(() => openUpgradeFile.UpgradeSwitchFile(fileArr, switchLocationInfo, couplerObj.ip, delayTime));
                        taskUpgradeSwitchFile.Start();
                        log = TranslationManagerUtil.GenerateLog("SwitchUpgradeInfo_4", filePath);
                        writeLog.SetWebLogBarMsg("Info", log);
                        writeLog.WriteLogInfo(log);
                    }
                    else
                    {
                        int sendToLowerModuleIdx;
                        // When the page id is the coupler's own id, index 0 addresses the coupler
                        // itself. Otherwise the module's logical station number is used.
                        if(webModuleIdx == couplerObj.id)
                        {
                            sendToLowerModuleIdx = 0;
                        }
                        else
                        {
                            sendToLowerModuleIdx = IoModuleObject.logicStationNum;
                        }
                       
                        // Starts the upgrade on a pool thread, and the handler returns right after
                        // logging the start.
                        Task taskUpgradFile = new Task(() => openUpgradeFile.UpgradeFile(fileArr, sendToLowerModuleIdx, couplerObj.ip, delayTime, timeOut));  //升级动作
                        taskUpgradFile.Start();
                        log = TranslationManagerUtil.GenerateLog("UpgradeInfo_4", filePath);
                        writeLog.SetWebLogBarMsg("Info", log);
                        writeLog.WriteLogInfo(log);
                    }

                }
                //保存项目功能，每次使用保存按钮，应该都提示选择一次保存目录
                else if (this.keyValue == "saveProBtn")
                {
                    // Save request. origin is optional and defaults to "".
                    string origin = obj["origin"] == null ? "" : obj["origin"].ToString();
                    // Each top-level object must have label and type, or the save aborts in the
                    // outer catch. labelPro and typePro end up holding the last object's values.
                    var pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
                    MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), pattern);
                    StructObject structObj = null;
                    foreach (Match match in matches)
                    {
                        JObject objPro = (JObject)JsonConvert.DeserializeObject(match.Value);
                        labelPro = objPro["label"].ToString();
                        typePro = objPro["type"].ToString();
                        structObj = JsonConvert.DeserializeObject<StructObject>(match.Value);
                    }
                    // The save dialog receives the project text with line breaks removed.
                    Task<SendSavePath> task = saveProject.ShowDialogAsync(data.Replace("\r\n", ""), origin);

                    // Awaiting the same completed task again returns the same result. The reply is
                    // posted before its status is checked.
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(await task));
                    string selectedSavePath = (await task).savePath;
                    string statusCode = (await task).status;
                    // A cancelled dialog writes no log. An empty path logs CouplerProject_4, and a
                    // chosen path logs CouplerProject_5 with that path.
                    if(statusCode != "OperateCancel")
                    {
                        if (string.IsNullOrEmpty(selectedSavePath))
                        {
                            log = TranslationManagerUtil.GenerateLog("CouplerProject_4");
                        }
                        else
                        {
                            log = TranslationManagerUtil.GenerateLog("CouplerProject_5", selectedSavePath);
                        }
                        writeLog.SetWebLogBarMsg(this.logType, log);
                        writeLog.WriteLogInfo(log);
                    }
                    // Set to IDLE on every completed save.
                    Program.workStatus = Program.WORK_STATUS.IDLE;
                }
                //兼容性节点连接
                else if (this.keyValue == "CompatibleNodeConnect")
                {
                    // Compatible-node connect. It needs a parsed request and an online system, and
                    // is refused in debug mode. The switch module is looked up, the connection is
                    // started, and the result is relayed. A topology check follows, and after 3 s
                    // the user is told to close the project and rescan.
                    CompatibleNodeConnectReqVO requestVO = JsonConvert.DeserializeObject<CompatibleNodeConnectReqVO>(msgFromWeb);
                    if ((requestVO != null) && (Program.SysIsOnline))
                    {
                        //校验下离线数据以及调试模式未关闭
                        if (!Program.SysIsOnline || PublicPrarm.debugged)
                        {
                            if (!Program.SysIsOnline)
                            {
                                log = TranslationManagerUtil.GenerateLog("SensorNodeFailToConnect");
                            }
                            if (PublicPrarm.debugged)
                            {
                                log = TranslationManagerUtil.GenerateLog("ProhibitSensorNodeConnectForDebuged");
                            }
                            // When debug mode is on, the page gets an OperateFailed popup with the
                            // reason, and the request stops there.
                            CompatibleNodeConnectResVO responseVO = new CompatibleNodeConnectResVO();
                            responseVO.key = requestVO.key;
                            string logType = "Error";
                            string responseStatus = "OperateFailed";
                            responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                            writeLog.WriteLogInfo(log);
                            writeLog.SetWebLogBarMsg(logType, log);
                            webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(responseVO));
                            return;
                        }
                        IOModuleObject IoModuleObject = null;
                        CouplerObject couplerObj = null;
                        // Looks up the switch module by its page id. If the lookup fails or the
                        // module is not a switch object, nothing is posted.
                        if (Program.getPackageConfigData.GetModuleByModuleIdFast(requestVO.data.switchModule.id, ref couplerObj, ref IoModuleObject) == 0)
                        {
                            SwitchModuleObject switchModuleObject = GetSwitchLocationInfo(IoModuleObject);
                            if (switchModuleObject != null)
                            {
                                this.logType = "Info";
                                log = TranslationManagerUtil.GenerateLog("WaitingForSensorNodeConnect", requestVO.data.moduleLibrary.label);
                                writeLog.SetWebLogBarMsg(this.logType, log);
                                // Shows a waiting message first, because the connection attempt is
                                // awaited.
                                Task<TaskObject> taskObject = couplerControl.InitCompatibleNodeConnect(requestVO, switchModuleObject);
                                //等待前面的线程执行完
                                TaskObject responseData = await taskObject;
                                string responseToWeb = taskObject.Result.responseMsg;
                                this.logType = taskObject.Result.logType;
                                log = taskObject.Result.log;
                                writeLog.SetWebLogBarMsg(this.logType, log);
                                webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                                // Asks for a new topology comparison, since the connected node
                                // changes the structure.
                                NoticeEvent("GetFrontedStructData");
                                // Waits 3 s on a pool thread so the UI thread stays free. The
                                // error then shown tells the user to close the project and rescan.
                                await Task.Run(() => { Thread.Sleep(3000); });
                                this.logType = "Error";
                                log = TranslationManagerUtil.GenerateLog("CloseProjectToScan");
                                writeLog.WriteLogInfo(log);
                                writeLog.SetWebLogBarMsg(this.logType, log);
                            }
                        }
                    }
                    else
                    {
                        // Failure reply: offline gives SensorNodeFailToConnect, and an online
                        // system with an unparsed request gives GetConnectStatueOfComNodeFile.
                        if (!Program.SysIsOnline)
                        {
                            log = TranslationManagerUtil.GenerateLog("SensorNodeFailToConnect");
                        }
                        else
                        {
                            log = TranslationManagerUtil.GenerateLog("GetConnectStatueOfComNodeFile");
                        }
                        CompatibleNodeConnectResVO responseVO = new CompatibleNodeConnectResVO();
                        responseVO.key = "CompatibleNodeConnect";
                        string logType = "Error";
                        string responseStatus = "OperateFailed";
                        responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                        writeLog.WriteLogInfo(log);
                        writeLog.SetWebLogBarMsg(logType, log);
                        webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(responseVO));
                    }
                }

                else if (this.keyValue == "SwitchSoftRebot")
                {
                    // Soft reboot of a switch. It looks the module up by id, checks that it is a
                    // switch, relays the controller's reply, and logs an error when the module is
                    // not found.
                    SwitchSoftRebotReqVO requestVO = JsonConvert.DeserializeObject<SwitchSoftRebotReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        IOModuleObject IoModuleObject = null;
                        CouplerObject couplerObj = null;
                        if (Program.getPackageConfigData.GetModuleByModuleIdFast(requestVO.data.id, ref couplerObj, ref IoModuleObject) == 0)
                        {
                            SwitchModuleObject switchModuleObject = GetSwitchLocationInfo(IoModuleObject);
                            if (switchModuleObject != null)
                            {
                                Task<TaskObject> taskObject = couplerControl.SetSwitchSoftRebot(requestVO, switchModuleObject);
                                //等待前面的线程执行完
                                TaskObject responseData = await taskObject;
                                string responseToWeb = taskObject.Result.responseMsg;
                                webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                            }
                        }
                        else
                        {
                            logType = "Error";
                            log = TranslationManagerUtil.GenerateLog("FindCouplerInfo");
                            writeLog.SetWebLogBarMsg(this.logType, log);
                            writeLog.WriteLogInfo(log);
                            return;
                        }

                    }
                    else
                    {
                        // An unparsed request is answered with an OperateFailed popup whose key is
                        // SwitchSoftRebot.
                        CompatibleNodeConnectResVO responseVO = new CompatibleNodeConnectResVO();
                        responseVO.key = "SwitchSoftRebot";
                        string logType = "Error";
                        log = TranslationManagerUtil.GenerateLog("ParseSetSwitchSoftRebotFail");
                        string responseStatus = "OperateFailed";
                        responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                        writeLog.WriteLogInfo(log);
                        writeLog.SetWebLogBarMsg(logType, log);
                        webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(responseVO));
                    }
                }

                /*兼容节点与交换机通过XML通信 xml文件处理辅助类*/
                #region XML操作
                else if (this.keyValue == "GetNodeXmlInfos")
                {
                    // Returns the compatible-node list built by the XML helper. Nothing is posted
                    // if the request does not parse.
                    GetNodeXmlInfosReqVO requestVO = JsonConvert.DeserializeObject<GetNodeXmlInfosReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        Task<TaskObject> taskObject = xmlNodeControl.GetCompatibleNodeList(requestVO);
                        string responseToWeb = (await taskObject).responseMsg;
                        webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                    }
                }
                else if (this.keyValue == "ImportNodeXml")
                {
                    // Imports node packages. The multi-select dialog needs the UI thread, so the
                    // pool task uses Invoke to open it there, while the awaiting handler leaves
                    // the UI thread free to run it.
                    ImportNodeXmlReqVO requestVO = JsonConvert.DeserializeObject<ImportNodeXmlReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        try
                        {
                            List<string> nodeFiles = await Task.Run(() =>
                            {
                                List<string> files = null;
                                Invoke((Action)(() =>
                                {
                                    files = FileSelectorUtil.SelectMultipleFiles("All Files|*.zip*");
                                }));
                                return files;
                            });
                            // A cancelled or empty selection ends the request without a reply.
                            if ((nodeFiles == null) || (!(nodeFiles.Count > 0)))
                            {
                                return;
                            }
                            //识别成功后更新XML
                            Task<TaskObject> taskObject = xmlNodeControl.ImportCompatibleNodeXMl(nodeFiles, requestVO);
                            string responseToWeb = (await taskObject).responseMsg;
                            webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                        }
                        catch (Exception ex)
                        {
                            writeLog.WriteLogError(ex);
                        }
                    }
                }
                else if (this.keyValue == "UpdateNodeXml")
                {
                    // Same pattern as the import branch, with a single-file dialog. An empty or
                    // cancelled choice returns without a reply.
                    UpdateNodeXmlReqVO requestVO = JsonConvert.DeserializeObject<UpdateNodeXmlReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        try
                        {
                            string nodeFile = await Task.Run(() =>
                            {
                                string file = null;
                                Invoke((Action)(() =>
                                {
                                    file = FileSelectorUtil.SelectSingleFile("All Files|*.zip*");
                                }));
                                return file;
                            });
                            if (string.IsNullOrEmpty(nodeFile))
                            {
                                return;
                            }
                            //识别成功后更新XML
                            Task<TaskObject> taskObject = xmlNodeControl.UpdateCompatibleNodeXMl(nodeFile, requestVO);
                            string responseToWeb = (await taskObject).responseMsg;
                            webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                        }
                        catch (Exception ex)
                        {
                            writeLog.WriteLogError(ex);
                        }
                    }
                }
                else if (this.keyValue == "DeleteCompatibleNodeXMl")
                {
                    // Deletes a compatible-node XML entry and relays the helper's JSON reply.
                    DeleteNodeXmlReqVO requestVO = JsonConvert.DeserializeObject<DeleteNodeXmlReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        Task<TaskObject> taskObject = xmlNodeControl.DeleteCompatibleNodeXMl(requestVO);
                        string responseToWeb = (await taskObject).responseMsg;
                        webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                    }
                }
                else if (this.keyValue == "InitConfigDataXml")
                {
                    // Initialises the configuration data XML from the request and relays the
                    // result.
                    InitConfigDataXmlReqVO requestVO = JsonConvert.DeserializeObject<InitConfigDataXmlReqVO>(msgFromWeb);
                    if (requestVO != null)
                    {
                        Task<TaskObject> taskObject = xmlNodeControl.InitConfigDataXML(requestVO);
                        string responseToWeb = (await taskObject).responseMsg;
                        webView.CoreWebView2.PostWebMessageAsJson(responseToWeb);
                    }
                }
                #endregion
            }

            catch (Exception ex)
            {
                // Puts the status back to IDLE, because a failure after a branch marked BUSY would
                // otherwise stop TimerRefeshData from polling.
                Program.workStatus = Program.WORK_STATUS.IDLE;
                writeLog.WriteLogError(ex);
            }
        }
        #endregion
        /// <summary>
        /// 传递向网页传递设备信息
        /// </summary>
        /// <param name="discoverDevicesInfo"></param>
        public void UpDeviceData(string discoverDevicesInfo, string type, string info)
        {
            // Scan tasks call this from pool threads. Invoke runs the post and the log update on
            // the UI thread, where WebView2 must be used, and blocks the caller until they are
            // done.
            this.Invoke(new Action(() =>
            {
                webView.CoreWebView2.PostWebMessageAsJson(discoverDevicesInfo); //发送数据
                this.writeLog.SetWebLogBarMsg(type, info);
            }));
        }

        /// <summary>
        /// 封装log，向web端发送
        /// </summary>
        /// <param name="type"></param>
        /// <param name="info"></param>
        public void UpLogToweb(string type, string info)
        {
            // Marshals log-bar updates from the parser, UDP and upgrade threads onto the UI
            // thread.
            this.Invoke(new Action(() =>
            {
                this.writeLog.SetWebLogBarMsg(type, info);
            }));
        }
        /// <summary>
        /// 定时清除软件目录下的日志文件，删除7天以上
        /// </summary>
        private void CleanUpLogFiles()
        {
            //删除一周以前的log文件
            string logInfoPath = Application.StartupPath + "\\logInfo\\";
            // 获取文件夹内所有以.log为后缀的文件
            string[] logFiles = Directory.GetFiles(logInfoPath, "*.log");
            // Deletes .log files under startup\logInfo whose last write is more than 7 days old. A
            // file written 8 days ago is removed, and one written 6 days ago is kept.
            foreach (string logFile in logFiles)
            {
                FileInfo fileInfo = new FileInfo(logFile);
                if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-7)) // 如果文件修改时间早于7天前
                {
                    try
                    {
                        File.Delete(logFile); // 删除这个文件
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be deleted is logged and the loop moves on to the
                        // next file.
                        writeLog.WriteLogError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the online/offline state machine once every cycleTimes ticks. The warning poll
        /// result is read as follows: above 0 means online with warnings to post, 0 means online,
        /// and below 0 counts toward offline. Transitions update SysIsOnline, post the status and,
        /// when the system returns, refresh the page. It also retries EtherCAT initialisation while
        /// one is pending.
        /// </summary>
        private void RefreshWarnData()
        {
            warnTimerCount++;
            // With cycleTimes 5, ticks 1 to 4 return here, and the 5th resets the counter and
            // polls.
            if (warnTimerCount < cycleTimes) { return; }
            warnTimerCount = 0;
            // AnalysisNotiseEvent returns at its first await, so PublicPrarm.consistented used
            // below may still be the previous cycle's result.
            NoticeEvent("GetFrontedStructDataToCheckOnline");
            // Stays -1 while EtherCAT re-initialisation is pending, so that cycle counts as a
            // failed poll.
            int warnRet = -1;
            if (!needECInit)
            {
                warnRet = packageWarningData.RefreshSendWebWarningStatus();
            }

            // Positive result: the warning list is posted, and the system counts as online unless
            // the topology is inconsistent.
            if (warnRet > 0)
            {
                string deviceDataToWeb = JsonSerializer.Serialize(packageWarningData.warnStatus);
                webView.CoreWebView2.PostWebMessageAsJson(deviceDataToWeb); //发送数据
                //获取设备拓扑失败后的解决方案：重新识别后的状态显示
                Program.SysIsOnline = true;
                // An inconsistent topology is reported as offline even while the devices answer.
                if (!PublicPrarm.consistented)
                {
                    Program.SysIsOnline = false;
                }
                else
                {
                    Program.SysIsOnline = true;
                }
                // Posts systemStatus only when the online state differs from the last one sent.
                SendSystemStatus();
                queryNum = 0;
                // Runs only on the offline→online transition. It refreshes the current page,
                // checks debug mode, re-checks topology if an outage happened, logs Timer_1 and
                // clears the pending flags.
                if (isOffLine)
                {
                    RefreshCurPage();
                    couplerControl.EnterDebuggingIsOrNo();
                    if (needCheckTopology)
                    {
                        NoticeEvent("GetFrontedStructData");
                    }
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Timer_1"));
                    writeLog.SetWebLogBarMsg("Info", TranslationManagerUtil.GenerateLog("Timer_1"));
                    isOffLine = false;
                    needCheckTopology = false;
                    needECInit = false;
                }
            }
            else
            {
                //队列之外，queryNum不需要增加
                if (warnRet < 0)
                {
                    // Offline after three failed polls in a row. All warnings are cleared and
                    // posted, debug mode is ended on the page, and the count restarts.
                    if (queryNum >= queryLimitNum)
                    {
                        Program.SysIsOnline = false;
                        SendSystemStatus();
                        //没有查询到数据，将检测到的预警报文设置为离线
                        packageWarningData.ClearAllWarnDataInfo();
                        string deviceDataToWeb = JsonSerializer.Serialize(packageWarningData.warnStatus);
                        webView.CoreWebView2.PostWebMessageAsJson(deviceDataToWeb); //发送数据
                        //修复，拔出网线后调试模式不关闭
                        //耦合器下线，调试模式关闭，按钮变回进入调试模式
                        SetWebDubugBtnAsync();
                        PublicPrarm.debugged = false;
                        queryNum = 0;
                        // Logs the outage only on the online→offline transition, and sets the
                        // reconnect checks: topology, plus EtherCAT init for EtherCAT links.
                        if (!isOffLine)
                        {
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Timer_2"));
                            writeLog.SetWebLogBarMsg("Error", TranslationManagerUtil.GenerateLog("Timer_2"));
                            isOffLine = true;
                            needCheckTopology = true;
                            //只有在线情况下设置等级高，可以ET1200S网点初始化的时候EcCouplerState一直没有被赋值，全是0，导致获取耦合器在线状态时误判为离线
                            if (PublicPrarm.communicateType == CommunicateType.EtherCAT)
                            {
                                needECInit = true;
                            }
                        }
                    }
                    else
                    {
                        // One more failed poll counted toward queryLimitNum.
                        queryNum = queryNum + 1;
                    }
                }
                // Zero result: online without posting the warning list. The transition handling is
                // the same as for a positive result.
                if (warnRet == 0)
                {
                    Program.SysIsOnline = true;
                    if(!PublicPrarm.consistented)
                    {
                        Program.SysIsOnline = false;
                    }
                    else
                    {
                        Program.SysIsOnline = true;
                    }
                    SendSystemStatus();
                    if (isOffLine)
                    {
                        RefreshCurPage();
                        couplerControl.EnterDebuggingIsOrNo();
                        if (needCheckTopology)
                        {
                            NoticeEvent("GetFrontedStructData");
                        }
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Timer_1"));
                        writeLog.SetWebLogBarMsg("Info", TranslationManagerUtil.GenerateLog("Timer_1"));
                        isOffLine = false;
                        needCheckTopology = false;
                        needECInit = false;
                    }
                    queryNum = 0;
                }
            }
            //在线-离线-再重新上线时,为防止EtherCATReset未成功,需要每次检查
            if ((!Program.SysIsOnline) && 
                (PublicPrarm.communicateType == CommunicateType.EtherCAT) && needECInit)
            {
                // Offline EtherCAT with init pending: the service is closed and reinitialised on
                // the current adapter. When that succeeds, all slaves are put in PRE_OP, their
                // states are read back and the flag is cleared. Otherwise it is retried on the
                // next poll cycle.
                try
                {
                    etherCatService.EtherCATServiceClose();
                    string networkAdapterName = etherCatService.GetnetworkInterfac();
                    int initRet = etherCatService.InitEtherCATOfWarn(networkAdapterName);
                    if (initRet > 0)
                    {
                        etherCatService.SetEcCouplerState(EtherCATCommon.ALL_SLAVES, EtherCATCommon.STATE_PRE_OP);
                        etherCatService.UpdateEcCouplerState();
                        needECInit = false;
                    }
                }
                catch (Exception ex)
                {
                    // Passes the failure up to TimerRefeshData, which logs it and resets the work
                    // status.
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Re-sends data for the page the user is on. Only the status page needs it, and only while
        /// online, using the saved module context.
        /// </summary>
        public void RefreshCurPage()
        {
            switch (PublicPrarm.curPageIndex)
            {
                case PageIndex.Status:
                    if (Program.SysIsOnline)
                    {
                        packageStatusMonitor.RefreshProcedureDataSendToWeb(moduleName, moduleMac, publicWebModuleID, ipAddr);
                        webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(packageStatusMonitor.statusDatas)); //发送数据
                    }
                    break;
                case PageIndex.Config:
                    break;
            }
        }
        /// <summary>
        /// Runs on every tick, not only every fifth. It sends the selected module's process data
        /// while refresh is enabled, the system is online and a module has been selected.
        /// </summary>
        private void RefreshProcedureData()
        {
            if (!Program.needRefreshCouplerData)
            {
                return;
            }

            if (!Program.SysIsOnline)
            {
                return;
            }

            // These fields stay null until the first RequestStatusData sets them.
            if ((moduleName != null) && (ipAddr != null) && (moduleMac != null))
            {
                int sendRet = packageStatusMonitor.RefreshUpDataSendToWeb(moduleName, moduleMac, publicWebModuleID, ipAddr);
                // -1 means no new data, so nothing is posted.
                if (sendRet != -1)
                {
                    webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(packageStatusMonitor.statusDatas)); //发送数据
                }
            }
        }

        /// <summary>
        /// Every tenth tick, reports upgrade progress to the page. While STARTING it posts the
        /// percentage with status "2". At END with result 0 it posts "2" and then "1", and with any
        /// other result it posts "0". It then returns to INIT. For example, END with result 0 at
        /// 100% posts (100,"2") then (100,"1").
        /// </summary>
        private void updateUpgradProcessBar()
        {
            upgradTimerCount++;
            if (upgradTimerCount < 10) { return; }
            upgradTimerCount = 0;
            //发送上传成功或失败的数据
            if (UPGRAD_STATUS.INIT != upgradingFile)
            {
                nsUdpComm.UpgradeData upgradeData = new nsUdpComm.UpgradeData("upgrateResult", upgradPersent.ToString(), "2");
                if (UPGRAD_STATUS.END == upgradingFile)
                {
                    //发送一个2次，第二次忽略
                    if (0 == upgradPersentRet)
                    {
                        mainForm.webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(upgradeData));
                        upgradeData = new nsUdpComm.UpgradeData("upgrateResult", upgradPersent.ToString(), "1");
                    }
                    else
                    {
                        upgradeData = new nsUdpComm.UpgradeData("upgrateResult", upgradPersent.ToString(), "0");
                    }

                    upgradPersentRet = -1;
                    upgradingFile = UPGRAD_STATUS.INIT;
                }
                mainForm.webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(upgradeData));
            }
        }
      

        /// <summary>
        /// UI-thread tick handler. It reports upgrade progress first, even while busy, then skips
        /// the tick if a handler is BUSY. Otherwise it takes the socket mutex so polls do not
        /// interleave with other socket traffic, and runs the warning and process-data polls only
        /// when at least one coupler IP is known. When timers are disabled it marks the system
        /// offline instead.
        /// </summary>
        private void TimerRefeshData(object sender, EventArgs e)
        {
            try
            {
                if (PublicPrarm.timerEnable)
                {
                    if (webView != null)
                    {
                        updateUpgradProcessBar();
                        //防止设备冲突，添加一个wait;
                        if (Program.workStatus == Program.WORK_STATUS.BUSY)
                        {
                            return;
                        }
                        //避免线程数据分包，或者错误
                        Program.sockSendLock.WaitOne();
                        try
                        {
                            //有足够的数据再执行
                            if (Program.getPackageConfigData.ipList.Count > 0)
                            {
                                // BUSY for the duration of the polls, so page handlers that check
                                // the flag back off.
                                Program.workStatus = Program.WORK_STATUS.BUSY;
                                //预警和数据刷新
                                RefreshWarnData();
                                RefreshProcedureData();
                                Program.workStatus = Program.WORK_STATUS.IDLE;
                            }
                        }
                        finally
                        {
                            Program.sockSendLock.ReleaseMutex();
                        }
                    }
                }
                else
                {
                    // With the timer disabled (before a scan or after closing a project), the page
                    // is told the system is offline. The post happens only once, because
                    // SendSystemStatus posts only on change.
                    Program.SysIsOnline = false;
                    SendSystemStatus();
                }
            }
            catch (Exception ex)
            {
                //确认为定时器导致，需要去清楚另外线程正在读取的异常
                Program.workStatus = Program.WORK_STATUS.IDLE;
                // Resets the work status, because an exception thrown after it was set to BUSY
                // would otherwise block later ticks.
                writeLog.WriteLogError(ex);
            }

        }
        //获取编译时间
        private string GetCompileVersion()
        {
            // Uses the last write time of the assembly file as the compile time shown in the start
            // banner.
            return File.GetLastWriteTime(this.GetType().Assembly.Location).ToString() ?? "";
        }

        private SwitchModuleObject GetSwitchLocationInfo(IOModuleObject switchModule)
        {
            // A module counts as a switch only if its object is a SwitchModuleObject. Any other
            // object is logged and null is returned, and callers treat null as a failure.
            if (switchModule is SwitchModuleObject switchModuleObject)
            {
                return switchModuleObject;
            }
            else
            {
                //交换机数据不全,发送失败提示
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SwitchLocationInfo_NotFound"));
                return null;
            }

        }
        /// <summary>
        /// Posts systemStatus ("1" or "0") only when Program.SysIsOnline differs from the last
        /// value sent. For example, from false to true it posts "1", and further calls with true
        /// post nothing.
        /// </summary>
        public void SendSystemStatus()
        {
            if (Program.SysIsOnline != lastSystemStatus)
            {
                if (!Program.SysIsOnline)
                {
                    systemStatusSendToWeb = new SystemStatusSendToWeb("systemStatus", SystemOffline);
                }
                else
                {
                    systemStatusSendToWeb = new SystemStatusSendToWeb("systemStatus", SystemOnline);
                }
                webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(systemStatusSendToWeb)); //发送数据
            }
            lastSystemStatus = Program.SysIsOnline;
        }
        //避免界面的数据不完整
        private async void ScanAsync(string data)
        {
            //点击按钮后开始搜索
            string logScan= TranslationManagerUtil.GenerateLog("CouplerScan_1");
            // Ethernet scan. It parses the adapter index and optional IP ranges from data, rejects
            // invalid ranges, and resolves the adapter address from the IPv4 list. It then scans
            // and reports success or failure through GetDiscoverDevice. On success it also enables
            // the tick timer.
            writeLog.WriteLogInfo(logScan);
            string ipString = string.Empty;
            string errMsg = string.Empty;

            string localIPIndex = string.Empty;
            string localIPAddr = string.Empty;

            // 0 scans without explicit ranges, and 1 is used once any object supplies a non-empty
            // ip string.
            int scanType = 0;

            //访问web端script中的webviewid
            var pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
            MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), pattern);
            List<IPAddressInfo> ipAddressInfos = new List<IPAddressInfo>();
            foreach (Match match in matches)
            {
                JObject objIP = (JObject)JsonConvert.DeserializeObject(match.Value);
                localIPIndex = objIP["index"].ToString();
                ipString = objIP["ip"].ToString();
                if(ipString !="")
                {
                    //检查IP范围是否正确
                    if (CheckIpRangeValidity(ipString, ref errMsg, ref ipAddressInfos) == false)
                    {
                        // An invalid range is reported as a ScanFailed result with an
                        // OperateFailed popup holding the validation message, and no scan is run.
                        logType = "Error";
                        PopUpWindowInfo popUpWindow = new PopUpWindowInfo("OperateFailed", errMsg);
                        ScanDevice scanDevice = new ScanDevice("ScanFailed", null);
                        ScanDeviceVO errScanDeviceVO = new ScanDeviceVO("scanDevice", scanDevice, popUpWindow);
                        log = errMsg;
                        GetDiscoverDevice(JsonSerializer.Serialize(errScanDeviceVO), logType, log);
                        return;
                    }
                    scanType = 1; 
                }
                // Finds the adapter address whose index matches the page's choice. If none
                // matches, localIPAddr stays empty.
                foreach (IPv4Info IPInfo in PackageIPv4Addr.IPv4ToWeb.data)
                {
                    if (IPInfo.index == localIPIndex)
                    {
                        localIPAddr = IPInfo.label;
                        break;
                    }
                }
            }
            string returnMsg = string.Empty;
            Task<ScanDeviceMessageVO> scanDeviceMessageVO = GetScanDeviceInfoAsync(localIPAddr, scanType, ipAddressInfos);
            ScanDeviceVO curScanDeviceVO = (await scanDeviceMessageVO).scanDeviceVO;
            int ret = scanDeviceMessageVO.Result.ret;
            string returnToWeb = scanDeviceMessageVO.Result.returnMsg;
            // A non-null result means the scan succeeded. Polling is switched on and module names
            // are formatted before posting.
            if (curScanDeviceVO != null)
            {
                PublicPrarm.timerEnable = true;
                logType = "Info";
                log = returnToWeb;
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateSuccessed", returnToWeb); //操作成功消息框
                var deviceDataToWeb = JsonSerializer.Serialize(curScanDeviceVO);
                deviceDataToWeb = Program.webBridge.analysisMsg.FormatModuleName(deviceDataToWeb);
                GetDiscoverDevice(deviceDataToWeb, logType, log);
            }
            else
            {
                // Failure: a ScanFailed result whose popup carries the error text from the scan
                // step.
                curScanDeviceVO = new ScanDeviceVO();
                logType = "Error";
                curScanDeviceVO.key = "scanDevice";
                curScanDeviceVO.scanDevice = new ScanDevice("ScanFailed", null);
                //数据解析异常
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateFailed", returnToWeb);
                log = returnToWeb;
                GetDiscoverDevice(JsonSerializer.Serialize(curScanDeviceVO), logType, log);
            }
        }
        /// <summary>
        /// Serial scan. serialPort must be a numeric string, for example "3" becomes "com3", which
        /// is also stored in PublicPrarm.comName. The results are reported the same way as for
        /// Ethernet.
        /// </summary>
        private async void ScanBySerialPortAsync(string data)
        {
            //点击按钮后开始搜索
            string logScan = TranslationManagerUtil.GenerateLog("CouplerScan_1");
            writeLog.WriteLogInfo(logScan);
            string comName = string.Empty;
            string errMsg = string.Empty;
            dynamic objFromWeb = JsonConvert.DeserializeObject(data);
            if (objFromWeb == null)
            {
                logType = "Error";
                errMsg = TranslationManagerUtil.GenerateLog("SerialScan_1_ObjectDataFromWeb");
                PopUpWindowInfo PopUpWindowInfo = new PopUpWindowInfo("OperateFailed", errMsg);
                ScanDevice scanDevice = new ScanDevice("ScanFailed", null);
                ScanDeviceVO errScanDeviceVO = new ScanDeviceVO("scanDevice", scanDevice, PopUpWindowInfo);
                log = errMsg;
                GetDiscoverDevice(JsonSerializer.Serialize(errScanDeviceVO), logType, log);
                return;
            }
            string comIndex = objFromWeb.serialPort;
            // A non-numeric port index is rejected before any port is opened.
            if (!int.TryParse(comIndex, out _))
            {
                logType = "Error";
                errMsg = TranslationManagerUtil.GenerateLog("SerialScan_2_PrarmDataFromWeb");
                PopUpWindowInfo PopUpWindowInfo = new PopUpWindowInfo("OperateFailed", errMsg);
                ScanDevice scanDevice = new ScanDevice("ScanFailed", null);
                ScanDeviceVO errScanDeviceVO = new ScanDeviceVO("scanDevice", scanDevice, PopUpWindowInfo);
                log = errMsg;
                GetDiscoverDevice(JsonSerializer.Serialize(errScanDeviceVO), logType, log);
                return;
            }
            comName = "com" + comIndex;
            PublicPrarm.comName = comName;
            string returnMsg = string.Empty;
            Task<ScanDeviceMessageVO> scanDeviceMessageVO = GetScanDeviceInfoAsync(comName);
            ScanDeviceVO curScanDeviceVO = (await scanDeviceMessageVO).scanDeviceVO;
            int ret = scanDeviceMessageVO.Result.ret;
            string returnToWeb = scanDeviceMessageVO.Result.returnMsg;
            if (curScanDeviceVO != null)
            {
                PublicPrarm.timerEnable = true;
                // Cleared again after a successful serial scan, so the next status is posted even
                // if it matches the old one.
                lastSystemStatus = false;
                logType = "Info";
                log = returnToWeb;
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateSuccessed", returnToWeb); //操作成功消息框
                var deviceDataToWeb = JsonSerializer.Serialize(curScanDeviceVO);
                deviceDataToWeb = Program.webBridge.analysisMsg.FormatModuleName(deviceDataToWeb);
                GetDiscoverDevice(deviceDataToWeb, logType, log);
            }
            else
            {
                curScanDeviceVO = new ScanDeviceVO();
                logType = "Error";
                curScanDeviceVO.key = "scanDevice";
                curScanDeviceVO.scanDevice = new ScanDevice("ScanFailed", null);
                //数据解析异常
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateFailed", returnToWeb);
                log = returnToWeb;
                GetDiscoverDevice(JsonSerializer.Serialize(curScanDeviceVO), logType, log);
            }
        }
        /// <summary>
        /// EtherCAT scan. Every slave must have a configured address and a local IP in the target
        /// subnet must be available. The reverse index is then built and the scan runs, with the
        /// results reported through GetDiscoverDevice.
        /// </summary>
        private async void ScanByEtherCATAsync()
        {
            //点击按钮后开始搜索
            string logScan = TranslationManagerUtil.GenerateLog("CouplerScan_1");
            writeLog.WriteLogInfo(logScan);
            etherCatService = EtherCatService.Instance;
            // The counts must match. For example, 3 slaves with only 2 addresses configured fails
            // with NotSetAllPrarm.
            if (!(EtherCATCommon.ethernetAddressDic.Count == etherCatService.GetSlaveCount()))
            {
                ScanDeviceVO curScanDeviceVO = new ScanDeviceVO();
                logType = "Error";
                curScanDeviceVO.key = "scanDevice";
                curScanDeviceVO.scanDevice = new ScanDevice("ScanFailed", null);
                log = TranslationManagerUtil.GenerateLog("NotSetAllPrarm");
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateFailed", log);
                GetDiscoverDevice(JsonSerializer.Serialize(curScanDeviceVO), logType, log);
                return;
            }
            // Fails with NotHasDestSubnetIP when no matching local IP can be set up.
            ErrorCode ret=etherCatService.SetServerLocalIP();
            if (ret != ErrorCode.Success)
            {
                ScanDeviceVO curScanDeviceVO = new ScanDeviceVO();
                logType = "Error";
                curScanDeviceVO.key = "scanDevice";
                curScanDeviceVO.scanDevice = new ScanDevice("ScanFailed", null);
                log = TranslationManagerUtil.GenerateLog("NotHasDestSubnetIP");
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateFailed", log);
                GetDiscoverDevice(JsonSerializer.Serialize(curScanDeviceVO), logType, log);
                return;
            }
            etherCatService.InitializeReverseIndex();
            Task<ScanDeviceMessageVO> scanDeviceMessageVO = GetScanDeviceInfoByEtherCATAsync();
            ScanDeviceVO scanResultVO = (await scanDeviceMessageVO).scanDeviceVO;
            int scanRet = scanDeviceMessageVO.Result.ret;
            string returnToWeb = scanDeviceMessageVO.Result.returnMsg;
            if (scanResultVO != null)
            {
                PublicPrarm.timerEnable = true;
                logType = "Info";
                log = returnToWeb;
                scanResultVO.popUpWindow = new PopUpWindowInfo("OperateSuccessed", returnToWeb); //操作成功消息框
                var deviceDataToWeb = JsonSerializer.Serialize(scanResultVO);
                deviceDataToWeb = Program.webBridge.analysisMsg.FormatModuleName(deviceDataToWeb);
                GetDiscoverDevice(deviceDataToWeb, logType, log);
            }
            else
            {
                ScanDeviceVO curScanDeviceVO = new ScanDeviceVO();
                logType = "Error";
                curScanDeviceVO.key = "scanDevice";
                curScanDeviceVO.scanDevice = new ScanDevice("ScanFailed", null);
                //数据解析异常
                curScanDeviceVO.popUpWindow = new PopUpWindowInfo("OperateFailed", returnToWeb);
                log = returnToWeb;
                GetDiscoverDevice(JsonSerializer.Serialize(curScanDeviceVO), logType, log);
            }
        }
        /// <summary>
        /// Builds the device list from an EtherCAT scan, then initialises the status monitor from
        /// it. A -1 from either step returns a null VO with an error log. Otherwise the scanDevice
        /// result is wrapped for posting.
        /// </summary>
        public async Task<ScanDeviceMessageVO> GetScanDeviceInfoByEtherCATAsync()
        {
            //加个等待解决当前线程未结束，执行GetDiscoverDevice函数的问题
            await Task.Delay(1);
            string returnMsg = string.Empty;
            int ret = Program.webBridge.analysisMsg.packageConfigData.PackageConfigObjectsByEtherCATScan(ref returnMsg);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("CouplerScan_9", returnMsg);
                return new ScanDeviceMessageVO(null, ret, log);
            }
            ret = packageStatusMonitor.InitModulePublicInfo(ref returnMsg, Program.webBridge.analysisMsg.packageConfigData.scanDevice);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("CouplerScan_10", returnMsg);
                return new ScanDeviceMessageVO(null, ret, log);
            }
            // The success text is set only when the scan status is ScanSuccessed. Otherwise the
            // returned text is whatever log already held.
            if (Program.webBridge.analysisMsg.packageConfigData.scanDevice.status == "ScanSuccessed")
            {
                log = TranslationManagerUtil.GenerateLog("CouplerScan_11");
            }
            return new ScanDeviceMessageVO(new ScanDeviceVO("scanDevice", Program.webBridge.analysisMsg.packageConfigData.scanDevice, null), ret, log);
        }
        /// <summary>
        /// Ethernet version: scans the given adapter address with the parsed ranges. Failure and
        /// success are handled the same way as in the EtherCAT version.
        /// </summary>
        public async Task<ScanDeviceMessageVO> GetScanDeviceInfoAsync(string localIPAddr, int scanType, List<IPAddressInfo> ipAddressInfos)
        {
            //加个等待解决当前线程未结束，执行GetDiscoverDevice函数的问题
            await Task.Delay(1);
            string returnMsg = string.Empty;
            int ret = Program.webBridge.analysisMsg.packageConfigData.PackageConfigObjectsByScan(ref returnMsg, localIPAddr, scanType, ipAddressInfos);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("CouplerScan_9", returnMsg);
                return new ScanDeviceMessageVO(null, ret , log);
            }
            ret = packageStatusMonitor.InitModulePublicInfo(ref returnMsg, Program.webBridge.analysisMsg.packageConfigData.scanDevice);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("CouplerScan_10", returnMsg);
                return new ScanDeviceMessageVO(null, ret,log);
            }
            if (Program.webBridge.analysisMsg.packageConfigData.scanDevice.status == "ScanSuccessed")
            {
                log = TranslationManagerUtil.GenerateLog("CouplerScan_11");
            }
            return new ScanDeviceMessageVO(new ScanDeviceVO("scanDevice", Program.webBridge.analysisMsg.packageConfigData.scanDevice, null), ret, log);
        }
        /// <summary>
        /// Serial version. Its log texts include the port name, and on failure the detail from
        /// returnMsg is appended.
        /// </summary>
        public async Task<ScanDeviceMessageVO> GetScanDeviceInfoAsync(string comNeme)
        {
            //加个等待解决当前线程未结束，执行GetDiscoverDevice函数的问题
            await Task.Delay(1);
            string returnMsg = string.Empty;
            int ret = Program.webBridge.analysisMsg.packageConfigData.PackageConfigObjectsByScan(ref returnMsg, comNeme);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("Serial_19_ScanFailed", comNeme) + returnMsg;
                return new ScanDeviceMessageVO(null, ret, log);
            }          
            ret = packageStatusMonitor.InitModulePublicInfo(ref returnMsg, Program.webBridge.analysisMsg.packageConfigData.scanDevice);
            if (ret == -1)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("Serial_21_InitPublicDataErr") + returnMsg;
                return new ScanDeviceMessageVO(null, ret, log);
            }
            if (Program.webBridge.analysisMsg.packageConfigData.scanDevice.status == "ScanSuccessed")
            {
                log = TranslationManagerUtil.GenerateLog("Serial_17_ScanSuccess",comNeme);
            }
            return new ScanDeviceMessageVO(new ScanDeviceVO("scanDevice", Program.webBridge.analysisMsg.packageConfigData.scanDevice, null), ret, log);
        }
        /// <summary>
        /// 扫描设备IP范围检查和解析
        /// </summary>
        /// <param name="ipString"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckIpRangeValidity(string ipString, ref string errMsg, ref List<IPAddressInfo> IpInfolist)
        {
            // Validates a comma list of at most 4 entries, each a.b.c.N or a.b.c.N-M with N and M
            // between 1 and 254. Each valid entry becomes an IPAddressInfo(prefix, begin, end). An
            // empty string sets errMsg but is not rejected: it splits into one empty entry that is
            // skipped, so true is returned and nothing is added.
            if (ipString == "")
            {
                errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_2"); 
            }
            string[] ipArr = ipString.Split(',');
            // Five or more entries are rejected. A trailing comma counts as an entry, so four
            // entries plus a trailing comma also fail.
            if (ipArr.Length >= 5)
            {
                errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_3");
                return false;
            }
            if (ipArr.Length == 0)
            {
                errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_8");
                return false;
            }
            for (int i = 0; i < ipArr.Length; i++)
            {
                // Empty entries, as in "x,,y", are skipped.
                if (ipArr[i] == "")
                {
                    continue;
                }
                string[] iPDigitalString = ipArr[i].Split('.');
                //IP合法性
                if (iPDigitalString.Length != 4)
                {
                    errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_4");
                    return false;
                }
                //每个字符都需要为数字
                for (int j = 0; j < iPDigitalString.Length - 1; j++)
                {
                    if (!int.TryParse(iPDigitalString[j], out _))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                    if ((Convert.ToInt32(iPDigitalString[j]) < 0) || (Convert.ToInt32(iPDigitalString[j]) > 255))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                }
                //检查最后一位是不是范围信息
                if (iPDigitalString[3].Contains("-"))
                {
                    int scanIPBeginning;
                    int scanIPEnd;
                    if ((!int.TryParse(iPDigitalString[3].Split('-')[0], out scanIPBeginning)) || (!int.TryParse(iPDigitalString[3].Split('-')[1], out scanIPEnd)))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                    if ((scanIPBeginning < 1) || (scanIPBeginning > 254) || (scanIPEnd < 1) || (scanIPEnd > 254))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                    if (scanIPBeginning > scanIPEnd)
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_6");
                        return false;
                    }
                    IPAddressInfo addressInfo = new IPAddressInfo(iPDigitalString[0] + "." + iPDigitalString[1] + "." + iPDigitalString[2], scanIPBeginning.ToString(), scanIPEnd.ToString());
                    IpInfolist.Add(addressInfo);
                }
                else
                {
                    //判断最后这个单个ip是否合法
                    int ipaddr;
                    // Single host: the last octet must be between 1 and 254. It is stored as a
                    // range whose start and end are the same, so a.b.c.10 becomes (a.b.c, 10, 10).
                    if (!int.TryParse(iPDigitalString[3], out ipaddr))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                    if ((ipaddr < 1) || (ipaddr > 254))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_5");
                        return false;
                    }
                    if ((ipArr[i] == "0.0.0.0") || (ipArr[i] == "255.255.255.255") || (ipArr[i] == "255.0.0.0") || (ipArr[i] == "255.255.0.0") || (ipArr[i] == "255.255.255.0"))
                    {
                        errMsg = TranslationManagerUtil.GenerateLog("CouplerScan_7");
                        return false;
                    }
                    IPAddressInfo addressInfo = new IPAddressInfo(iPDigitalString[0] + "." + iPDigitalString[1] + "."
                        + iPDigitalString[2], iPDigitalString[3], iPDigitalString[3]);
                    IpInfolist.Add(addressInfo);

                }
            }
            // Reached only when every non-empty entry passed its checks.
            return true;
        }
        /// <summary>
        /// Button kept hidden in InitializeComponent. It reads each coupler's XBUS status and shows
        /// a message box: a fixed label, followed by one line per coupler with its IP and state.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            CouplerStatusOfXBUSVO couplerStatusOfXBUS = couplerControl.GetCouplerStatusOfXbus(Program.getPackageConfigData.ipList);

            //读取到数据后重新显示
            string text = "失败";
            if (couplerStatusOfXBUS.couplerStatusOfXBusInfos.Count > 0)
            {
                foreach (CouplerStatusOfXBUS curStatusOfXBus in couplerStatusOfXBUS.couplerStatusOfXBusInfos)
                {
                    text = text + "耦合器" + curStatusOfXBus.couplerIP + " 的OP状态为：" + curStatusOfXBus.couplerStatusOfXBUS.ToString() + "\n";
                }
            }
            MessageBox.Show(text);
            return;
        }
        //因为AnalysisNoticeEvent是由事件函数调用的，所以函数内部发生的异常不能被传递到外部，所以需要添加一个try-catch处理异常情况
        #region 通知事件处理
        public async void AnalysisNotiseEvent(string key)
        {
            // Refreshes the consistency flag from the page structure. "GetFrontedStructData" runs
            // the full topology check into consistented. "GetFrontedStructDataToCheckOnline"
            // resizes the per-module warning array and runs the online check. Exceptions are
            // caught here because async void would otherwise let them escape.
            try
            {
                bool warnConsistented = true;
                if (key == "GetFrontedStructData")
                {
                    StructDataVO curStructData = await GetFrontendStructDataAsync();
                    if (curStructData != null)
                    {
                        consistented = couplerControl.TopologyCheck(curStructData);
                    }
                }
                else if (key == "GetFrontedStructDataToCheckOnline")
                {
                    StructDataVO curStructData = await GetFrontendStructDataAsync();
                    if (curStructData != null)
                    {
                        if (PublicPrarm.couplerWarnsArr == null)
                        {
                            // One flag per module. When the module count changes, the array is
                            // reallocated, which resets every flag to false.
                            PublicPrarm.couplerWarnsArr = new bool[curStructData.modules.Count];
                        }
                        else
                        {
                            if (curStructData.modules.Count != PublicPrarm.couplerWarnsArr.Length)
                            {
                                PublicPrarm.couplerWarnsArr = new bool[curStructData.modules.Count];
                            }
                        }
                        warnConsistented = couplerControl.OnlineTopologyCheck(curStructData);
                    }
                }
                warnConsistented = true;
                //这个条件判断是确保Conshtented正确的条件
                if ((consistented) && (warnConsistented))
                {
                    // warnConsistented is set to true just before this test, so the published flag
                    // equals consistented from the last full topology check.
                    PublicPrarm.consistented = true;
                }
                else
                {
                    PublicPrarm.consistented = false;
                }
            }

            catch (Exception ex)
            {
                // Only the exception message is logged.
                writeLog.WriteLogInfo(ex.Message);
            }
        }
        #endregion
        #region 从web端获取结构化数据用于比较
        /// <summary>
        /// Runs the page's webViewtoFunc through ExecuteScriptAsync. The result comes back
        /// JSON-encoded, so the stringified array arrives as a quoted string that is unwrapped
        /// first and then parsed. Only the first element is returned. Null is returned when the
        /// page is not ready, the result is empty or parsing fails.
        /// </summary>
        private async Task<StructDataVO> GetFrontendStructDataAsync()
        {
            try
            {
                // Before EnsureCoreWebView2Async has completed there is no page to query.
                if (webView.CoreWebView2 == null)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Checke_1"));
                    return null;
                }
                string script = "JSON.stringify(webViewtoFunc());";
                // 注意这里等待 ExecuteScriptAsync 方法的执行结果
                string jsonResult = await webView.CoreWebView2.ExecuteScriptAsync(script);
                // 假设返回的 JSON 结果为字符串形式
                string jsonString = JsonConvert.DeserializeObject<string>(jsonResult);
                if (string.IsNullOrEmpty(jsonString))
                {
                    return null;
                }
                try
                {
                    List<StructDataVO> structDataVOS = new List<StructDataVO>();
                    structDataVOS = JsonConvert.DeserializeObject<List<StructDataVO>>(jsonString);
                    // An empty array means the page has no structure yet, so null is returned
                    // instead of an element.
                    if (structDataVOS.Count <= 0)
                    {
                        return null;
                    }
                    return structDataVOS[0];
                }
                catch (Exception ex)
                {
                    writeLog.WriteLogInfo(ex.Message);
                    return null;
                }
            }

            catch (Exception ex)
            {
                // This outer failure path writes to the console, not to the log file.
                Console.WriteLine("获取前端数据失败: " + ex.Message);
                return null;
            }
        }
        #endregion
        //界面失去响应，转异步线程
        private async Task SetWebDubugBtnAsync()
        {
            // Switches the page's debug button back, but only while debug mode is on, by calling
            // the page function webViewtoSetIsDebugFunc with the quoted value 3. Callers do not
            // await it, and script errors are swallowed.
            try
            {
                if (!PublicPrarm.debugged)
                {
                    return;
                }
                if (webView.CoreWebView2 == null)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Checke_1"));
                    return;
                }
                int closeDubug = 3;
                string script = $"JSON.stringify(webViewtoSetIsDebugFunc('{closeDubug}'));";
                // 注意这里等待 ExecuteScriptAsync 方法的执行结果
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }

            catch (Exception ex)
            {

            }
        }

        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            // The panel exists only after the first successful navigation.
            if (panel != null)
            {
                //调整面板的宽度，左右两侧留出按钮区域
                panel.Width = this.Width - MainForm.topLeftBtnWidth - MainForm.topRightBtnWidth;
            }
        }
        /// <summary>
        /// Starts the same EtherCAT scan as the scanDevice message on a pool thread, and sets the
        /// communication type right away.
        /// </summary>
        public void EtherCATSCan()
        {
            Task scantest = new Task(ScanByEtherCATAsync);
            scantest.Start();
            PublicPrarm.communicateType = CommunicateType.EtherCAT;
        }

        private void bt_EtherCAtScan_Click(object sender, EventArgs e)
        {
        }
    }
}
