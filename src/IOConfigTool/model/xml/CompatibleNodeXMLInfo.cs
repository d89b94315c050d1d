/*
 * Gathers raw init file bytes, a MappingBaudlInfo, configuration lists and a dictionary of
 * CommConfigValueGroup keyed by integer ID.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.xml
{
    public class CompatibleNodeXMLInfo
    {
        public byte[] initFileBytes { get; set; }
        public MappingBaudlInfo mappingBaudInfo { get; set; }   
        public List<ParseXML.IOModuleConfigInfo> communicateConfigInfos { get; set; }
        public Dictionary<int, CommConfigValueGroup> commConfigValueGroupDic { get; set; }
        public List<CommunicateNodeInfo> communicateNodeInfos { get; set; }

        /// <summary>
        /// Only the dictionary is created; the bytes, mapping and both lists stay null.
        /// </summary>
        public CompatibleNodeXMLInfo() 
        {
            commConfigValueGroupDic = new Dictionary<int, CommConfigValueGroup>();
        }
    }
}
