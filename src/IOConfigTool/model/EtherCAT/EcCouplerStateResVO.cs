/*
 * Bundles a key, a SlaveState and a PopUpWindowInfo.
 */
namespace IOConfigTool.model.EtherCAT
{
    public class EcCouplerStateResVO
    {
        public string key { get; set; }
        public SlaveState slaveState { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public EcCouplerStateResVO() {}

        /// <summary>
        /// Takes popUpWindow before slaveState, the reverse of the property order, so positional
        /// calls must follow this order.
        /// </summary>
        public EcCouplerStateResVO(string key, PopUpWindowInfo popUpWindow, SlaveState slaveState) 
        {
            this.key = key;
            this.popUpWindow = popUpWindow;
            this.slaveState = slaveState;
        } 

    }
}
