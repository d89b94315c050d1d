/*
 * Bundles a key, a list of ProfinetDeviceConfig entries and a PopUpWindowInfo, shaped like
 * EthercatDevicesScanResVO.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class ProfinetDevicesScanResVO
    {
        public string key { get; set; }
        public List<IOConfigTool.model.profinet.ProfinetDeviceConfig> profinetDeviceConfigs { get; set; }
        public IOConfigTool.model.PopUpWindowInfo popUpWindow { get; set; }

        /// <summary>
        /// The list starts empty; key and popUpWindow remain null until set.
        /// </summary>
        public ProfinetDevicesScanResVO() 
        {
            profinetDeviceConfigs = new List<IOConfigTool.model.profinet.ProfinetDeviceConfig>();
        }

        /// <summary>
        /// Assigns the three arguments unchanged, keeping the caller's list.
        /// </summary>
        public ProfinetDevicesScanResVO(string key, List<IOConfigTool.model.profinet.ProfinetDeviceConfig> profinetDeviceConfigs, IOConfigTool.model.PopUpWindowInfo popUpWindow) 
        {
            this.key = key;
            this.profinetDeviceConfigs = profinetDeviceConfigs;
            this.popUpWindow = popUpWindow;
        }

    }
}
