#!/usr/bin/env python3
"""Stand-in for a PROFINET IO device (test use only, not a device implementation).

Answers PROFINET DCP on one interface through an AF_PACKET raw socket (ethertype 0x8892):
- Identify (FrameID FEFE, to 01-0E-CF-00-00-00 or to its own MAC; selector All or its
  NameOfStation) -> FEFF reply with device options, TypeOfStation, NameOfStation,
  VendorID/DeviceID, role, instance and the IP suite.
- Set (FrameID FEFD, ServiceID 04, to its own MAC) of the IP suite (01/02) or NameOfStation (02/02)
  -> stores the value (the next identify shows it) and answers with a 05/04 block per set block.
Runs for a bounded time (--seconds), then exits. Run it only on a veth end inside a network
namespace made for the run (stubs/profinet/netns.sh), never on the machine's own interface.
"""
import argparse
import select
import socket
import struct
import sys
import time

ETH_P_PN = 0x8892
DCP_MULTICAST = bytes.fromhex("010ecf000000")


def block(option, sub, info, value):
    """Option, Suboption, BlockLength, BlockInfo/BlockQualifier, value, pad byte if the length is odd."""
    length = 2 + len(value)
    data = struct.pack(">BBHH", option, sub, length, info) + value
    return data + (b"\x00" if length % 2 else b"")


def parse_blocks(data):
    """Yields (option, sub, payload) of each block; payload without the length field."""
    pos = 0
    while pos + 4 <= len(data):
        option, sub, length = struct.unpack_from(">BBH", data, pos)
        yield option, sub, data[pos + 4:pos + 4 + length]
        pos += 4 + length + (length % 2)


class Device:
    def __init__(self, args, mac):
        self.mac = mac
        self.name = args.name.encode("ascii")
        self.suite = b"".join(socket.inet_aton(a) for a in (args.ip, args.mask, args.gateway))
        self.vendor_id = args.vendor_id
        self.device_id = args.device_id
        self.station_type = args.type.encode("ascii")

    def identify_blocks(self):
        ip_info = 0x0001 if self.suite[:4] != b"\x00" * 4 else 0x0000
        options = bytes([0x02, 0x01, 0x02, 0x02, 0x02, 0x03, 0x02, 0x04, 0x02, 0x07, 0x01, 0x02])
        return (block(0x02, 0x05, 0, options)
                + block(0x02, 0x01, 0, self.station_type)
                + block(0x02, 0x02, 0, self.name)
                + block(0x02, 0x03, 0, struct.pack(">HH", self.vendor_id, self.device_id))
                + block(0x02, 0x04, 0, b"\x01\x00")            # role: IO device
                + block(0x02, 0x07, 0, b"\x00\x01")            # instance high/low
                + block(0x01, 0x02, ip_info, self.suite))

    def matches(self, selector):
        option, sub, payload = selector
        if (option, sub) == (0xFF, 0xFF):
            return True
        return (option, sub) == (0x02, 0x02) and payload == self.name

    def handle(self, frame, log):
        """Returns the reply frame for a request, or None."""
        if len(frame) < 26 or frame[12:14] != b"\x88\x92" or frame[6:12] == self.mac:
            return None
        dst, src, dcp = frame[0:6], frame[6:12], frame[14:]
        frame_id, service_id, service_type, xid, _, dcp_len = struct.unpack_from(">HBBIHH", dcp, 0)
        blocks = list(parse_blocks(dcp[12:12 + dcp_len]))
        if frame_id == 0xFEFE and service_id == 0x05 and service_type == 0x00:
            if dst not in (DCP_MULTICAST, self.mac) or not blocks or not self.matches(blocks[0]):
                return None
            log("identify from %s xid=%08x" % (src.hex(), xid))
            return self.reply(src, 0xFEFF, 0x05, xid, self.identify_blocks())
        if frame_id == 0xFEFD and service_id == 0x04 and service_type == 0x00 and dst == self.mac:
            answers = b""
            for option, sub, payload in blocks:
                value = payload[2:]                            # after the BlockQualifier
                error = 0
                if (option, sub) == (0x01, 0x02) and len(value) >= 12:
                    self.suite = value[:12]
                    log("set ip suite %s" % " ".join(socket.inet_ntoa(self.suite[i:i + 4]) for i in (0, 4, 8)))
                elif (option, sub) == (0x02, 0x02) and len(value) > 0:
                    self.name = value
                    log("set name %s" % value.decode("ascii", "replace"))
                else:
                    error = 0x01 if option not in (0x01, 0x02) else 0x02
                    log("set %02x/%02x refused, error %d" % (option, sub, error))
                answers += struct.pack(">BBHBBB", 0x05, 0x04, 3, option, sub, error) + b"\x00"
            return self.reply(src, 0xFEFD, 0x04, xid, answers)
        return None

    def reply(self, dst, frame_id, service_id, xid, blocks):
        dcp = struct.pack(">HBBIHH", frame_id, service_id, 0x01, xid, 0, len(blocks)) + blocks
        frame = dst + self.mac + struct.pack(">H", ETH_P_PN) + dcp
        return frame.ljust(60, b"\x00")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--iface", required=True)
    parser.add_argument("--seconds", type=float, required=True, help="exit after this many seconds")
    parser.add_argument("--name", default="pn-device-1")
    parser.add_argument("--type", default="PN-IO-Device")
    parser.add_argument("--ip", default="0.0.0.0")
    parser.add_argument("--mask", default="0.0.0.0")
    parser.add_argument("--gateway", default="0.0.0.0")
    parser.add_argument("--vendor-id", type=lambda s: int(s, 0), default=0x0001)
    parser.add_argument("--device-id", type=lambda s: int(s, 0), default=0x2001)
    args = parser.parse_args()

    sock = socket.socket(socket.AF_PACKET, socket.SOCK_RAW, socket.htons(ETH_P_PN))
    sock.bind((args.iface, ETH_P_PN))
    device = Device(args, sock.getsockname()[4][:6])

    def log(text):
        print("pn_device %s: %s" % (device.mac.hex(), text), flush=True)

    log("listening on %s for %.0f s" % (args.iface, args.seconds))
    deadline = time.monotonic() + args.seconds
    while True:
        left = deadline - time.monotonic()
        if left <= 0:
            break
        if not select.select([sock], [], [], left)[0]:
            continue
        frame, address = sock.recvfrom(2048)
        if address[2] == socket.PACKET_OUTGOING:
            continue
        answer = device.handle(frame, log)
        if answer is not None:
            sock.send(answer)
    log("run time over")
    return 0


if __name__ == "__main__":
    sys.exit(main())
