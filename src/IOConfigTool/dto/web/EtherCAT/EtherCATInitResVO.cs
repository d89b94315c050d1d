/*
 * Carries a request key and a PopUpWindowInfo. The parameterless constructor creates an empty
 * PopUpWindowInfo, while the other constructor stores the popup passed in, null included.
 */
using IOConfigTool.model;
using IOConfigTool.model.EtherCAT;
using System.Collections.Generic;

namespace IOConfigTool.dto.web.EtherCAT
{
    public class EtherCATInitResVO
    {
        public string key { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public EtherCATInitResVO()
        {
            popUpWindow  = new PopUpWindowInfo();
        }

        public EtherCATInitResVO(string key, List<EcCouplerInfo> ecCouplerInfos, PopUpWindowInfo popUpWindow)
        {
            this.key = key;

            this.popUpWindow = popUpWindow;
        }
    }
}
