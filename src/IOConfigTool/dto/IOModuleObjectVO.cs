/*
 * Describes one I/O module as a flat record of identity, station, type and data-layout values, and
 * can nest further modules through extends. Each data size and offset comes in two forms, a raw
 * pair and a separate ToWeb pair. These are all public fields starting at 0, so one form can be
 * set without touching the other. There is no constructor, so extends and all strings are null on
 * a new object.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class IOModuleObjectVO
    {
        public uint deviceID { get; set; }
        public string macAddr { get; set; }
        public string ip { get; set; }
        public string label { get; set; }
        public string versionInfoModule { get; set; }
        public string strucDataModule { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public string moduleName { get; set; }
        public string name { get; set; }
        /// <summary>
        /// childrenNum is a stored count, not computed from extends.
        /// </summary>
        public int childrenNum { get; set; }
        public string moduleElec { get; set; }
        public bool isExtend { get; set; }
        public bool isMainExtend { get; set; }
        public int upLoadDataSize = 0;//本模块上行输入数据的长度
        public int upLoadDataOffset = 0;//本模块上行输入数据的偏移

        /// <summary>
        /// 上传到web的模块上行输入长度，方便web显示
        /// </summary>
        public int upLoadDataSizeToWeb = 0; 
        /// <summary>
        /// 上传到web的模块上行输入偏移，方便web显示
        /// </summary>
        public int upLoadDataOffsetToWeb = 0;
        
        public int downLoadDataSize = 0;//本模块下行输出数据的长度
        public int downLoadDataOffset = 0;//本模块下行输出数据的偏移

        /// <summary>
        /// 上传到web的模块下行输出长度，方便web显示
        /// </summary>
        public int downLoadDataSizeToWeb = 0;
        /// <summary>
        /// 上传到web的模块下行输出偏移，方便web显示
        /// </summary>
        public int downLoadDataOffsetToWeb = 0;

        public string snCode { get; set; }
        /// <summary>
        /// Logical and physical station numbers are kept as two independent ints.
        /// </summary>
        public int logicStationNum { get; set; }
        public int phyStationNum { get; set; }
        public IOConfigTool.common.ModuleMasterType masterType { get; set; }
        public int extendInterfaceCount { get; set; }
        public IOConfigTool.common.ModuleProductType productType { get; set; }

        /// <summary>
        /// 该模块下的扩展模块列表
        /// </summary>
        public Dictionary<string, List<IOModuleObjectVO>> extends { get; set; }
    }
}
