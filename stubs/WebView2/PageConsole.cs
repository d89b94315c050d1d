// Stand-in for the web page build/index.html (not in the repository), played on standard input/output.
// Line protocol, one message a line, UTF-8:
//   in  <text>                  the page posts <text> (JSON): WebMessageReceived on the UI thread,
//                               TryGetWebMessageAsString() returns the line as is
//   in  <Name>.<Method> <arg>   the page calls Method(string arg) of the host object added under
//                               <Name> (AddHostObjectToScript), on the UI thread; without " <arg>" a
//                               method without parameters is called
//   out post <json>             PostWebMessageAsJson
//   out return <value>          what a host-object call returned ("null" for null)
//   out script <js>             ExecuteScriptAsync (no script runs; its result is JSON null)
//   out navigated <uri>         navigation completed; input lines are delivered only from then on
//   out error <text>            a line that failed: unknown host object or method, or an exception
// Line breaks inside an output value are turned into spaces. Empty input lines are skipped; the end
// of standard input does nothing.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebView2Control = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Microsoft.Web.WebView2.Core
{
    internal static class PageConsole
    {
        private static readonly Regex HostCall = new Regex(@"^([A-Za-z_]\w*)\.([A-Za-z_]\w*)(?: (.*))?$");
        private static readonly ManualResetEvent pageReady = new ManualResetEvent(false);
        private static readonly object writeLock = new object();
        private static TextWriter output;
        private static volatile WebView2Control page;
        private static int started;

        /// <summary>Starts the standard-input reader once, when the first control is created.</summary>
        internal static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
            {
                return;
            }
            var reader = new Thread(ReadInput) { IsBackground = true, Name = "WebView2 page stand-in" };
            reader.Start();
        }

        /// <summary>The control whose navigation completed shows the page from now on.</summary>
        internal static void PageLoaded(WebView2Control view)
        {
            page = view;
            pageReady.Set();
        }

        internal static void Write(string line)
        {
            lock (writeLock)
            {
                if (output == null)
                {
                    output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                }
                output.WriteLine(line);
            }
        }

        internal static string OneLine(string text)
        {
            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        private static void ReadInput()
        {
            var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                pageReady.WaitOne();
                WebView2Control view = page;
                string received = line;
                try
                {
                    view.BeginInvoke(new Action(() => Deliver(view, received)));
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    Write("error page closed: " + OneLine(received));
                    return;
                }
            }
        }

        /// <summary>Runs on the UI thread.</summary>
        private static void Deliver(WebView2Control view, string line)
        {
            view.Show("> " + line);
            CoreWebView2 core = view.CoreWebView2;
            try
            {
                Match call = HostCall.Match(line);
                if (call.Success)
                {
                    object result = CallHostObject(core, call.Groups[1].Value, call.Groups[2].Value,
                        call.Groups[3].Success ? call.Groups[3].Value : null);
                    core.Send("return " + (result?.ToString() ?? "null"));
                }
                else
                {
                    core.RaiseWebMessageReceived(line);
                }
            }
            catch (Exception ex)
            {
                core.Send("error " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static object CallHostObject(CoreWebView2 core, string name, string methodName, string argument)
        {
            if (!core.TryGetHostObject(name, out object hostObject) || hostObject == null)
            {
                throw new InvalidOperationException("no host object " + name);
            }
            Type[] types = argument == null ? Type.EmptyTypes : new[] { typeof(string) };
            MethodInfo method = hostObject.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, types, null);
            if (method == null)
            {
                throw new MissingMethodException(hostObject.GetType().Name, methodName);
            }
            try
            {
                return method.Invoke(hostObject, argument == null ? new object[0] : new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
