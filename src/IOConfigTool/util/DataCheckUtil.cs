/*
 * Checks user-entered network settings and PROFINET station names. A private helper parses IPv4
 * strings into a 32-bit value with the first octet highest, and the mask and gateway checks
 * compare those values bitwise. Name and MAC checks use precompiled regular expressions.
 */
using System.Text.RegularExpressions;

namespace IOConfigTool.util
{
    /// <summary>
    /// 界面输入的 IP、掩码、网关、设备名称、MAC 合法性检查
    /// </summary>
    public static class DataCheckUtil
    {
        /// <summary>
        /// 设备名称最大长度: PROFINET 设置名称报文为 48 字节, 最多容纳 30 字节名称 (耦合器字符串参数为 32 字节)
        /// </summary>
        public const int DEVICE_NAME_MAX_LEN = 30;

        /// <summary>
        /// Uses \z so that a trailing newline does not match. Each part allows 1 to 3 digits, and
        /// the range is checked in TryParseIP.
        /// </summary>
        private static readonly Regex ipRegex = new Regex(@"^([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\z");
        /// <summary>
        /// Accepts colons only, so hyphen-separated or bare hex strings fail.
        /// </summary>
        private static readonly Regex macRegex = new Regex(@"^[0-9A-Fa-f]{2}(:[0-9A-Fa-f]{2}){5}\z");
        /// <summary>
        /// One label: 1 to 63 lowercase letters, digits or '-', starting and ending with a letter
        /// or digit, so uppercase letters fail.
        /// </summary>
        private static readonly Regex nameLabelRegex = new Regex(@"^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\z");
        /// <summary>
        /// Matches labels such as "port-001" or "port-001-00002", which are not allowed as the
        /// first label.
        /// </summary>
        private static readonly Regex portNameRegex = new Regex(@"^port-[0-9]{3}(-[0-9]{5})?\z");

        /// <summary>
        /// 点分十进制 IPv4, 4 段, 每段 0-255
        /// </summary>
        public static bool ValidateIPAddress(string ip)
        {
            return TryParseIP(ip, out _);
        }

        /// <summary>
        /// 合法 IPv4 且高位为连续的 1 (不可为 0.0.0.0)
        /// </summary>
        public static bool ValidateSubnetMask(string mask)
        {
            // Zero is rejected here because it would otherwise pass the contiguity test below.
            if (!TryParseIP(mask, out uint value) || value == 0)
            {
                return false;
            }
            uint hostBits = ~value;
            return (hostBits & (hostBits + 1)) == 0;
        }

        /// <summary>
        /// 网关为 0.0.0.0 (不使用网关) 或与 IP 在同一网段
        /// </summary>
        public static bool ValidateGateway(string ip, string mask, string gateway)
        {
            if (!TryParseIP(ip, out uint ipValue) || !TryParseIP(mask, out uint maskValue) || !TryParseIP(gateway, out uint gatewayValue))
            {
                return false;
            }
            return gatewayValue == 0 || (gatewayValue & maskValue) == (ipValue & maskValue);
        }

        /// <summary>
        /// PROFINET 设备名称 (NameOfStation) 规则: 1-30 字符; 以 '.' 分段, 每段 1-63 个 a-z 0-9 '-', 不以 '-' 开头或结尾;
        /// 不能是 n.n.n.n 形式, 首段不能是 port-xyz 或 port-xyz-abcde
        /// </summary>
        public static bool ValidateDeviceName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > DEVICE_NAME_MAX_LEN)
            {
                return false;
            }
            // Empty labels, from a leading, trailing or doubled '.', fail the label regex.
            string[] labels = name.Split('.');
            foreach (string label in labels)
            {
                if (!nameLabelRegex.IsMatch(label))
                {
                    return false;
                }
            }
            // Only the first label is tested against the port pattern.
            if (portNameRegex.IsMatch(labels[0]))
            {
                return false;
            }
            return !Regex.IsMatch(name, @"^[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z");
        }

        /// <summary>
        /// 严格格式 "XX:XX:XX:XX:XX:XX", 且为单播、非全 0 地址
        /// </summary>
        public static bool IsStrictValidMacAddress(string mac)
        {
            if (mac == null || !macRegex.IsMatch(mac))
            {
                return false;
            }
            // Bit 0 of the first byte set means multicast, so for example "01:00:5E:00:00:01" is
            // rejected.
            byte first = System.Convert.ToByte(mac.Substring(0, 2), 16);
            // Once the colons are removed, Trim('0') leaves nothing only for an all-zero address.
            return (first & 0x01) == 0 && mac.Replace(":", "").Trim('0').Length > 0;
        }

        /// <summary>
        /// 点分十进制 转为 32 位数值 (第一段为最高字节)
        /// </summary>
        private static bool TryParseIP(string ip, out uint value)
        {
            value = 0;
            if (ip == null)
            {
                return false;
            }
            Match match = ipRegex.Match(ip);
            if (!match.Success)
            {
                return false;
            }
            for (int i = 1; i <= 4; i++)
            {
                // The regex allows up to three digits, so values from 256 to 999 are caught here.
                int octet = int.Parse(match.Groups[i].Value);
                if (octet > 255)
                {
                    return false;
                }
                value = (value << 8) | (uint)octet;
            }
            return true;
        }
    }
}
