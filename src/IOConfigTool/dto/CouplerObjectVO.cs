/*
 * Describes one coupler as a flat record of identity, network and data-length values. It also has
 * two dictionaries: parameter key/value pairs, and IOModuleObjectVO lists keyed by string. The
 * constructor creates both dictionaries, so they are empty rather than null on a new object. Every
 * string stays null and every number zero until set.
 */
using IOConfigTool.model.monitor;
using IOConfigTool.model.module;
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class CouplerObjectVO
    {
        public uint deviceID { get; set; }
        public string macAddr { get; set; }
        public string label { get; set; }
        public string versionInfo { get; set; }
        public string strucData { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string couplerType { get; set; }
        /// <summary>
        /// slaveNum is held as text, not as a number.
        /// </summary>
        public string slaveNum { get; set; }
        public string couplerName { get; set; }
        public string couplerElec { get; set; }
        public string serialPort { get; set; }
        public string ip { get; set; }
        public string gateway { get; set; }
        public string mask { get; set; }
        public string powerUse { get; set; }
        public bool isMainExtend { get; set; }

        /// <summary>
        /// These up and down counts are plain values set from outside; nothing here derives them
        /// from the size and offset fields below.
        /// </summary>
        public int upProcedureDataCount { get; set; } //耦合器下偏移+总线模块下有效过程数据的上行数据长度

        public int couplerUpProcedureDataCount { get; set; } //总线模块下偏移+耦合器总线模块下有效过程数据的上行数据长度
        public int downProcedureDataCount { get; set; } //耦合器下偏移+总线模块下有效过程数据的下行数据长度
        public int couplerDownProcedureDataCount { get; set; } //总线模块下偏移+耦合器总线模块下有效过程数据的下行数据长度
        /// <summary>
        /// The four sizes and offsets are public fields rather than properties, each starting at 0.
        /// </summary>
        public int upLoadDataSize = 0;//本模块上行输入数据的长度
        public int upLoadDataOffset = 0;//本模块上行输入数据的偏移
        public int downLoadDataSize = 0;//本模块下行输出数据的长度
        public int downLoadDataOffset = 0;//本模块下行输出数据的偏移
        public int extendPowerModuleNum { get; set; } //从站内电源模块的数量
        public int byteOrder { get; set; }//模块数据存储模式
        public int masterType { get; set; }//模块所属主站类型
        /// <summary>
        /// 返回参数的键值对
        /// </summary>
        public Dictionary<string, string> paraInfoKV { get; set; }
        /// <summary>
        /// 该模块下的扩展模块列表
        /// </summary>
        public Dictionary<string, List<IOModuleObjectVO>> extends { get; set; }

        public CouplerObjectVO()
        {
            paraInfoKV = new Dictionary<string, string>();
            extends = new Dictionary<string, List<IOModuleObjectVO>>();
        }

    }
}
