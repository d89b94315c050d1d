// Stand-in for the coupler device hardware: console host of the coupler engines.
//   CouplerDevice.exe [--settings couplers.json] [--serial <pty-path>]
// UDP: one socket bound to exactly <ip>:50001 for every coupler whose IP is 127.0.0.x; the reply
// goes back from that socket to the sender. Serial: on the given pseudo-terminal the frames carry a
// CRC-16/MODBUS (low byte first); the coupler marked "serial" (else the first) answers, each reply
// in one write. Runs until killed; one line per request on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CouplerStandIn
{
    public static class Program
    {
        private const int CouplerPort = 50001;
        /// <summary>a pause this long ends a serial request (the program itself waits 2 × 20 ms)</summary>
        private const int SilenceMs = 40;

        public static int Main(string[] args)
        {
            string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "couplers.json");
            string serial = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--settings") settings = args[i + 1];
                else if (args[i] == "--serial") serial = args[i + 1];
                else return Usage();
            }
            if (args.Length % 2 != 0)
            {
                return Usage();
            }
            List<CouplerEngine> engines = CouplerEngine.Load(settings);
            List<Thread> faces = new List<Thread>();
            foreach (CouplerEngine engine in engines.Where(e => e.Ip.StartsWith("127.0.0.")))
            {
                try
                {
                    faces.Add(StartUdp(engine));
                }
                catch (SocketException ex)
                {
                    // e.g. another host already serves this address: the other faces still run
                    Console.Error.WriteLine("udp " + engine.Ip + ":" + CouplerPort + " skipped: " + ex.Message);
                }
            }
            if (serial != null && engines.Count > 0)
            {
                faces.Add(StartSerial(serial, engines.FirstOrDefault(e => e.Serial) ?? engines[0]));
            }
            if (faces.Count == 0)
            {
                Console.Error.WriteLine("no coupler to serve (no 127.0.0.x IP in " + settings + ", no --serial)");
                return 1;
            }
            faces.ForEach(t => t.Join());
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: CouplerDevice.exe [--settings couplers.json] [--serial <pty-path>]");
            return 2;
        }

        private static Thread StartUdp(CouplerEngine engine)
        {
            IPEndPoint local = new IPEndPoint(IPAddress.Parse(engine.Ip), CouplerPort);
            UdpClient socket = new UdpClient(local);
            Console.WriteLine("udp " + local + " ready");
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        IPEndPoint from = null;
                        byte[] request = socket.Receive(ref from);
                        byte[] reply = engine.Handle(request, request.Length);
                        Report("udp " + local, request, reply);
                        if (reply != null)
                        {
                            socket.Send(reply, reply.Length, from);
                        }
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine("udp " + local + " " + ex.Message);
                    }
                }
            });
            thread.Start();
            return thread;
        }

        /// <summary>
        /// A request ends where the bytes so far (at least the declared frame, at most two bytes
        /// more) end in their own CRC; bytes that form no frame are dropped after a pause.
        /// </summary>
        private static Thread StartSerial(string path, CouplerEngine engine)
        {
            FileStream port = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Console.WriteLine("serial " + path + " ready (coupler " + engine.Ip + ")");
            Thread thread = new Thread(() =>
            {
                List<byte> pending = new List<byte>();
                byte[] chunk = new byte[2048];
                DateTime lastRead = DateTime.MinValue;
                while (true)
                {
                    int n = port.Read(chunk, 0, chunk.Length);
                    if (n <= 0)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    // the program writes a request at once: bytes left from before a pause are noise
                    if ((DateTime.Now - lastRead).TotalMilliseconds > SilenceMs)
                    {
                        pending.Clear();
                    }
                    lastRead = DateTime.Now;
                    pending.AddRange(chunk.Take(n));
                    byte[] request;
                    while ((request = TakeFrame(pending)) != null)
                    {
                        byte[] reply = engine.Handle(request, request.Length);
                        Report("serial " + path, request, reply);
                        if (reply != null)
                        {
                            byte[] wire = reply.Concat(Crc16Modbus(reply, reply.Length)).ToArray();
                            port.Write(wire, 0, wire.Length);
                            port.Flush();
                        }
                    }
                }
            });
            thread.Start();
            return thread;
        }

        private static byte[] TakeFrame(List<byte> pending)
        {
            while (pending.Count >= 5)
            {
                int declared = pending[0] == 0x14 ? 4 + (pending[2] | pending[3] << 8) : 3 + (pending[1] | pending[2] << 8);
                if (declared > 2048)
                {
                    pending.RemoveAt(0);
                    continue;
                }
                for (int end = declared + 2; end <= Math.Min(pending.Count, declared + 4); end++)
                {
                    byte[] frame = pending.Take(end - 2).ToArray();
                    byte[] crc = Crc16Modbus(frame, frame.Length);
                    if (crc[0] == pending[end - 2] && crc[1] == pending[end - 1])
                    {
                        pending.RemoveRange(0, end);
                        return frame;
                    }
                }
                if (pending.Count < declared + 4)
                {
                    return null;
                }
                pending.RemoveAt(0);
            }
            return null;
        }

        /// <summary>CRC-16/MODBUS: init 0xFFFF, reflected polynomial 0xA001; low byte first.</summary>
        private static byte[] Crc16Modbus(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        private static void Report(string face, byte[] request, byte[] reply)
        {
            string cmd = request.Length == 0 ? "-" : request[0] == 0x14 && request.Length > 1
                ? string.Format("0x14/{0:X2}", request[1]) : string.Format("0x{0:X2}", request[0]);
            Console.WriteLine("{0} {1} cmd {2} len {3} -> {4}", DateTime.Now.ToString("HH:mm:ss.fff"), face, cmd,
                request.Length, reply == null ? "no reply" : reply.Length + " bytes");
        }
    }
}
