/*
 * Treats an IOModuleObject as a switch and reports its bus location.
 */
using IOConfigTool.dto.device;
using IOConfigTool.model.coupler;
using Newtonsoft.Json;
using static ProjectStruc;

namespace IOConfigTool.model.module
{
    //用于扫码联绑；把switchmodule从Topology取出来，另存到一处
    public class SwitchModuleObject : IOModuleObject
    {
      /// <summary>
      /// Newtonsoft.Json skips these two properties when serializing or deserializing.
      /// </summary>
      [JsonIgnore]
      public byte  ParentNodeID  { get; set; }
      [JsonIgnore]
      public byte ParentPortNum { get; set; }//交换机所在总线端口号

        public SwitchModuleObject() 
        {
            productType = IOConfigTool.common.ModuleProductType.SWITCH;
        }

        /// <summary>
        /// phyStationNum is cast to byte, so values above 255 wrap. dialNumber is read through
        /// Value and must be set, and TargetPortNum is always 0.
        /// </summary>
        public CouplerDTO.SwitchLocationInfo GetSwitchLocation() 
        {
            return new CouplerDTO.SwitchLocationInfo()
            {
                ParentStationNum = (byte)phyStationNum,
                ParentPortNum = ParentPortNum,
                SwitchStationNum = dialNumber.Value,
                TargetPortNum = 0
            };
        }
    }
}
