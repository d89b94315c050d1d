// PROFINET DCP jobs (getIPAddr "profinet", ProfinetDeviceIdentify, SetProfinetDeviceConfig) through
// CouplerControl → PN_DCPControl → ProfinetCommon against the stand-in PROFINET device
// (stubs/profinet/pn_device.py). The device end of a veth pair sits in namespace pndev; the program
// end pnh0 stays in this namespace and is picked by name in the SharpPcap list, never the real
// uplink. Needs root (stubs/profinet/netns.sh).
using IOConfigTool.control;
using IOConfigTool.model.system;
using IOConfigTool.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpPcap.LibPcap;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace IOConfigTool.Tests
{
    /// <summary>
    /// With xUnit's class fixture, one VethDevice is built before the first test and disposed after
    /// the last, so a successful Set changes the device for every later test in the class.
    /// </summary>
    public class ProfinetTests : IClassFixture<ProfinetTests.VethDevice>
    {
        /// <summary>
        /// The MAC Set addresses; Identify must find the device under it.
        /// </summary>
        private const string DeviceMac = "02:0E:CF:00:00:01";

        /// <summary>
        /// Veth pair with the stand-in device, the SharpPcap index of pnh0, and what the handlers
        /// need without a page: the language file and a MainForm that counts as closed, so the
        /// log-bar post (WriteLog.SetWebLogBarMsg) is dropped instead of failing on a null form.
        /// </summary>
        public class VethDevice : IDisposable
        {
            /// <summary>
            /// The script gets it as HOST_ADDR with /24, and GetPNNetworkInfos must list pnh0 under
            /// it.
            /// </summary>
            public const string HostAddr = "10.20.0.1";
            private readonly string script;
            /// <summary>
            /// The script's run directory; the device writes pn_device.log there.
            /// </summary>
            private readonly string runDir = Path.Combine(Path.GetTempPath(), "pn-test");
            /// <summary>
            /// The position of pnh0 in the SharpPcap list; the requests send it as networkNumber.
            /// </summary>
            public readonly int AdapterIndex;

            public VethDevice()
            {
                // The script is looked for in each directory from the output directory upward.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "profinet", "netns.sh")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                script = Path.Combine(dir, "stubs", "profinet", "netns.sh");
                // "down" comes first, so "up" starts from a torn-down state.
                Run("down");
                try
                {
                    Run("up");
                    string log = Path.Combine(runDir, "pn_device.log");
                    // At most 50 polls of 100 ms, about 5 s, for "listening" in the log; setup
                    // goes on even if the line never appears.
                    for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains("listening")); i++)
                    {
                        Thread.Sleep(100);
                    }
                    if (TranslationManagerUtil.languageDic.Count == 0)
                    {
                        string lang = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "locales", "en.enc"));
                        TranslationManagerUtil.languageDic = JsonConvert.DeserializeObject<LanguageModel>(lang).Logs;
                    }
                    if (MainForm.mainForm == null)
                    {
                        // The form is made without running its constructor.
                        MainForm closed = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
                        typeof(Control).GetField("is_disposed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(closed, true);
                        // A form that already exists is left as it is.
                        MainForm.mainForm = closed;
                    }
                    LibPcapLiveDeviceList devices = LibPcapLiveDeviceList.Instance;
                    // Refresh so the list shows pnh0, which the script has just created.
                    devices.Refresh();
                    // FindIndex gives -1 when pnh0 is missing, and the assertion turns that into a
                    // setup failure.
                    AdapterIndex = devices.ToList().FindIndex(d => d.Name == "pnh0");
                    Assert.True(AdapterIndex >= 0, "pnh0 not in the SharpPcap list");
                }
                catch
                {
                    // A failed setup tears the pair down before the exception goes on.
                    Run("down");
                    throw;
                }
            }

            private void Run(string verb)
            {
                ProcessStartInfo info = new ProcessStartInfo("sh", script + " " + verb) { UseShellExecute = false };
                info.EnvironmentVariables["HOST_NS"] = "";
                info.EnvironmentVariables["HOST_ADDR"] = HostAddr + "/24";
                info.EnvironmentVariables["RUN_DIR"] = runDir;
                info.EnvironmentVariables["DEV_SECONDS"] = "120";
                info.EnvironmentVariables["DEV_ARGS"] = "--name pn-test-1 --ip 10.20.0.10 --mask 255.255.255.0 --gateway 10.20.0.1 --device-id 0x2001";
                using (Process p = Process.Start(info))
                {
                    // It waits at most 20 s; the exit code is not checked.
                    p.WaitForExit(20000);
                }
            }

            public void Dispose()
            {
                Run("down");
            }
        }

        private readonly VethDevice veth;
        private readonly CouplerControl couplerControl = new CouplerControl();

        public ProfinetTests(VethDevice veth)
        {
            this.veth = veth;
        }

        private async Task<JObject> Identify()
        {
            string request = "{\"key\":\"ProfinetDeviceIdentify\",\"data\":{\"networkNumber\":" + veth.AdapterIndex + "}}";
            // responseMsg is the reply as JSON text.
            return JObject.Parse((await couplerControl.ProfinetDeviceScanAsync(request)).responseMsg);
        }

        private async Task<JObject> Set(string ip, string name)
        {
            // Only the IP and the name change; mask, gateway and deviceID stay as the device
            // started.
            var data = new { macAddress = DeviceMac, ipAddress = ip, mask = "255.255.255.0", gateway = "10.20.0.1", deviceName = name, deviceID = "2001" };
            string request = JsonConvert.SerializeObject(new { key = "SetProfinetDeviceConfig", data });
            return JObject.Parse((await couplerControl.SetProfinetDeviceConfigAsync(request)).responseMsg);
        }

        [Fact]
        public void GetIPAddr_ListsTheVethByItsIPv4Address()
        {
            // id is the adapter name, label its IPv4 address, index its SharpPcap position as a
            // string.
            IPv4SendToWeb reply = couplerControl.GetPNNetworkInfos();

            Assert.Equal("OperateSuccessed", reply.status);
            IPv4Info veth0 = reply.data.Single(a => a.id == "pnh0");
            Assert.Equal(VethDevice.HostAddr, veth0.label);
            Assert.Equal(veth.AdapterIndex.ToString(), veth0.index);
        }

        [Fact]
        public async Task IdentifyThenSet_DeviceTakesTheNewAddressAndName()
        {
            JObject found = await Identify();
            Assert.Equal("OperateSuccessed", (string)found["popUpWindow"]["status"]);
            // Single fails unless exactly one device answers on the veth.
            JToken device = found["profinetDeviceConfigs"].Single();
            Assert.Equal(DeviceMac, (string)device["macAddress"]);
            Assert.Equal("pn-test-1", (string)device["deviceName"]);
            Assert.Equal("10.20.0.10", (string)device["ipAddress"]);
            Assert.Equal("2001", (string)device["deviceID"]);

            JObject set = await Set("10.20.0.11", "pn-test-2");
            Assert.Equal("OperateSuccessed", (string)set["popUpWindow"]["status"]);

            // A new Identify reads the values back from the device.
            device = (await Identify())["profinetDeviceConfigs"].Single();
            Assert.Equal("pn-test-2", (string)device["deviceName"]);
            Assert.Equal("10.20.0.11", (string)device["ipAddress"]);
        }

        [Fact]
        public async Task Set_NameAgainstTheStationNameRules_IsRefused()
        {
            await Identify();

            JObject set = await Set("10.20.0.12", "Station_1");

            Assert.Equal("OperateFailed", (string)set["popUpWindow"]["status"]);
            // The expected text comes from the same language table the handler uses.
            Assert.Equal(TranslationManagerUtil.GenerateLog("ProSet_5"), (string)set["popUpWindow"]["infoMsg"]);
            // The test checks that the IP is not the refused one, since the other test may already
            // have changed the device to 10.20.0.11.
            Assert.NotEqual("10.20.0.12", (string)(await Identify())["profinetDeviceConfigs"].Single()["ipAddress"]);
        }
    }
}
