// Test helpers: the program as the user starts it, and the stand-in coupler device beside it.
// ProgramRun copies the test output folder (IOConfigTool.exe with its settings, language files and
// catalogue) to a private folder, starts `mono --debug IOConfigTool.exe` there with MONO_IOMAP=all and
// talks to it through the WebView2 stand-in's lines: page messages and `Bridge.Func <json>` in,
// `post …` / `return …` lines out. DeviceRun starts stubs/CouplerDevice on 127.0.0.x:50001.
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IOConfigTool.Tests
{
    public sealed class ProgramRun : IDisposable
    {
        public static readonly string OutputDir = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ioct-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Seen = new List<string>();
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly Process process;

        public ProgramRun(string args = "", Action<string> prepare = null)
        {
            foreach (string file in Directory.GetFiles(OutputDir, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Dir, file.Substring(OutputDir.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            foreach (string folder in new[] { "build/moudules/NODE", "build/coupler/node_icon", "logInfo" })
                Directory.CreateDirectory(Path.Combine(Dir, folder));
            prepare?.Invoke(Dir);
            var start = new ProcessStartInfo("mono", "--debug IOConfigTool.exe " + args)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // a second program window (OpenProject, createProBtn) is started by name: it takes the symbols from here too
            start.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--debug";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitFor("navigated ");
        }

        /// <summary>Next output line that starts with <paramref name="prefix"/> and contains every one of <paramref name="parts"/>; fails on time-out.</summary>
        public string WaitFor(string prefix, int seconds = 30, params string[] parts)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (lines.TryTake(out string line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                Seen.Add(line);
                if (line.StartsWith(prefix) && parts.All(line.Contains))
                    return line.Substring(prefix.Length);
            }
            throw new Xunit.Sdk.XunitException("no '" + prefix + string.Join("…", parts) + "' line; seen:\n" + string.Join("\n", Seen.Skip(Math.Max(0, Seen.Count - 40))));
        }

        /// <summary>A page message (MainForm.DealWebPostMsg): {"key": key, "data": data}.</summary>
        public void Page(string key, object data)
        {
            process.StandardInput.WriteLine(JsonConvert.SerializeObject(new { key, data }));
        }

        /// <summary>A call of the host object (Bridge.Func → AnalysisMsg.DealMsg); returns what it returned.</summary>
        public string Bridge(string type, object data, int seconds = 30)
        {
            process.StandardInput.WriteLine("Bridge.Func " + JsonConvert.SerializeObject(new { type, data }));
            return WaitFor("return ", seconds);
        }

        public bool HasExited(int milliseconds) => process.WaitForExit(milliseconds);

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    public sealed class DeviceRun : IDisposable
    {
        private readonly Process process;

        /// <summary>Starts the stand-in coupler device; <paramref name="edit"/> may change its settings (couplers.json) first.</summary>
        public DeviceRun(Func<string, string> edit = null)
        {
            string settings = Path.Combine(Path.GetTempPath(), "couplers-" + Guid.NewGuid().ToString("N") + ".json");
            string json = File.ReadAllText(Path.Combine(ProgramRun.OutputDir, "couplers.json"));
            File.WriteAllText(settings, edit == null ? json : edit(json));
            var start = new ProcessStartInfo("mono", "--debug CouplerDevice.exe --settings " + settings)
            {
                WorkingDirectory = ProgramRun.OutputDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(start);
            var ready = new System.Threading.ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => { if (e.Data == null || e.Data.Contains("127.0.0.2:50001 ready")) ready.Set(); };
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(30000), "the stand-in coupler did not start");
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
