/*
 * Defines link kinds, with None (-1) for no link, plus three function categories.
 */
namespace IOConfigTool.common
{
    public enum CommunicateType
    {
        None = -1,

        Serial = 0, //串口通讯
        Ethernet = 1, //以太网通讯
        EtherCAT = 2//EtherCAT通讯
    }

    public enum ComunicateFunction
    {
        common = 0,
        warn = 1,
        scan = 2
    }
}
