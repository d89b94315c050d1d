/*
 * Holds four byte fields and a uint BaudNumValue for one mapping entry.
 */
using System;

namespace IOConfigTool.model.xml
{
    public class MappingBaudItem
    {
        public byte ID { get; set; }
        public byte ValueType { get; set; }
        public byte NodeBaudEnumValue { get; set; }
        public byte ParentBaudEnumValue { get; set; }
        public uint BaudNumValue { get; set; }
    }
}
