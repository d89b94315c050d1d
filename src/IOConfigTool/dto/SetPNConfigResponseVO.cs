/*
 * Groups a request key, a PopUpWindowInfo and a ProfinetDeviceConfig; the parameterless
 * constructor leaves all three null, and the other assigns them as passed.
 */
using IOConfigTool.model;
using IOConfigTool.model.profinet;

namespace IOConfigTool.dto
{
    public class SetPNConfigResponseVO
    {
        public string key { get; set; }
        public PopUpWindowInfo popUpWindow { get; set; }
        public ProfinetDeviceConfig profinetDeviceConfig { get; set; }

        public SetPNConfigResponseVO()
        {
        }

        public SetPNConfigResponseVO(string key, PopUpWindowInfo popUpWindow, ProfinetDeviceConfig profinetDeviceConfig)
        {
            this.key = key;
            this.popUpWindow = popUpWindow;
            this.profinetDeviceConfig = profinetDeviceConfig;
        }
    }

}
