/*
 * Defines the message shapes for module configuration. Each setting class pairs a device type
 * string with a module-wide value such as filter time or template mode and, for most kinds, a list
 * of per-channel entries. All values are held as strings except the integer parameter index of a
 * dynamic entry. Constructors store the lists they are given by reference, so later changes made
 * through the caller's list show up in the setting object.
 */
using System.Collections.Generic;

public class ConfigSettingData
{
    public string couplerName;
    //module name
    public string moduleName;
    public string returnMsg;

    //每通道的配置信息
    public class AnalogInputChannel
    {
        /// <summary>
        /// An analog input channel holds a filter level and a range selection, both as strings that
        /// are not checked here.
        /// </summary>
        public AnalogInputChannel(string filterLevelValue, string rangeSelectValue)
        {
            this.filterLevel = filterLevelValue;
            this.rangeSelect = rangeSelectValue;
        }
        public string filterLevel { get; set; }
        public string rangeSelect { get; set; }
    }

    //每通道的配置信息
    public class AnalogOutputChannel
    {

        /// <summary>
        /// An analog output channel adds an exception setting and a preset value to the range
        /// selection; the argument order is exception setting, range, preset.
        /// </summary>
        public AnalogOutputChannel(string exceptionSettingValue, string rangeSelectValue, string presetValueNum)
        {
            this.exceptionSetting = exceptionSettingValue;
            this.rangeSelect = rangeSelectValue;
            this.presetValue = presetValueNum;
        }
        public string exceptionSetting { get; set; }
        public string rangeSelect { get; set; }
        public string presetValue { get; set; }
    }

    //每数字通道的配置信息
    public class DigitalChannel
    {
        /// <summary>
        /// A digital channel carries only its exception setting; digital filtering appears only as
        /// a single filterTime on the setting classes.
        /// </summary>
        public DigitalChannel(string exceptionSettingValue)
        {
            this.exceptionSetting = exceptionSettingValue;
        }
        public string exceptionSetting { get; set; }
    }

    //模拟量输入 电流配置结构体
    public class AnalogInputElecConfigSetting
    {
        /// <summary>
        /// The current and voltage input classes have identical members, so only the class used
        /// tells them apart; type accepts any string.
        /// </summary>
        public AnalogInputElecConfigSetting(string typeValue, List<AnalogInputChannel> dataList)
        {
            this.type = typeValue;
            this.data = dataList;
        }
        //device type
        public string type { get; set; }
        //data
        public List<AnalogInputChannel> data { get; set; }
    }

    //模拟量输入 电压配置结构体
    public class AnalogInputVoltConfigSetting
    {
        /// <summary>
        /// Same layout as the current-input class above: a device type plus the channel entries in
        /// list order.
        /// </summary>
        public AnalogInputVoltConfigSetting(string typeValue, List<AnalogInputChannel> dataList)
        {
            this.type = typeValue;
            this.data = dataList;
        }
        //device type
        public string type { get; set; }
        //data
        public List<AnalogInputChannel> data { get; set; }
    }

    //模拟量输出 电流配置结构体
    public class AnalogOutputElecConfigSetting
    {
        /// <summary>
        /// Output settings add templateMode next to the channel list; the constructor takes type,
        /// then template mode, then the list.
        /// </summary>
        public AnalogOutputElecConfigSetting(string typeValue, string templateModeValue, List<AnalogOutputChannel> dataList)
        {
            this.type = typeValue;
            this.templateMode = templateModeValue;
            this.data = dataList;
        }
        //device type
        public string type { get; set; }
        //master station template mode
        public string templateMode { get; set; }
        //data
        public List<AnalogOutputChannel> data { get; set; }
    }


    //模拟量输出 电压配置结构体
    public class AnalogOutputVoltConfigSetting
    {
        /// <summary>
        /// Mirrors the current-output class member for member.
        /// </summary>
        public AnalogOutputVoltConfigSetting(string typeValue, string templateModeValue, List<AnalogOutputChannel> dataList)
        {
            this.type = typeValue;
            this.templateMode = templateModeValue;
            this.data = dataList;
        }
        //device type
        public string type { get; set; }
        //master station template mode
        public string templateMode { get; set; }
        //data
        public List<AnalogOutputChannel> data { get; set; }
    }

