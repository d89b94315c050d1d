// Coupler jobs 1–5 of issue 10 over Ethernet, each from the program's start through the WebView2 stand-in, against the
// stand-in coupler (stubs/CouplerDevice): 0x1001 on 127.0.0.1 with modules 2001..2008 at stations 1..8, the XBF coupler
// 0x1002 on 127.0.0.2 with a switch and a sensor node. Find couplers, read and write the configuration, save the
// topology, manual configuration; then what they rest on: nothing answering, a refused value, busy.
using IOConfigTool.model.system;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IOConfigTool.Tests
{
    /// <summary>
    /// Each test runs the program and, mostly, a device run, and scans before its other jobs; the
    /// scan's reply is the tree the later requests point into by id, label, MAC and IP.
    /// </summary>
    public class EthernetConfigTests
    {
        private const string Mac1 = "02:00:00:00:10:01", Mac2 = "02:00:00:00:10:02";
        /// <summary>
        /// Labels in station order. Module(station) reads Modules[station - 1], and the scan test
        /// compares the coupler's port0 list to this whole array, so the order matters.
        /// </summary>
        private static readonly string[] Modules = { "XB6S-DI08", "XB6S-DO08", "XB6S-DM44", "XB6S-AI02I", "XB6S-AI02U", "XB6S-AO02I", "XB6S-AO02U", "XB6S-CNT01" };

        /// <summary>
        /// Expected pop-up texts are looked up by key in the language file the program ships with,
        /// so the tests follow the file's wording.
        /// </summary>
        private static readonly Dictionary<string, string> Texts =
            JsonConvert.DeserializeObject<LanguageModel>(File.ReadAllText(Path.Combine(ProgramRun.OutputDir, "locales", "en.enc"))).Logs;

        /// <summary>The page's scan: the adapters first, then scanDevice; returns the scanDevice post.</summary>
        private static JObject Scan(ProgramRun p, string ip)
        {
            p.Bridge("getIPAddr", "ethernet");
            p.Page("scanDevice", new { radio = "ethernet", index = "", ip });
            // The matching post's JSON is parsed; its scanDevice part holds status and data, and
            // popUpWindow holds the message.
            return JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"scanDevice\""));
        }

        /// <summary>Scans and waits until the warning poll has put the system online.</summary>
        private static JObject ScanOnline(ProgramRun p, string ip)
        {
            JObject scan = Scan(p, ip);
            Assert.Equal("ScanSuccessed", (string)scan["scanDevice"]["status"]);
            // systemStatus "1" is the online post; the first test waits for "0" once the device is
            // gone.
            p.WaitFor("post ", 30, "\"key\":\"systemStatus\",\"value\":\"1\"");
            return scan;
        }

        /// <summary>
        /// The bridge returns the handler's reply as JSON text.
        /// </summary>
        private static JObject Call(ProgramRun p, string type, object data) => JObject.Parse(p.Bridge(type, data));

        /// <summary>
        /// Both the status and the exact message text must match.
        /// </summary>
        private static void Popup(JObject reply, string status, string text)
        {
            Assert.Equal(status, (string)reply["status"]);
            Assert.Equal(text, (string)reply["infoMsg"]);
        }

        /// <summary>
        /// The coupler is id 1*1, so a module's id is its station plus one: station 1 (XB6S-DI08)
        /// is "1*2" and station 8 (XB6S-CNT01) is "1*9". The ids written in uploadConfigData follow
        /// the same rule.
        /// </summary>
        private static object Module(int station) =>
            new { id = "1*" + (station + 1), label = Modules[station - 1], type = "module", allModules = "", macAddr = Mac1, ip = "127.0.0.1" };

        /// <summary>
        /// data[0] is the project node; its modules are the couplers, in scan order.
        /// </summary>
        private static JArray Couplers(JObject scan) => (JArray)scan["scanDevice"]["data"][0]["modules"];

        [Fact]
        public void FindCouplers_TreePostedThenOnlineAndOfflineWhenTheDeviceStops()
        {
            // The device is not in the using block so it can be stopped halfway while the program
            // keeps running.
            var device = new DeviceRun();
            using (var p = new ProgramRun())
            {
                try
                {
                    JArray couplers = Couplers(ScanOnline(p, "127.0.0.1-2"));
                    Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, couplers.Select(c => (string)c["ip"]));
                    Assert.Equal(Modules, couplers[0]["extends"]["port0"].Select(m => (string)m["label"]));
                    Assert.Equal(Enumerable.Range(1, 8), couplers[0]["extends"]["port0"].Select(m => (int)m["phyStationNum"]));
                    // The XBF coupler's port1 holds exactly one switch, and that switch's port1
                    // holds exactly one sensor node.
                    JToken sw = couplers[1]["extends"]["port1"].Single();
                    Assert.Equal("XB6S-SW04", (string)sw["label"]);
                    Assert.Equal("sensorNode", (string)sw["extends"]["port1"].Single()["type"]);
                }
                finally
                {
                    // The device stops here; the program is still running and polling.
                    device.Dispose();
                }
                // With no device answering, the poll posts systemStatus "0".
                p.WaitFor("post ", 30, "\"key\":\"systemStatus\",\"value\":\"0\"");

                // nothing answers a write now: UdpComm's -1 reaches the page as the job's failure
                Popup(Call(p, "uploadConfigData", new[] { new { label = "XB6S-DI08", ip = "127.0.0.1", macAddr = Mac1, id = "1*2", filterTime = "5" } }),
                    "OperateFailed", Texts["SetIOConfig_3"]);
            }
        }

        /// <summary>
        /// The device's values differ from the catalogue's defaults, so a match shows that each
        /// page was read from the device.
        /// </summary>
        [Fact]
        public void ReadConfiguration_EveryShowTypeFromTheDevicePropertyBarAndProject()
        {
            // values on the device that differ from the catalogue's defaults: DI08 filter time, AI02I filters, CNT01 sample time
            using (new DeviceRun(json =>
            {
                // The device's JSON is changed before it starts: module and parameter positions
                // are zero-based, so modules[3] is station 4.
                JObject o = JObject.Parse(json);
                JToken modules = o["couplers"][0]["modules"];
                modules[0]["params"][0]["value"] = 7;
                // Parameters 2 and 3 of the AI02I come back as the filterLevel of its two
                // channels.
                modules[3]["params"][2]["value"] = modules[3]["params"][3]["value"] = 2;
                modules[7]["params"][3]["value"] = 250;
                return o.ToString();
            }))
            using (var p = new ProgramRun())
            {
                JArray couplers = Couplers(ScanOnline(p, "127.0.0.1-2"));
                // One show type per station, in the order of Modules.
                string[] types = { "digitInput", "digitOutput", "digitMixture", "analogInputElec", "analogInputVolt", "analogOutputElec", "analogOutputVolt", "dynamicParams" };
                // pages[i] belongs to station i + 1.
                JObject[] pages = Enumerable.Range(1, 8).Select(station => Call(p, "singleModuleInfo", Module(station))).ToArray();
                Assert.Equal(types, pages.Select(page => (string)page["type"]));
                Assert.Equal("7", (string)pages[0]["filterTime"]);
                Assert.Equal(new[] { "2", "2" }, pages[3]["data"].Select(c => (string)c["filterLevel"]));
                Assert.Contains(pages[7]["data"], d => (string)d["name"] == "Sample time (ms)" && (string)d["paraValue"] == "250");

                // allModules carries the coupler's scanned subtree as a JSON string; slaveNum "8"
                // counts its eight modules.
                JObject coupler = Call(p, "getAttributes", new { id = "1*1", label = "XB6S-ET100", macAddr = Mac1, allModules = new JArray(couplers[0]).ToString() });
                Assert.Equal(new[] { "127.0.0.1", "8" }, new[] { (string)coupler["ip"], (string)coupler["slaveNum"] });
                // the serial number comes from the module's parameters on the device (IDs 2001/100101)
                Assert.Equal("200100100101", (string)Call(p, "getAttributes", new { id = "1*2", label = "XB6S-DI08", macAddr = Mac1 })["snCode"]);
                // The sensor node is addressed by its full id path under coupler 2 and is read
                // over that coupler's IP.
                JObject node = Call(p, "getCommunicateConfigInfo", new { id = "2*1*1*1*1*1", label = "XB6S-TS01", type = "sensorNode", macAddr = Mac2, ip = "127.0.0.2" });
                Assert.Equal("dynamicParams", (string)node["type"]);
                Assert.NotEmpty(node["data"]);
                // the project holds the scanned tree with what the reads added to it
                JToken project = Call(p, "getProjectInfo", "")["data"][0]["modules"];
                // The project holds both couplers, in scan order.
                Assert.Equal(new[] { "XB6S-ET100", "XB6S-ET200F" }, project.Select(c => (string)c["label"]));
                Assert.Equal("200100100101", (string)project[0]["extends"]["port0"][0]["snCode"]);
            }
        }

        /// <summary>
        /// Each write is read back with singleModuleInfo, and the coupler's parameters with a
        /// rescan after the reboot.
        /// </summary>
        [Fact]
        public void WriteConfiguration_ModuleCouplerAndNetworkParametersThenReboot()
        {
            using (new DeviceRun())
            using (var p = new ProgramRun())
            {
                JArray couplers = Couplers(ScanOnline(p, "127.0.0.1-2"));
                JToken coupler = couplers[0];
                // "1*2" is station 1, the DI08.
                Popup(Call(p, "uploadConfigData", new[] { new { label = "XB6S-DI08", ip = "127.0.0.1", macAddr = Mac1, id = "1*2", filterTime = "5" } }),
                    "OperateSuccessed", Texts["SetIOConfig_4"]);
                // "1*20" names no module on the coupler, so the write fails with its own message.
                Popup(Call(p, "uploadConfigData", new[] { new { label = "XB6S-DI08", ip = "127.0.0.1", macAddr = Mac1, id = "1*20", filterTime = "5" } }),
                    "OperateFailed", Texts["SetIOConfig_1"]);
                Assert.Equal("5", (string)Call(p, "singleModuleInfo", Module(1))["filterTime"]);
                // Two AI02I channels, each with a range and a filter level.
                var channels = new[] { new { rangeSelect = "1", filterLevel = "2" }, new { rangeSelect = "0", filterLevel = "3" } };
                Popup(Call(p, "uploadConfigData", new[] { new { label = "XB6S-AI02I", ip = "127.0.0.1", macAddr = Mac1, id = "1*5", data = channels } }),
                    "OperateSuccessed", Texts["SetIOConfig_4"]);
                // Only rangeSelect and filterLevel are kept from the read-back and compared as
                // compact JSON, so the channel order counts too.
                Assert.Equal(JArray.FromObject(channels).ToString(Formatting.None),
                    new JArray(Call(p, "singleModuleInfo", Module(4))["data"].Select(c => new JObject { ["rangeSelect"] = c["rangeSelect"], ["filterLevel"] = c["filterLevel"] })).ToString(Formatting.None));
                // the counter module: two selects, the check box with one input and with both, a number
                foreach (string[] inputs in new[] { new[] { "1" }, new[] { "0", "1" } })
                {
                    // The counter's parameters by paraId: 1 and 2 are selects, 3 is the check box
                    // list and 4 is the number.
                    var counter = new object[] { new { paraId = 1, paraValue = "1" }, new { paraId = 2, paraValue = "2" }, new { paraId = 3, checkBoxList = inputs }, new { paraId = 4, paraValue = "250" } };
                    Popup(Call(p, "uploadConfigData", new[] { new { label = "XB6S-CNT01", ip = "127.0.0.1", macAddr = Mac1, id = "1*9", data = counter } }),
                        "OperateSuccessed", Texts["SetIOConfig_4"]);
                    JToken read = Call(p, "singleModuleInfo", Module(8))["data"];
                    // The read-back keeps the paraId order: positions 0, 1 and 3 carry paraValue,
                    // and position 2 carries checkBoxList.
                    Assert.Equal(new[] { "1", "2", "250" }, new[] { 0, 1, 3 }.Select(i => (string)read[i]["paraValue"]));
                    // The second pass, with both inputs checked, expects exactly those inputs
                    // back.
                    Assert.Equal(inputs, read[2]["checkBoxList"].Select(v => (string)v));
                }

                // the coupler's page is opened first, as the page does before its other parameters are saved
                Call(p, "singleModuleInfo", new { id = "1*1", label = "XB6S-ET100", type = "coupler", allModules = new JArray(coupler).ToString(), macAddr = Mac1, ip = "127.0.0.1" });
                // the other coupler's page was opened last: the parameters still go to the coupler they are sent for
                Call(p, "singleModuleInfo", new { id = "2*1", label = "XB6S-ET200F", type = "coupler", allModules = new JArray(couplers[1]).ToString(), macAddr = Mac2, ip = "127.0.0.2" });
                // These key/value pairs must come back unchanged from the device after the reboot.
                var kv = new Dictionary<string, string> { ["enableCtrlWord"] = "0", ["stationName"] = "line-2" };
                Popup(Call(p, "uploadOtherParametersData", new { id = "1*1", label = "XB6S-ET100", ip = "127.0.0.1", macAddr = Mac1, paraInfoKV = kv, data = new { modules = new[] { new { id = "1*2" } } } }),
                    "OperateSuccessed", string.Format(Texts["SetCouplerConfig_9"], "127.0.0.1", "XB6S-ET100"));
                // The saved parameters are written into the project tree too.
                Assert.Equal("line-2", (string)Call(p, "getProjectInfo", "")["data"][0]["modules"][0]["paraInfoKV"]["stationName"]);
                Popup(Call(p, "uploadNetworkData", new { id = "1*1", ip = "127.0.0.255", mask = "255.255.0.0", gateway = "127.0.0.253", macAddr = Mac1 }),
                    "OperateFailed", Texts["SetCouplerNetworkConfig_2"]);
                Popup(Call(p, "uploadNetworkData", new { id = "1*1", ip = "127.0.0.1", mask = "255.255.0.0", gateway = "127.0.0.253", macAddr = Mac1 }),
                    "OperateSuccessed", Texts["SetCouplerNetworkConfig_7"]);
                Popup(Call(p, "rebootCoupler", new { ip = "127.0.0.1", macAddr = Mac1 }), "OperateSuccessed", Texts["Attribute_22"]);

                // The system is already online, so Scan alone is enough; only the first coupler is
                // scanned.
                JToken again = Couplers(Scan(p, "127.0.0.1"))[0];
                Assert.Equal(new[] { "255.255.0.0", "127.0.0.253" }, new[] { (string)again["mask"], (string)again["gateway"] });
                // The whole paraInfoKV must equal kv, with no key added or dropped.
                Assert.Equal(JObject.FromObject(kv).ToString(), again["paraInfoKV"].ToString());
            }
        }

        /// <summary>
        /// First both couplers save what the scan found and a rescan matches it; then a changed
        /// device is started and the saved topology no longer matches.
        /// </summary>
        [Fact]
        public void SaveTopology_ModuleIdsToTheCouplerAndTheXbfTopology()
        {
            var device = new DeviceRun();
            using (var p = new ProgramRun())
            {
                try
                {
                    ScanOnline(p, "127.0.0.1-2");
                    // For the ET100 the module ids are saved, confirmed by Attribute_11.
                    Popup(Call(p, "saveIOModuleIds", new { id = "1*1", label = "XB6S-ET100", macAddr = Mac1 }), "OperateSuccessed", Texts["Attribute_11"]);
                    // For the XBF coupler the topology is saved, and the message names its IP.
                    Popup(Call(p, "saveIOModuleIds", new { id = "2*1", label = "XB6S-ET200F", macAddr = Mac2 }),
                        "OperateSuccessed", string.Format(Texts["SaveXBFTopologySuccess"], "127.0.0.2"));
                    // the next scan compares the coupler's modules with the saved list, the XBF nodes with the saved topology
                    Scan(p, "127.0.0.1-2");
                    // p.Seen holds the lines the program has output; the comparison results appear
                    // only there.
                    Assert.Contains(p.Seen, line => line.Contains(string.Format(Texts["CouplerScan_33"], "127.0.0.1")));
                    Assert.Contains(p.Seen, line => line.Contains(string.Format(Texts["XBFTopology_Matched"], "127.0.0.2")));
                }
                finally
                {
                    // The first device stops here, and the second starts from changed JSON.
                    device.Dispose();
                }
                // the sensor node moved to another switch port: the scanned topology saved there differs
                using (new DeviceRun(json =>
                {
                    JObject o = JObject.Parse(json);
                    // xbf[2] is the third XBF entry in the device's JSON.
                    o["couplers"][1]["xbf"][2]["switchPort"] = 2;
                    return o.ToString();
                }))
                {
                    // No scan comes between the restart and this save.
                    Call(p, "saveIOModuleIds", new { id = "2*1", label = "XB6S-ET200F", macAddr = Mac2 });
                    Scan(p, "127.0.0.2");
                    Assert.Contains(p.Seen, line => line.Contains(string.Format(Texts["XBFTopology_NotMatched"], "127.0.0.2")));
                }
            }
        }

        [Fact]
        public void ManualConfiguration_ProjectReadFromTheDevicesAndCompared()
        {
            // The ET100 is id 1*1, so the module at index i of labels gets id "1*" + (i + 2).
            object Project(IEnumerable<string> labels) => new[] { new { label = "Project", type = "project", modules = new[] { new {
                label = "XB6S-ET100", type = "coupler", id = "1*1", ip = "127.0.0.1", macAddr = Mac1,
                extends = new Dictionary<string, object> { ["port0"] = labels.Select((label, i) => new { label, type = "module", id = "1*" + (i + 2) }) } } } } };
            using (new DeviceRun())
            using (var p = new ProgramRun())
            {
                // The whole project is sent to the device the way the page's button sends it.
                p.Page("uploadConfigBtn", Project(Modules));
                JObject done = JObject.Parse(p.WaitFor("post ", 60, "\"key\":\"uploadConfigBtn\""));
                Popup(done, "OperateSuccessed", Texts["CouplerConnect_12"]);
                // The reply returns the project with the modules as the device reports them.
                Assert.Equal(Modules, done["data"][0]["modules"][0]["extends"]["port0"].Select(m => (string)m["label"]));
                // A successful manual configuration also puts the system online.
                p.WaitFor("post ", 30, "\"key\":\"systemStatus\",\"value\":\"1\"");

                // A ninth DI08 that the device does not have: the message names coupler, port,
                // module label, IP and coupler id, in that order.
                p.Page("uploadConfigBtn", Project(Modules.Concat(new[] { "XB6S-DI08" })));
                Popup(JObject.Parse(p.WaitFor("post ", 60, "\"key\":\"uploadConfigBtn\"")), "OperateFailed",
                    string.Format(Texts["TopologyPortDeviceMissing"], "XB6S-ET100", "port0", "XB6S-DI08", "127.0.0.1", "1*1"));
            }
        }

        /// <summary>
        /// No device runs in this test, so nothing answers.
        /// </summary>
        [Fact]
        public void WithoutAnAnswerOrWithABadRangeScanAndManualConfigurationFail()
        {
            using (var p = new ProgramRun())
            {
                JObject refused = Scan(p, "127.0.0.5-2");
                Assert.Equal("ScanFailed", (string)refused["scanDevice"]["status"]);
                Assert.Equal(Texts["CouplerScan_6"], (string)refused["popUpWindow"]["infoMsg"]);
                // A valid address with nothing behind it: CouplerScan_9 wraps the text of
                // CouplerScan_12.
                JObject none = Scan(p, "127.0.0.1");
                Assert.Equal("ScanFailed", (string)none["scanDevice"]["status"]);
                Assert.Equal(string.Format(Texts["CouplerScan_9"], Texts["CouplerScan_12"]), (string)none["popUpWindow"]["infoMsg"]);
                // offline the module pages come from the catalogue: the output module after the mixture module has its own 8 channels
                Assert.Equal(4, Call(p, "singleModuleInfo", Module(3))["data"].Count());
                Assert.Equal(8, Call(p, "singleModuleInfo", Module(2))["data"].Count());

                // A single ET100 with no device behind it fails with CouplerConnect_13, which
                // names the IP.
                p.Page("uploadConfigBtn", new[] { new { label = "Project", type = "project", modules = new[] { new { label = "XB6S-ET100", type = "coupler", id = "1*1", ip = "127.0.0.1" } } } });
                Popup(JObject.Parse(p.WaitFor("post ", 60, "\"key\":\"uploadConfigBtn\"")), "OperateFailed", string.Format(Texts["CouplerConnect_13"], "127.0.0.1"));

                // a coupler the library does not know, and couplers of two connections, fail the upload with their own message
                object Project(params object[] couplers) => new[] { new { label = "Project", type = "project", modules = couplers } };
                p.Page("uploadConfigBtn", Project(new { label = "XB6S-ET100", type = "coupler", id = "1*1", ip = "127.0.0.1" }, new { label = "XB6S-ET900", type = "coupler", id = "2*1", ip = "127.0.0.2" }));
                Popup(JObject.Parse(p.WaitFor("post ", 60, "\"key\":\"uploadConfigBtn\"")), "OperateFailed", string.Format(Texts["Serial_22_NotGetCouplerInfo"], "XB6S-ET900"));
                // The RS100 carries a serialPort, so the project mixes two connections.
                p.Page("uploadConfigBtn", Project(new { label = "XB6S-ET100", type = "coupler", id = "1*1", ip = "127.0.0.1" }, new { label = "XB6S-RS100", type = "coupler", id = "2*1", ip = "127.0.0.2", serialPort = "7" }));
                Popup(JObject.Parse(p.WaitFor("post ", 60, "\"key\":\"uploadConfigBtn\"")), "OperateFailed", Texts["Serial_23_ProtocolConflict"]);
            }
        }

        [Fact]
        public void AJobWhileAFirmwareUpgradeRunsIsAnsweredBusy()
        {
            // A unique temporary path, so runs do not share the file.
            string firmware = Path.Combine(Path.GetTempPath(), "ioct-fw-" + Guid.NewGuid().ToString("N") + ".bin");
            // 16 << 20 = 16,777,216 zero bytes.
            File.WriteAllBytes(firmware, new byte[16 << 20]);
            try
            {
                using (new DeviceRun())
                using (var p = new ProgramRun())
                {
                    ScanOnline(p, "127.0.0.1");
                    p.Page("startUpgradeBtn", new { filePath = firmware, id = "1*1", macAddr = Mac1 });
                    // Only the first upgrateResult post is awaited; the busy answer below holds
                    // only while the upgrade is still running.
                    p.WaitFor("post ", 30, "\"key\":\"upgrateResult\"");
                    // A busy reply carries only the status "busy".
                    Assert.Equal("busy", (string)Call(p, "uploadConfigData", new[] { new { label = "XB6S-DI08", ip = "127.0.0.1", macAddr = Mac1, id = "1*2", filterTime = "5" } })["status"]);
                }
            }
            finally
            {
                // The firmware file is deleted even when an assertion fails.
                File.Delete(firmware);
            }
        }
    }
}
