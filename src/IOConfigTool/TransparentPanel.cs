/*
 * A Panel that lets what lies beneath it show through while it still receives mouse input. On
 * window creation it adds the WS_EX_TRANSPARENT extended style, and on Windows it skips background
 * painting entirely.
 */
using System;
using System.Windows.Forms;

namespace IOConfigTool
{
    /// <summary>
    /// 透明面板：叠加在网页标题栏上的可拖动区域（MainForm 绑定其按下、移动、双击事件）。
    /// 窗口带 WS_EX_TRANSPARENT 且不绘制背景，下面的网页标题栏透过面板显示，鼠标事件仍由面板接收。
    /// </summary>
    public class TransparentPanel : Panel
    {
        private const int WS_EX_TRANSPARENT = 0x20;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // ORs the flag into the base styles instead of replacing them, so the panel keeps
                // its normal child-window styles.
                cp.ExStyle |= WS_EX_TRANSPARENT;
                return cp;
            }
        }

        /// <summary>
        /// 不绘制背景，保持透明。WS_EX_TRANSPARENT 只在 Windows 上有效：其他平台（Mono/X11）
        /// 绘制 BackColor（MainForm 设为标题栏颜色），否则面板区域显示残留像素。
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                base.OnPaintBackground(e);
            }
        }
    }
}
