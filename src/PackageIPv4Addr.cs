/*
 * Collects the machine's IPv4 addresses and wraps them in a status object. GetLocalIPv4Addresses
 * walks the network interfaces, skipping loopback, tunnel and unknown types, and records each
 * non-loopback IPv4 address as "address<TAB>interface name". SendIPAddrToWeb splits those strings
 * into IPv4Info entries numbered from 1. It then stores an IPv4SendToWeb in the static IPv4ToWeb
 * field, marked success if any address was found and failure otherwise. ipList is replaced after
 * each call, so the stored result keeps its own list.
 */
using IOConfigTool.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;


public class PackageIPv4Addr
{
    /// <summary>
    /// Static, so all instances share it, and each SendIPAddrToWeb call overwrites the previous
    /// result.
    /// </summary>
    public static IPv4SendToWeb IPv4ToWeb;
    public List<IPv4Info> ipList = new List<IPv4Info>();
    private WriteLog writeLog = new WriteLog();
    /// <summary>
    /// get IPv4 Addresses
    /// </summary>
    /// <returns></returns>
    public List<string> GetLocalIPv4Addresses()
    {
        List<string> ipAddresses = new List<string>();
        try
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Unknown)
                {
                    continue; // Skip virtual & tunnel interfaces.
                }

                IPInterfaceProperties properties = networkInterface.GetIPProperties();
                string interfaceName = networkInterface.Name; // Здесь получаем имя сетевого интерфейса

                foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork) // Checking only IPv4.
                    {
                        // For an IPv4 address IsIPv6LinkLocal is false, so only loopback addresses
                        // are dropped here. IPv4 link-local addresses are kept.
                        if (!IPAddress.IsLoopback(ip.Address) && !ip.Address.IsIPv6LinkLocal) // Exclude loopback and link-local IPv6 addresses.
                        {
                            // The tab is the separator that SendIPAddrToWeb splits on to recover
                            // the address and the interface name.
                            ipAddresses.Add(ip.Address?.ToString() + "\t" + interfaceName);
                        }
                    }
                }
            }

            return ipAddresses;
        }
        catch (Exception ex)
        {
            // On an exception, the addresses collected so far are still returned, and the error is
            // logged as info.
            writeLog.WriteLogInfo(ex.ToString());
            return ipAddresses;
        }

    }

    /// <summary>
    /// Send IPAddr to Web
    /// </summary>
    public void SendIPAddrToWeb()
    {
        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Attribute_18"));
        List<string> ips = GetLocalIPv4Addresses();
        for (int i = 0; i < ips.Count; i++)
        {
            // label receives the IP address and name receives the interface name. index is
            // 1-based, so the third address gets "3".
            ipList.Add(new IPv4Info(ips[i].Split('\t')[0], ips[i].Split('\t')[1], (i+1).ToString()));
            writeLog.WriteLogInfo(ips[i].Split('\t')[0] + "-" + ips[i].Split('\t')[1]+ "-" + (i + 1).ToString());
        }
        // An empty list gives "OperateFailed" with a translated adapter message; otherwise the
        // result is "OperateSuccessed" with an empty message.
        if (ipList.Count <= 0 || ipList == null)
        {
            IPv4ToWeb = new IPv4SendToWeb("OperateFailed", ipList, TranslationManagerUtil.GenerateLog("GetAdapterFail"));
        }
        else
        {
            IPv4ToWeb = new IPv4SendToWeb("OperateSuccessed", ipList, "");
        }
        // A new list is needed because IPv4ToWeb.data still holds the old one. Reusing it would
        // make the next call append to the stored result.
        ipList = new List<IPv4Info>();
    }
}

/// <summary>
/// Result of an address query: a status word, the address entries, and a message that is empty on
/// success.
/// </summary>
public class IPv4SendToWeb
{
    public string status { get; set; }
    public List<IPv4Info> data { get; set; }
    public string message { get; set; }
    public IPv4SendToWeb() { }
    public IPv4SendToWeb(string statusValue, List<IPv4Info> dataList,string message)
    {
        this.status = statusValue;
        this.data = dataList;
        this.message = message;
    }

}

public class IPv4Info
{
    public string label { get; set; }      // 描述
    public string name { get; set; }   // 名称（IP地址）
    public string index { get; set; } // 索引（第几个IP）
    
    public string id { get; set; }
    
    public IPv4Info() { }
    public IPv4Info(string labelValue, string nameValue, string indexValue) 
    {
        this.label = labelValue;
        this.name = nameValue;
        this.index = indexValue;
    }
}
