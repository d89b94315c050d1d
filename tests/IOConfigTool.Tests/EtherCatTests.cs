// EtherCAT jobs through CouplerControl, as MainForm.DealWebPostMsg calls them, on the bus of the
// Soem stand-in (stubs/Soem). The adapter is the loopback device ("lo" in the SharpPcap list): it
// carries an IPv4 address for the generated slave IPs, and the stand-in puts no frame on any wire.
using IOConfigTool.common;
using IOConfigTool.control;
using IOConfigTool.model;
using IOConfigTool.model.EtherCAT;
using IOConfigTool.model.system;
using IOConfigTool.service;
using IOConfigTool.util;
using Newtonsoft.Json;
using SCADAParser;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IOConfigTool.Tests
{
    public class EtherCatTests
    {
        private readonly CouplerControl control = new CouplerControl();

        static EtherCatTests()
        {
            // the handlers' messages come from the language file (a missing key opens a modal box)
            if (TranslationManagerUtil.languageDic.Count == 0)
            {
                string lang = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "locales", "en.enc"));
                TranslationManagerUtil.languageDic = JsonConvert.DeserializeObject<LanguageModel>(lang).Logs;
            }
        }

        private static string Request(string key, object data) => JsonConvert.SerializeObject(new { key, data });

        private static void Succeeded(PopUpWindowInfo popUp) => Assert.True(popUp.status == "OperateSuccessed", popUp.infoMsg);

        private static object Adapter => new { networkNumber = LibPcapLiveDeviceList.Instance.ToList().FindIndex(d => d.Name == "lo") };

        [Fact]
        public async Task IdentifySetInitThenStateAndScanOverEoE()
        {
            var found = await control.EterCATDeviceScanAsync(Request("EtherCATDeviceIdentify", Adapter));
            Succeeded(found.popUpWindow);
            Assert.NotEmpty(found.ecCouplerInfos);
            foreach (EcCouplerInfo slave in found.ecCouplerInfos)
            {
                var set = await control.SetEtherCATDeviceConfigAsync(Request("SetEtherCATDeviceConfig", slave));
                Succeeded(set.popUpWindow);
            }

            var init = await control.EterCATInitAsync(Request("EtherCATInit", Adapter));
            Succeeded(init.popUpWindow);

            string ip = found.ecCouplerInfos.Last().ecCouplerIP;
            var state = await control.SetEtherCATDeviceStateAsync(Request("SetEtherCATDeviceState", new { ip, destState = 4, curState = 0 }));
            Assert.Equal(4, state.slaveState.curState);
            var read = await control.GetEtherCATDeviceStateAsync(Request("GetEtherCATDeviceState", new { ip, destState = 0, curState = 0 }));
            Assert.Equal(4, read.slaveState.curState);
            // a state for an IP that no coupler has is refused and changes no coupler
            var none = await control.SetEtherCATDeviceStateAsync(Request("SetEtherCATDeviceState", new { ip = "192.0.2.1", destState = 2, curState = 0 }));
            Assert.Equal("OperateFailed", none.popUpWindow.status);
            read = await control.GetEtherCATDeviceStateAsync(Request("GetEtherCATDeviceState", new { ip, destState = 0, curState = 0 }));
            Assert.Equal(4, read.slaveState.curState);

            // bus status over EoE: asked of the coupler at ip
            PublicPrarm.communicateType = CommunicateType.EtherCAT;
            Program.SysIsOnline = true;
            var bus = control.GetCouplerStatusOfXbus(new List<string> { ip }).couplerStatusOfXBusInfos.Single();
            Assert.Equal((int)CouplerService.XBusStatus.IsOP, bus.couplerStatusOfXBUS);

            // scanDevice radio "ethercat": the couplers answer over EoE at the IPs just set
            var couplers = new Dictionary<string, CouplerConfigInfo>();
            Assert.Equal("ScanSuccessed", new AnalysisLowerComputerMsg().GetCouplerInfoByEtherCATScan(ref couplers));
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
