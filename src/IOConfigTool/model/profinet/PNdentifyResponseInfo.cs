/*
 * Splits a raw DCP identify response into header fields and block data. Parse copies one byte each
 * for service ID and service type, four bytes of xid and two reserved bytes. It then copies the
 * two-byte length at offset 8, followed by that many block bytes starting at offset 10. Any bytes
 * after the block are dropped, and each field gets a fresh array.
 */
using System;

namespace IOConfigTool.model.profinet
{
    public class PNdentifyResponseInfo
    {
        public byte[] serviceID { get; set; }

        public byte[] serviceType { get; set; }

        public byte[] xid { get; set; }

        public byte[] reserved { get; set; }

        public byte[] dcpDataLen { get; set; }

        public byte[] blockDataArray { get; set; }

        /*
         解析原始数据包
        device info responese 44        7602         0006             0000     00CB  
        06020398DAB1 0101 00000002C000 0202 06010306FB01ED0A140404C001DA030A46534C2D313942422D43500504C0A800050602FFFF000000010D04000600270D0424627265616d53616d706c6573
        06020398DAB1 0101 00000002C000 0202 06010306FB01ED0A140404C001DA030A46534C2D313942422D43500504C0A800050602FFFF000000010D04000600230D0424627265616d53616d706c6573
        FE060302AC         1C08         0B         4600000000000000000000000000000000000000
         */
        public static PNdentifyResponseInfo Parse(byte[] data)
        {
            if (data.Length < 12) throw new ArgumentException("Invalid Ethernet frame");
            byte[] dcpData = new byte[2];
            // The length is big-endian on the wire. Reversing the two bytes lets BitConverter read
            // it on a little-endian host; for example, bytes 0x01 0x2C give 300.
            Array.Copy(data, 8, dcpData, 0, 2);
            Array.Reverse(dcpData);
            ushort blockDataLen = BitConverter.ToUInt16(dcpData, 0);
            // Rejects a length longer than the bytes after offset 10, so the block copy below
            // cannot run past the end. A frame under 12 bytes has already failed above.
            if (blockDataLen > data.Length - 10) throw new ArgumentException("Invalid Ethernet frame");
            var response = new PNdentifyResponseInfo
            {
                serviceID = new byte[1],
                serviceType = new byte[1],
                xid = new byte[4],
                reserved = new byte[2],
                dcpDataLen = new byte[2],
                blockDataArray = new byte[blockDataLen]
            };
            Array.Copy(data, 0, response.serviceID, 0, 1);
            Array.Copy(data, 1, response.serviceType, 0, 1);
            Array.Copy(data, 2, response.xid, 0, 4);
            Array.Copy(data, 6, response.reserved, 0, 2);
            Array.Copy(data, 8, response.dcpDataLen, 0, 2);
            Array.Copy(data, 10, response.blockDataArray, 0, blockDataLen);
            return response;
        }
    }
}
