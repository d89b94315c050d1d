/*
 * Size limits and fixed byte widths used to allocate the ID, address and version arrays.
 * MAX_PARA_DATA_LEN caps a single value in TLVPackage.Parse.
 */
namespace SCADAParser
{
    public class GlobalVar
    {
        // 联网设备最大字符长度
        public const int MAX_NAME_LEN = 32;
        // 一个模块参数的最大长度
        public const int MAX_MODULE_LEN = 64;
        // 一个模块参数的数据部分的最大长度
        public const int MAX_PARA_DATA_LEN = 1024;
        // IP地址的字节数
        public const int IP_ADDR_LEN = 4;
        // Mac地址的字节数
        public const int MAC_ADDR_LEN = 6;
        // 设备ID的字节数
        public const int DEVICE_ID_LEN = 4;
        // 供应商ID的字节长度
        public const int VENDOR_ID_LEN = 4;
        // 版本信息的字节数
        public const int VERSION_INFO_LEN = 4;
        // 字节序的字节数
        public const int BYTE_ORDER_LEN = 1;
    }
}
