/*
 * Pairs a key with a ProfinetDeviceConfig. The parameterless constructor creates an empty config,
 * so the config is not null; the other constructor stores the given reference, null included.
 */
using IOConfigTool.model.profinet;

namespace IOConfigTool.model.web
{
    public class SetPnDevConfigReqInfo
    {
        public string key { get; set; }
        public ProfinetDeviceConfig profinetDeviceConfig { get; set; }
        public SetPnDevConfigReqInfo()
        {
            profinetDeviceConfig = new ProfinetDeviceConfig();
        }
        public SetPnDevConfigReqInfo(string key,ProfinetDeviceConfig profinetDeviceConfig) {
            this.key = key;
            this.profinetDeviceConfig = profinetDeviceConfig;
        }
    }
}
