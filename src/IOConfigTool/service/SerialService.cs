/*
 * Wraps a single shared serial port. SerialPortInit opens it once at 115200 baud and sets a static
 * flag. TransDataUseSerialPort appends a two-byte CRC from CRC16ModbusUtil to each request,
 * exchanges it with the coupler, and returns the reply with its CRC checked and stripped. Close
 * releases the port and clears the flag. While the flag is set, SerialPortInit refuses to open the
 * port again.
 */
using System;
using IOConfigTool.util;

namespace IOConfigTool.service
{
    public class SerialService
    {
        public enum SerialFuncNumTimeOut
        {
            common = 1000,
            upgrade = 4000
        }
        private WriteLog writeLog = new WriteLog();

        /// <summary>
        /// Static, so it is shared by every SerialService instance, not only the one behind
        /// serialServiceInstance.
        /// </summary>
        private static bool initFlag = false;


        private static readonly SerialService _serialServiceInstance = new SerialService();

        public static SerialService serialServiceInstance
        {
            get
            {
                return _serialServiceInstance;
            }
        }

        /// <summary>
        /// Returns 0 only when a new port was created; an already-set flag gives -1 and a log
        /// entry. If the flag is set but the port reports closed, the flag is cleared so the next
        /// call can open the port again, yet this call still returns -1.
        /// </summary>
        public int SerialPortInit(string strPort)
        {
            if (initFlag)
            {
                if (!GetSerialPortStatus())
                {
                    initFlag = false;
                }

                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_12_InitedSerial"));
                return -1;
            }
            else
            {
                common.SerialCommon serialCommon = common.SerialCommon.Instance;
                int sCreate = serialCommon.CreateSeraialPort(strPort, baudrate);
                if (sCreate < 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_13_CreateSerialFail"));
                    return -1;
                }
                initFlag = true;
                return 0;
            }

        }

        /// <summary>
        /// Instance field initialisers run before the constructor body, so baudrate is already
        /// 115200 when SerialPortInit reads it, even though it is declared below.
        /// </summary>
        private int baudrate = 115200;

        //发送与接收数据
        public int TransDataUseSerialPort(Byte[] sendBuf, int dataLen, ref Byte[] receiveData, ref int recvLen, int timeOut)
        {
            try
            {
                Byte[] retRecvData = new Byte[2048];
                Byte[] sendData = AddCRC(sendBuf, dataLen);
                common.SerialCommon serialCommon = common.SerialCommon.Instance;
                // Sends dataLen + 2 bytes, the frame plus its two CRC bytes. The reply lands in a
                // 2048-byte buffer.
                int sTran = serialCommon.TransDataToCoupler(sendData, dataLen + 2, 0, ref retRecvData, ref recvLen, 0, timeOut);

                if (sTran <= 0)
                {
                    return -1;
                }

                // A reply shorter than five bytes is rejected before the CRC check, which needs
                // two trailing CRC bytes after the payload.
                if (recvLen < 5)
                {
                    return -1;
                }
                receiveData = CheckCRC(retRecvData, recvLen);
                // recvLen becomes the payload length before the null check, so on a CRC mismatch
                // the caller still sees it reduced by two. For example, an 8-byte reply gives
                // recvLen 6.
                recvLen = recvLen - 2;
                if (receiveData == null)
                {
                    return -1;
                }
                return sTran;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Only the first dataLen bytes of dataToSend are used. For example, a 6-byte frame becomes
        /// 8 bytes, with the checksum at index 6 and 7 in the order ComputeChecksumBytes returns
        /// it.
        /// </summary>
        public Byte[] AddCRC(byte[] dataToSend, int dataLen)
        {
            CRC16ModbusUtil cRC = new CRC16ModbusUtil();
            byte[] crc = cRC.ComputeChecksumBytes(dataToSend, dataLen);
            byte[] result = new byte[dataLen + 2];
            Array.Copy(dataToSend, 0, result, 0, dataLen);
            Array.Copy(crc, 0, result, dataLen, 2);
            return result;
        }

        public Byte[] CheckCRC(byte[] receivedData, int dataLen)
        {
            try
            {
                Byte[] payload = new byte[dataLen - 2];
                CRC16ModbusUtil cRC = new util.CRC16ModbusUtil();

                ushort computedCrc = cRC.ComputeChecksum(receivedData, dataLen - 2);
                // BitConverter reads in the host's byte order, so on a little-endian host the
                // first of the two trailing bytes is the low byte.
                ushort receivedCrc = BitConverter.ToUInt16(receivedData, dataLen - 2);
                if (computedCrc != receivedCrc)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_14_ReceivedDataInvalid", computedCrc.ToString(), receivedCrc.ToString()));
                    return null;
                }
                Array.Copy(receivedData, 0, payload, 0, dataLen - 2);
                return payload;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Close()
        {
            common.SerialCommon serialCommon = common.SerialCommon.Instance;
            int sClose = serialCommon.Close();
            // A negative close result leaves initFlag set, so SerialPortInit keeps refusing until
            // a later close succeeds or the port reports closed.
            if (sClose >= 0)
            {
                initFlag = false;
            }
        }

        /// <summary>
        /// 获取串口初始化状态
        /// </summary>
        /// <returns>true:串口已打开;flase:串口未打开</returns>
        public Boolean GetSerialPortStatus()
        {
            common.SerialCommon serialCommon = common.SerialCommon.Instance;
            return serialCommon.GetSerialPortStatus();
        }
    }
}
