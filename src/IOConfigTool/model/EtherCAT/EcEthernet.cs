/*
 * Holds a MAC, IP address, mask and gateway as four strings, all null after the empty constructor.
 */
namespace IOConfigTool.model.EtherCAT
{
    public class EcEthernet
    {

        public string mac { get; set; }       
        public string ip { get; set; }         
        public string mask { get; set; }         
        public string gateway { get; set; }

        public EcEthernet() { }

        /// <summary>
        /// Parameter order is mac, ip, mask, gateway.
        /// </summary>
        public EcEthernet(string mac, string ip, string mask, string gateway) 
        {
            this.mac = mac;  
            this.ip = ip;
            this.mask = mask;
            this.gateway = gateway;
        }

    }
}
