// Stand-in for Microsoft.Web.WebView2.Core (CoreWebView2 and its environment, settings and event args).
// No browser runs: what the program posts or scripts goes to the page stand-in PageConsole (standard
// output), and the page's messages and host-object calls come from standard input. Only the members
// IOConfigTool uses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebView2Control = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly WebView2Control owner;
        private readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();

        internal CoreWebView2(WebView2Control owner)
        {
            this.owner = owner;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        /// <summary>Raised on the UI thread for each message line the page (standard input) sends.</summary>
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>Posts a message to the page: one line "post &lt;json&gt;" on standard output.</summary>
        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            Send("post " + webMessageAsJson);
        }

        /// <summary>No script engine: the script is printed ("script &lt;js&gt;") and its result is JSON null.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Send("script " + javaScript);
            return Task.FromResult("null");
        }

        /// <summary>Makes the object callable from the page as "&lt;name&gt;.&lt;method&gt; &lt;argument&gt;".</summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            lock (hostObjects)
            {
                hostObjects[name] = rawObject;
            }
        }

        internal bool TryGetHostObject(string name, out object hostObject)
        {
            lock (hostObjects)
            {
                return hostObjects.TryGetValue(name, out hostObject);
            }
        }

        internal void RaiseWebMessageReceived(string message)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
        }

        internal void Send(string line)
        {
            line = PageConsole.OneLine(line);
            PageConsole.Write(line);
            owner.Show(line);
        }
    }

    public class CoreWebView2Settings
    {
        /// <summary>Browser shortcut keys; the stand-in has none, the value is kept.</summary>
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }

        /// <summary>No browser process and no user data folder are made.</summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null,
            CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }

        /// <summary>The "browser" is this stand-in: its assembly version.</summary>
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null)
        {
            return typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString();
        }
    }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
        }

        /// <summary>Browser command-line switches; no browser runs, the value is kept.</summary>
        public string AdditionalBrowserArguments { get; }
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown = 0,
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; }

        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        /// <summary>The line the page sent, as is.</summary>
        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }
}
