/*
 * Links a switch module, the connected port number, a ModuleLibrary entry and its communication
 * settings. There is no constructor, so the list starts null.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.compatibleNode
{
    /// <summary>
    /// 兼容节点利用交换模块接入的类
    /// </summary>
    public class CompatibleNodeConnectInfo
    {
        public int portNumConnected { get; set; }//接入端口
        public ProjectStruc.IOModuleObject switchModule { get; set; }//交换模块
        public ModuleLibrary moduleLibrary { get; set; }//兼容节点
        public List<ConfigSettingData.DynamicConfigInfo> commConfiginfos { get; set; }//兼容节点通信配置

    }
}
