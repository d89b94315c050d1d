/*
 * Receives JSON request strings through the COM-visible Func and reads their type, data and
 * optional status fields. It passes them to a shared AnalysisMsg, whose returnToWebMsg becomes the
 * reply. Func returns an empty string for null input or any exception; otherwise it hands the text
 * to PackageSendWebMsg, which logs and dispatches it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using IOConfigTool.util;

/// <summary>
/// AutoDual exposes the public fields and methods to COM callers through a dual interface, so
/// renaming or reordering them changes what those callers see.
/// </summary>
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
[System.Runtime.InteropServices.ComVisible(true)]
public class Bridge
{
    public string cmdName;
    public string data = "";

    public string moduleStatus;
    public AnalysisMsg analysisMsg = new AnalysisMsg();
    public string sendToWebMsg;
    WriteLog writeLog = new WriteLog();

    public Bridge()
    {
        // Resources are initialised once per Bridge, before any message reaches DealMsg.
        this.analysisMsg.InitAllResource();
    }

    /// <summary>
    /// GetAnalysisLowerComputerMsg
    /// </summary>
    public AnalysisLowerComputerMsg GetAnalysisLowerComputerMsg()
    {
        return analysisMsg.analysisLowerComputerMsg;
    }

    /// <summary>
    /// GetPackageConfigData
    /// </summary>
    public PackageConfigData GetPackageConfigData()
    {
        return analysisMsg.packageConfigData;
    }

    /// <summary>
    /// receive  information from web,call the method AnalysisMsg.DealMsg(cmdName, data) to process information，
    /// and return sendToWebMsg to web.
    /// Web and exe communicate through this method
    /// </summary>
    /// <param name="returnMsgFromWeb">json message from web</param>
    public string Func(string returnMsgFromWeb)
    {
        try
        {
            if (returnMsgFromWeb == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Bridge_1"));
                return "";
            }

            // A message that is not a JSON object, or lacks type or data, throws here, so it gets
            // an empty reply before PackageSendWebMsg logs or dispatches anything.
            var parsedJson = (JObject)JsonConvert.DeserializeObject(returnMsgFromWeb);
            cmdName = parsedJson["type"].ToString();
            data = parsedJson["data"].ToString();
            sendToWebMsg = PackageSendWebMsg(returnMsgFromWeb);
            return sendToWebMsg;
        }
        catch (Exception ex)
        {
            writeLog.WriteLogError(ex);
            return "";
        }
    }


    /// <summary>
    /// package msg to send to web
    /// </summary>
    /// <param name="getWebMsg"></param>
    public string PackageSendWebMsg(string getWebMsg)
    {
        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("System_RequestLog", getWebMsg));
        var parsedJson = (JObject)JsonConvert.DeserializeObject(getWebMsg);
        cmdName = parsedJson["type"].ToString();
        data = parsedJson["data"].ToString();
        // When status is absent, moduleStatus keeps the value from an earlier message, and that
        // value is passed to DealMsg.
        if (parsedJson.ContainsKey("status"))
        {
            moduleStatus = parsedJson["status"].ToString();
        }
        analysisMsg.DealMsg(cmdName, data, parsedJson, moduleStatus, getWebMsg);
        return analysisMsg.returnToWebMsg;
    }
}