    //数字量输入 配置结构体
    public class DigitInputConfigSetting
    {
        /// <summary>
        /// Digital input settings have no channel list, only the device type and one filter time
        /// string.
        /// </summary>
        public DigitInputConfigSetting(string typeValue, string filterTimeValue)
        {
            this.type = typeValue;
            this.filterTime = filterTimeValue;
        }
        //device type
        public string type { get; set; }
        //filter time
        public string filterTime { get; set; }
    }

    //数字量输出 配置结构体
    public class DigitOutputConfigSetting
    {
        /// <summary>
        /// The third argument, named for exception settings, becomes data, a list of DigitalChannel
        /// entries.
        /// </summary>
        public DigitOutputConfigSetting(string typeValue, string templateModeValue, List<DigitalChannel> exceptionSettingValue)
        {
            this.type = typeValue;
            this.templateMode = templateModeValue;
            this.data = exceptionSettingValue;
        }
        //device type
        public string type { get; set; }
        //master station template mode
        public string templateMode { get; set; }
        //exception setting rule
        public List<DigitalChannel> data { get; set; }
    }

    //数字量输入输出 配置结构体
    public class DigitMixtureConfigSetting
    {
        /// <summary>
        /// Combines the input setting's filter time with the output setting's template mode and
        /// per-channel exception list; arguments come as type, filter time, template mode, list.
        /// </summary>
        public DigitMixtureConfigSetting(string typeValue, string filterTimeValue, string templateModeValue, List<DigitalChannel> exceptionSettingValue)
        {
            this.type = typeValue;
            this.templateMode = templateModeValue;
            this.filterTime = filterTimeValue;
            this.data = exceptionSettingValue;
        }
        //device type
        public string type { get; set; }
        //master station template mode
        public string templateMode { get; set; }
        //filter time
        public string filterTime { get; set; }
        //exception setting rule
        public List<DigitalChannel> data { get; set; }
    }

    //动态类型的配置发送协议
    public class DynamicConfigSetting
    {
        //构造函数
        public DynamicConfigSetting()
        {
            // Starting with an empty list lets entries be added straight away, while type stays
            // null until set. Entries built with the five-argument DynamicConfigInfo constructor
            // leave checkBoxList null; the parameterless one leaves every string null and paraId
            // at 0.
            this.data = new List<DynamicConfigInfo>();
        }

        //类型
        public string type { get; set; }

        //数据
        public List<DynamicConfigInfo> data { get; set; }
    }

    //动态类型的配置发送协议
    public class DynamicConfigInfo
    {
        //构造函数
        public DynamicConfigInfo()
        {
        }

        //构造函数
        public DynamicConfigInfo(
            string enumTypeIn, 
            string paramsTypeIn, 
            string nameIn,
            int paraIdIn,
            string paraValueIn,
            List<string> checkBoxListIn)
        {
            //枚举类型
            this.enumType = enumTypeIn;
            //参数类型
            this.paramsType = paramsTypeIn;
            //参数名字
            this.name = nameIn;
            //参数序号
            this.paraId = paraIdIn;
            //参数值
            this.paraValue = paraValueIn;
            //Checkbox
            this.checkBoxList = checkBoxListIn;
        }

        //构造函数
        public DynamicConfigInfo(
            string enumTypeIn,
            string paramsTypeIn,
            string nameIn,
            int paraIdIn,
            string paraValueIn)
        {
            //枚举类型
            this.enumType = enumTypeIn;
            //参数类型
            this.paramsType = paramsTypeIn;
            //参数名字
            this.name = nameIn;
            //参数序号
            this.paraId = paraIdIn;
            //参数值
            this.paraValue = paraValueIn;
        }

        //枚举类型
        public string enumType { get; set; }

        //参数类型
        public string paramsType { get; set; }
        //参数名字
        public string name { get; set; }
        //参数序号
        public int paraId { get; set; }
        //参数值
        public string paraValue { get; set; }

        //Checkbox
        public List<string> checkBoxList { get; set; }
    }
}
