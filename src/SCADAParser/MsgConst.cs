/*
 * Byte positions (POS) and widths in bytes (LEN) of fields in two message layouts. The first
 * layout has a 1-byte tag, a 2-byte length and its payload from byte 3. The second, for switch
 * messages, has main and sub function bytes, a 2-byte length and its routing fields from byte 4.
 * Several constants share one index because each belongs to a different message kind that reads
 * the same slot. Responses from the switch have a shorter header, so their offsets differ from
 * those of requests.
 */
namespace SCADAParser
{
    public class MsgConst
    {
        /// <summary>
        /// Tag at byte 0 and length at bytes 1-2, so the payload starts at MSG_HEAD_LEN, which is
        /// 3.
        /// </summary>
        public const int TAG_POS = 0;
        public const int TAG_LEN = 1;
        public const int LEN_POS_BEGIN = 1;
        public const int LEN_POS_END = 2;
        public const int LENGTH_LEN = 2;
        public const int MSG_HEAD_LEN = 3;
       
        /// <summary>
        /// Many payload fields start at byte 3, among them module count, debug status and mode, and
        /// the upload and download request. Each belongs to a different message.
        /// </summary>
        public const int MOD_NUM_POS = 3;
        public const int MOD_NUM_LEN = 1;
        public const int DATA_POS = 3;
        /// <summary>
        /// In multi-package transfers, the total count is at bytes 4-5 and the current index at
        /// 6-7, so the data starts at byte 8.
        /// </summary>
        public const int TOTAL_PKG_NUM_POS = 4;
        public const int TOTAL_PKG_NUM_LEN = 2;


        public const int CUR_PKG_IDX_POS = 6;
        public const int CUR_PKG_IDX_LEN = 2;
        public const int UPGRADE_DATA_POS = 8;

        /// <summary>
        /// 告警类型
        /// </summary>
        public const int WARNING_TYPE_POS = 4;
        public const int WARNING_TYPE_LEN = 1;
        /// <summary>
        /// 请求开始模块序号
        /// </summary>
        public const int START_MOD_IDX_POS = 3;
        public const int START_MOD_IDX_LEN = 1;
        /// <summary>
        /// 请求结束模块序号
        /// </summary>
        public const int END_MOD_IDX_POS = 4;
        public const int END_MOD_IDX_LEN = 1;
        /// <summary>
        /// 设置参数状态字节索引、字段长度
        /// </summary>
        public const int SET_PARA_STATUS_POS = 4;
        public const int SET_PARA_STATUS_LEN = 1;
        // 调试状态字节索引、字段长度
        public const int DEBUG_STATUS_POS = 3;
        public const int DEBUG_STATUS_LEN = 1;
        // 调试模式字节索引、字段长度
        public const int DEBUG_MODE_POS = 3;
        public const int DEBUG_MODE_LEN = 1;
        // 请求上/下载字节索引、字段长度
        public const int UPDOWNLOAD_DATA_POS = 3;
        public const int UPDOWNLOAD_DATA_LEN = 1;
        // 诊断参数字节索引、字段长度
        public const int DIAG_DATA_POS = 4;
        public const int DIAG_DATA_LEN = 1;

        // 升级参数->当前包序号字节索引、字段长度
        public const int UPGRADE_CUR_PKG_IDX_POS = 4;
        public const int UPGRADE_CUR_PKG_LEN = 2;

        // 属性设定状态字节索引、字段长度
        public const int ATTRI_SETTING_STATUS_POS = 4;
        public const int ATTRI_SETTING_STATUS_LEN = 1;

        // 保存模块基本参数设置信息状态字节索引、字段长度
        public const int SAVE_IOMOUDLES_INFO_STATUS_POS = 3;
        // 保存模块基本参数设置信息中，模块数量字节索引、字段长度
        public const int SAVE_IOMOUDLES_NUM_POS = 3;
        public const int SAVE_IOMOUDLES_NUM_LEN = 1;
        // 保存模块基本参数设置信息中，模块类型字节索引
        public const int SAVE_IOMOUDLES_DEVICE_DATA_POS = 4;

        /// <summary>
        /// 拨码地址下载：重启后生效
        /// </summary>
        public const int REBOOT_COUPLER_KEY_POS = 3;
        public const int REBOOT_COUPLER_KEY_LEN = 4;

        /// <summary>
        /// 交换机功能主业务
        /// </summary>
        public const int SWITCH_MAIN_FUNC_POS = 0;
        public const int SWITCH_MAIN_FUNC_LEN = 1;
        /// <summary>
        /// 交换机功能子业务
        /// </summary>
        public const int SWITCH_SUB_FUNC_POS = 1;
        public const int SWITCH_SUB_FUNC_LEN = 1;

