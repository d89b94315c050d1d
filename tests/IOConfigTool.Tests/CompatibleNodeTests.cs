// Compatible nodes (sensor nodes behind a switch on an XBF coupler) and the switch itself (issue 12), each from the
// program's start through the WebView2 stand-in; the XBF coupler is the stand-in's 127.0.0.2 (switch 3001, node 4001).
// FileSelectorUtil's open dialog (node zips) is Mono's own form: the test types the picked zip's path into it with
// xdotool and presses Enter, so the program goes on with that path as with a file picked by hand. Node zips and
// firmware files are made here at run time.
using IOConfigTool.model.system;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace IOConfigTool.Tests
{
    /// <summary>
    /// Each test starts the program afresh through ProgramRun, and those that talk to the coupler
    /// also start DeviceRun first. Expected messages come from the English language file, formatted
    /// with the values the program puts in, so a changed wording in that file does not break the
    /// assertions.
    /// </summary>
    public class CompatibleNodeTests
    {
        /// <summary>
        /// Parses locales/en.enc in the test output folder as a LanguageModel and returns its Logs
        /// map (key to text), which the tests use as the expected popup and log texts.
        /// </summary>
        private static Dictionary<string, string> Texts() =>
            JsonConvert.DeserializeObject<LanguageModel>(File.ReadAllText(Path.Combine(ProgramRun.OutputDir, "locales", "en.enc"))).Logs;

        /// <summary>A node module as a node zip holds it: basic information and no channels, so it needs no texts.</summary>
        private static string NodeXml(string deviceIdent, string deviceName) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><CompatibleNodes><Module><ProductInfo><BasicInfo>"
            + "<VendorIdent><Value>0001</Value></VendorIdent><DeviceIdent><Value>" + deviceIdent + "</Value></DeviceIdent>"
            + "<DeviceType><Value>TS</Value><ProtocolType>Sensor</ProtocolType><MasterType>1</MasterType><ProductType>0</ProductType></DeviceType>"
            + "<VendorName><Value>Test</Value></VendorName><DeviceName><Value>" + deviceName + "</Value></DeviceName>"
            + "<SoftwareVersion><Value>1.0.0</Value></SoftwareVersion><HardwareVersion><Value>1.0</Value></HardwareVersion>"
            + "<ProtocolName><Value>ModbusRTU</Value></ProtocolName><ProtocolVersion><Value>1.0</Value></ProtocolVersion><ExtensionArea><Value>0</Value></ExtensionArea>"
            + "<ModuleShowType>Dynamic</ModuleShowType><CurrentConsumption>20</CurrentConsumption><ModuleType>Dynamic</ModuleType></BasicInfo>"
            + "<ChannelInfo><DownOrUp>3</DownOrUp></ChannelInfo></ProductInfo></Module></CompatibleNodes>";

        /// <summary>Zips <paramref name="files"/> (name → text) to &lt;folder&gt;/&lt;name&gt;.zip.</summary>
        private static string Zip(string folder, string name, Dictionary<string, string> files)
        {
            // The folder name doubles as the zip's stem, so "ts02" under p.Dir becomes
            // <p.Dir>/ts02.zip.
            string dir = Path.Combine(folder, name);
            Directory.CreateDirectory(dir);
            // Each entry is written as a text file in that folder, so an empty value such as the
            // png's gives an empty file.
            foreach (KeyValuePair<string, string> file in files)
                File.WriteAllText(Path.Combine(dir, file.Key), file.Value);
            // CreateFromDirectory throws if the zip already exists, so each zip in one run needs
            // its own name.
            ZipFile.CreateFromDirectory(dir, dir + ".zip");
            return dir + ".zip";
        }

        /// <summary>
        /// Runs xdotool with the given arguments and returns its trimmed standard output. A run
        /// that takes longer than 30 seconds is killed and fails the test.
        /// </summary>
        private static string Xdotool(string args)
        {
            var start = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process x = Process.Start(start))
            {
                // Standard error is read asynchronously and discarded, so a full error pipe cannot
                // hold xdotool up while the test waits for it to exit.
                x.ErrorDataReceived += (s, e) => { };
                x.BeginErrorReadLine();
                if (!x.WaitForExit(30000))
                {
                    x.Kill();
                    Assert.True(false, "xdotool " + args + ": no answer");
                }
                return x.StandardOutput.ReadToEnd().Trim();
            }
        }

        /// <summary>Picks <paramref name="path"/> in FileSelectorUtil's dialog: the shown top-level window titled "Open".</summary>
        private static void PickInOpenDialog(string path)
        {
            // The --sync search blocks until a visible top-level window whose name is exactly
            // "Open" exists. The first output line is taken as the window id, for example
            // "62914567" out of "62914567\n62914570".
            string dialog = Xdotool("search --sync --onlyvisible --maxdepth 1 --name ^Open$").Split('\n')[0];
            // A short pause between finding the window and typing into it.
            Thread.Sleep(500);
            // Types the full path into that window; Return then confirms it as if the file had
            // been picked by hand.
            Xdotool("type --window " + dialog + " " + path);
            Xdotool("key --window " + dialog + " Return");
        }

        /// <summary>
        /// Waits up to 30 seconds for a "post " line that contains "key":"&lt;key&gt;" and parses
        /// that line as JSON. For example, Reply(p, "ImportNodeXml") matches "key":"ImportNodeXml".
        /// </summary>
        private static JObject Reply(ProgramRun p, string key) => JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"" + key + "\""));

        private static string NodeList(ProgramRun p)
        {
            // Asks for the node list and returns it as compact JSON. Without Formatting.None, the
            // indentation would make the exact string comparisons fail.
            p.Page("GetNodeXmlInfos", null);
            return Reply(p, "GetNodeXmlInfos")["compatibleNodeList"].ToString(Formatting.None);
        }

        /// <summary>Scans the XBF coupler 127.0.0.2, waits until the program is online; returns the switch as the page holds it.</summary>
        private static JToken ScanXbfCoupler(ProgramRun p)
        {
            // Takes the ethernet addresses first, then scans index 1 at 127.0.0.2.
            p.Bridge("getIPAddr", "ethernet");
            p.Page("scanDevice", new { radio = "ethernet", index = "1", ip = "127.0.0.2" });
            // Both fragments must be in the same post line: the scanDevice key and the
            // ScanSuccessed status.
            JObject scan = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"scanDevice\"", "ScanSuccessed"));
            // The program is online once a systemStatus post carries value "1"; a connect or
            // reboot sent before that is refused, as NodeConnectIsRefusedOfflineAndWhileDebugging
            // shows.
            p.WaitFor("post ", 30, "\"key\":\"systemStatus\",\"value\":\"1\"");
            // The switch is the first entry on port1 of the first module of the first scanned
            // device. Its JToken is sent back unchanged as the switch in later requests.
            JToken sw = scan.SelectToken("scanDevice.data[0].modules[0].extends.port1[0]");
            Assert.Equal("XB6S-SW04", (string)sw["label"]);
            return sw;
        }

        /// <summary>
        /// The property names are the JSON names of the page's request. 0x4001 is 16385, the
        /// catalogue's XB6S-TS01 node, and portNumConnected 1 is the "1" in the success text below.
        /// </summary>
        private static object ConnectRequest(object switchModule) => new
        {
            portNumConnected = 1,
            switchModule,
            moduleLibrary = new { label = "XB6S-TS01", deviceID = 0x4001, type = "sensorNode" },
            commConfiginfos = new[] { new { paraId = 1, paraValue = "1" } },
        };

        [Fact]
        public void ImportedNodeZipJoinsTheLibraryWithItsTextsAndPictures()
        {
            // The zip's language files replace the program's, so only the changed key has to
            // differ to show the copy and the reload.
            using (var p = new ProgramRun())
            {
                // the zip's language files replace the program's: a changed text shows they were copied and reloaded
                Dictionary<string, string> texts = Texts();
                texts["GetCompatibleNodeListSuccess"] = "Nodes in the library:";
                // The object is wrapped as { Logs: ... } so that it has the same shape Texts()
                // reads back.
                string en = JsonConvert.SerializeObject(new { Logs = texts });
                // The zip holds the node xml with ident 4002, an svg and an empty png picture, and
                // en.enc and cn.enc with the same content.
                string zip = Zip(p.Dir, "ts02", new Dictionary<string, string>
                {
                    ["XB6S-TS02.xml"] = NodeXml("4002", "XB6S-TS02"), ["XB6S-TS02.svg"] = "<svg xmlns=\"http://www.w3.org/2000/svg\"/>",
                    ["XB6S-TS02.png"] = "", ["en.enc"] = en, ["cn.enc"] = en,
                });
                p.Page("ImportNodeXml", null);
                PickInOpenDialog(zip);
                // The success text is read from the output folder's own en.enc, where the key is
                // unchanged.
                Assert.Equal(Texts()["ImportCompatibleNodeXMlSuccess"], (string)Reply(p, "ImportNodeXml")["popUpWindow"]["infoMsg"]);

                p.Page("GetNodeXmlInfos", null);
                JObject list = Reply(p, "GetNodeXmlInfos");
                // Only the replaced language file holds this text, so seeing it proves the program
                // reloaded its texts after the import.
                Assert.Equal("Nodes in the library:", (string)list["popUpWindow"]["infoMsg"]);
                // Idents are hex: 0x4001 is 16385 for the catalogue node and 0x4002 is 16386 for
                // the imported one.
                Assert.Equal("[{\"deviceID\":16385,\"deviceName\":\"XB6S-TS01\"},{\"deviceID\":16386,\"deviceName\":\"XB6S-TS02\"}]",
                    list["compatibleNodeList"].ToString(Formatting.None));
                Assert.Contains("\"label\":\"XB6S-TS02\"", p.Bridge("getModuleLibraryInfo", ""));
                // The svg and the png land in two different build folders, each named after the
                // node.
                Assert.True(File.Exists(Path.Combine(p.Dir, "build", "moudules", "NODE", "XB6S-TS02.svg")));
                Assert.True(File.Exists(Path.Combine(p.Dir, "build", "coupler", "node_icon", "XB6S-TS02.png")));
            }
        }

        [Fact]
        public void ImportRefusesAZipWithoutANodeAndSkipsANodeAlreadyThere()
        {
            // Two refusals in one run: a zip with no node xml fails outright, and a node whose
            // name already exists is skipped with a warning.
            Dictionary<string, string> texts = Texts();
            using (var p = new ProgramRun())
            {
                p.Page("ImportNodeXml", null);
                // A zip holding only a picture has no node to import.
                PickInOpenDialog(Zip(p.Dir, "picture", new Dictionary<string, string> { ["XB6S-TS02.svg"] = "<svg/>" }));
                JObject refused = Reply(p, "ImportNodeXml");
                Assert.Equal("OperateFailed", (string)refused["popUpWindow"]["status"]);
                Assert.Equal(texts["ImportCompatibleNodeXMlFail"], (string)refused["popUpWindow"]["infoMsg"]);

                p.Page("ImportNodeXml", null);
                // The name XB6S-TS01 already exists even though the ident (4005) is new, so the
                // name alone decides that the node is skipped.
                PickInOpenDialog(Zip(p.Dir, "ts01", new Dictionary<string, string> { ["XB6S-TS01.xml"] = NodeXml("4005", "XB6S-TS01") }));
                // The warning is a post with logType Warn, and ImportFinished arrives later as a
                // LogInfo post.
                Assert.Contains(string.Format(texts["ModuleNodeHasExisted"], "XB6S-TS01"), p.WaitFor("post ", 30, "\"logType\":\"Warn\""));
                Assert.Contains(string.Format(texts["ImportFinished"], "0", "1"), p.WaitFor("post ", 30, "\"key\":\"LogInfo\""));
                // The list still holds only 16385, so nothing from the second zip was added.
                Assert.Equal("[{\"deviceID\":16385,\"deviceName\":\"XB6S-TS01\"}]", NodeList(p));
            }
        }

        [Fact]
        public void UpdateReplacesTheNodeOfThatName()
        {
            using (var p = new ProgramRun())
            {
                // The update names the node to replace, then takes the zip from the dialog like an
                // import.
                p.Page("UpdateNodeXml", new { deviceName = "XB6S-TS01" });
                PickInOpenDialog(Zip(p.Dir, "ts01", new Dictionary<string, string> { ["XB6S-TS01.xml"] = NodeXml("4003", "XB6S-TS01") }));
                Assert.Equal(string.Format(Texts()["UpdateCompatibleNodeXMlSuccess"], "XB6S-TS01"), (string)Reply(p, "UpdateNodeXml")["popUpWindow"]["infoMsg"]);
                // Same name, new ident: 0x4003 = 16387 takes the place of 16385 in the list and in
                // the module library.
                Assert.Equal("[{\"deviceID\":16387,\"deviceName\":\"XB6S-TS01\"}]", NodeList(p));
                Assert.Contains("\"label\":\"XB6S-TS01\",\"deviceID\":16387", p.Bridge("getModuleLibraryInfo", ""));
            }
        }

        [Fact]
        public void DeletedNodeComesBackWhenTheLibraryIsReset()
        {
            Dictionary<string, string> texts = Texts();
            using (var p = new ProgramRun())
            {
                // Deleting the only node leaves an empty list, and the list request then answers
                // with GetCompatibleNodeListZero.
                p.Page("DeleteCompatibleNodeXMl", new { deviceName = "XB6S-TS01" });
                Assert.Equal(string.Format(texts["DeleteCompatibleNodeXMlSuccess"], "XB6S-TS01"), (string)Reply(p, "DeleteCompatibleNodeXMl")["popUpWindow"]["infoMsg"]);
                p.Page("GetNodeXmlInfos", null);
                Assert.Equal(texts["GetCompatibleNodeListZero"], (string)Reply(p, "GetNodeXmlInfos")["popUpWindow"]["infoMsg"]);
                Assert.DoesNotContain("XB6S-TS01", p.Bridge("getModuleLibraryInfo", ""));

                // A second delete of the same name finds nothing and answers with the fail text.
                p.Page("DeleteCompatibleNodeXMl", new { deviceName = "XB6S-TS01" });
                Assert.Equal(string.Format(texts["DeleteCompatibleNodeXMlFail"], "XB6S-TS01"), (string)Reply(p, "DeleteCompatibleNodeXMl")["popUpWindow"]["infoMsg"]);

                // The reset restores the catalogue, with its XB6S-TS01 node, from the backup.
                p.Page("InitConfigDataXml", null);
                Assert.Equal(texts["InitConfigDataXMLSuccess"], (string)Reply(p, "InitConfigDataXml")["popUpWindow"]["infoMsg"]);
                Assert.Equal("[{\"deviceID\":16385,\"deviceName\":\"XB6S-TS01\"}]", NodeList(p));
                Assert.Contains("\"label\":\"XB6S-TS01\"", p.Bridge("getModuleLibraryInfo", ""));
            }
        }

        [Fact]
        public void ResetFailsWithoutTheBackupCatalogue()
        {
            // The prepare step deletes backupFile/config/ConfigData.xml before the program starts,
            // so the reset has nothing to copy back.
            using (var p = new ProgramRun(prepare: dir => File.Delete(Path.Combine(dir, "backupFile", "config", "ConfigData.xml"))))
            {
                p.Page("InitConfigDataXml", null);
                JObject reply = Reply(p, "InitConfigDataXml");
                Assert.Equal("OperateFailed", (string)reply["popUpWindow"]["status"]);
                Assert.Equal(Texts()["InitConfigDataXMLFail"], (string)reply["popUpWindow"]["infoMsg"]);
            }
        }

        [Fact]
        public void NodeConnectSendsTheNodeToTheSwitchAndReadsItsStatus()
        {
            using (new DeviceRun())
            using (var p = new ProgramRun())
            {
                JToken sw = ScanXbfCoupler(p);
                p.Page("CompatibleNodeConnect", ConnectRequest(sw));
                // the stand-in reports the node up only once the node's init data has arrived complete
                JObject reply = Reply(p, "CompatibleNodeConnect");
                Assert.Equal("OperateSuccessed", (string)reply["popUpWindow"]["status"]);
                // The arguments are the coupler's address, the switch id, the port and the node
                // label.
                Assert.Equal(string.Format(Texts()["InitCompatibleNodeConnectSuccess"], "127.0.0.2", "1*1*1*1", "1", "XB6S-TS01"),
                    (string)reply["popUpWindow"]["infoMsg"]);
            }
        }

        [Fact]
        public void NodeConnectIsRefusedOfflineAndWhileDebugging()
        {
            Dictionary<string, string> texts = Texts();
            using (new DeviceRun())
            using (var p = new ProgramRun())
            {
                // Sent before any scan, so the program is still offline; the switch carries only
                // an id.
                p.Page("CompatibleNodeConnect", ConnectRequest(new { id = "1*1*1*1" }));
                Assert.Equal(texts["SensorNodeFailToConnect"], (string)Reply(p, "CompatibleNodeConnect")["popUpWindow"]["infoMsg"]);

                JToken sw = ScanXbfCoupler(p);
                // Once debugBtn has put the program into debugging, it refuses the connect even
                // though it is online.
                p.Bridge("debugBtn", "");
                p.Page("CompatibleNodeConnect", ConnectRequest(sw));
                JObject refused = Reply(p, "CompatibleNodeConnect");
                Assert.Equal("OperateFailed", (string)refused["popUpWindow"]["status"]);
                Assert.Equal(texts["ProhibitSensorNodeConnectForDebuged"], (string)refused["popUpWindow"]["infoMsg"]);
            }
        }

        [Fact]
        public void SwitchShowsItsBasicInfoAndRebootsOnlyWhileItAnswers()
        {
            // over seven parameters in the switch's basic information carry its serial number:
            // last 4 hex digits of the sixth-last value, then the fifth-last value in 8 hex digits
            var device = new DeviceRun(json =>
            {
                JObject settings = JObject.Parse(json);
                // Params of the switch 3001 on coupler 1002.
                JArray parameters = (JArray)settings.SelectToken("couplers[?(@.deviceId=='1002')].xbf[?(@.deviceId=='3001')].params");
                // The six values are appended with ids that follow on from the existing ones, each
                // 4 bytes long. Traced through the rule above: the sixth-last value is 0x1234ABCD,
                // whose last 4 hex digits are ABCD, and the fifth-last, 0x00345678, gives
                // 00345678, so snCode is "ABCD00345678".
                foreach (long value in new long[] { 0x1234ABCD, 0x00345678, 0, 0, 0, 0 })
                    parameters.Add(new JObject { ["id"] = parameters.Count + 1, ["len"] = 4, ["value"] = value });
                return settings.ToString();
            });
            Dictionary<string, string> texts = Texts();
            using (var p = new ProgramRun())
            {
                try
                {
                    JToken sw = ScanXbfCoupler(p);
                    JObject info = JObject.Parse(p.Bridge("getAttributes", sw));
                    Assert.Equal("ABCD00345678", (string)info["snCode"]);
                    Assert.Equal("01.00.00.00", (string)info["versionInfoModule"]);

                    p.Page("SwitchSoftRebot", sw);
                    Assert.Equal(string.Format(texts["SetSwitchSoftRebotSuccess"], "127.0.0.2", "1*1*1*1", "XB6S-SW04"),
                        (string)Reply(p, "SwitchSoftRebot")["popUpWindow"]["infoMsg"]);

                    device.Dispose();
                    p.Page("SwitchSoftRebot", sw);
                    JObject failed = Reply(p, "SwitchSoftRebot");
                    Assert.Equal("OperateFailed", (string)failed["popUpWindow"]["status"]);
                    Assert.Equal(string.Format(texts["SetSwitchSoftRebotFail"], "127.0.0.2", "1*1*1*1", "XB6S-SW04"), (string)failed["popUpWindow"]["infoMsg"]);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// startUpgradeBtn with the path importFileBtn's dialog (OpenUpgradeFile.OpenFile, a form on its own thread,
        /// which Mono does not reliably take typed input for) hands to the page.
        /// </summary>
        [Fact]
        public void SwitchFirmwareFileGoesToTheSwitchUnlessItCannotBeRead()
        {
            Dictionary<string, string> texts = Texts();
            using (new DeviceRun())
            using (var p = new ProgramRun())
            {
                // The file is one byte 9, the 9 ASCII bytes of "XB6S-SW04" and 1500 zero bytes,
                // 1510 bytes in all.
                string firmware = Path.Combine(p.Dir, "sw04.bin");
                File.WriteAllBytes(firmware, new byte[] { 9 }.Concat(System.Text.Encoding.ASCII.GetBytes("XB6S-SW04")).Concat(new byte[1500]).ToArray());
                // The switch's macAddr from the scan goes into both upgrade requests.
                string mac = (string)ScanXbfCoupler(p)["macAddr"];

                p.Page("startUpgradeBtn", new { filePath = firmware, id = "1*1*1*1", macAddr = mac });
                // The upgrade is given 60 seconds, and its success appears as a LogInfo post
                // holding SwitchUpgradeSuccess formatted with the coupler's address.
                p.WaitFor("post ", 60, "\"key\":\"LogInfo\"", string.Format(texts["SwitchUpgradeSuccess"], "127.0.0.2"));
                // A finished upgrade reports data 100 with upgradeStatus 1.
                p.WaitFor("post ", 30, "\"key\":\"upgrateResult\",\"data\":\"100\",\"upgradeStatus\":\"1\"");

                // A path that does not exist gives an Error log with UpgradeInfo_3 and then an
                // upgrateResult with upgradeStatus 0.
                p.Page("startUpgradeBtn", new { filePath = Path.Combine(p.Dir, "missing.bin"), id = "1*1*1*1", macAddr = mac });
                Assert.Contains(texts["UpgradeInfo_3"], p.WaitFor("post ", 30, "\"logType\":\"Error\""));
                p.WaitFor("post ", 30, "\"key\":\"upgrateResult\"", "\"upgradeStatus\":\"0\"");
            }
        }
    }
}
