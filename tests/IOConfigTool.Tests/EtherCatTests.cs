// EtherCAT jobs through CouplerControl, as MainForm.DealWebPostMsg calls them, on the bus of the
// Soem stand-in (stubs/Soem). The adapter is the loopback device ("lo" in the SharpPcap list): it
// carries an IPv4 address for the generated slave IPs, and the stand-in puts no frame on any wire.
using IOConfigTool.control;
using IOConfigTool.model.EtherCAT;
using IOConfigTool.util;
using Newtonsoft.Json;
using SCADAParser;
using SharpPcap.LibPcap;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IOConfigTool.Tests
{
    public class EtherCatTests
    {
        private readonly CouplerControl control = new CouplerControl();

        private static string Request(string key, object data) => JsonConvert.SerializeObject(new { key, data });

        private static object Adapter => new { networkNumber = LibPcapLiveDeviceList.Instance.ToList().FindIndex(d => d.Name == "lo") };

        [Fact]
        public async Task IdentifySetInitThenStateAndScanOverEoE()
        {
            var found = await control.EterCATDeviceScanAsync(Request("EtherCATDeviceIdentify", Adapter));
            Assert.Equal("OperateSuccessed", found.popUpWindow.status);
            Assert.NotEmpty(found.ecCouplerInfos);
            foreach (EcCouplerInfo slave in found.ecCouplerInfos)
            {
                var set = await control.SetEtherCATDeviceConfigAsync(Request("SetEtherCATDeviceConfig", slave));
                Assert.Equal("OperateSuccessed", set.popUpWindow.status);
            }

            var init = await control.EterCATInitAsync(Request("EtherCATInit", Adapter));
            Assert.Equal("OperateSuccessed", init.popUpWindow.status);

            string ip = found.ecCouplerInfos.Last().ecCouplerIP;
            var state = await control.SetEtherCATDeviceStateAsync(Request("SetEtherCATDeviceState", new { ip, destState = 4, curState = 0 }));
            Assert.Equal(4, state.slaveState.curState);
            var read = await control.GetEtherCATDeviceStateAsync(Request("GetEtherCATDeviceState", new { ip, destState = 0, curState = 0 }));
            Assert.Equal(4, read.slaveState.curState);

            // scanDevice radio "ethercat": the couplers answer over EoE at the IPs just set
            var couplers = new Dictionary<string, CouplerConfigInfo>();
            string returnMsg = string.Empty;
            Assert.Equal(0, new PackageConfigData().PackageByEtherCATScanCouplers(ref returnMsg, ref couplers));
            Assert.Equal(found.ecCouplerInfos.Select(s => s.ecCouplerIP), couplers.Keys);
            Assert.Equal(ip, AnalysisMsgUtil.GetIPPretermerFromBytes(couplers[ip].ipAddr));
        }

        [Fact]
        public async Task InitRefusedWhileASlaveIsUnset()
        {
            await control.EterCATDeviceScanAsync(Request("EtherCATDeviceIdentify", Adapter));
            // slave 1 back to a fresh coupler's EoE settings
            Soem.EtherCAT.EOESetIP(1, 0, new Soem.EOEHelper.EoeNetworkParam { MacSet = true, IpSet = true }, 0);

            var init = await control.EterCATInitAsync(Request("EtherCATInit", Adapter));
            Assert.Equal("OperateFailed", init.popUpWindow.status);
            Assert.Equal(ErrorManagement.GetDefaultMessage(ErrorManagement.ErrorCode.ERROR_NETWORK_PRAR_NOT_SET), init.popUpWindow.infoMsg);
        }
    }
}
