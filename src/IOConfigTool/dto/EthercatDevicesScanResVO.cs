/*
 * Bundles a key, a list of EcCouplerInfo entries and a PopUpWindowInfo.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class EthercatDevicesScanResVO
    {
        public string key { get; set; }
        public List<IOConfigTool.model.EtherCAT.EcCouplerInfo> ecCouplerInfos { get; set; }
        public IOConfigTool.model.PopUpWindowInfo popUpWindow { get; set; }

        /// <summary>
        /// The list starts empty so entries can be added at once; key and popUpWindow stay null.
        /// </summary>
        public EthercatDevicesScanResVO() 
        {
            ecCouplerInfos = new List<IOConfigTool.model.EtherCAT.EcCouplerInfo>();
        }

        /// <summary>
        /// Keeps the caller's list reference, not a copy.
        /// </summary>
        public EthercatDevicesScanResVO(string key, List<model.EtherCAT.EcCouplerInfo> ecCouplerInfos, model.PopUpWindowInfo popUpWindow) 
        {
            this.key = key;
            this.ecCouplerInfos = ecCouplerInfos;
            this.popUpWindow = popUpWindow; 
        }
    }
}
