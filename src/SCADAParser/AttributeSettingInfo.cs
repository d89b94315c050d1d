/*
 * Holds one device's network settings as fixed-length byte arrays plus a port number, with the
 * array sizes taken from GlobalVar.
 */
using System;

namespace SCADAParser
{
    public struct AttributeSettingInfo
    {
        public byte[] ipAddr;
        public byte[] maskAddr;
        public byte[] gatewayAddr;
        public UInt16 port;
        public byte[] macAddr;
        /// <summary>
        /// This runs only on an explicit new AttributeSettingInfo(); default values and array
        /// elements leave all four arrays null.
        /// </summary>
        public AttributeSettingInfo()
        {
            ipAddr = new byte[GlobalVar.IP_ADDR_LEN];
            maskAddr = new byte[GlobalVar.IP_ADDR_LEN];
            gatewayAddr = new byte[GlobalVar.IP_ADDR_LEN];
            macAddr = new byte[GlobalVar.MAC_ADDR_LEN];
            port = 0;
        }

    }
}
