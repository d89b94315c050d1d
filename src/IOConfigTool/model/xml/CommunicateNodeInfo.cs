/*
 * Pairs an ID with NodeParam entries; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.xml
{
    public class CommunicateNodeInfo
    {
        public int ID { get; set; }
        public List<NodeParam> nodeParams { get; set; }

        public CommunicateNodeInfo()
        {
        }
    }
}
