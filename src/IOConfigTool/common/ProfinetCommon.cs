/*
 * Sends one raw Ethernet frame with EtherType 0x8892 to a given MAC through a pcap device and
 * collects the replies. Both public methods run the same sequence. They clear the shared list and
 * dictionary, open the device in promiscuous mode, attach Device_OnPacketArrival, start capture,
 * send three times, wait, stop capture, then hand back the frames. The handler keeps a frame only
 * if IsValidResponse finds the two reqRespect bytes at the start of its payload, plain or
 * VLAN-tagged, and it keeps one frame per sender MAC. Both methods log and return -1 when no reply
 * was kept or an exception was caught, and return 0 otherwise.
 */
using IOConfigTool.util;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

namespace IOConfigTool.common
{
    public class ProfinetCommon
    {
        // 用于存储找到的设备和数据
        private List<PhysicalAddress> foundDevices = new List<PhysicalAddress>();
        /// <summary>
        /// The two bytes a reply must carry at the start of its payload. This class only reads
        /// them, so callers set them before sending.
        /// </summary>
        public static byte[] reqRespect = new byte[2];

        public static readonly ushort profinetEtherType = 0x8892;
        public static readonly ushort virtualEtherType = 0x8100;
        /// <summary>
        /// Nothing in this class sets this event, so each WaitOne below runs until its timeout.
        /// </summary>
        private static ManualResetEvent scanCompleteEvent = new ManualResetEvent(false);
        private WriteLog writeLog = new WriteLog();
        /// <summary>
        /// Keyed by PhysicalAddress.ToString(), which gives twelve hex digits with no separators.
        /// The value is the whole captured frame, Ethernet header included.
        /// </summary>
        private Dictionary<string, byte[]> receivedDataByteDic = new Dictionary<string, byte[]>();
        public ProfinetCommon()
        {

        }
        // 创建以太网包
        private EthernetPacket CreateEthernetPacket(PhysicalAddress srcMac, PhysicalAddress dstMac, byte[] payload)
        {
            return new EthernetPacket(srcMac, dstMac, (EthernetType)profinetEtherType)
            {
                PayloadData = payload
            };
        }
        // 检查响应是否有效
        private bool IsValidResponse(EthernetPacket packet, PhysicalAddress localMac)
        {
            // Frames from the local adapter are dropped, because promiscuous capture also sees the
            // requests this tool sends.
            if (packet != null && !packet.SourceHardwareAddress.Equals(localMac))
            {
                if ((int)packet.Type == profinetEtherType && packet.PayloadData.Length >= 1 && packet.PayloadData[0] == reqRespect[0] &&
                    packet.PayloadData[1] == reqRespect[1])
                {
                    return true;
                }
                else if ((int)packet.Type == virtualEtherType && packet.Bytes[16] == 0x88 &&
                    packet.Bytes[17] == 0x92 && packet.Bytes[18] == reqRespect[0] && packet.Bytes[19] == reqRespect[1])
                {
                    return true;
                }
            }
            return false;
        }
        private void Device_OnPacketArrival(object sender, PacketCapture e)
        {
            var rawPacket = e.GetPacket();
            var packets = PacketDotNet.Packet.ParsePacket(rawPacket.LinkLayerType, rawPacket.Data);
            var ethernetPacket = packets.Extract<EthernetPacket>();
            if (IsValidResponse(ethernetPacket, ((PcapDevice)sender).MacAddress))
            {
                // The handler runs on the capture thread. The lock keeps the list and the
                // dictionary in step, and only the first reply from each sender is kept.
                lock (foundDevices)
                {
                    if (!foundDevices.Contains(ethernetPacket.SourceHardwareAddress) && !receivedDataByteDic.ContainsKey(ethernetPacket.SourceHardwareAddress.ToString()))
                    {
                        foundDevices.Add(ethernetPacket.SourceHardwareAddress);
                        receivedDataByteDic.Add(ethernetPacket.SourceHardwareAddress.ToString(), packets.Bytes);
                    }
                }
            }
        }

        public int TransDataToPNCouplerIdentify(string destinationMac, byte[] sendBuf, LibPcapLiveDevice device, int timeoutMilliseconds, ref Dictionary<string, byte[]> receivedBufDic)
        {
            try
            {
                // The caller's device is disposed when the call ends, so each call needs a device
                // that has not been disposed yet.
                using (device)
                {
                    receivedDataByteDic.Clear();
                    var targetMac = PhysicalAddress.Parse(destinationMac); // 指定目标MAC地址
                    foundDevices.Clear(); // 确保开始前清空列表
                    device.Open(DeviceModes.Promiscuous, 1000); // 以混杂模式并设置超时打开设备
                    var ethernetPacket = CreateEthernetPacket(device.MacAddress, targetMac, sendBuf);
                    // 设置监听事件处理程序来处理响应
                    device.OnPacketArrival += new PacketArrivalEventHandler(Device_OnPacketArrival);
                    device.StartCapture();
                    // The same frame is sent three times, 500 ms apart, so about 1.5 s pass before
                    // the timeout wait starts.
                    for (int i = 0; i < 3; i++)
                    {
                        device.SendPacket(ethernetPacket);
                        Thread.Sleep(500);
                    }
                    // 等待或超时
                    scanCompleteEvent.WaitOne(timeoutMilliseconds);

                    device.StopCapture(); // 停止捕获
                    // The caller gets the instance's own dictionary, not a copy, so the next call
                    // on this instance clears what the caller holds.
                    receivedBufDic = receivedDataByteDic; // 将接收到的数据赋值给接收字节引用
                    if (foundDevices.Count <= 0)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_9"));
                        return -1;
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_8", e.Message));
                return -1;
            }
        }

        public int TransDataToPNCoupler(string destinationMac, byte[] sendBuf, LibPcapLiveDevice device, int timeoutMilliseconds, ref byte[] receivedBuf)
        {
            try
            {
                using (device)
                {
                    receivedDataByteDic.Clear();
                    var targetMac = PhysicalAddress.Parse(destinationMac); // 指定目标MAC地址
                    foundDevices.Clear(); // 确保开始前清空列表
                    device.Open(DeviceModes.Promiscuous, 1000); // 以混杂模式并设置超时打开设备
                    var ethernetPacket = CreateEthernetPacket(device.MacAddress, targetMac, sendBuf);
                    // 设置监听事件处理程序来处理响应
                    device.OnPacketArrival += new PacketArrivalEventHandler(Device_OnPacketArrival);
                    device.StartCapture();
                    for (int i = 0; i < 3; i++)
                    {
                        device.SendPacket(ethernetPacket);
                        Thread.Sleep(500);
                    }
                    // 等待或超时
                    scanCompleteEvent.WaitOne(timeoutMilliseconds);

                    device.StopCapture(); // 停止捕获
                    // Dictionary keys carry no dashes, so they are stripped from destinationMac.
                    // If that MAC sent no reply, the indexer throws and the catch returns -1
                    // before the count check runs.
                    receivedBuf = receivedDataByteDic[destinationMac.Replace("-", "")];
                    if (foundDevices.Count <= 0)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_9"));
                        return -1;
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_8", e.Message));
                return -1;
            }
        }
    }
}
