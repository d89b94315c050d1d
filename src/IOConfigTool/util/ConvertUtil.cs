/*
 * Converts module parameter values held as Int32 into display strings or into lists of set bit
 * numbers, and parses strings back into 64-bit values so that UINT32 values above int.MaxValue
 * still fit. Byte lengths come from the device library through Program.configXml, so InitResource
 * must have run first.
 */
using System;
using System.Collections.Generic;

namespace IOConfigTool.util
{
    /// <summary>
    /// 模块参数值(下位机的Int32)与web显示值之间的转换
    /// </summary>
    public static class ConvertUtil
    {
        /// <summary>
        /// 按数据类型将参数值转为十进制字符串
        /// </summary>
        public static string TransParaValueToStr(int valueLen, int value, string dataType)
        {
            // Each case casts to the type's width and keeps only the low bytes. For example, value
            // 255 gives "-1" as INT8 and "255" as UINT8, and -1 as UINT32 gives "4294967295".
            switch (dataType)
            {
                case "BOOL":
                case "BYTE":
                case "UINT8":
                    return ((byte)value).ToString();
                case "INT8":
                    return ((sbyte)value).ToString();
                case "UINT16":
                    return ((ushort)value).ToString();
                case "INT16":
                    return ((short)value).ToString();
                case "UINT32":
                    return ((uint)value).ToString();
                case "INT32":
                    return value.ToString();
            }
            // 未知类型按数据长度转换
            return valueLen == 1 ? ((byte)value).ToString() : valueLen == 2 ? ((ushort)value).ToString() : value.ToString();
        }

        /// <summary>
        /// 复选框值: 返回置1的位号(与PackageSetModuleInfo.TransValueToInt相反)
        /// </summary>
        public static List<string> TransParaValueToBit(int value, string dataType)
        {
            List<string> bits = new List<string>();
            // An unknown type has length -1, which makes bitCount negative, so the loop never runs
            // and the list is empty.
            int bitCount = GetLength(dataType) * 8;
            for (int i = 0; i < bitCount; i++)
            {
                // Example: value 5 as UINT8 gives ["0", "2"].
                if (((value >> i) & 1) == 1)
                {
                    bits.Add(i.ToString());
                }
            }
            return bits;
        }

        /// <summary>
        /// 按数据类型解析字符串数值(无符号32位可超过int范围)
        /// </summary>
        public static long StringToInt(string value, string dataType)
        {
            // Only type names starting with "INT" are parsed as signed. Others such as "UINT32" or
            // "BYTE" are parsed as unsigned, so a negative string throws OverflowException.
            return dataType.StartsWith("INT") ? Convert.ToInt64(value) : (long)Convert.ToUInt64(value);
        }

        /// <summary>
        /// 数据类型的字节长度, 未知类型为-1
        /// </summary>
        public static int GetLength(string dataType)
        {
            // configXml is null until Program.InitResource has run.
            return Program.configXml.GetValueLenByteDataType(dataType);
        }
    }
}
