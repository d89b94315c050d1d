/*
 * Pairs a numeric deviceID with a deviceName; the empty constructor leaves them at 0 and null.
 */
namespace IOConfigTool.model.xml
{
    public class CompatibleNodeInfo
    {
        public uint deviceID { get; set; }
        public string deviceName { get; set; }
        public CompatibleNodeInfo() { }
        public CompatibleNodeInfo(uint deviceID, string deviceName) 
        {
            this.deviceID = deviceID;
            this.deviceName = deviceName;
        }
    }
}
