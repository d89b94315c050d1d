/*
 * Groups numeric command codes into one internal enum per message family: IO module, module base
 * and config info, address settings, switch info and XBF topology. Each family counts up from 0x01
 * with no gaps, so zero matches no member, and equal values in different enums mean different
 * things.
 */
namespace SCADAParser
{
    /// <summary>
    /// IO模块基本信息子命令字
    /// </summary>
    enum IOBaseInfoCmdType
    {
        DEVICE_ID_CMD = 0x01,       
        VENDOR_ID_CMD = 0x02,       
        IO_MODULE_SEQ_CMD = 0x03,   
        PARA_INFO_CMD = 0x04,       
    }


    /// <summary>
    /// 模块基本信息命令字
    /// </summary>
    enum ModuleBaseInfoCmdType
    {
        DEVICE_ID_CMD = 0x01,       
        VENDOR_ID_CMD = 0x02,       
        IPADDR_CMD = 0x03,          
        MACADDR_CMD = 0x04,         
        IO_MODULE_NUM_CMD = 0x05,   
        VERSION_CMD = 0x06,         
        BYTE_ORDER_CMD = 0x07,      
        /// <summary>
        /// Shares its name with the IO code 0x04 but takes 0x08 here, after the address, count,
        /// version and byte-order codes.
        /// </summary>
        PARA_INFO_CMD = 0x08,       
    }


    /// <summary>
    /// 模块配置信息命令字
    /// </summary>
    enum ModuleConfigInfoCmdType
    {
        DEVICE_ID_CMD = 0x01,   
        VENDOR_ID_CMD = 0x02,   
        IPADDR_CMD = 0x03,  
        /// <summary>
        /// Gateway and mask take 0x04 and 0x05, pushing MAC to 0x06 and every later shared code
        /// above its ModuleBaseInfoCmdType value.
        /// </summary>
        GWADDR_CMD = 0x04,  
        MASKADDR_CMD = 0x05,    
        MACADDR_CMD = 0x06,     
        IO_MODULE_NUM_CMD = 0x07,   
        VERSION_CMD = 0x08,     
        BYTE_ORDER_CMD = 0x09,  
        PARA_INFO_CMD = 0x0A,   
        SLAVE_INFO_CMD = 0x0B,  
        SAVE_IOMODULES_INFO_CMD = 0x0C, 
    }


    /// <summary>
    /// 修改ip,端口命令类型
    /// </summary>
    enum AttributSettingCmdType
    {
        IP_ADDR = 0x01,    
        MASK_ADDR = 0x02,  
        GATEWAY_ADDR = 0x03,   
        PORT = 0x04,           
        MAC_ADDR = 0x05,       
        SETTING_END = 0x06,    
    }


    /// <summary>
    /// 交换机基本信息子命令字
    /// </summary>
    enum SwitchBaseInfoCmdType
    {
        DEVICE_ID_CMD = 0x01,       
        VENDOR_ID_CMD = 0x02,       
        RESEVER_CMD = 0x03,   
        PARA_INFO_CMD = 0x04,       
    }



    enum TopologyOfXBFCmdType
    {
        TOPOLOGY_CURRENT_CMD = 0x01,      
        TOPOLOGY_HISTORY_CMD = 0x02,  
    }
}
