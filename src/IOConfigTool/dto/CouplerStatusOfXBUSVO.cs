/*
 * Wraps a list of per-coupler XBUS status entries together with one ResponseInfoToWeb result.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class CouplerStatusOfXBUSVO
    {
        public List<IOConfigTool.model.coupler.CouplerStatusOfXBUS> couplerStatusOfXBusInfos { get; set; }
        public IOConfigTool.model.ResponseInfoToWeb responseInfoToWeb { get; set; }

        /// <summary>
        /// Starts with an empty status list; responseInfoToWeb stays null here.
        /// </summary>
        public CouplerStatusOfXBUSVO() 
        {
            couplerStatusOfXBusInfos = new List<IOConfigTool.model.coupler.CouplerStatusOfXBUS>();
        }

        /// <summary>
        /// Stores both references as given, so a null list passed in stays null.
        /// </summary>
        public CouplerStatusOfXBUSVO(List<model.coupler.CouplerStatusOfXBUS> couplerStatusOfXBusInfos, model.ResponseInfoToWeb responseInfoToWeb) 
        {
            this.couplerStatusOfXBusInfos = couplerStatusOfXBusInfos;
            this.responseInfoToWeb = responseInfoToWeb; 
        }
    }
}
