/*
 * Pairs an IP string with two integer states, destState and curState, whose values are not
 * interpreted in this type.
 */
namespace IOConfigTool.model.EtherCAT
{
    public class SlaveState
    {
        public string ip { get; set; }
        public int destState { get; set; }
        public int curState { get; set; }

        public SlaveState() { }

        public SlaveState(string ip, int destState, int curState) 
        {
            this.ip = ip;
            this.destState = destState;
            this.curState = curState;
        }
    }
}
