// Stand-in for CCWin.Skin_Mac of the CSkin skin library (not served by any registry).
// A Form that paints its own caption strip (gradient CaptionBackColorTop -> CaptionBackColorBottom,
// title in TitleColor, optional icon) and border; only the members IOConfigTool sets.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CCWin
{
    public class Skin_Mac : Form
    {
        private const int CaptionHeight = 24;

        private Color borderColor = Color.Gray;
        private Color captionBackColorTop = Color.White;
        private Color captionBackColorBottom = Color.Gainsboro;
        private Color titleColor = Color.Black;
        private bool showBorder = true;
        private bool showDrawIcon = true;

        public Color BorderColor { get => borderColor; set { borderColor = value; Invalidate(); } }
        public Color CaptionBackColorTop { get => captionBackColorTop; set { captionBackColorTop = value; Invalidate(); } }
        public Color CaptionBackColorBottom { get => captionBackColorBottom; set { captionBackColorBottom = value; Invalidate(); } }
        public Color TitleColor { get => titleColor; set { titleColor = value; Invalidate(); } }
        public bool ShowBorder { get => showBorder; set { showBorder = value; Invalidate(); } }
        public bool ShowDrawIcon { get => showDrawIcon; set { showDrawIcon = value; Invalidate(); } }

        /// <summary>Drop shadow around the window; the stand-in draws none.</summary>
        public bool Shadow { get; set; }

        /// <summary>Scrolling of the MDI client area; the stand-in has no MDI handling and only keeps the value.</summary>
        public bool MdiAutoScroll { get; set; } = true;

        /// <summary>
        /// DPI of the screen. Hides Control.DeviceDpi (.NET 4.7), which Mono's WinForms lacks, so that
        /// MainForm's scaling code runs there too; same value on Windows at the primary screen.
        /// </summary>
        public new int DeviceDpi
        {
            get
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)Math.Round(g.DpiX);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ClientSize.Width <= 0)
            {
                return;
            }
            var caption = new Rectangle(0, 0, ClientSize.Width, CaptionHeight);
            using (var brush = new LinearGradientBrush(caption, captionBackColorTop, captionBackColorBottom, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, caption);
            }
            int textLeft = 6;
            if (showDrawIcon && ShowIcon && Icon != null)
            {
                e.Graphics.DrawIcon(Icon, new Rectangle(4, 4, CaptionHeight - 8, CaptionHeight - 8));
                textLeft = CaptionHeight;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(textLeft, 0, caption.Width - textLeft, CaptionHeight),
                titleColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            if (showBorder)
            {
                using (var pen = new Pen(borderColor))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                }
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }
}
