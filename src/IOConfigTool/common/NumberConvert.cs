/*
 * Checks that a text value fits a named integer type and fills a NumberSystemInfo with its binary,
 * decimal and uppercase hex forms. DataTypeJudge parses the text with Convert as INT32, UINT32,
 * INT16, UINT16 or BYTE, then passes the value to the matching DataCovert overload. The
 * four-argument form reads the text in the base chosen by FormBase; the three-argument form always
 * reads decimal. IsValid only checks the digits allowed for a number system name, not the range of
 * any type.
 */
using IOConfigTool.model;

using System;
using System.Text.RegularExpressions;

namespace IOConfigTool.common
{
    /// <summary>
    /// 数制转换
    /// </summary>
    public static class NumberConvert
    {
        /// <summary>
        /// 输入数据类型和输入数据值，进行一个类型判断，看是否符合
        /// </summary>
        /// <param name="dataType">需要判断的数据类型</param>
        /// <param name="dataValue">需要判断的数据值</param>
        /// <returns>返回判断是否符合类型强制转换</returns>
        public static bool DataTypeJudge(string dataType, string numberSystem, string dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // Any parse failure, such as a digit that is bad for the base or a value outside the
            // type's range, is caught and returned as false. numberSystemInfo may then be left
            // unchanged.
            try
            {
                // Example: "Hexadecimal" with UINT16 and "FF" parses to 255, giving binary
                // 11111111, decimal 255 and hex FF.
                int formSystem = FormBase(numberSystem);
                // A dataType outside the listed names changes nothing, yet the method still
                // returns true.
                switch (dataType)
                {
                    case "INT32":
                        DataCovert(Convert.ToInt32(dataValue, formSystem), ref numberSystemInfo);
                        break;

                    case "UINT32":
                        DataCovert(Convert.ToUInt32(dataValue, formSystem), ref numberSystemInfo);
                        break;

                    case "INT16":
                        // In base 2 or 16, Convert reads the digits as two's complement bits. So
                        // INT16 "FFFF" in hex becomes -1, and the short overload of DataCovert
                        // turns it back into FFFF.
                        DataCovert(Convert.ToInt16(dataValue, formSystem), ref numberSystemInfo);
                        break;

                    case "UINT16":
                        DataCovert(Convert.ToUInt16(dataValue, formSystem), ref numberSystemInfo);
                        break;

                    case "BYTE":
                        DataCovert(Convert.ToByte(dataValue, formSystem), ref numberSystemInfo);
                        break;

                    case "BOOL":
                        // BOOL is passed on as text, and DataCovert(string) reads it as an Int32.
                        DataCovert(dataValue, ref numberSystemInfo);
                        break;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same type switch, but it always parses decimal and has no catch, so format and overflow
        /// exceptions reach the caller. Unknown types leave numberSystemInfo unchanged.
        /// </summary>
        public static void DataTypeJudge(string dataType, string dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            switch (dataType)
            {
                case "INT32":
                    DataCovert(Convert.ToInt32(dataValue), ref numberSystemInfo);
                    break;

                case "UINT32":
                    DataCovert(Convert.ToUInt32(dataValue), ref numberSystemInfo);
                    break;

                case "INT16":
                    DataCovert(Convert.ToInt16(dataValue), ref numberSystemInfo);
                    break;

                case "UINT16":
                    DataCovert(Convert.ToUInt16(dataValue), ref numberSystemInfo);
                    break;

                case "BYTE":
                    DataCovert(Convert.ToByte(dataValue), ref numberSystemInfo);
                    break;

                case "BOOL":
                    DataCovert(dataValue, ref numberSystemInfo);
                    break;
            }
        }

        /// <summary>
        /// 将输入整数值转换为二进制、十进制和十六进制表示形式
        /// </summary>
        /// <param name="dataValue"></param>
        /// <param name="numberSystemInfo"></param>
        public static void DataCovert(int dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // A negative int comes out as its 32-bit two's complement in binary and hex, while
            // decimal keeps the sign: -1 gives 32 ones, -1 and FFFFFFFF.
            numberSystemInfo.binaryNum = Convert.ToString(dataValue, 2);
            numberSystemInfo.decimalNum = Convert.ToString(dataValue, 10);
            numberSystemInfo.hexadecimalNum = Convert.ToString(dataValue, 16).ToUpper();
        }

        public static void DataCovert(uint dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // Convert.ToString has no uint overload that takes a base, so the value is widened to
            // long and stays positive: 4294967295 gives FFFFFFFF.
            numberSystemInfo.binaryNum = Convert.ToString(dataValue, 2);
            numberSystemInfo.decimalNum = Convert.ToString(dataValue, 10);
            numberSystemInfo.hexadecimalNum = Convert.ToString(dataValue, 16).ToUpper();
        }

        public static void DataCovert(short dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // The short overload uses 16 bits, so -1 gives sixteen ones and FFFF.
            numberSystemInfo.binaryNum = Convert.ToString(dataValue, 2);
            numberSystemInfo.decimalNum = Convert.ToString(dataValue, 10);
            numberSystemInfo.hexadecimalNum = Convert.ToString(dataValue, 16).ToUpper();
        }

        public static void DataCovert(ushort dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // No ushort overload takes a base, so the value is widened to int and always prints as
            // positive.
            numberSystemInfo.binaryNum = Convert.ToString(dataValue, 2);
            numberSystemInfo.decimalNum = Convert.ToString(dataValue, 10);
            numberSystemInfo.hexadecimalNum = Convert.ToString(dataValue, 16).ToUpper();
        }

        public static void DataCovert(byte dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            numberSystemInfo.binaryNum = Convert.ToString(dataValue, 2);
            numberSystemInfo.decimalNum = Convert.ToString(dataValue, 10);
            numberSystemInfo.hexadecimalNum = Convert.ToString(dataValue, 16).ToUpper();
        }

        public static void DataCovert(string dataValue, ref NumberSystemInfo numberSystemInfo)
        {
            // All three fields get the same decimal text of the parsed Int32. Non-numeric text
            // throws FormatException, which the four-argument DataTypeJudge turns into false.
            numberSystemInfo.binaryNum = Convert.ToInt32(dataValue).ToString();
            numberSystemInfo.decimalNum = Convert.ToInt32(dataValue).ToString();
            numberSystemInfo.hexadecimalNum = Convert.ToInt32(dataValue).ToString().ToUpper();
        }

        /// <summary>
        /// 判断数据是否符合数制
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValid(string type, string value)
        {
            bool isValid = false;
            // Binary and Hexadecimal need one or more of their digits, with no sign, prefix or
            // length limit. Decimal accepts anything long.TryParse takes, including a leading
            // minus. Any other name falls back to int.TryParse.
            switch (type)
            {
                case "Binary":
                    string binaryPattern = "^[01]+$";
                    // A null value throws ArgumentNullException in Regex.IsMatch, while the
                    // TryParse branches return false.
                    isValid = Regex.IsMatch(value, binaryPattern);
                    break;

                case "Decimal":
                    isValid = long.TryParse(value, out _);
                    break;

                case "Hexadecimal":
                    string hexPattern = "^[A-Fa-f0-9]+$";
                    isValid = Regex.IsMatch(value, hexPattern);
                    break;

                default:
                    isValid = int.TryParse(value, out _);
                    break;
            }
            return isValid;
        }

        /// <summary>
        /// 数制-数值
        /// </summary>
        /// <param name="numberSystem"></param>
        public static int FormBase(string numberSystem)
        {
            // Unknown names fall back to base 10, the same as "Decimal".
            int formBase = 10;
            switch (numberSystem)
            {
                case "Binary":
                    formBase = 2;
                    break;

                case "Decimal":
                    formBase = 10;
                    break;

                case "Hexadecimal":
                    formBase = 16;
                    break;

                default:
                    formBase = 10;
                    break;
            }
            return formBase;
        }
    }
}
