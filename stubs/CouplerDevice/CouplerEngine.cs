// Stand-in for the coupler device hardware (an IO coupler with its IO modules, and the switch and
// sensor nodes of its XBF topology); not the device firmware. One engine per coupler keeps the state
// it is told and answers each request frame [cmd][lenLo][lenHi][data] (switch family
// [0x14][sub][lenLo][lenHi][data]) from that state, in the reply layout the program's parsers read
// (src/SCADAParser/PtlParser.cs). Transport-free: the console host (UDP, serial) and the Soem
// stand-in (EoE) call Handle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CouplerStandIn
{
    public class CouplerEngine
    {
        /// <summary>reported IP (dotted); the Soem stand-in sets it from EoE, 0x0C changes it</summary>
        public string Ip;
        public string Gateway;
        public string Mask;
        public string Mac;
        public ushort Port = 50001;
        /// <summary>the coupler the console host serves on its serial port</summary>
        public bool Serial;

        private const byte STATUS_OK = 0, STATUS_FAIL = 1;
        private const byte NODE_SWITCH = 3;

        /// <summary>A module, switch, sensor node or the coupler itself.</summary>
        private class Device
        {
            public uint Id;
            public uint Version;
            public List<Param> Params = new List<Param>();
            public List<Param> Diag = new List<Param>();
            public byte Type, Phys, Log, ParentPort, SwitchPort, Dial;
        }

        /// <summary>A parameter as it travels: tag (bussId) and raw value bytes.</summary>
        private class Param
        {
            public byte Id;
            public byte[] Raw;
        }

        /// <summary>A looped transfer (firmware, device C content, big file): packets taken in order.</summary>
        private class Transfer
        {
            public int Total, Received, Bytes;
            public bool Done => Total > 0 && Received == Total;
        }

        /// <summary>What a switch port was configured with (0x14/03, 04, 05).</summary>
        private class PortConfig
        {
            public List<Param> InitParams = new List<Param>();
            public int BaudRateParamId;
            public int BaudMappings;
            public int CommEntries;
        }

        private readonly object sync = new object();
        private uint deviceId, version;
        private byte byteOrder;
        private Device coupler = new Device();
        private List<Device> modules = new List<Device>();
        private List<Device> nodes = new List<Device>();
        private List<WarningSettings> warnings = new List<WarningSettings>();
        private List<byte[]> savedIds = new List<byte[]>();
        private byte[] savedTopology = new byte[0];
        private byte[] upData, downData;
        private byte debugMode;
        private Dictionary<int, Transfer> transfers = new Dictionary<int, Transfer>();
        private Dictionary<int, PortConfig> ports = new Dictionary<int, PortConfig>();

        public static List<CouplerEngine> Load(string settingsPath)
        {
            SettingsFile file;
            using (FileStream stream = File.OpenRead(settingsPath))
            {
                file = (SettingsFile)new DataContractJsonSerializer(typeof(SettingsFile)).ReadObject(stream);
            }
            return (file.couplers ?? new List<CouplerSettings>()).Select(c => new CouplerEngine(c)).ToList();
        }

        public CouplerEngine(CouplerSettings s)
        {
            Ip = s.ip ?? "0.0.0.0";
            Gateway = s.gateway ?? "0.0.0.0";
            Mask = s.mask ?? "0.0.0.0";
            Mac = s.mac ?? "00:00:00:00:00:00";
            Serial = s.serial;
            deviceId = Hex(s.deviceId);
            version = Hex(s.version);
            byteOrder = (byte)s.byteOrder;
            coupler.Id = deviceId;
            coupler.Params = ToParams(s.@params);
            coupler.Diag = ToParams(s.diag);
            modules = (s.modules ?? new List<DeviceSettings>()).Select(ToDevice).ToList();
            nodes = (s.xbf ?? new List<DeviceSettings>()).Select(ToDevice).ToList();
            warnings = s.warnings ?? new List<WarningSettings>();
            savedIds = (s.savedIds ?? new List<string>()).Select(id => BitConverter.GetBytes(Hex(id))).ToList();
            IEnumerable<DeviceSettings> all = (s.modules ?? new List<DeviceSettings>()).Concat(s.xbf ?? new List<DeviceSettings>());
            upData = new byte[s.upLen + all.Sum(m => m.upLen)];
            downData = new byte[s.downLen + all.Sum(m => m.downLen)];
            byte[] inputs = HexBytes(s.inputs);
            Array.Copy(inputs, upData, Math.Min(inputs.Length, upData.Length));
        }

        /// <summary>
        /// Answers one request frame of `length` bytes; null for a frame it cannot read or a command
        /// it does not know (a device stays silent then).
        /// </summary>
        public byte[] Handle(byte[] request, int length)
        {
            if (request == null || length < 3 || length > request.Length)
            {
                return null;
            }
            lock (sync)
            {
                if (request[0] == 0x14)
                {
                    return HandleSwitch(request, length);
                }
                int len = request[1] | request[2] << 8;
                if (3 + len > length)
                {
                    return null;
                }
                // trailing bytes past the declared length are ignored
                byte[] d = new byte[len];
                Array.Copy(request, 3, d, 0, len);
                byte cmd = request[0];
                if (d.Length == 0 && (cmd == 0x02 || cmd == 0x03 || cmd == 0x04 || cmd == 0x07 || cmd == 0x0C || cmd == 0x0E || cmd == 0x13))
                {
                    return null;
                }
                switch (cmd)
                {
                    case 0xFF:
                    case 0x01:
                        return Frame(cmd, CouplerInfo());
                    case 0x02:
                        return ModuleInfo(d[0]);
                    case 0x03:
                        return Frame(cmd, d[0], SetParams(d[0], d));
                    case 0x04:
                        if (d[0] > 1)
                        {
                            return Frame(cmd, STATUS_FAIL);
                        }
                        debugMode = d[0];
                        return Frame(cmd, STATUS_OK);
                    case 0x05:
                        // the parser rejects an empty upload: a coupler without inputs sends one byte
                        return Frame(cmd, upData.Length > 0 ? upData : new byte[1]);
                    case 0x06:
                        if (d.Length > downData.Length)
                        {
                            Array.Resize(ref downData, d.Length);
                        }
                        Array.Copy(d, downData, d.Length);
                        return Frame(cmd);
                    case 0x07:
                        return Diagnosis(d[0]);
                    case 0x08:
                        return Firmware(d);
                    case 0x09:
                        return Frame(cmd, warnings.SelectMany(WarningRecord).ToArray());
                    case 0x0C:
                        return Frame(cmd, d[0], SetNetwork(d));
                    case 0x0D:
                        return Frame(cmd, downData);
                    case 0x0E:
                        return Frame(cmd, SaveIds(d));
                    case 0x0F:
                        return Frame(cmd, Reboot(d));
                    case 0x11:
                        // XBus in OP: the stand-in bus is always up
                        return Frame(cmd, 1);
                    case 0x12:
                        return Frame(cmd, Topology());
                    case 0x13:
                        return Frame(cmd, SaveTopology(d));
                    default:
                        return null;
                }
            }
        }

        /// <summary>0xFF/0x01 body: TLV records with 2-byte lengths (ModuleConfigInfoParse).</summary>
        private byte[] CouplerInfo()
        {
            List<byte> b = new List<byte>();
            Tlv2(b, 0x01, BitConverter.GetBytes(deviceId));
            Tlv2(b, 0x02, new byte[4]);
            Tlv2(b, 0x03, IpBytes(Ip));
            Tlv2(b, 0x04, IpBytes(Gateway));
            Tlv2(b, 0x05, IpBytes(Mask));
            Tlv2(b, 0x06, MacBytes(Mac));
            Tlv2(b, 0x07, new byte[] { (byte)modules.Count });
            Tlv2(b, 0x08, BitConverter.GetBytes(version));
            Tlv2(b, 0x09, new byte[] { byteOrder });
            if (coupler.Params.Count > 0)
            {
                Tlv2(b, 0x0A, Tlv1List(coupler.Params));
            }
            // slave list in physical order (station 1 first); always sent, an empty list included
            List<byte> slaves = new List<byte>();
            for (int i = 0; i < modules.Count; i++)
            {
                slaves.Add((byte)(i + 1));
                slaves.Add(4);
                slaves.AddRange(BitConverter.GetBytes(modules[i].Id));
            }
            Tlv2(b, 0x0B, slaves.ToArray());
            List<byte> ids = new List<byte> { (byte)savedIds.Count };
            savedIds.ForEach(ids.AddRange);
            Tlv2(b, 0x0C, ids.ToArray());
            return b.ToArray();
        }

        /// <summary>
        /// Station k: XBus modules by physical station (1..n), then XBF nodes by logical station;
        /// 0 is the coupler.
        /// </summary>
        private Device Station(int k)
        {
            if (k == 0)
            {
                return coupler;
            }
            if (k <= modules.Count)
            {
                return modules[k - 1];
            }
            return nodes.FirstOrDefault(n => n.Log == k && n.Type != 1 && n.Type != 2);
        }

        /// <summary>0x02: [begin][end] then id, version, station, parameters; begin = end = 0: none.</summary>
        private byte[] ModuleInfo(byte k)
        {
            Device m = k == 0 ? null : Station(k);
            if (m == null)
            {
                return Frame(0x02, 0, 0);
            }
            List<byte> b = new List<byte> { k, k };
            Tlv2(b, 0x01, BitConverter.GetBytes(m.Id));
            Tlv2(b, 0x02, BitConverter.GetBytes(m.Version));
            Tlv2(b, 0x03, new byte[] { k });
            Tlv2(b, 0x04, Tlv1List(m.Params));
            return Frame(0x02, b.ToArray());
        }

        /// <summary>0x03 [k][params]: every tag must name a parameter of station k; all or nothing.</summary>
        private byte SetParams(byte k, byte[] d)
        {
            Device m = Station(k);
            List<Param> values = ParseTlv1(d, 1, d.Length);
            if (m == null || values == null || values.Any(v => !m.Params.Any(p => p.Id == v.Id)))
            {
                return STATUS_FAIL;
            }
            foreach (Param v in values)
            {
                m.Params.First(p => p.Id == v.Id).Raw = v.Raw;
            }
            return STATUS_OK;
        }

        /// <summary>0x07 [k]: the station's diagnosis values, or just [k] when it has none.</summary>
        private byte[] Diagnosis(byte k)
        {
            Device m = Station(k);
            if (m == null || m.Diag.Count == 0)
            {
                return Frame(0x07, k);
            }
            return Frame(0x07, new[] { k }.Concat(Tlv1List(m.Diag)).ToArray());
        }

        /// <summary>0x08 [idx][total][cur][data]: answers [idx][packets taken so far].</summary>
        private byte[] Firmware(byte[] d)
        {
            if (d.Length < 5)
            {
                return null;
            }
            byte idx = d[0];
            int taken = Station(idx) == null ? 0 : Take(0x08 << 16 | idx << 8, U16(d, 1), U16(d, 3), d.Length - 5);
            return Frame(0x08, idx, (byte)taken, (byte)(taken >> 8));
        }

        /// <summary>
        /// Takes packet cur of total (1-based); packet 1 starts over. Returns the packets received
        /// in order so far: cur when taken (or already taken), less when out of order.
        /// </summary>
        private int Take(int key, int total, int cur, int bytes)
        {
            if (cur == 1 || !transfers.ContainsKey(key))
            {
                transfers[key] = new Transfer { Total = total };
            }
            Transfer t = transfers[key];
            if (cur == t.Received + 1 && cur <= t.Total && total == t.Total)
            {
                t.Received = cur;
                t.Bytes += bytes;
            }
            return t.Received;
        }

        private static IEnumerable<byte> WarningRecord(WarningSettings w)
        {
            ushort code = (ushort)Hex(w.code);
            return new[] { (byte)w.module, (byte)(w.channel ?? 255), (byte)code, (byte)(code >> 8) };
        }

        /// <summary>0x0C [idx][01 ip][02 mask][03 gateway][04 port][05 mac] (2-byte lengths).</summary>
        private byte SetNetwork(byte[] d)
        {
            Dictionary<byte, byte[]> rec = new Dictionary<byte, byte[]>();
            int i = 1;
            while (i + 3 <= d.Length)
            {
                int len = U16(d, i + 1);
                if (i + 3 + len > d.Length)
                {
                    return STATUS_FAIL;
                }
                rec[d[i]] = d.Skip(i + 3).Take(len).ToArray();
                i += 3 + len;
            }
            int[] sizes = { 0, 4, 4, 4, 2, 6 };
            if (i != d.Length || rec.Count == 0 || rec.Any(r => r.Key < 1 || r.Key > 5 || r.Value.Length != sizes[r.Key]))
            {
                return STATUS_FAIL;
            }
            foreach (KeyValuePair<byte, byte[]> r in rec)
            {
                switch (r.Key)
                {
                    case 1: Ip = new IPAddress(r.Value).ToString(); break;
                    case 2: Mask = new IPAddress(r.Value).ToString(); break;
                    case 3: Gateway = new IPAddress(r.Value).ToString(); break;
                    case 4: Port = (ushort)U16(r.Value, 0); break;
                    case 5: Mac = string.Join(":", r.Value.Select(x => x.ToString("X2"))); break;
                }
            }
            return STATUS_OK;
        }

        /// <summary>0x0E [n][n × 4-byte id]: kept and reported as tag 0x0C of 0x01/0xFF.</summary>
        private byte SaveIds(byte[] d)
        {
            int n = d[0];
            if (d.Length < 1 + 4 * n)
            {
                return STATUS_FAIL;
            }
            savedIds = Enumerable.Range(0, n).Select(i => d.Skip(1 + 4 * i).Take(4).ToArray()).ToList();
            return STATUS_OK;
        }

        /// <summary>0x0F "uuuu": restarts; unfinished transfers, debug mode and outputs are lost.</summary>
        private byte Reboot(byte[] d)
        {
            if (Encoding.ASCII.GetString(d) != "uuuu")
            {
                return STATUS_FAIL;
            }
            debugMode = 0;
            Array.Clear(downData, 0, downData.Length);
            foreach (int key in transfers.Where(t => !t.Value.Done).Select(t => t.Key).ToList())
            {
                transfers.Remove(key);
            }
            return STATUS_OK;
        }

        /// <summary>0x12: tag 01 current nodes, tag 02 saved (history) nodes, 10 bytes a node.</summary>
        private byte[] Topology()
        {
            List<byte> b = new List<byte>();
            Tlv2(b, 0x01, nodes.SelectMany(n => BitConverter.GetBytes(n.Id)
                .Concat(new[] { n.Type, n.Phys, n.Log, n.ParentPort, n.SwitchPort, n.Dial })).ToArray());
            Tlv2(b, 0x02, savedTopology);
            return b.ToArray();
        }

        /// <summary>0x13 [count][count × 10-byte node]: kept as the history topology.</summary>
        private byte SaveTopology(byte[] d)
        {
            if (d.Length - 1 != d[0] * 10)
            {
                return STATUS_FAIL;
            }
            savedTopology = d.Skip(1).ToArray();
            return STATUS_OK;
        }

        /// <summary>
        /// 0x14 [sub][len][PS PP SS TP][…]: SS = the switch's logical station, TP = its port
        /// (0-based). Replies carry an error code (0 = OK); a switch not in the topology gives 1.
        /// </summary>
        private byte[] HandleSwitch(byte[] r, int length)
        {
            if (length < 4)
            {
                return null;
            }
            int len = U16(r, 2);
            if (len < 4 || 4 + len > length)
            {
                return null;
            }
            byte sub = r[1], ss = r[6], tp = r[7];
            int end = 4 + len;
            Device sw = nodes.FirstOrDefault(n => n.Type == NODE_SWITCH && n.Log == ss);
            int portKey = ss << 8 | tp;
            int err = sw == null ? 1 : 0;
            switch (sub)
            {
                case 0x01:
                    // the node on port TP is up once its device C content has arrived complete
                    Transfer content;
                    bool up = transfers.TryGetValue(0x1402 << 16 | portKey, out content) && content.Done;
                    return SwitchReply(sub, sw != null && up ? 0 : 1);
                case 0x02:
                case 0x06:
                    {
                        // [total][cur][n][data]
                        if (end < 14)
                        {
                            return null;
                        }
                        int cur = U16(r, 10);
                        int taken = sw == null ? 0 : Take((0x1400 | sub) << 16 | portKey, U16(r, 8), cur, U16(r, 12));
                        return SwitchReply(sub, taken, sw != null && taken == cur ? 0 : 1);
                    }
                case 0x03:
                    // [rate param id][T][T bytes of 7-byte mapping records]
                    if (end < 11 || 11 + U16(r, 9) > end)
                    {
                        return null;
                    }
                    List<Param> mappings = ParseTlv1(r, 11, 11 + U16(r, 9));
                    if (sw != null && mappings != null)
                    {
                        PortOf(portKey).BaudRateParamId = r[8];
                        PortOf(portKey).BaudMappings = mappings.Count;
                    }
                    return SwitchReply(sub, mappings == null ? 1 : err);
                case 0x04:
                    // [P][P bytes of parameters]
                    if (end < 10 || 10 + U16(r, 8) > end)
                    {
                        return null;
                    }
                    List<Param> init = ParseTlv1(r, 10, 10 + U16(r, 8));
                    if (sw != null && init != null)
                    {
                        PortOf(portKey).InitParams = init;
                    }
                    return SwitchReply(sub, init == null ? 1 : err);
                case 0x05:
                    // [packet no.][T][T bytes of 28-byte entries]; packet 1 replaces the list
                    if (end < 11 || 11 + U16(r, 9) > end)
                    {
                        return null;
                    }
                    List<Param> entries = ParseTlv1(r, 11, 11 + U16(r, 9));
                    if (sw != null && entries != null)
                    {
                        PortOf(portKey).CommEntries = (r[8] <= 1 ? 0 : PortOf(portKey).CommEntries) + entries.Count;
                    }
                    return SwitchReply(sub, entries == null ? 1 : err);
                case 0x07:
                    {
                        // [n][total][cur][data]; reply carries its own length field
                        if (end < 14)
                        {
                            return null;
                        }
                        int cur = U16(r, 12);
                        int taken = sw == null ? 0 : Take(0x1407 << 16 | ss << 8, U16(r, 10), cur, U16(r, 8));
                        return new byte[] { 0x14, sub, 4, 0, (byte)taken, (byte)(taken >> 8), (byte)(sw != null && taken == cur ? 0 : 1), 0 };
                    }
                case 0x08:
                    // soft reboot: unfinished transfers to this switch are lost
                    foreach (int key in transfers.Where(t => (t.Key >> 8 & 0xFF) == ss && t.Key >> 16 != 0x08 && !t.Value.Done)
                        .Select(t => t.Key).ToList())
                    {
                        transfers.Remove(key);
                    }
                    return SwitchReply(sub, err);
                case 0x09:
                    if (sw == null)
                    {
                        return new byte[] { 0x14, sub, 0, 0 };
                    }
                    List<byte> b = new List<byte>();
                    Tlv2(b, 0x01, BitConverter.GetBytes(sw.Id));
                    Tlv2(b, 0x02, BitConverter.GetBytes(sw.Version));
                    Tlv2(b, 0x03, new byte[4]);
                    Tlv2(b, 0x04, Tlv1List(sw.Params));
                    return new byte[] { 0x14, sub, (byte)b.Count, (byte)(b.Count >> 8) }.Concat(b).ToArray();
                default:
                    return null;
            }
        }

        private PortConfig PortOf(int key)
        {
            if (!ports.ContainsKey(key))
            {
                ports[key] = new PortConfig();
            }
            return ports[key];
        }

        /// <summary>[0x14][sub] then 16-bit LE fields (error code last).</summary>
        private static byte[] SwitchReply(byte sub, params int[] fields)
        {
            return new byte[] { 0x14, sub }.Concat(fields.SelectMany(f => new[] { (byte)f, (byte)(f >> 8) })).ToArray();
        }

        private static byte[] Frame(byte cmd, params byte[] data)
        {
            byte[] f = new byte[3 + data.Length];
            f[0] = cmd;
            f[1] = (byte)data.Length;
            f[2] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, f, 3, data.Length);
            return f;
        }

        private static byte[] Frame(byte cmd, byte first, byte status)
        {
            return Frame(cmd, new[] { first, status });
        }

        private static void Tlv2(List<byte> b, byte tag, byte[] value)
        {
            b.Add(tag);
            b.Add((byte)value.Length);
            b.Add((byte)(value.Length >> 8));
            b.AddRange(value);
        }

        private static byte[] Tlv1List(List<Param> ps)
        {
            return ps.SelectMany(p => new[] { p.Id, (byte)p.Raw.Length }.Concat(p.Raw)).ToArray();
        }

        /// <summary>TLV records with 1-byte lengths in buf[from, to); null if one runs past `to`.</summary>
        private static List<Param> ParseTlv1(byte[] buf, int from, int to)
        {
            List<Param> ps = new List<Param>();
            int i = from;
            while (i < to)
            {
                if (i + 2 > to || i + 2 + buf[i + 1] > to)
                {
                    return null;
                }
                ps.Add(new Param { Id = buf[i], Raw = buf.Skip(i + 2).Take(buf[i + 1]).ToArray() });
                i += 2 + buf[i + 1];
            }
            return ps;
        }

        private static int U16(byte[] b, int i)
        {
            return b[i] | b[i + 1] << 8;
        }

        private static Device ToDevice(DeviceSettings s)
        {
            return new Device
            {
                Id = Hex(s.deviceId),
                Version = Hex(s.version),
                Params = ToParams(s.@params),
                Diag = ToParams(s.diag),
                Type = (byte)s.type,
                Phys = (byte)s.phys,
                Log = (byte)s.log,
                ParentPort = (byte)s.parentPort,
                SwitchPort = (byte)(s.switchPort ?? 255),
                Dial = (byte)s.dial
            };
        }

        private static List<Param> ToParams(List<ParamSettings> list)
        {
            return (list ?? new List<ParamSettings>()).Select(p =>
            {
                byte[] raw;
                switch (p.len)
                {
                    case 1:
                    case 2:
                    case 4:
                        raw = BitConverter.GetBytes(p.value).Take(p.len).ToArray();
                        break;
                    case 32:
                        raw = new byte[32];
                        byte[] text = Encoding.ASCII.GetBytes(p.text ?? "");
                        Array.Copy(text, raw, Math.Min(32, text.Length));
                        break;
                    default:
                        throw new InvalidDataException("parameter " + p.id + ": len must be 1, 2, 4 or 32");
                }
                return new Param { Id = (byte)p.id, Raw = raw };
            }).ToList();
        }

        private static uint Hex(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            return uint.Parse(s.StartsWith("0x") ? s.Substring(2) : s, NumberStyles.HexNumber);
        }

        private static byte[] HexBytes(string s)
        {
            s = s ?? "";
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] IpBytes(string ip)
        {
            IPAddress a;
            return IPAddress.TryParse(ip, out a) ? a.GetAddressBytes() : new byte[4];
        }

        private static byte[] MacBytes(string mac)
        {
            return mac.Split(':', '-').Select(x => Convert.ToByte(x, 16)).ToArray();
        }
    }
}
