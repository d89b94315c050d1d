/*
 * Groups a request key, a list of EcCouplerInfo and a PopUpWindowInfo into one object.
 */
using IOConfigTool.model;
using IOConfigTool.model.EtherCAT;
using System.Collections.Generic;

namespace IOConfigTool.dto.EtherCAT
{
    public class EthercatDevicesScanReqVO
    {
        public string key { get; set; }

        public List<EcCouplerInfo> ecCouplerInfos { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public EthercatDevicesScanReqVO()
        {
            // Starting with an empty list lets callers add entries without a null check; the
            // three-argument constructor keeps whatever list is passed, null included.
            ecCouplerInfos = new List<EcCouplerInfo>();
        }

        public EthercatDevicesScanReqVO(string key, List<EcCouplerInfo> ecCouplerInfos, PopUpWindowInfo popUpWindow)
        {
            this.key = key;
            this.ecCouplerInfos = ecCouplerInfos;
            this.popUpWindow = popUpWindow;
        }
    }
}
