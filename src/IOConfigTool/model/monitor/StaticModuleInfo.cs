/*
 * Describes one coupler by index, MAC, IP and name, with its modules held as PublicModuleInfo
 * values under string keys.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.monitor
{
    public class StaticModuleInfo
    {
        public string coupleIndx { get; set; }

        public string macAddr { get; set; }

        public string coupleIP { get; set; }

        public string coupleName { get; set; }

        public Dictionary<string,PublicModuleInfo> publicModuleDic { get; set; }

        public StaticModuleInfo() { }
        /// <summary>
        /// All values are stored as given. The dictionary reference is kept, not copied, and a null
        /// stays null.
        /// </summary>
        public StaticModuleInfo(string coupleIndx,string macAddr,string coupleIP,string coupleName, Dictionary<string, PublicModuleInfo> publicModuleDic) {
            this.coupleIndx = coupleIndx;
            this.macAddr = macAddr;
            this.coupleIP = coupleIP;
            this.coupleName = coupleName;
            this.publicModuleDic = publicModuleDic;
        }
    }
}
