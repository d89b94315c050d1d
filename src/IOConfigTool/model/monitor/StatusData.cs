/*
 * StatusData pairs a key, two text flags and a list of ChannelInfo entries.
 * WebCmdReceiveStatusData carries a MAC, ID, label and ChannelData as public fields.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.monitor
{
    public class StatusData
    {
        public string key { get; set; }
        public string replaceAbility { get; set; }//模块是否支持硬件更改属性
        public string numberSystemAll { get; set; }//数制全部
        public List<ChannelInfo> data { get; set; }


        /// <summary>
        /// Arguments map in order to key, replaceAbility, numberSystemAll and data; the list is
        /// kept, not copied.
        /// </summary>
        public StatusData(string keyValue, string replaceAbilityValue,string numberSystemAll, List<ChannelInfo> statusInfos) 
        {
            key = keyValue;
            replaceAbility = replaceAbilityValue;
            this.numberSystemAll = numberSystemAll;
            data = statusInfos;
        }

        public StatusData()
        {
            

        }
    }


    public class WebCmdReceiveStatusData
    {
        public string macAddr;
        public string id;
        public string label;
        public ChannelData channelData;
    }

}
