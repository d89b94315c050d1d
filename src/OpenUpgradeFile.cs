/*
 * Lets the user choose a firmware file for a module and checks its extension and the software id
 * stored at its start against the target module. The upgrade methods then send the bytes to a
 * device for a firmware or switch upgrade. Results and errors go to the log and, through the
 * static GetLogToweb event, to the web side. SetLowerComputerMsg must supply the communication
 * object before either upgrade method runs. Both methods set Program.workStatus to BUSY while they
 * work and back to IDLE on every return.
 */
using System;
using System.IO;
using IOConfigTool;
using IOConfigTool.common;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using IOConfigTool.util;

using IOConfigTool.dto.device;

public class OpenUpgradeFile
{
    public byte[] fileArr;
    /// <summary>
    /// Starts true and is set true again by each successful LoadFile; UpgradeFile and
    /// UpgradeSwitchFile refuse to upgrade while it is false.
    /// </summary>
    bool loadFileFlag = true;
    public string returnToWebMsg;

    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    WriteLog writeLog = new WriteLog();

    /// <summary>
    /// Static, so the last chosen folder is shared by all instances and reused as the dialog's
    /// start folder.
    /// </summary>
    private static string lastOpenDirectory = string.Empty;

    public delegate void SendLogToweb(string type, string info);
    /// <summary>
    /// Raised with a level such as Error, Warn or Info and a localized message.
    /// </summary>
    public static event SendLogToweb GetLogToweb;

    
    
