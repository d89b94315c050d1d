// Ethernet jobs 6-10 of issue 10 (status monitor, number base, warnings and diagnosis, debug take-over,
// firmware) from the program's start against the stand-in coupler on 127.0.0.1/127.0.0.2, driven as the
// page drives them. The upgrade file is picked in the program's real open dialog (Mono's own window on the
// test's X display), typed in with xdotool.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Xunit.Sdk;

namespace IOConfigTool.Tests
{
    public class EthernetMonitorTests
    {
        private const string Mac1 = "02:00:00:00:10:01";

        private static object Node(string id, string label) => new { id, label, ip = "127.0.0.1", macAddr = Mac1 };

        /// <summary>One channel as the status page gets it.</summary>
        private static string Ch(string name, string id, string type, string data) =>
            $"{{\"value\":\"{name}\",\"id\":\"{id}\",\"bitSize\":\"{type}\",\"data\":\"{data}\"";

        /// <summary>getIPAddr then scanDevice over Ethernet; waits for the tree and for the timer's first online poll.</summary>
        private static ProgramRun Scanned(ProgramRun p)
        {
            p.Bridge("getIPAddr", "ethernet");
            p.Page("scanDevice", new { radio = "ethernet", index = "", ip = "127.0.0.1-2" });
            p.WaitFor("post ", 30, "\"key\":\"scanDevice\"", "ScanSuccessed");
            // Waiting for systemStatus "1" keeps later requests from running before the program
            // counts the device online; Offline waits for the opposite value.
            p.WaitFor("post ", 30, "\"key\":\"systemStatus\"", "\"value\":\"1\"");
            return p;
        }

        private static void Offline(ProgramRun p, DeviceRun device)
        {
            device.Dispose();
            // Requests after this line run only once the program has reported the device gone, so
            // a test checks the offline path and not a race with the poll timer.
            p.WaitFor("post ", 30, "\"key\":\"systemStatus\"", "\"value\":\"0\"");
        }

        /// <summary>
        /// Only the module, channel id, data and number base vary between calls; the bridge's reply
        /// string is returned as it is, so callers assert on its status or message text.
        /// </summary>
        private static string Write(ProgramRun p, string id, string label, string channel, string data, string numberSystem = "Decimal") =>
            p.Bridge("receiveStatusData", new { id, label, macAddr = Mac1, channelData = new { value = "x", id = channel, bitSize = "", data, numberSystem } });

        /// <summary>
        /// Any XunitException from WaitFor, which includes the timeout, counts as nothing posted;
        /// this lets a test assert that a post did not arrive within the given seconds.
        /// </summary>
        private static bool Posted(ProgramRun p, int seconds, params string[] parts)
        {
            try
            {
                p.WaitFor("post ", seconds, parts);
                return true;
            }
            catch (XunitException)
            {
                return false;
            }
        }

        private static string ReplaceFirst(string text, string old, string now)
        {
            // If old is absent, IndexOf gives -1 and Substring(0, -1) throws, so a device
            // description that lacks the expected text fails the test there; for example
            // ReplaceFirst("a b a", "a", "c") gives "c b a".
            int at = text.IndexOf(old, StringComparison.Ordinal);
            return text.Substring(0, at) + now + text.Substring(at + old.Length);
        }

        /// <summary>A firmware file as DATA.md §5 gives it: [N][device name], the name from byte 5 for a "CT" coupler.</summary>
        private static void Firmware(string path, string deviceName, int payload, bool ct = false)
        {
            byte[] name = Encoding.ASCII.GetBytes(deviceName);
            // Header layout: four zero bytes only for a ct file, then one length byte, then the
            // ASCII name; "XB6S-ET100" gives a length byte of 10 and an 11-byte head without ct.
            byte[] head = (ct ? new byte[4] : new byte[0]).Concat(new[] { (byte)name.Length }).Concat(name).ToArray();
            // Payload bytes run 0, 1, ... 255 and wrap; 5000 bytes after the 11-byte head make the
            // 5011-byte file the upgrade test counts, and a ct "XB6S-ET200F" file with 2000 bytes
            // is 4 + 1 + 11 + 2000 = 2016 bytes.
            File.WriteAllBytes(path, head.Concat(Enumerable.Range(0, payload).Select(i => (byte)i)).ToArray());
        }

