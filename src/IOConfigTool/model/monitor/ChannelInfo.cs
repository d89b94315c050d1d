/*
 * Groups a list of ChannelData under one key string. PublicModuleInfo holds a list of these, and
 * the constructor stores the given list reference itself.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.monitor
{
    public class ChannelInfo
    {
        //对象类型，分为ChannelData，DiagData，ErrorCodeData，ModeCodeData
        public string key { get; set; }

        //对象类型的数据名，根据对象类型与数制做出相应的转换
        public List<ChannelData> data { get; set; }


        public ChannelInfo() { }
        public ChannelInfo(string keyValue, List<ChannelData> channelDatas)
        {
            key = keyValue;
            data = channelDatas;
        }
    }
}
