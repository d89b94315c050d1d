/*
 * Records one coupler's ID, IP, message and an integer XBUS status. The status property differs
 * from the class name only by letter case.
 */
namespace IOConfigTool.model.coupler
{
    public class CouplerStatusOfXBUS
    {
        public int couplerID { get; set; }
        public int couplerStatusOfXBUS { get; set; }
        public string couplerIP { get; set; }
        public string message { get; set; }

        public CouplerStatusOfXBUS(){ }

        /// <summary>
        /// Arguments map in order to couplerID, couplerStatusOfXBUS, couplerIP and message.
        /// </summary>
        public CouplerStatusOfXBUS(int couplerID, int couplerStatusOfXBUS, string couplerIP, string message)
        {
            this.couplerID = couplerID;
            this.couplerStatusOfXBUS = couplerStatusOfXBUS;
            this.couplerIP = couplerIP;
            this.message = message;
        }
    }
}
