/*
 * Holds one channel value as strings: value, id, bitSize, data and the number system it is shown
 * in. ChannelInfo groups these into lists.
 */
namespace IOConfigTool.model.monitor
{
    public class ChannelData
    {
        
        public string value { get; set; }

        public string id { get; set; }

        public string bitSize { get; set; }

        public string data { get; set; }

        //点击切换进制值时，次类型为必带字段
        public string numberSystem { get; set; }


        public ChannelData() { }
        /// <summary>
        /// The four-argument form leaves data null. Its third argument, named as a data type, is
        /// stored in bitSize.
        /// </summary>
        public ChannelData(string channelValue, string idValue, string dataTypeValue, string numberSystem)
        {
            value = channelValue;
            id = idValue;
            bitSize = dataTypeValue;
            this.numberSystem = numberSystem;
        }

        /// <summary>
        /// Same mapping as the four-argument form, with dataValue also stored in data.
        /// </summary>
        public ChannelData(string channelValue, string idValue, string dataTypeValue, string dataValue, string numberSystem)
        {
            value = channelValue;
            id = idValue;
            bitSize = dataTypeValue;
            data = dataValue;
            this.numberSystem = numberSystem;
        }
    }


}
