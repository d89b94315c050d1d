/*
 * Singleton wrapper over one SerialPort for request and reply exchanges with a coupler.
 * CreateSeraialPort must run first. It closes any open port and opens a new one with a 1 s read
 * timeout, a 2 s write timeout and a 2048-byte read buffer. TransDataToCoupler writes a request
 * and then collects the reply with ReceiveData. SendData and ReceiveData log the cause of a
 * failure and return -1 instead of throwing.
 */
using System;
using System.IO.Ports;
using System.Threading;
using IOConfigTool.util;

namespace IOConfigTool.common
{
    public class SerialCommon
    {
        /// <summary>
        /// The single shared instance. The private constructor keeps other code from creating a
        /// second one.
        /// </summary>
        private static readonly SerialCommon _serialInstance = new SerialCommon();
        private SerialPort _serialPort;
        private WriteLog writeLog = new WriteLog();
        private object serialLock = new object();
        public static SerialCommon Instance
        {
            get
            {
                return _serialInstance;
            }
        }
        private SerialCommon()
        {
            
        }

        public int CreateSeraialPort(string strPort, int nBaudrate)
        {
            // An open port is closed first, so the same port name or another one can be opened
            // again.
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }

            try
            {
                // If Open fails, _serialPort keeps this unopened object, so a later SendData logs
                // a status error instead of hitting null.
                _serialPort = new SerialPort();

                _serialPort.PortName = strPort;
                _serialPort.BaudRate = nBaudrate;
                _serialPort.ReadTimeout = 1000;
                _serialPort.WriteTimeout = 2000;
                _serialPort.ReadBufferSize = 2048;
                _serialPort.Open();

            }
            catch(Exception e)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_4_CreateSeria", strPort, e.ToString()));
                return -1;
            }
           
            return 0;
        }

        public int TransDataToCoupler(byte[] sendBuf, 
                              int sendLen, 
                              int sendOffset,
                              ref byte[] recvBuf, 
                              ref int recvLen, 
                              int recvOffset, 
                              int timeOut)
        {
            // serialLock makes the write and its reply read one step for concurrent callers.
            // Calling SendData or ReceiveData directly bypasses the lock.
            lock (serialLock)
            {
                int nRet;

                nRet = SendData(sendBuf, sendOffset, sendLen);
                if (nRet < 0)
                {
                    return -1;
                }

                // The reply is stored from recvOffset onward. recvLen changes only when the read
                // succeeds, and a negative code is passed through unchanged.
                nRet = ReceiveData(ref recvBuf, recvOffset, recvBuf.Length - recvOffset, timeOut);
                if (nRet < 0)
                {
                    return nRet;
                }
                else
                {
                    recvLen = nRet;
                    return nRet;
                }
            }
        }

        public int SendData(byte[] buffer, int offset, int dataLen)
        {
            try
            {
                if (!_serialPort.IsOpen)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_5_SerialStatusError", _serialPort.PortName));
                    return -1;
                }

                _serialPort.Write(buffer, offset, dataLen);
                
                // On success this returns 1, not the byte count. TransDataToCoupler only checks
                // for a negative result.
                return 1;
            }
            catch(TimeoutException e)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_6_SendTimeout", _serialPort.PortName, e.ToString()));
                return -1;
            }
            catch(Exception e)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_7_SendException", _serialPort.PortName, e.ToString()));
                return -1;
            }

        }

        //接收返回的数据帧,从Offset偏移开始存放
        public int ReceiveData(ref byte[] buffer, int offset, int bufLen, int timeOut)
        {
            // Polls BytesToRead every 20 ms until timeOut elapses. Each chunk goes through a
            // 2048-byte scratch buffer and is appended at offset + bufIndex. Once data has
            // arrived, the second empty poll after that ends the read early. Later data does not
            // reset that count. Example: with timeOut 1000 and a reply in one burst, the loop
            // reads it and stops after two quiet polls, about 40 ms later, instead of waiting the
            // full second.
            try
            {
                int readCount = 0;
                bool bRcvResultFlag = false;
                int nCount = 0;

                TimeSpan timeLimit = TimeSpan.FromMilliseconds(timeOut);
                System.DateTime startTime = System.DateTime.Now;
                byte[] tempBuf = new byte[2048];
                int bufIndex = 0;
                while (System.DateTime.Now - startTime < timeLimit)
                {
                    readCount = _serialPort.BytesToRead;
                    if (readCount > 0)
                    {
                        bRcvResultFlag = true;
                        readCount = _serialPort.Read(tempBuf, 0, readCount);
                        Array.Copy(tempBuf, 0, buffer, offset + bufIndex, readCount);
                        bufIndex += readCount;
                    }

                    // readCount is 0 after an empty poll, so the counter only advances once
                    // data has been seen.
                    if (bRcvResultFlag && readCount <= 0)
                    {
                        nCount++;
                        if (nCount >= 2)
                        {
                            nCount = 0;
                            break;
                        }
                    }
                    Thread.Sleep(20);
                }

                // No byte arrived before timeOut elapsed.
                if (!bRcvResultFlag)
                {

                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_8_ReceivedTimeout", _serialPort.PortName));
                    return -1;
                }
                else if (bRcvResultFlag && bufIndex <= 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_9_NoReceived", _serialPort.PortName));
                    return -1;
                }

                return bufIndex;
            }
            catch(TimeoutException ex)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_10_ReceivedTimeoutEx", _serialPort.PortName, ex.ToString()));
                return -1;
            }
            catch(Exception ex)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Serial_11_ReceivedException", _serialPort.PortName, ex.ToString()));
                return -1;
            }
        }

        /// <summary>
        /// Does nothing when no port was created or the port is already closed, and returns 0 in
        /// every case.
        /// </summary>
        public int Close()
        {
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }

            return 0;
        }

        /// <summary>
        /// Needs CreateSeraialPort to have run once, because until then _serialPort is null.
        /// </summary>
        public bool GetSerialPortStatus()
        {
            if (_serialPort.IsOpen)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