        /// <summary>A folder with a short path: Mono's file name box stopped taking keys once a typed path had to scroll.</summary>
        private static string ShortFolder()
        {
            // Six hex characters of a new GUID keep folders of parallel runs apart; the tests
            // delete the folder in their finally blocks.
            string folder = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Picks the path in the open dialog (OpenUpgradeFile.OpenFile): a click into the file name box (anchored to the
        /// dialog's bottom edge) gives it the keys, then the path and Enter (or <paramref name="key"/>) are typed; keys go through the same queue in order.
        /// </summary>
        internal static void Pick(ProgramRun p, string path, string key = "Return")
        {
            string[] shell = new string[0];
            // Up to 60 rounds, each first checking that the program is still running; the loop
            // ends as soon as the geometry output holds a HEIGHT= line.
            for (int i = 0; i < 60 && !shell.Any(line => line.StartsWith("HEIGHT=")); i++)
            {
                Assert.False(p.HasExited(1000), "the program ended before its file dialog opened");
                // Mono may replace the dialog's first window while it opens: the window is looked up again once it has stayed
                if (Xdo("search --name \"Open file\"", check: false) != "")
                {
                    System.Threading.Thread.Sleep(2000);
                    // getwindowgeometry --shell prints KEY=value lines such as WINDOW=, HEIGHT=;
                    // the two-second sleep lets a replaced window settle before it is measured.
                    shell = Xdo("search --name \"Open file\" getwindowgeometry --shell %1", check: false).Split('\n');
                }
            }
            Assert.Contains(shell, line => line.StartsWith("HEIGHT="));
            // Substring(7) drops the seven characters of "WINDOW=" here and of "HEIGHT=" on the
            // next line.
            string id = shell.First(line => line.StartsWith("WINDOW=")).Substring(7);
            int height = int.Parse(shell.First(line => line.StartsWith("HEIGHT=")).Substring(7));
            // The click lands 250 pixels from the left and 48 above the dialog's bottom edge, e.g.
            // y = 352 for a height of 400; keys are typed 80 ms apart.
            Xdo($"mousemove --window {id} 250 {height - 48} click 1 sleep 0.5 type --delay 80 {path}");
            // Enter, or the key given, goes as a separate xdotool call after the whole path has
            // been typed.
            Xdo("key " + key);
        }

        private static string Xdo(string args, bool check = true)
        {
            using (Process xdo = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Standard output is read to its end before WaitForExit so xdotool cannot block on
                // a full pipe; output is returned only when it exited with code 0 within 30
                // seconds, otherwise "".
                string output = xdo.StandardOutput.ReadToEnd();
                bool done = xdo.WaitForExit(30000) && xdo.ExitCode == 0;
                Assert.True(done || !check, "xdotool " + args);
                return done ? output : "";
            }
        }

        [Fact]
        public void StatusMonitorShowsInputsAndAWrittenOutputStaysInTheDevice()
        {
            using (new DeviceRun())
            {
                using (ProgramRun p = Scanned(new ProgramRun()))
                {
                    // RequestStatusData starts periodic posts: a full replaceAll list first, then
                    // replacePart updates, both checked below.
                    p.Page("RequestStatusData", Node("1*2", "XB6S-DI08"));
                    // the stand-in's inputs "01000500": DI08 follows the coupler's two bytes and reads 0x05
                    string di = p.WaitFor("post ", 30, "\"key\":\"StatusData\"", "replaceAll");
                    Assert.Contains(Ch("IN00", "1", "BOOL", "1"), di);
                    Assert.Contains(Ch("IN01", "2", "BOOL", "0"), di);
                    Assert.Contains(Ch("IN02", "3", "BOOL", "1"), di);
                    Assert.Contains(Ch("IN02", "3", "BOOL", "1"), p.WaitFor("post ", 10, "replacePart"));

                    // After StopRefreshProcedureData the write of OUT01 = 1 is accepted, and for
                    // two seconds no StatusData may follow.
                    p.Page("StopRefreshProcedureData", "");
                    Assert.Contains("\"status\":\"OperateSuccessed\"", Write(p, "1*3", "XB6S-DO08", "2", "1"));
                    Assert.False(Posted(p, 2, "\"key\":\"StatusData\""), "refresh goes on after StopRefreshProcedureData");
                }
                // a new program reads the outputs back from the device (0x0D)
                using (ProgramRun p = Scanned(new ProgramRun()))
                {
                    p.Page("RequestStatusData", Node("1*3", "XB6S-DO08"));
                    string outputs = p.WaitFor("post ", 30, "\"key\":\"StatusData\"", "BoolDropBox");
                    Assert.Contains(Ch("OUT00", "1", "BOOL", "0"), outputs);
                    Assert.Contains(Ch("OUT01", "2", "BOOL", "1"), outputs);
                }
            }
        }

        [Fact]
        public void OutputWriteRefusesBadValuesAndNeedsTheDevice()
        {
            using (var device = new DeviceRun())
            using (ProgramRun p = Scanned(new ProgramRun()))
            {
                // Each refusal comes before any device access: 2 for a BOOL output, "1G" as a hex
                // value, and 30000 above the analog limit of 27648.
                Assert.Contains("OUT01 must be from", Write(p, "1*3", "XB6S-DO08", "2", "2"));
                Assert.Contains("not a base 16 number", Write(p, "1*1", "XB6S-ET100", "1", "1G", "Hexadecimal"));
                Assert.Contains("must be from 0 to 27648", Write(p, "1*7", "XB6S-AO02I", "1", "30000"));

                Offline(p, device);
                // Once offline the same valid write fails with the exact reply shown.
                Assert.Equal("{\"status\":\"OperateFailed\",\"infoMsg\":\"Not connected to the device.\"}", Write(p, "1*3", "XB6S-DO08", "2", "1"));
            }
        }

        [Fact]
        public void NumberSystemSwitchShowsTheMonitoredDataInHexAndBinary()
        {
            // coupler status word 0x0105 = 261
            using (new DeviceRun(json => json.Replace("\"inputs\": \"01000500\"", "\"inputs\": \"05010500\"")))
            using (ProgramRun p = Scanned(new ProgramRun()))
            {
                // The status word 0x0105 is posted as decimal 261; in hex that is "105" and in
                // binary "100000101" (256 + 4 + 1), the strings checked below.
                p.Page("RequestStatusData", Node("1*1", "XB6S-ET100"));
                Assert.Contains("\"data\":\"261\",\"numberSystem\":\"Decimal\"", p.WaitFor("post ", 30, "\"key\":\"StatusData\"", "replaceAll"));

                // numberSystemAll switches every channel of the module at once; the next
                // replacePart carries the new base.
                string changed = p.Bridge("numberSystemSwitch", new { id = "1*1", macAddr = Mac1, numberSystemAll = "Hexadecimal" });
                Assert.Equal("{\"status\":\"OperateSuccessed\",\"infoMsg\":\"Number base changed.\"}", changed);
                Assert.Contains("\"data\":\"105\",\"numberSystem\":\"Hexadecimal\"", p.WaitFor("post ", 10, "replacePart", "\"numberSystemAll\":\"Hexadecimal\""));

                // one channel alone: numberSystemAll empty, the channel named by section and id
                p.Bridge("numberSystemSwitch", new { id = "1*1", macAddr = Mac1, numberSystemAll = "", channelType = "InputChannel", channelData = new { id = "1", numberSystem = "Binary" } });
                Assert.Contains("\"data\":\"100000101\",\"numberSystem\":\"Binary\"", p.WaitFor("post ", 10, "replacePart", "Binary"));

                // an output typed in hex is written as its value and shown in the module's base
                Assert.Contains("OperateSuccessed", Write(p, "1*1", "XB6S-ET100", "1", "1F", "Hexadecimal"));
                p.Page("RequestStatusData", Node("1*1", "XB6S-ET100"));
                // The output written as hex 1F (31) comes back in hex, the base the module was
                // switched to above.
                Assert.Contains("\"bitSize\":\"UINT16\",\"data\":\"1F\",\"numberSystem\":\"Hexadecimal\"", p.WaitFor("post ", 30, "replaceAll", "DynamicChannel"));

                // a coupler the scan did not find
                Assert.Contains("Open the coupler again", p.Bridge("numberSystemSwitch", new { id = "5*1", macAddr = Mac1, numberSystemAll = "Binary" }));
            }
        }

        [Fact]
        public void WarningsCarryTheDeviceCodesAndDiagnosisItsValues()
        {
            // Only the first matching entry with id 2 gets value 7, which the diagnosis below
            // reports as "Bus Error Count".
            using (var device = new DeviceRun(json => ReplaceFirst(json, "{\"id\": 2, \"len\": 2, \"value\": 0}", "{\"id\": 2, \"len\": 2, \"value\": 7}")))
            using (ProgramRun p = Scanned(new ProgramRun()))
            {
                string coupler = p.Bridge("getWarnData", Node("1*1", "XB6S-ET100"));
                Assert.Contains("\"warningCode\":\"0x0001\",\"warningContent\":\"Coupler power low\",\"warningChannel\":\"ModuleWarn\"", coupler);
                string ai = p.Bridge("getWarnData", Node("1*5", "XB6S-AI02I"));
                Assert.Contains("\"warningType\":\"Channel\",\"warningCode\":\"0x0103\",\"warningContent\":\"Input out of range\",\"warningChannel\":\"Channel 01\"", ai);
                // An empty request gets an empty string, not a warning list.
                Assert.Equal("", p.Bridge("getWarnData", new { }));

                string diag = p.Bridge("getDiagData", Node("1*1", "XB6S-ET100"));
                Assert.StartsWith("{\"status\":\"OperateSuccessed\"", diag);
                Assert.Contains("\"diagEnName\":\"Bus Error Count\",\"dataType\":\"UINT16\",\"dataValue\":\"7\"", diag);

                // nothing answers: the warnings are cleared and the diagnosis fails
                Offline(p, device);
                // Offline, the warnings come back as an empty list instead of a failure.
                Assert.Equal("{\"key\":\"warningData\",\"data\":[]}", p.Bridge("getWarnData", Node("1*1", "XB6S-ET100")));
                Assert.StartsWith("{\"status\":\"OperateFailed\"", p.Bridge("getDiagData", Node("1*1", "XB6S-ET100")));
            }
        }

        [Fact]
        public void DebugTakeOverBlocksUpgradeUntilStopped()
        {
            using (var device = new DeviceRun())
            using (var p = new ProgramRun())
            {
                // Before any scan debugBtn answers "0" and logs that there is no coupler; after
                // the scan it answers "1".
                Assert.Equal("0", p.Bridge("debugBtn", ""));
                Assert.Contains(p.Seen, line => line.Contains("No coupler to debug."));

                Scanned(p);
                Assert.Equal("1", p.Bridge("debugBtn", ""));
                // While debugging holds the device, an upgrade is refused with an Error log
                // instead of starting.
                p.Page("startUpgradeBtn", new { id = "1*1", macAddr = Mac1, filePath = "fw.bin" });
                p.WaitFor("post ", 10, "\"logType\":\"Error\"", "Stop debugging before upgrading.");
                // debugingBtn ends the debugging; its "1" reply and the log line confirm the stop.
                Assert.Equal("1", p.Bridge("debugingBtn", ""));
                Assert.Contains(p.Seen, line => line.Contains("Debugging stopped."));

                // the device going away ends the take-over on the page
                Assert.Equal("1", p.Bridge("debugBtn", ""));
                Offline(p, device);
                // Losing the device while debugging makes the program run
                // webViewtoSetIsDebugFunc('3') on the page, and debugBtn then answers "".
                p.WaitFor("script ", 10, "webViewtoSetIsDebugFunc('3')");
                Assert.Equal("", p.Bridge("debugBtn", ""));
            }
        }

        [Fact]
        public void FirmwareVersionImportAndUpgrade()
        {
            string folder = ShortFolder(), file = Path.Combine(folder, "et100.bin");
            Firmware(file, "XB6S-ET100", 5000);
            try
            {
                using (new DeviceRun())
                using (var p = new ProgramRun())
                {
                    // importFileBtn opens the program's open dialog; Pick fills it and the import
                    // is confirmed by a post with the chosen path and a log line.
                    p.Page("importFileBtn", new { id = "1*1", label = "XB6S-ET100", type = "coupler", deviceID = 0x1001 });
                    Pick(p, file);
                    Assert.Contains("\"filePath\":\"" + file + "\"", p.WaitFor("post ", 30, "\"key\":\"importFileBtn\""));
                    p.WaitFor("post ", 5, "File " + file + " imported.");

                    Scanned(p);
                    // requestVersion reports the same version both as old and as new here.
                    Assert.Equal("{\"oldVersion\":\"01.00.00.00\",\"newVersion\":\"01.00.00.00\"}",
                        p.Bridge("requestVersion", new { id = "1*1", label = "XB6S-ET100", versionInfo = "01.00.00.00" }));

                    // 5011 bytes: ten packets of 512 and one of 403, each acknowledged
                    p.Page("startUpgradeBtn", new { id = "1*1", macAddr = Mac1, filePath = file });
                    p.WaitFor("post ", 10, "Upgrading with " + file);
                    p.WaitFor("post ", 30, "Device at 127.0.0.1 upgraded.");
                    // Progress reaches 100 with upgradeStatus "2", then a second result at 100
                    // with status "1" follows.
                    Assert.Equal("{\"key\":\"upgrateResult\",\"data\":\"100\",\"upgradeStatus\":\"2\"}", p.WaitFor("post ", 10, "upgrateResult", "\"data\":\"100\""));
                    Assert.Equal("{\"key\":\"upgrateResult\",\"data\":\"100\",\"upgradeStatus\":\"1\"}", p.WaitFor("post ", 10, "upgrateResult"));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FirmwareRefusesAForeignFileBusiesOtherRequestsAndFailsUnansweredOrWithoutAFile()
        {
            string folder = ShortFolder(), other = Path.Combine(folder, "other.bin"), file = Path.Combine(folder, "et200f.bin");
            // other.bin names XB6S-ET100 but is imported for the XB6S-ET200F coupler, so the
            // import logs an error and no importFileBtn post is made.
            Firmware(other, "XB6S-ET100", 2000, ct: true);
            Firmware(file, "XB6S-ET200F", 2000, ct: true);
            try
            {
                using (var device = new DeviceRun())
                using (var p = new ProgramRun())
                {
                    // a file whose header names another device
                    p.Page("importFileBtn", new { id = "2*1", label = "XB6S-ET200F", type = "coupler", deviceID = 0x1002 });
                    Pick(p, other);
                    Assert.DoesNotContain("importFileBtn", p.WaitFor("post ", 30, "\"logType\":\"Error\"", "The file does not fit this device."));

                    Scanned(p);
                    // a "CT" coupler waits 7.5 s after the first packet: progress is posted while the program is busy
                    p.Page("startUpgradeBtn", new { id = "2*1", macAddr = "02:00:00:00:10:02", filePath = file });
                    // The first progress post is 0 with status "2"; meanwhile debugBtn answers
                    // {"status":"busy"}.
                    Assert.Equal("{\"key\":\"upgrateResult\",\"data\":\"0\",\"upgradeStatus\":\"2\"}", p.WaitFor("post ", 10, "upgrateResult"));
                    Assert.Equal("{\"status\":\"busy\"}", p.Bridge("debugBtn", ""));
                    p.WaitFor("post ", 30, "Device at 127.0.0.2 upgraded.");
                    p.WaitFor("post ", 10, "upgrateResult", "\"upgradeStatus\":\"1\"");

                    Offline(p, device);
                    // With the device gone, the same upgrade ends with an Error log and
                    // upgradeStatus "0".
                    p.Page("startUpgradeBtn", new { id = "2*1", macAddr = "02:00:00:00:10:02", filePath = file });
                    p.WaitFor("post ", 30, "\"logType\":\"Error\"", "Upgrade failed.");
                    p.WaitFor("post ", 10, "upgrateResult", "\"upgradeStatus\":\"0\"");

                    // a file that is not there: one final failed result, then no more progress
                    p.Page("startUpgradeBtn", new { id = "2*1", macAddr = "02:00:00:00:10:02", filePath = Path.Combine(folder, "missing.bin") });
                    p.WaitFor("post ", 10, "\"logType\":\"Warn\"", "Upgrade file missing.");
                    Assert.Equal("{\"key\":\"upgrateResult\",\"data\":\"0\",\"upgradeStatus\":\"0\"}", p.WaitFor("post ", 10, "upgrateResult"));
                    // After the single failed result for the missing file, three seconds pass with
                    // no further upgrateResult.
                    Assert.Throws<Xunit.Sdk.XunitException>(() => p.WaitFor("post ", 3, "upgrateResult"));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
