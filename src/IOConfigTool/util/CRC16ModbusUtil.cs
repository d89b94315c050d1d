namespace IOConfigTool.util
{
    /// <summary>
    /// CRC-16/MODBUS of the serial frames: init 0xFFFF, reflected polynomial 0xA001, no final XOR.
    /// On the wire the checksum follows the frame low byte first ("123456789" gives 0x4B37).
    /// </summary>
    public class CRC16ModbusUtil
    {
        private const ushort INIT_VALUE = 0xFFFF;
        private const ushort POLYNOMIAL = 0xA001;

        /// <summary>
        /// 计算 data 前 length 个字节的校验值
        /// </summary>
        public ushort ComputeChecksum(byte[] data, int length)
        {
            ushort crc = INIT_VALUE;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ POLYNOMIAL) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// 校验值的两个字节，低字节在前（发送顺序）
        /// </summary>
        public byte[] ComputeChecksumBytes(byte[] data, int length)
        {
            ushort crc = ComputeChecksum(data, length);
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