        /// <summary>
        /// Length字段宽度
        /// </summary>
        public const int SWITCH_LENGTH_POS_BEGIN = 2;
        /// <summary>
        /// The length occupies bytes 2-3, so together with the two function bytes the request
        /// header is 4 bytes long.
        /// </summary>
        public const int SWITCH_LENGTH_POS_END = 3;
        public const int SWITCH_LENGTH_LEN = 2;
        /// <summary>
        /// 交换机报文头长度（主、子、长度字段）
        /// </summary>
        public const int SWITCH_MSG_HEAD_LEN = 4;
        /// <summary>
        /// 交换机响应报文头长度
        /// </summary>
        public const int SWITCH_RECEIVE_MSG_HEAD_LEN = 2;
        /// <summary>
        /// 保留字段
        /// </summary>
        public const int SWITCH_RESERVE_DATA_POS = 2;
        public const int SWITCH_RESERVE_DATA_LEN = 2;
        /// <summary>
        /// parentStationNo
        /// </summary>
        public const int SWITCH_PARENT_STATION_POS = 4;
        public const int SWITCH_PARENT_STATION_LEN = 1;
        /// <summary>
        /// switchPort
        /// </summary>
        public const int SWITCH_PARENT_PORT_POS = 5;
        public const int SWITCH_PARENT_PORT_LEN = 1;
        /// <summary>
        /// stationNo
        /// </summary>
        public const int SWITCH_STATION_POS = 6;
        public const int SWITCH_STATION_LEN = 1;
        /// <summary>
        /// 下级交换机接收端口
        /// </summary>
        public const int SWITCH_TARGET_PORT_POS = 7;
        public const int SWITCH_TARGET_PORT_LEN = 1;
        /// <summary>
        /// 下级交换机保留字段
        /// </summary>
        public const int SWITCH_RESERVE_POS = 8;
        public const int SWITCH_RESERVE_LEN = 1;
        /// <summary>
        /// 拓扑信息中总包序号
        /// </summary>
        public const int SWITCH_TOTAL_PKG_POS = 8;
        public const int SWITCH_TOTAL_PKG_LEN = 2;
        /// <summary>
        /// 拓扑信息当前包序号
        /// </summary>
        public const int SWITCH_CUR_PKG_POS = 10;
        public const int SWITCH_CUR_PKG_LEN = 2;
        /// <summary>
        /// 拓扑信息包大小
        /// </summary>
        public const int SWITCH_PKG_LEN_POS = 12;
        public const int SWITCH_PKG_LEN_LEN = 2;
        /// <summary>
        /// 拓扑信息数据内容
        /// </summary>
        public const int SWITCH_PKG_DATA_POS = 14;

        /// <summary>
        /// 交换机响应报文-数据内容中已接受包数
        /// </summary>
        public const int SWITCH_DC_REC_PKG_NUM_POS = 2;
        public const int SWITCH_DC_REC_PKG_NUM_LEN = 2;
        /// <summary>
        /// 交换机响应报文-数据内容中错误码(根据错误排查是哪个交换机接收到的帧不合法)
        /// </summary>
        public const int SWITCH_DC_REC_ERRCODE_POS = 4;
        public const int SWITCH_DC_REC_ERRCODE_LEN = 2;

        /// <summary>
        /// FW交换机传输响应报文保留字段
        /// </summary>
        public const int SWITCH_FW_RESERVE_POS = 7;
        public const int SWITCH_FW_RESERVE_LEN = 1;
        /// <summary>
        /// FW升级包字段
        /// </summary>
        public const int SWITCH_FW_PKG_LEN_POS = 8;
        public const int SWITCH_FW_PKG_LEN_LEN = 2;
        /// <summary>
        /// Fw总包序号
        /// </summary>
        public const int SWITCH_FW_TOTAL_PKG_POS = 10;
        public const int SWITCH_FW_TOTAL_PKG_LEN = 2;
        /// <summary>
        /// Fw当前包序号
        /// </summary>
        public const int SWITCH_FW_CUR_PKG_POS = 12;
        public const int SWITCH_FW_CUR_PKG_LEN = 2;
        public const int SWITCH_FW_DATA_POS = 14;

        /// <summary>
        /// 交换机响应FW报文-数据内容中已接受包数
        /// </summary>
        public const int SWITCH_FW_REC_PKG_NUM_POS = 4;
        public const int SWITCH_FW_REC_PKG_NUM_LEN = 2;
        /// <summary>
        /// 交换机响应FW报文-数据内容中错误码(根据错误排查是哪个交换机接收到的帧不合法)
        /// </summary>
        public const int SWITCH_FW_REC_ERRCODE_POS = 6;
        public const int SWITCH_FW_REC_ERRCODE_LEN = 2;

        /// <summary>
        /// There are three TLV layouts after byte 7. One has a 1-byte parameter ID at 8, the length
        /// at 9-10 and data from 11. Another has the length at 8-9 and data from 10. The config
        /// layout has a 1-byte package info at 8, the length at 9-10 and data from 11.
        /// </summary>
        public const int SWITCH_COMPAT_NODE_PARAM_ID_POS = 8;
        public const int SWITCH_COMPAT_NODE_PARAM_ID_LEN = 1;
        public const int SWITCH_COMPAT_NODE_TLV_LENGTH_POS = 9;
        public const int SWITCH_COMPAT_NODE_TLV_LENGTH_LEN = 2;
        public const int SWITCH_COMPAT_NODE_TLV_DATA_POS = 11;
        public const int SWITCH_TLV_LEN_POS = 8;
        public const int SWITCH_TLV_LEN_LEN = 2;
        public const int SWITCH_TLV_DATA_POS = 10;
        public const int SWITCH_CONFIG_CUR_PKG_INFO_POS = 8;
        public const int SWITCH_CONFIG_TLV_LEN_POS = 9;
        public const int SWITCH_CONFIG_TLV_LEN_LEN = 2;
        public const int SWITCH_CONFIG_TLV_DATA_POS = 11;
    }
}
