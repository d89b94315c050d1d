/*
 * Holds a text status with a list of DiagInfo entries. The empty constructor leaves the list null,
 * unlike the types here that create theirs.
 */
using IOConfigTool.model;
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class DiagDataVO
    {
        public string status { get; set; }
        public List<DiagInfo> diagInfos { get; set; }

        public DiagDataVO() { }

        public DiagDataVO(string status, List<DiagInfo> diagInfos) 
        {
            this.status = status;
            this.diagInfos = diagInfos;
        }
    }
}
