/*
 * Holds one EC coupler entry: a serial number, name, MAC, IP address, mask, gateway and an edited
 * flag, all plain settable properties.
 */
using IOConfigTool.dto.coupler;
using System.Linq;

namespace IOConfigTool.model.EtherCAT
{
    public class EcCouplerInfo
    {
        public int serialNum { get; set; }                //序号
        public string ecCouplerName { get; set; }         //EC耦合器名称
        public string ecCouplerMac { get; set; }          //EC耦合器MAC地址
        public string ecCouplerIP { get; set; }           //IP地址（ec -- from）
        public string ecCouplerMask { get; set; }         //IP掩码
        public string ecCouplerGateway { get; set; }      //网关
        public bool isEdited { get; set; }                //true:已编辑；false:未编辑

        /// <summary>
        /// Sets every string to empty rather than null, so callers can compare or concatenate
        /// without null checks; serialNum stays 0.
        /// </summary>
        public EcCouplerInfo() 
        {
            ecCouplerName = string.Empty;
            ecCouplerMac = string.Empty;
            ecCouplerIP = string.Empty;
            ecCouplerMask = string.Empty;
            ecCouplerGateway = string.Empty;
            isEdited = false;
        }
        /// <summary>
        /// isEdited is not a parameter, so it keeps its default false; strings are stored as
        /// passed, null included.
        /// </summary>
        public EcCouplerInfo(int serialNum, string ecCouplerName, string ecCouplerMac, string ecCouplerIP,
            string ecCouplerMask, string ecCouplerGateway) 
        {
            this.serialNum = serialNum;
            this.ecCouplerName = ecCouplerName;
            this.ecCouplerMac = ecCouplerMac;
            this.ecCouplerIP = ecCouplerIP;
            this.ecCouplerMask = ecCouplerMask;
            this.ecCouplerGateway = ecCouplerGateway;
        }


    }
}
