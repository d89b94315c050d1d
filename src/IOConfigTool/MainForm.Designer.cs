using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using IOConfigTool.util;

namespace IOConfigTool
{
    partial class MainForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 初始化窗体的各个组件及属性
        /// </summary>
        public void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.timerTick = new System.Windows.Forms.Timer(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.bt_EtherCAtScan = new System.Windows.Forms.Button();
            this.tb_Nummm = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(228, 84);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(399, 133);
            this.label1.TabIndex = 1;
            this.label1.Text = "label1";
            this.label1.Resize += new System.EventHandler(this.MainForm_Resize);
            // 
            // timerTick
            // 
            this.timerTick.Enabled = true;
            this.timerTick.Tick += new System.EventHandler(this.TimerRefeshData);
            // 
            // button1
            // 
            this.button1.ForeColor = System.Drawing.Color.Black;
            this.button1.Location = new System.Drawing.Point(512, 113);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(145, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "获取耦合器XBUS状态";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // bt_EtherCAtScan
            // 
            this.bt_EtherCAtScan.BackColor = System.Drawing.Color.Transparent;
            this.bt_EtherCAtScan.ForeColor = System.Drawing.Color.Black;
            this.bt_EtherCAtScan.Location = new System.Drawing.Point(552, 382);
            this.bt_EtherCAtScan.Name = "bt_EtherCAtScan";
            this.bt_EtherCAtScan.Size = new System.Drawing.Size(75, 23);
            this.bt_EtherCAtScan.TabIndex = 3;
            this.bt_EtherCAtScan.Text = "EtherCAT";
            this.bt_EtherCAtScan.UseVisualStyleBackColor = false;
            this.bt_EtherCAtScan.Visible = false;
            this.bt_EtherCAtScan.Click += new System.EventHandler(this.bt_EtherCAtScan_Click);
            // 
            // tb_Nummm
            // 
            this.tb_Nummm.Location = new System.Drawing.Point(633, 382);
            this.tb_Nummm.Name = "tb_Nummm";
            this.tb_Nummm.Size = new System.Drawing.Size(100, 21);
            this.tb_Nummm.TabIndex = 4;
            this.tb_Nummm.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;

            // 设置窗体的AutoSizeMode属性为GrowAndShrink，以便根据内容自动调整大小
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.BorderColor = System.Drawing.Color.White;
            this.CaptionBackColorBottom = System.Drawing.Color.White;
            this.CaptionBackColorTop = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(900, 678);
            this.ControlBox = false;
            this.Controls.Add(this.tb_Nummm);
            this.Controls.Add(this.bt_EtherCAtScan);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MdiAutoScroll = false;
            this.Name = "MainForm";
            this.Shadow = false;
            this.ShowBorder = false;
            this.ShowDrawIcon = false;
            this.ShowIcon = false;
            this.Text = "";
            this.TitleColor = System.Drawing.Color.White;
            this.TransparencyKey = System.Drawing.Color.White;
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timerTick;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button bt_EtherCAtScan;
        private System.Windows.Forms.TextBox tb_Nummm;

        public static class InstallCheck
        {
            //找谷歌浏览器之前，应该先去找webview2的路径是否能找得到
            public static bool IsInstallWebview2()
            {
                string Version = "";
                try
                {
                    // 获取WebView2的安装路径
                    Version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString(null);
                }
                catch (Exception e)
                {

                }
                //这里通过判断是否返回NULL来进一步判断是否安装webview2
                if ((Version == "") || (Version == null))
                {
                    return false;
                }
                else return true;
            }
            //改成异步任务模式，界面直接运行
            public static async Task InstallWebview2Async()
            {
                if (!IsInstallWebview2())
                {
                    mainForm.Text = TranslationManagerUtil.GenerateLog("Main_1");
                    mainForm.label1.Visible = true;
                    mainForm.label1.Text = TranslationManagerUtil.GenerateLog("Main_1");
                    using System.Net.WebClient webClient = new System.Net.WebClient();
                    bool isDownload = false;
                    string MicrosoftEdgeWebview2Setup = System.IO.Path.Combine(Application.StartupPath, "MicrosoftEdgeWebview2Setup.exe");
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler((s, e) =>
                    {

                        isDownload = true;

                    });
                    await webClient.DownloadFileTaskAsync("https://go.microsoft.com/fwlink/p/?LinkId=2124703", MicrosoftEdgeWebview2Setup);
                    if (isDownload)
                    {
                        //先安装EDGE
                        using (System.Diagnostics.Process installer = System.Diagnostics.Process.Start(MicrosoftEdgeWebview2Setup, " /silent /install"))
                        {
                            installer.WaitForExit();
                        }
                        if (IsInstallWebview2())
                        {
                            if (File.Exists(MicrosoftEdgeWebview2Setup))
                            {
                                File.Delete(MicrosoftEdgeWebview2Setup);
                            }
                            System.Windows.Forms.Application.Restart();
                            System.Diagnostics.Process.GetCurrentProcess()?.Kill();
                        }
                    }
                }
            }
            public static void DeleteWebView2Folder()
            {
                string webview2root = Environment.GetCommandLineArgs()[0] + ".WebView2";
                if (System.IO.Directory.Exists(webview2root))
                {
                    System.IO.Directory.Delete(webview2root, true);
                }
            }
        }
    }
}
