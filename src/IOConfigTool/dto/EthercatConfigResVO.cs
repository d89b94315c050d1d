/*
 * Groups a request key, a PopUpWindowInfo and one EcCouplerInfo; the constructor takes the popup
 * before the coupler info, unlike the property order.
 */
using IOConfigTool.model;
using IOConfigTool.model.EtherCAT;

namespace IOConfigTool.dto
{
    public class EthercatConfigResVO
    {
        public string key { get; set; }

        public EcCouplerInfo ecCouplerInfo { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public EthercatConfigResVO()
        {

        }

        public EthercatConfigResVO(string key, PopUpWindowInfo popUpWindow, EcCouplerInfo ecCouplerInfo)
        {
            this.key = key;
            this.popUpWindow = popUpWindow;
            this.ecCouplerInfo = ecCouplerInfo;
        }
    }
}
