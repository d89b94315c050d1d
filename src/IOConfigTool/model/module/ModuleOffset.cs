/*
 * Holds up and down offsets, each as a raw value and a separate ToWeb value.
 */
using Newtonsoft.Json;

namespace IOConfigTool.model.module
{
    public class ModuleOffset
    {
        public int UpOffset { get; set; }//上行通道偏移
        public int DownOffset { get; set; }//下行通道偏移

        public int UpOffsetToWeb { get; set; }
        public int DownOffsetToWeb { get; set; }
    }
}
