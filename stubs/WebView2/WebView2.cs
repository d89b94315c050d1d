// Stand-in for the WinForms control Microsoft.Web.WebView2.WinForms.WebView2. The real control needs
// the Windows Edge WebView2 runtime and the web page build/index.html, neither of which is here: this
// control shows, under a caption row, a list of the traffic between the program and the page, which
// is played on standard input/output by PageConsole (see there for the line protocol). Only the
// members IOConfigTool uses.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private const int MaxShownLines = 500;

        private readonly ListBox traffic;
        private readonly Label header;
        private readonly Font baseFont;
        private Task initTask;
        private Uri source;
        private double zoomFactor = 1.0;

        public WebView2()
        {
            traffic = new ListBox
            {
                Dock = DockStyle.Fill,
                HorizontalScrollbar = true,
                IntegralHeight = false,
                BorderStyle = BorderStyle.None,
                // explicit colours: MainForm's are white text and white as TransparencyKey
                BackColor = Color.WhiteSmoke,
                ForeColor = Color.Black,
            };
            baseFont = traffic.Font;
            // the page's own caption row, under the drag strip MainForm lays over it
            header = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                BackColor = Color.FromArgb(54, 98, 227),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
            };
            Controls.Add(traffic);
            Controls.Add(header);
            PageConsole.Start();
        }

        /// <summary>Set once EnsureCoreWebView2Async has completed.</summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>Scales the text of the traffic list.</summary>
        public double ZoomFactor
        {
            get => zoomFactor;
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                zoomFactor = value;
                traffic.Font = new Font(baseFont.FontFamily, (float)(baseFont.Size * value), baseFont.Style);
            }
        }

        /// <summary>Setting it navigates: NavigationCompleted (success) is raised later on the UI thread.</summary>
        public Uri Source
        {
            get => source;
            set
            {
                source = value ?? throw new ArgumentNullException(nameof(value));
                Navigate(value);
            }
        }

        /// <summary>
        /// Creates CoreWebView2 once (later calls return the same task); completes asynchronously on the
        /// caller's synchronization context, like the real control.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (initTask == null)
            {
                initTask = InitializeCoreAsync();
            }
            return initTask;
        }

        private async Task InitializeCoreAsync()
        {
            await Task.Yield();
            CoreWebView2 = new CoreWebView2(this);
        }

        private async void Navigate(Uri uri)
        {
            await EnsureCoreWebView2Async();
            await Task.Yield();
            if (IsDisposed || uri != source)
            {
                return;
            }
            header.Text = uri.ToString();
            Show("navigated " + uri);
            PageConsole.Write("navigated " + uri);
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true, CoreWebView2WebErrorStatus.Unknown));
            PageConsole.PageLoaded(this);
        }

        /// <summary>Adds a line to the traffic list; callable from any thread.</summary>
        internal void Show(string line)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Show), line);
                return;
            }
            traffic.Items.Add(line);
            if (traffic.Items.Count > MaxShownLines)
            {
                traffic.Items.RemoveAt(0);
            }
            traffic.TopIndex = traffic.Items.Count - 1;
        }
    }
}
