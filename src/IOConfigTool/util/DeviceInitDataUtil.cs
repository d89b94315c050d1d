/*
 * Turns hex text into bytes, ignoring all whitespace.
 */
using System;
using System.Linq;

namespace IOConfigTool.util
{
    /// <summary>
    /// 兼容节点的设备初始化数据(InitFile, 十六进制文本) 转为字节
    /// </summary>
    public static class DeviceInitDataUtil
    {
        public static byte[] GetDeviceInitDataBytes(string text)
        {
            string hex = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            // Reads two characters per byte, e.g. "0A 1b" gives {0x0A,0x1B}. An odd trailing
            // character is dropped, and a pair that is not hex throws FormatException.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
