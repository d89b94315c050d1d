/*
 * Describes one module by ID, name, numeric device ID and number-system state, together with its
 * list of ChannelInfo groups. StaticModuleInfo keeps these in a dictionary.
 */
using System.Collections.Generic;
using IOConfigTool.model.monitor;

namespace IOConfigTool.model
{
    public class PublicModuleInfo
    {
        public string moduleID { get; set; }
        public string moduleName { get; set; }//模块的类型
        public uint moduleDeviceID { get; set; }
        public string moduleNumberSystem { get; set; }//模块数制状态
        public List<ChannelInfo> channelInfos { get; set; }

        public PublicModuleInfo() { }
        /// <summary>
        /// Stores the given channelInfos reference itself, so later changes to that list show up
        /// here.
        /// </summary>
        public PublicModuleInfo(string moduleID, string moduleName, uint moduleDeviceID, string moduleNumberSystem, List<ChannelInfo> channelInfos)
        {
            this.moduleID = moduleID;
            this.moduleName = moduleName;
            this.moduleDeviceID = moduleDeviceID;
            this.moduleNumberSystem = moduleNumberSystem;
            this.channelInfos = channelInfos;
        }
    }
}
