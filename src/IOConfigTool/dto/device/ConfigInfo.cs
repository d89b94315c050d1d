/*
 * Holds one parameter entry that SwitchBasicInfo reads from and writes to TLV: tag, byte length,
 * number or text.
 */
using IOConfigTool.util;
using SCADAParser;

namespace IOConfigTool.dto.device
{
    public class ConfigInfo
    {


        public int bussId { get; set; }
        public int value { get; set; }
        public int valueLen { get; set; }

        public int maxValue { get; set; }

        public int minValue { get; set; }

        public string valueString { get; set; }
    }
}
