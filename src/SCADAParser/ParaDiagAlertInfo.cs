using System;

namespace SCADAParser
{
    /// <summary>
    /// 参数诊断报警信息结构体(4字节bussId + 4字节value + 4字节valueLen + 4字节maxValue + 4字节minValue + valueLen字节类型的参数值string)
    /// </summary>
    public struct ParaDiagAlertInfo
    {
        /// <summary>
        /// All five integers take four bytes each, so the fixed header is 20 bytes before the
        /// valueLen-byte value string.
        /// </summary>
        public Int32 bussId;
        public Int32 value;
        public Int32 valueLen;
        public Int32 maxValue;
        public Int32 minValue;
        public string valueString; 
    }
}
