// Stand-in for Soem.EtherCAT, the wrapper of the native SOEM EtherCAT master (no registry serves
// it), together with the slaves on its bus. No frame goes onto any interface: the bus is in memory.
// Slaves = the couplers of the stand-in settings file (CouplerStandIn.CouplerEngine.Load; path from
// the environment variable SOEM_COUPLERS, else couplers.json in the program's folder) whose scan
// reply names the EtherCAT coupler (catalogue DeviceID 1004, hex). Each slave has a name, an AL
// state and EoE parameters; the parameters start unset (MAC 00…, IP 0.0.0.0) and survive
// Close/Open. EOESend hands the UDP payload of an EoE frame to the slave's coupler engine;
// EOERecv returns the reply as an Ethernet + IPv4 + UDP frame. Only the members IOConfigTool calls.
using CouplerStandIn;
using Soem.EOEHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Soem
{
    public static class EtherCAT
    {
        private const int EtherCATCouplerId = 0x1004;
        private const int CouplerPort = 50001;
        private const int StateInit = 0x01, StatePreOp = 0x02, StateBoot = 0x03, StateSafeOp = 0x04, StateOp = 0x08;

        private class Slave
        {
            public string Name;
            public int State = StateInit;
            public EoeNetworkParam Eoe = new EoeNetworkParam();
            public CouplerEngine Engine;
            public Queue<byte[]> Inbox = new Queue<byte[]>();
            // EoE is a mailbox service: PREOP, SAFEOP and OP only
            public bool MailboxOn => State == StatePreOp || State == StateSafeOp || State == StateOp;
        }

        private static readonly object sync = new object();
        private static List<Slave> bus;
        private static bool opened, configured;

        /// <summary>ec_init: open the adapter; >0 ok</summary>
        public static int Open(string ifname)
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(ifname)
                    || !NetworkInterface.GetAllNetworkInterfaces().Any(n => ifname == n.Id || ifname.EndsWith("_" + n.Id)))
                {
                    return 0;
                }
                if (bus == null)
                {
                    bus = LoadBus();
                }
                opened = true;
                configured = false;
                return 1;
            }
        }

        public static void Close()
        {
            lock (sync)
            {
                opened = false;
                configured = false;
                bus?.ForEach(s => s.Inbox.Clear());
            }
        }

        /// <summary>ec_config_init: enumerate the slaves, all go to INIT; returns the slave count</summary>
        public static int Config()
        {
            lock (sync)
            {
                if (!opened)
                {
                    return 0;
                }
                bus.ForEach(s => s.State = StateInit);
                configured = true;
                return bus.Count;
            }
        }

        public static int GetSlaveCount()
        {
            lock (sync)
            {
                return configured ? bus.Count : 0;
            }
        }

        /// <summary>ec_readstate: the lowest state on the bus</summary>
        public static int UpdateState()
        {
            return GetState(0);
        }

        /// <summary>slave 0 = all slaves; 1 ok, -1 unknown slave or state</summary>
        public static int RequestState(int slave, int state)
        {
            lock (sync)
            {
                int[] valid = { StateInit, StatePreOp, StateBoot, StateSafeOp, StateOp };
                if (!configured || !valid.Contains(state) || slave < 0 || slave > bus.Count)
                {
                    return -1;
                }
                foreach (Slave s in slave == 0 ? bus : new List<Slave> { bus[slave - 1] })
                {
                    s.State = state;
                }
                return 1;
            }
        }

        /// <summary>state of one slave, lowest state for slave 0, -1 unknown slave</summary>
        public static int GetState(int slave)
        {
            lock (sync)
            {
                if (!configured || slave < 0 || slave > bus.Count || bus.Count == 0)
                {
                    return -1;
                }
                return slave == 0 ? bus.Min(s => s.State) : bus[slave - 1].State;
            }
        }

        public static void GetName(int slave, StringBuilder name)
        {
            lock (sync)
            {
                name.Append(Find(slave)?.Name);
            }
        }

        public static int EOEGetIP(ushort slave, int port, EoeNetworkParam param, int timeoutUs)
        {
            lock (sync)
            {
                Slave s = Find(slave);
                if (s == null || !s.MailboxOn)
                {
                    return -1;
                }
                param.MAC = (byte[])s.Eoe.MAC.Clone();
                param.Ip = s.Eoe.Ip;
                param.Subnet = s.Eoe.Subnet;
                param.DefaultGateway = s.Eoe.DefaultGateway;
                param.DNSIp = s.Eoe.DNSIp;
                param.DNSName = s.Eoe.DNSName;
                param.MacSet = param.IpSet = param.SubnetSet = param.DefaultGatewaySet = param.DNSIpSet = param.DNSNameSet = true;
                return 1;
            }
        }

        /// <summary>writes the fields whose *Set flag is true; the coupler then answers on the new IP</summary>
        public static int EOESetIP(ushort slave, int port, EoeNetworkParam param, int timeoutUs)
        {
            lock (sync)
            {
                Slave s = Find(slave);
                if (s == null || !s.MailboxOn || (param.MacSet && (param.MAC == null || param.MAC.Length != 6)))
                {
                    return -1;
                }
                if (param.MacSet) s.Eoe.MAC = (byte[])param.MAC.Clone();
                if (param.IpSet) s.Eoe.Ip = param.Ip;
                if (param.SubnetSet) s.Eoe.Subnet = param.Subnet;
                if (param.DefaultGatewaySet) s.Eoe.DefaultGateway = param.DefaultGateway;
                if (param.DNSIpSet) s.Eoe.DNSIp = param.DNSIp;
                if (param.DNSNameSet) s.Eoe.DNSName = param.DNSName;
                // the coupler reports its EoE settings
                s.Engine.Ip = s.Eoe.Ip;
                s.Engine.Mask = s.Eoe.Subnet;
                s.Engine.Gateway = s.Eoe.DefaultGateway;
                s.Engine.Mac = BitConverter.ToString(s.Eoe.MAC).Replace('-', ':');
                return 1;
            }
        }

        /// <summary>
        /// One EoE frame to a slave: an IPv4/UDP frame for the slave's MAC, IP and port 50001 goes to its
        /// coupler, whose reply is queued for EOERecv. Other frames are dropped, as by the slave.
        /// </summary>
        public static int EOESend(ushort slave, int port, int size, byte[] data, int timeoutUs)
        {
            lock (sync)
            {
                Slave s = Find(slave);
                if (s == null || !s.MailboxOn || size > data.Length)
                {
                    return -1;
                }
                const int ip = 14;
                if (size < ip + 28 || !(data.Take(6).SequenceEqual(s.Eoe.MAC) || data.Take(6).All(b => b == 0xFF))
                    || data[12] != 0x08 || data[13] != 0x00 || data[ip + 9] != 17)
                {
                    return 1;
                }
                int udp = ip + (data[ip] & 0x0F) * 4;
                int payloadLen = ((data[udp + 4] << 8) | data[udp + 5]) - 8;
                string destIp = new IPAddress(data.Skip(ip + 16).Take(4).ToArray()).ToString();
                int destPort = (data[udp + 2] << 8) | data[udp + 3];
                if (destIp != s.Eoe.Ip || destPort != CouplerPort || payloadLen <= 0 || udp + 8 + payloadLen > size)
                {
                    return 1;
                }
                byte[] payload = data.Skip(udp + 8).Take(payloadLen).ToArray();
                byte[] reply = s.Engine.Handle(payload, payloadLen);
                if (reply != null)
                {
                    s.Inbox.Enqueue(BuildReplyFrame(data, udp, s.Eoe.MAC, reply));
                }
                return 1;
            }
        }

        /// <summary>0 and size 0: no frame; >0: one frame of size bytes; -1: error</summary>
        public static int EOERecv(ushort slave, int port, ref int size, byte[] data, int timeoutUs)
        {
            lock (sync)
            {
                Slave s = Find(slave);
                size = 0;
                if (s == null || !s.MailboxOn)
                {
                    return -1;
                }
                if (s.Inbox.Count == 0)
                {
                    return 0;
                }
                byte[] frame = s.Inbox.Dequeue();
                if (frame.Length > data.Length)
                {
                    return -1;
                }
                Array.Copy(frame, data, frame.Length);
                size = frame.Length;
                return frame.Length;
            }
        }

        /// <summary>
        /// Process data exchange. The stand-in slaves carry no process image (the couplers' IO data
        /// goes over EoE), so a cycle has nothing to move.
        /// </summary>
        public static void TransferPDO()
        {
        }

        private static Slave Find(int slave)
        {
            return configured && slave >= 1 && slave <= bus.Count ? bus[slave - 1] : null;
        }

        private static List<Slave> LoadBus()
        {
            string path = Environment.GetEnvironmentVariable("SOEM_COUPLERS");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "couplers.json");
            }
            List<Slave> slaves = new List<Slave>();
            foreach (CouplerEngine engine in CouplerEngine.Load(path).Where(e => DeviceIdOf(e) == EtherCATCouplerId))
            {
                slaves.Add(new Slave { Name = "EtherCAT Coupler " + (slaves.Count + 1), Engine = engine });
            }
            return slaves;
        }

        /// <summary>device ID (tag 01, 4 bytes LE) from the coupler's reply to a scan request (0xFF)</summary>
        private static int DeviceIdOf(CouplerEngine engine)
        {
            byte[] reply = engine.Handle(new byte[] { 0xFF, 0x00, 0x00 }, 3);
            if (reply == null || reply.Length < 3)
            {
                return 0;
            }
            int end = Math.Min(reply.Length, 3 + (reply[1] | (reply[2] << 8)));
            for (int i = 3; i + 3 <= end; i += 3 + (reply[i + 1] | (reply[i + 2] << 8)))
            {
                if (reply[i] == 0x01 && i + 7 <= end)
                {
                    return BitConverter.ToInt32(reply, i + 3);
                }
            }
            return 0;
        }

        /// <summary>
        /// Reply frame: Ethernet (to the sender's MAC, from the slave's), IPv4 and UDP with the
        /// request's addresses and ports swapped, then the coupler's reply.
        /// </summary>
        private static byte[] BuildReplyFrame(byte[] request, int udp, byte[] slaveMac, byte[] reply)
        {
            const int ip = 14;
            byte[] frame = new byte[ip + 28 + reply.Length];
            Array.Copy(request, 6, frame, 0, 6);
            Array.Copy(slaveMac, 0, frame, 6, 6);
            frame[12] = 0x08;
            frame[ip] = 0x45;
            frame[ip + 2] = (byte)((20 + 8 + reply.Length) >> 8);
            frame[ip + 3] = (byte)(20 + 8 + reply.Length);
            frame[ip + 6] = 0x40;
            frame[ip + 8] = 64;
            frame[ip + 9] = 17;
            Array.Copy(request, ip + 16, frame, ip + 12, 4);
            Array.Copy(request, ip + 12, frame, ip + 16, 4);
            uint sum = 0;
            for (int i = ip; i < ip + 20; i += 2)
            {
                sum += (uint)((frame[i] << 8) | frame[i + 1]);
            }
            sum = (sum & 0xFFFF) + (sum >> 16);
            sum += sum >> 16;
            frame[ip + 10] = (byte)(~sum >> 8);
            frame[ip + 11] = (byte)~sum;
            int u = ip + 20;
            Array.Copy(request, udp + 2, frame, u, 2);
            Array.Copy(request, udp, frame, u + 2, 2);
            frame[u + 4] = (byte)((8 + reply.Length) >> 8);
            frame[u + 5] = (byte)(8 + reply.Length);
            Array.Copy(reply, 0, frame, u + 8, reply.Length);
            return frame;
        }
    }
}
