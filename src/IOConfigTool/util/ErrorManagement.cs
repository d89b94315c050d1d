/*
 * Defines EtherCAT result codes and looks up a default message in Chinese or English for each one,
 * chosen by the current language setting.
 */
using IOConfigTool.common;
using System.Collections.Generic;

namespace IOConfigTool.util
{
    /// <summary>
    /// EtherCAT 错误码及默认提示: 成功类 >= 0, 失败类 < 0
    /// </summary>
    public class ErrorManagement
    {
        public enum ErrorCode
        {
            Success = 0,
            EcInitSuccess = 1,
            EcInited = 2,                           //主站已初始化
            EcInitFail = -1,
            ERROR_GETD_EVICE_ZERO = -2,             //未找到从站
            ERROR_NETWORK_PRAR_NOT_SET = -3,        //有从站网络参数未设置
            ERROR_DATA_NULL = -4,                   //从站信息读取失败
            ERROR_EXCEPTION = -5,
            ERROR_NO_DEST_SUBNET_IP = -6,           //本机网卡无从站网段的IP
        }

        /// <summary>
        /// Each entry holds the Chinese text at index 0 and the English text at index 1. Every
        /// ErrorCode member has an entry.
        /// </summary>
        private static readonly Dictionary<ErrorCode, string[]> defaultMessages = new Dictionary<ErrorCode, string[]>
        {
            // { 中文, English }
            { ErrorCode.Success, new[] { "操作成功", "Operation succeeded" } },
            { ErrorCode.EcInitSuccess, new[] { "EtherCAT主站初始化成功", "EtherCAT master initialized" } },
            { ErrorCode.EcInited, new[] { "EtherCAT主站已初始化", "EtherCAT master is already initialized" } },
            { ErrorCode.EcInitFail, new[] { "EtherCAT主站初始化失败，请检查网卡", "EtherCAT master initialization failed, check the network adapter" } },
            { ErrorCode.ERROR_GETD_EVICE_ZERO, new[] { "未找到EtherCAT从站", "No EtherCAT slave found" } },
            { ErrorCode.ERROR_NETWORK_PRAR_NOT_SET, new[] { "存在未设置网络参数的从站，请先设置所有从站的MAC和IP", "Some slaves have no network parameters, set the MAC and IP of every slave first" } },
            { ErrorCode.ERROR_DATA_NULL, new[] { "读取从站信息失败", "Failed to read the slave information" } },
            { ErrorCode.ERROR_EXCEPTION, new[] { "EtherCAT操作异常", "EtherCAT operation error" } },
            { ErrorCode.ERROR_NO_DEST_SUBNET_IP, new[] { "本机网卡没有与从站同网段的IP地址", "The network adapter has no IP address in the slaves' subnet" } },
        };

        /// <summary>
        /// 错误码对应的默认提示(按当前语言)
        /// </summary>
        public static string GetDefaultMessage(ErrorCode code)
        {
            // A value with no entry, such as an integer cast to ErrorCode, returns its enum name,
            // or the number itself if it is not a defined member.
            if (!defaultMessages.TryGetValue(code, out string[] texts))
            {
                return code.ToString();
            }
            // Any language other than Chinese falls back to the English text.
            return PublicPrarm.curLanguageType == LanguageTypeConst.Chinese ? texts[0] : texts[1];
        }
    }
}
