/*
 * Carries a request key, a list of CompatibleNodeInfo and a PopUpWindowInfo; the list starts null,
 * not empty.
 */
using IOConfigTool.model;
using IOConfigTool.model.xml;
using System.Collections.Generic;

namespace IOConfigTool.dto.web.xml
{
    public class GetNodeXmlInfosResVO
    {
        public string key { get; set; }

        public List<CompatibleNodeInfo> compatibleNodeList {  get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public GetNodeXmlInfosResVO()
        {
            
        }
    }
}
