/*
 * Pairs a key with a ScanDevice and a PopUpWindowInfo. The empty constructor leaves all three
 * null, and the other assigns them as given.
 */
using IOConfigTool.model;
using static ProjectStruc;

namespace IOConfigTool.dto
{
    public class ScanDeviceVO
    {
        public string key { get; set; }
        public ScanDevice scanDevice { get; set; }
        public PopUpWindowInfo popUpWindow { get; set; }

        public ScanDeviceVO() { }

        public ScanDeviceVO(string key, ScanDevice scanDevice, PopUpWindowInfo popUpWindow) 
        {
            this.key = key;
            this.scanDevice = scanDevice;
            this.popUpWindow = popUpWindow;
        }
    }
}
