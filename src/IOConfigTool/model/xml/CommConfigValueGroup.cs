/*
 * Gives a group an ID, Name and EnName, and holds its CommConfigInfo entries in a list that starts
 * empty.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.xml
{
    public class CommConfigValueGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string EnName { get; set; }
        public List<CommConfigInfo> commConfigInfos { get; set; }

        public CommConfigValueGroup()
        {
            commConfigInfos = new List<CommConfigInfo>();
        }
    }
}