    /// <summary>
    /// Stores the given object for later use by UpgradeFile and UpgradeSwitchFile, which
    /// dereference it.
    /// </summary>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        this.analysisLowerComputerMsg = analysisLCMsg;
    }


    /// <summary>
    /// 异步弹窗，选择本地文件
    /// </summary>
    /// <param name="destModuleName">目标模块名称</param>
    /// <param name="deviceType">设备类型</param>
    public async Task<UpgradeFileInfo> ShowDialogAsync(string destModuleName, string deviceType)
    {
        // OpenFileDialog needs a single-threaded apartment, so OpenFile runs on its own STA
        // thread; Task.Run keeps the blocking Join off the caller's thread.
        string filePath = await Task.Run(() =>
         {
             string result = string.Empty;
             Thread thread = new Thread(() =>
             {
                 result = OpenFile(destModuleName, deviceType);
             });
             thread.SetApartmentState(ApartmentState.STA);
             thread.Start();
             thread.Join();
             return result;
         });

        string fileName = string.Empty;
        // OpenFile returns an empty path on cancel or rejection, and fileName then stays empty.
        // Otherwise fileName is the text after the last backslash, so C:\fw\a.bin gives a.bin.
        if (!filePath.Equals(string.Empty))
        {
            fileName = filePath.Split('\\')[filePath.Split('\\').Length - 1];
        }

        FileData fileData = new FileData(fileName, filePath);
        UpgradeFileInfo upgradeFileInfo = new UpgradeFileInfo("importFileBtn", fileData);

        return upgradeFileInfo;
    }

    /// <summary>
    /// 弹窗，选择本地文件
    /// </summary>
    /// <param name="destModuleName">目标模块名称</param>
    /// <param name="deviceType">设备类型（如 coupler）</param>
    public string OpenFile(string destModuleName, string deviceType)
    {
        // Returns the chosen path only when it ends in .bin and its software id matches
        // destModuleName. Every other outcome reports the reason and returns an empty string; any
        // exception is reported as a read failure.
        string msg = string.Empty;
        string type = string.Empty;
        //判断升级的文件类型
        try
        {
            string filePath = string.Empty;
            using OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false; //本地导入项目，限制为单选
            fileDialog.Title = TranslationManagerUtil.GenerateLog("Export_2");
            fileDialog.Filter = TranslationManagerUtil.GenerateLog("Export_3") + "|*.*";
            //获取上次打开的路径并设置默认路径
            if (!string.IsNullOrEmpty(lastOpenDirectory) && Directory.Exists(lastOpenDirectory))
            {
                fileDialog.InitialDirectory = lastOpenDirectory;
            }
            else
            {
                // 默认桌面
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            fileDialog.RestoreDirectory = false;
            if (fileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return string.Empty;
            }
            filePath = fileDialog.FileName;
            // The folder is remembered as soon as a file is picked, even if the file is then
            // rejected.
            lastOpenDirectory = Path.GetDirectoryName(filePath);
            //判断是否是.bin后缀
            if (!filePath.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
            {
                msg = TranslationManagerUtil.GenerateLog("Export_4");
                type = "Error";
                GetLogToweb(type, msg);
                writeLog.WriteLogInfo(msg);
                return string.Empty;
            }

            byte[] fileByte = File.ReadAllBytes(filePath);
            //读取软件id
            int nLen = fileByte[0];
            // Byte 0 is the id length, and the id follows as ASCII, so a length byte of 6 reads
            // bytes 1 to 6. An empty file, or one shorter than the stated length, throws, and the
            // catch reports Export_6.
            string softTypeRead = System.Text.Encoding.ASCII.GetString(fileByte, 1, nLen);
            //如果是耦合器，需单独处理，升级文件的 destModuleName 是阿拉伯数字表示的（如：0014H），
            //读取的文件 softTypeRead 是罗马数字表示的（如：0014XⅢ）
            if (deviceType == "coupler")
            {
                ParseXML.CouplerInfo couplerInfo = Program.configXml.FindCouplerByDeviceName(destModuleName);
                if (couplerInfo.deviceType == "CT")
                {
                    // For CT couplers the length is at byte 4 and the id starts at byte 5.
                    nLen = fileByte[4];
                    softTypeRead = System.Text.Encoding.ASCII.GetString(fileByte, 5, nLen);
                }
            }

            //如果是 1-1 条形码读出来是 0012JI， 需要处理一下
            if (destModuleName.Contains("0012J"))
            {
                // For targets containing 0012J, a read id that appears anywhere inside the target
                // name counts as a match, so the comparison below passes; a zero-length id also
                // passes here.
                if (destModuleName.Contains(softTypeRead))
                {
                    softTypeRead = destModuleName;
                }
            }
            //判断是否和该模块型号一致
            if (softTypeRead != destModuleName)
            {
                msg = TranslationManagerUtil.GenerateLog("Export_5");
                type = "Error";
                GetLogToweb(type, msg);
                writeLog.WriteLogInfo(msg);
                return string.Empty;
            }

            return filePath;
        }
        catch
        {
            msg = TranslationManagerUtil.GenerateLog("Export_6");
            type = "Error";
            GetLogToweb(type, msg);
            writeLog.WriteLogInfo(msg);
            return string.Empty;
        }
    }
    /// <summary>
    /// Reads the whole file into fileArr and returns it. On failure it logs the error and returns
    /// null, leaving loadFileFlag unchanged.
    /// </summary>
    public byte[] LoadFile(string file)
    {
        try
        {
            fileArr = File.ReadAllBytes(file);
            loadFileFlag = true;
        }
        catch
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Export_6"));
            fileArr = null;
        }
        return fileArr;
    }

    /// <summary>
    /// Marks the tool busy and returns 0 on success or -1 on failure, putting it back to idle on
    /// every return path. A file that is not loaded, missing or empty sets the upgrade status to END
    /// with a failed result, as the device's upgrade does.
    /// </summary>
    public int UpgradeFile(byte[] fileArr, int moduleIdx, string ip, int delayTime, int timeOut)
    {
        MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.STARTING;
        MainForm.mainForm.upgradPersent = 0;
        //将属性设置为正忙碌中
        Program.workStatus = Program.WORK_STATUS.BUSY;

        // The port is fixed. The switch sets the UDP destination for Ethernet and reinitializes
        // for EtherCAT; for serial it only records the port name used in the success log. Other
        // types leave destination empty.
        ushort dstPort = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
        string destination = string.Empty;
        switch (PublicPrarm.communicateType)
        {
            //以太网
            case CommunicateType.Ethernet:
                analysisLowerComputerMsg.udpCl.UdpSetDstAddrIpPort(ip, dstPort);
                destination = ip;
                break;
            //EtherCAT
            case CommunicateType.EtherCAT:
                analysisLowerComputerMsg.InitParamByCommunicateType(CommunicateType.EtherCAT, ip, dstPort);
                destination = ip;
                break;
            //串口通信
            case CommunicateType.Serial:
                destination = PublicPrarm.comName;
                break;
        }




        // The fileArr checked here and sent below is the parameter, which hides the field of the
        // same name that LoadFile fills.
        if (!loadFileFlag)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeInfo_1"));

            returnToWebMsg = "Upgrade Failed!";
            GetLogToweb("Warn", TranslationManagerUtil.GenerateLog("UpgradeInfo_1"));
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            MainForm.mainForm.upgradPersentRet = -1;
            return -1;
        }


        if (fileArr == null)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeInfo_2"));

            returnToWebMsg = "Upgrade Failed!";
            GetLogToweb("Warn", TranslationManagerUtil.GenerateLog("UpgradeInfo_2"));
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            MainForm.mainForm.upgradPersentRet = -1;
            return -1;
        }

        // An empty file is reported at Error level, while the two checks above use Warn.
        if (fileArr.Length == 0)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeInfo_3"));
            GetLogToweb("Error", TranslationManagerUtil.GenerateLog("UpgradeInfo_3"));

            returnToWebMsg = "Upgrade Failed!";
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            MainForm.mainForm.upgradPersentRet = -1;
            return -1;
        }

        //升级命令
        //所有的升级都使用新协议
        int ret = analysisLowerComputerMsg.udpCl.CmdUpgradeFirmware(fileArr, moduleIdx, delayTime, timeOut);
        // On this failure path and on success, upgradingFile and upgradPersentRet are not set
        // here, unlike in the three checks above.
        if (ret < 0)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeFail"));
            returnToWebMsg = "Upgrade Failed!";
            GetLogToweb("Error", TranslationManagerUtil.GenerateLog("UpgradeFail"));
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            return -1;
        }

        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeSuccess", destination));
        returnToWebMsg = "Upgrade Success!";
        GetLogToweb("Info", TranslationManagerUtil.GenerateLog("UpgradeSuccess", destination));
        //将属性设置为idle
        Program.workStatus = Program.WORK_STATUS.IDLE;
        return 0;
    }

    /// <summary>
    /// Works like UpgradeFile but targets a switch at switchLocation, always on the coupler UDP
    /// port. The three input checks share one message, and both outcomes set upgradingFile to END
    /// with upgradPersentRet set to 0 or -1.
    /// </summary>
    public int UpgradeSwitchFile(byte[] fileArr, CouplerDTO.SwitchLocationInfo switchLocation, string ip, int delayTime)
    {
        MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.STARTING;
        MainForm.mainForm.upgradPersent = 0;
        //将属性设置为正忙碌中
        Program.workStatus = Program.WORK_STATUS.BUSY;

        if (!loadFileFlag || fileArr == null || fileArr.Length == 0)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UpgradeInfo_3"));
            GetLogToweb("Error", TranslationManagerUtil.GenerateLog("UpgradeInfo_3"));
            returnToWebMsg = "Upgrade Failed!";
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            MainForm.mainForm.upgradPersentRet = -1;
            return -1;
        }

        //交换机升级命令
        int ret = analysisLowerComputerMsg.SetSwitchFirmwareUpgrade(ip, nsUdpComm.UdpComm.COUPLER_UDP_PORT, switchLocation, fileArr, delayTime);
        if (ret < 0)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SwitchUpgradeFail"));
            returnToWebMsg = "Switch Upgrade Failed!";
            GetLogToweb("Error", TranslationManagerUtil.GenerateLog("SwitchUpgradeFail"));
            //将属性设置为idle
            Program.workStatus = Program.WORK_STATUS.IDLE;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            MainForm.mainForm.upgradPersentRet = -1;
            return -1;
        }

        // For serial communication the success log names the port instead of the ip.
        string destination = PublicPrarm.communicateType == CommunicateType.Serial ? PublicPrarm.comName : ip;
        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SwitchUpgradeSuccess", destination));
        returnToWebMsg = "Switch Upgrade Success!";
        GetLogToweb("Info", TranslationManagerUtil.GenerateLog("SwitchUpgradeSuccess", destination));
        //将属性设置为idle
        Program.workStatus = Program.WORK_STATUS.IDLE;
        MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
        MainForm.mainForm.upgradPersentRet = 0;
        return 0;
    }
}

/// <summary>
/// File name and full path of the chosen upgrade file; an empty path means no file was accepted.
/// </summary>
public class FileData
{
    public string fileName { get; set; }

    public string filePath { get; set; }

    public FileData(string fileNameValue, string filePathValue)
    {
        this.fileName = fileNameValue;
        this.filePath = filePathValue;
    }
}

/// <summary>
/// Key-and-data wrapper for the chosen file; ShowDialogAsync uses the key importFileBtn.
/// </summary>
public class UpgradeFileInfo
{
    public string key { get; set; }

    public FileData data { get; set; }

    public UpgradeFileInfo(string keyValue, FileData dataInfo)
    {
        this.key = keyValue;
        this.data = dataInfo;
    }
}
