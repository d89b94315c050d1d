/*
 * Holds an EffectiveID byte and a list of MappingBaudItem entries that starts empty.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.xml
{
    public class MappingBaudlInfo
    {
        public byte EffectiveID { get; set; }
        public List<MappingBaudItem> mappingBaudItems { get; set; }

        public MappingBaudlInfo() 
        {
            mappingBaudItems = new List<MappingBaudItem>();
        }
    }
}
