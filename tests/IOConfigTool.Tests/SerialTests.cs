// Serial jobs: the program from its start on one end of a pseudo-terminal pair (stubs/serial/start.sh:
// socat, the LD_PRELOAD ioctl shim, the stand-in coupler 0x1003 on the other end), and the CRC check of
// SerialService on its own. getSerialPorts lists /dev/tty{S,USB,ACM}* only, so the test links a free
// /dev/ttyUSB<N> to the pty for the run and removes it afterwards (runs as root).
using IOConfigTool.model.system;
using IOConfigTool.service;
using IOConfigTool.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace IOConfigTool.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// The static constructor runs once before the class is first used. It fills languageDic
        /// only when it is empty, so a table already loaded in this test process is kept.
        /// </summary>
        static SerialTests()
        {
            // SerialService logs through the language file (a missing key opens a modal box)
            if (TranslationManagerUtil.languageDic.Count == 0)
            {
                string lang = File.ReadAllText(Path.Combine(ProgramRun.OutputDir, "locales", "en.enc"));
                TranslationManagerUtil.languageDic = JsonConvert.DeserializeObject<LanguageModel>(lang).Logs;
            }
        }

        private static string StartScript()
        {
            // The search climbs from the output folder up to the file-system root and returns the
            // nearest start.sh found on the way.
            for (var dir = new DirectoryInfo(ProgramRun.OutputDir); dir != null; dir = dir.Parent)
            {
                string script = Path.Combine(dir.FullName, "stubs", "serial", "start.sh");
                if (File.Exists(script))
                    return script;
            }
            throw new FileNotFoundException("no stubs/serial/start.sh above " + ProgramRun.OutputDir);
        }

        /// <summary>
        /// Run reads stdout and then stderr to the end, and asserts exit code 0 with stderr in the
        /// message. Each stdout line of exactly two space-separated words is stored as a name and
        /// pid; a repeated name overwrites the earlier one.
        /// </summary>
        private static void Run(string file, string args, Dictionary<string, int> pids = null)
        {
            var start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // COUPLER_DEVICE tells the script where the device executable is.
            start.EnvironmentVariables["COUPLER_DEVICE"] = Path.Combine(ProgramRun.OutputDir, "CouplerDevice.exe");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + args + ": " + error);
                foreach (string[] line in output.Split('\n').Select(l => l.Split(' ')).Where(l => pids != null && l.Length == 2))
                    pids[line[0]] = int.Parse(line[1]);
            }
        }

        private static void Stop(Dictionary<string, int> pids, string name)
        {
            // The entry is removed as its process is killed, so calling Stop again with the same
            // name does nothing. This lets the finally block stop coupler even after the test has
            // already done so.
            if (pids.TryGetValue(name, out int pid) && pids.Remove(name))
            {
                using (Process process = Process.GetProcessById(pid))
                    process.Kill();
            }
        }

        [Fact]
        public void SerialLine_ListScanUploadParameterAndStandInStopped()
        {
            // The number is the first from 7 to 56 with no /dev/ttyUSB entry; First throws if all
            // 50 are taken.
            int n = Enumerable.Range(7, 50).First(i => !File.Exists("/dev/ttyUSB" + i) && !Directory.Exists("/dev/ttyUSB" + i));
            string link = "/dev/ttyUSB" + n;
            var pids = new Dictionary<string, int>();
            bool linked = false;
            try
            {
                using (var p = new ProgramRun("", dir =>
                {
                    // The script gets the run folder and N. The pids it prints fill the coupler
                    // and socat entries used by Stop.
                    Run("sh", StartScript() + " " + dir + " " + n, pids);
                    Run("ln", "-s " + Path.Combine(dir, "com" + n) + " " + link);
                    // linked is set only after ln succeeds, so the finally block deletes only a
                    // link that this test made.
                    linked = true;
                    // the program inherits this process's environment
                    Environment.SetEnvironmentVariable("LD_PRELOAD", Path.Combine(dir, "ttyshim.so"));
                }))
                {
                    // The program inherited LD_PRELOAD at Process.Start, so the variable is
                    // cleared at once to keep it away from later processes.
                    Environment.SetEnvironmentVariable("LD_PRELOAD", null);
                    JObject ports = JObject.Parse(p.Bridge("getSerialPorts", ""));
                    Assert.Equal(1, (int)ports["status"]);
                    // The port is found by its link path, and its index must equal N.
                    string index = (string)ports["serialPortInfos"].Single(port => (string)port["comCaption"] == link)["index"];
                    Assert.Equal(n.ToString(), index);

                    p.Page("scanDevice", new { radio = "serial", serialPort = index });
                    JObject scan = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"scanDevice\""));
                    Assert.True((string)scan["scanDevice"]["status"] == "ScanSuccessed", scan.ToString());
                    // Single asserts that exactly one coupler answered on the line.
                    JToken coupler = scan["scanDevice"]["data"][0]["modules"].Single();
                    Assert.Equal("XB6S-RS100", (string)coupler["label"]);
                    Assert.Equal(new[] { "XB6S-DI08", "XB6S-DO08" }, coupler["extends"]["port0"].Select(m => (string)m["label"]));
                    // the warning poll puts the system online; offline, module reads answer the catalogue's defaults
                    p.WaitFor("post ", 30, "\"key\":\"systemStatus\",\"value\":\"1\"");

                    p.Page("uploadConfigBtn", scan["scanDevice"]["data"]);
                    JObject upload = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"uploadConfigBtn\""));
                    Assert.True((string)upload["status"] == "OperateSuccessed", (string)upload["infoMsg"]);

                    // the digital input's filter time (3 in couplers.json) written, then read back from the device
                    var module = new { macAddr = (string)coupler["macAddr"], ip = (string)coupler["ip"], label = "XB6S-DI08", id = (string)coupler["extends"]["port0"][0]["id"] };
                    // The value 6 differs from the 3 in couplers.json, so reading 6 back proves
                    // the write reached the device.
                    JObject written = JObject.Parse(p.Bridge("uploadConfigData", new { module.macAddr, module.ip, module.label, module.id, filterTime = "6" }));
                    Assert.True((string)written["status"] == "OperateSuccessed", (string)written["infoMsg"]);
                    JObject read = JObject.Parse(p.Bridge("singleModuleInfo", new { module.macAddr, module.ip, module.label, module.id, type = "module", moduleIONum = 0, allModules = "" }));
                    Assert.Equal("6", (string)read["filterTime"]);

                    // With the device process killed, the same scan on the same index must now
                    // fail.
                    Stop(pids, "coupler");
                    p.Page("scanDevice", new { radio = "serial", serialPort = index });
                    JObject failed = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"scanDevice\""));
                    Assert.Equal("ScanFailed", (string)failed["scanDevice"]["status"]);
                    // StartsWith allows extra text after the formatted message; the port name in
                    // the message is com followed by N.
                    Assert.StartsWith(string.Format(TranslationManagerUtil.languageDic["Serial_19_ScanFailed"], "com" + n), (string)failed["popUpWindow"]["infoMsg"]);
                }
            }
            finally
            {
                // The cleanup runs whether or not the test passed: the shim variable, both
                // processes, and the device link if one was made.
                Environment.SetEnvironmentVariable("LD_PRELOAD", null);
                Stop(pids, "coupler");
                Stop(pids, "socat");
                if (linked)
                    File.Delete(link);
            }
        }

        [Fact]
        public void SerialService_TakesTheCrcLowByteFirstAndRejectsABadOne()
        {
            // The singleton is used directly, without the program; the static constructor has
            // loaded the texts it logs with.
            SerialService service = SerialService.serialServiceInstance;
            // get-coupler-info 01 00 00, CRC-16/MODBUS 0x0020
            Assert.Equal(new byte[] { 0x01, 0x00, 0x00 }, service.CheckCRC(new byte[] { 0x01, 0x00, 0x00, 0x20, 0x00 }, 5));
            // The same two bytes in swapped order fail the check, so CheckCRC gives null instead
            // of the three payload bytes.
            Assert.Null(service.CheckCRC(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x20 }, 5));
        }
    }
}
