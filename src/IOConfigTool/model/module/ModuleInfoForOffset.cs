/*
 * Holds the lookup keys for one module (unique key, port, dial number and topology NodeInfo) next
 * to its up and down data lengths and offsets. Each length and offset is kept both raw and in a
 * separate ToWeb form.
 */
using IOConfigTool.model.coupler;
using static ProjectStruc;

namespace IOConfigTool.model.module
{
    public class ModuleInfoForOffset
    {
        // 模块对象唯一标识，用于查找对象
        public string UniqueKey { get; set; }

        // 模块端口号，用于查找对象
        public int PortNum { get; set; }

        // 模块拨码，用于查找对象
        public byte DialNumber { get; set; }

        // 模块拓扑结构信息，用于查找对象
        public NodeInfo NodeInfo { get; set; }

        public int UpDataLength { get; set; }
        public int DownDataLength { get; set; }

        public int UpDataLengthToweb { get; set; }
        public int DownDataLengthToweb { get; set; }

        public int UpOffset { get; set; } // 上行通道偏移
        public int DownOffset { get; set; } // 下行通道偏移

        public int UpOffsetToWeb { get; set; }
        public int DownOffsetToWeb { get; set; }
    }
}
