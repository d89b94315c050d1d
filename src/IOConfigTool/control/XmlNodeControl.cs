/*
 * Serves web requests that manage the library of XML device descriptions: importing files,
 * replacing or deleting a module by device name, listing the modules, and resetting the
 * configuration XML to its default. Each handler copies the request key into a response, calls
 * XmlNodeService, and on success reloads the shared Program.configXml through XMlSourceInit. The
 * response carries a pop-up with a status and a translated message. It is serialized to JSON and
 * returned in a TaskObject together with the log type and text, and the copied key lets the caller
 * match it to its request.
 */
using IOConfigTool.dto.web.xml;
using IOConfigTool.model;
using IOConfigTool.model.system;
using IOConfigTool.model.xml;
using IOConfigTool.service;
using IOConfigTool.util;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IOConfigTool.control
{
    /// <summary>
    /// WEB-XMl节点管理
    /// </summary>
    public class XmlNodeControl
    {
        /// <summary>
        /// XMl节点业务处理
        /// </summary>
        private XmlNodeService xmlNodeService = new XmlNodeService();

        /// <summary>
        /// 导入XMl文件 业务处理
        /// </summary>
        /// <param name="sourcePath">导入XMl文件存在的绝对路径</param>
        /// <param name="requestVO">请求XMl信息</param>
        /// <returns></returns>
        public async Task<TaskObject> ImportCompatibleNodeXMl(List<string> sourcePath, ImportNodeXmlReqVO requestVO)
        {
            // The short await lets the method hand a pending task back to its caller before the
            // synchronous service work below runs.
            await Task.Delay(1);

            string log = string.Empty;
            string logType = string.Empty;
            string responseStatus = string.Empty;

            ImportNodeXmlResVO responseVO = new ImportNodeXmlResVO();
            responseVO.key = requestVO.key;
            //更新XML到DeviceCfg.xml
            int ret = this.xmlNodeService.BatchAddModules(sourcePath);
            // Only a negative result from BatchAddModules counts as failure. On success the XML is
            // reloaded before the message is built, while a failed import leaves the loaded XML as
            // it was.
            if (ret < 0)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("ImportCompatibleNodeXMlFail");
                responseStatus = "OperateFailed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }
            else
            {
                // 通知主窗体 XMl文件目录变更
                XMlSourceInit();
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("ImportCompatibleNodeXMlSuccess");
                responseStatus = "OperateSuccessed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }

            // System.Text.Json writes public properties by default and skips fields, so response
            // data has to be exposed as properties to reach the client.
            string returnData = System.Text.Json.JsonSerializer.Serialize(responseVO);
            return new TaskObject(returnData, logType, log);
        }

        /// <summary>
        /// 修改XMl业务处理
        /// </summary>
        /// <param name="sourcePath">修改XMl文件存在的绝对路径</param>
        /// <param name="requestVO">请求XMl信息</param>
        /// <returns></returns>
        public async Task<TaskObject> UpdateCompatibleNodeXMl(string sourcePath, UpdateNodeXmlReqVO requestVO)
        {
            await Task.Delay(1);
            string log = string.Empty;
            string logType = string.Empty;
            string responseStatus = string.Empty;

            UpdateNodeXmlResVO responseVO = new UpdateNodeXmlResVO();
            responseVO.key = requestVO.key;
            //更新XML到xmlconfig文件
            int ret = this.xmlNodeService.ReplaceModuleByDeviceName(sourcePath, requestVO.data.deviceName);
            // requestVO.data must be set: its deviceName selects the module to replace and appears
            // in both the success and the failure message.
            if (ret < 0)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("UpdateCompatibleNodeXMlFail", requestVO.data.deviceName);
                responseStatus = "OperateFailed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }
            else
            {
                // 通知主窗体 XMl文件目录变更
                XMlSourceInit();
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("UpdateCompatibleNodeXMlSuccess", requestVO.data.deviceName);
                responseStatus = "OperateSuccessed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }

            string returnData = System.Text.Json.JsonSerializer.Serialize(responseVO);
            return new TaskObject(returnData, logType, log);
        }

        /// <summary>
        /// 删除XMl业务处理
        /// </summary>
        /// <param name="requestVO">请求参数数据</param>
        /// <returns></returns>
        public async Task<TaskObject> DeleteCompatibleNodeXMl(DeleteNodeXmlReqVO requestVO)
        {
            await Task.Delay(1);
            string log = string.Empty;
            string logType = string.Empty;
            string responseStatus = string.Empty;

            DeleteNodeXmlResVO responseVO = new DeleteNodeXmlResVO();
            responseVO.key = requestVO.key;
            //删除XML到xmlconfig文件 中devicename的数据
            var ret = this.xmlNodeService.RemoveModuleByDeviceName(requestVO.data.deviceName);
            // RemoveModuleByDeviceName reports through a bool, not the negative int that import
            // and update use.
            if (!ret)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("DeleteCompatibleNodeXMlFail", requestVO.data.deviceName);
                responseStatus = "OperateFailed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }
            else
            {
                // 通知主窗体 XMl文件目录变更
                XMlSourceInit();
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("DeleteCompatibleNodeXMlSuccess", requestVO.data.deviceName);
                responseStatus = "OperateSuccessed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }

            string returnData = System.Text.Json.JsonSerializer.Serialize(responseVO);
            return new TaskObject(returnData, logType, log);
        }

        /// <summary>
        /// 获取XMl列表业务处理
        /// </summary>
        /// <param name="requestVO">查询参数</param>
        /// <returns></returns>
        public async Task<TaskObject> GetCompatibleNodeList(GetNodeXmlInfosReqVO requestVO)
        {
            await Task.Delay(1);
            string log = string.Empty;
            string logType = string.Empty;
            string responseStatus = string.Empty;

            GetNodeXmlInfosResVO responseVO = new GetNodeXmlInfosResVO();
            responseVO.key = requestVO.key;
            //获取DeviceCfg.xml内的数据
            List<CompatibleNodeInfo> compatibleNodeInfos = this.xmlNodeService.GetExistingModuleNames();

            // null means the read failed. An empty list still counts as success with its own
            // message, and in both success cases the list goes back in the response.
            if (compatibleNodeInfos == null)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("GetCompatibleNodeListFail");
                responseStatus = "OperateFailed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }
            else
            {
                responseVO.compatibleNodeList = compatibleNodeInfos;
                if (compatibleNodeInfos.Count > 0)
                {
                    logType = "Info";
                    log = TranslationManagerUtil.GenerateLog("GetCompatibleNodeListSuccess");
                    responseStatus = "OperateSuccessed";
                    responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                }
                else
                {
                    logType = "Info";
                    log = TranslationManagerUtil.GenerateLog("GetCompatibleNodeListZero");
                    responseStatus = "OperateSuccessed";
                    responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                }
            }

            string returnData = System.Text.Json.JsonSerializer.Serialize(responseVO);
            return new TaskObject(returnData, logType, log);
        }

        /// <summary>
        /// 初始化XML文件到默认
        /// </summary>
        /// <returns></returns>
        public async Task<TaskObject> InitConfigDataXML(InitConfigDataXmlReqVO requestVO)
        {
            await Task.Delay(1);
            string log = string.Empty;
            string logType = string.Empty;
            string responseStatus = string.Empty;

            InitConfigDataXmlResVO responseVO = new InitConfigDataXmlResVO();
            responseVO.key = requestVO.key;
            //更新XML到DeviceCfg.xml
            int ret = this.xmlNodeService.InitConfigDataXml();
            // A reset counts as failed only on a negative result; on success the XML is reloaded,
            // just as after an import.
            if (ret < 0)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("InitConfigDataXMLFail");
                responseStatus = "OperateFailed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }
            else
            {
                // 通知主窗体 XMl文件目录变更
                XMlSourceInit();
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("InitConfigDataXMLSuccess");
                responseStatus = "OperateSuccessed";
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            }

            string returnData = System.Text.Json.JsonSerializer.Serialize(responseVO);
            return new TaskObject(returnData, logType, log);
        }

        /// <summary>
        /// 初始化XML文件资源
        /// </summary>
        private void XMlSourceInit()
        {
            // The language file is reloaded first, so the success message built after this call
            // uses the current language.
            TranslationManagerUtil.LoadLanguageFile(common.PublicPrarm.curLanguageType);
            // The shared document is disposed and replaced by a new ParseXML, which needs
            // InitXmlDoc before anything reads from it.
            Program.configXml.Dispose();
            Program.configXml = new ParseXML();
            Program.configXml.InitXmlDoc();
            // Blocks the calling thread for 200 ms after the reload, before the handler builds its
            // reply.
            Thread.Sleep(200);
        }
    }
}
