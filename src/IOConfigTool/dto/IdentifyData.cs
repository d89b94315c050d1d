/*
 * Holds one integer networkNumber; the empty constructor leaves it at 0.
 */
namespace IOConfigTool.dto
{
    public class IdentifyData
    {
        public int networkNumber { get; set; }

        public IdentifyData() { }

        public IdentifyData(int networkNumber) 
        {
            this.networkNumber = networkNumber;
        }

    }
}
