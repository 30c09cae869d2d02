/*
 * Checks for a newer release of the running application through the calriVioUpdate.exe helper that
 * sits beside the program. GetUpdateInfo is the entry point into CheckUpdate. CheckUpdate clears
 * any old update.xml in the AutoUpdate cache folder and restarts the helper. It waits for the
 * helper to appear through WMI, handshakes on the "DownLoadFile" pipe, sends the target path and
 * URI, and maps the reply text to an UpdateStatueEnum. If update.xml exists afterwards,
 * ParseUpdateXml keeps entries for this program that are newer than the loaded assembly,
 * GetUpdateLog attaches localized release notes, and GetlatestUpdate picks the newest by date;
 * DownFile is a separate synchronous HTTP download that appends to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using PhoneBrowseUI.Model.Entity;
using NamePipe;
using System.Threading;
using System.Management;
using System.Xml.XPath;
using System.Xml.Serialization;


namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// 软件自动更新类
    /// </summary>
    public class AutoUpdate
    {
        /// <summary>
        /// Shared single instance, created on the first getInstence call; the private constructor
        /// below keeps other code from making more.
        /// </summary>
        static AutoUpdate _instence = null;
        private AutoUpdate()
        { }

        /// <summary>
        /// Returns the lazily created shared instance; every call after the first returns the same
        /// object.
        /// </summary>
        public static AutoUpdate getInstence()
        {
            if (_instence == null)
            {
                _instence = new AutoUpdate();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }
        /// <summary>
        /// 获取更新信息
        /// </summary>
        /// <param name="updateItem"></param>
        /// <param name="response"></param>
        /// <param name="UpdatePath"></param>
        internal void GetUpdateInfo(ref UpdateInfo updateItem,out UpdateStatueEnum response, string UpdatePath)
        {
            // updateItem is replaced only when a newer matching entry is found; otherwise the
            // caller's value comes back unchanged.
            CheckUpdate(ref updateItem, out response, UpdatePath);
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="UpdatePath"></param>
        private void CheckUpdate(ref UpdateInfo updateItem, out UpdateStatueEnum response, string UpdatePath)
        {
            //获取本地update.xml位置
            string filePath = Path.Combine(GetUpdateCachePath(), "update.xml");
            // Stays true when there was no old file. A failed delete ends the check with Failed,
            // because a leftover update.xml would otherwise be read below as if it were this run's
            // result.
            bool IsDeleteOldXML = true;
            if (File.Exists(filePath)) //如果update.xml存在 尝试先删除
            {
                try
                {
                    File.Delete(filePath);                    
                }
                catch
                {
                    IsDeleteOldXML = false;
                }
            }
            if (IsDeleteOldXML)
            {
                // The helper must sit in the application base directory; if it is missing, the
                // result is NoDownLoadDLL and nothing is started.
                string targeFileFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"calriVioUpdate.exe");
                if (File.Exists(targeFileFullPath))
                {
                    // Kills every running process with this name before starting a fresh one, so
                    // only the instance started here remains.
                    Process[] ps = Process.GetProcessesByName("calriVioUpdate");//表示关闭所有的iMobieUpdate.exe进程.
                    foreach (Process p in ps)
                    {
                        p.Kill();
                    }

                    var startProssInfo = new ProcessStartInfo(targeFileFullPath)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = "calriVioUpdate"
                    };
                    // Started hidden, with its own name as the only argument; the handle is kept
                    // so every failure path can kill it.
                    Process downloadProcess = Process.Start(startProssInfo);
                    // Request sent once the helper is ready: a plist element whose FilePath child
                    // holds the local update.xml path and whose URI child holds UpdatePath.
                    string parameter = "<?xml version=\"1.0\" encoding=\"utf-8\"?><plist><FilePath>"
                                        + filePath
                                        + "</FilePath>"
                                        + "<URI>" + UpdatePath + "</URI></plist>";
                    IInterProcessConnection connection = null;
                    // Stays empty unless the helper replies, and an empty status falls to the
                    // default case, giving Failed.
                    string status = "";
                    int i = 0;
                    bool isProcessExist = false;
                    // Polls WMI for a running calriVioUpdate.exe. Because i is incremented before
                    // the check, at most nine queries run, about one second apart, and the loop
                    // exits as soon as a query finds the process.
                    while (true)
                    {
                        i++;
                        if(i>=10)
                        {
                            break;
                        }

                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where Name=\"calriVioUpdate.exe\""))
                        {
                            using (ManagementObjectCollection collection = searcher.Get())
                            {
                                if (collection.Count > 0)
                                {
                                    isProcessExist = true;
                                    break;
                                }
                            }
                        }

                        if (isProcessExist)
                        {
                            Thread.Sleep(1000);
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    
                    // If the helper never showed up, the started process is killed if it is still
                    // alive, and the result is Failed.
                    if (isProcessExist)
                    {
                        try
                        {
                            // Client end of the "DownLoadFile" pipe on the local machine (".");
                            // the same connection object is reconnected for each exchange.
                            connection = new ClientPipeConnection("DownLoadFile", ".");
                            string strReady = "";
                            i = 0;
                            bool _ready = false;
                            // Handshake: each try connects, sends "ready", reads one reply and
                            // closes, and a "ready" reply ends the loop. With i starting at 0, at
                            // most five tries run, with a 500 ms pause after each failed one, so
                            // the helper has about two and a half seconds to answer.
                            while (strReady != "ready")
                            {
                                i++;
                                if (i >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    connection.Connect();
                                    connection.Write("ready");
                                    strReady = connection.Read();
                                    connection.Close();
                                    if (strReady == "ready")
                                    {
                                        _ready = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    strReady = "";
                                }
                                Thread.Sleep(500);
                            }
                            // Two separate exchanges follow: first the plist request, whose reply
                            // becomes status, then a "quit" message with no read.
                            if (_ready)
                            {
                                connection.Connect();
                                connection.Write(parameter);
                                status = connection.Read();
                                connection.Close();
                                connection.Connect();
                                connection.Write("quit");
                                connection.Close();
                            }
                            else
                            {
                                // Without a ready reply, the pipe is released and the helper is
                                // killed, leaving status empty so the result becomes Failed.
                                connection.Dispose();
                                if (!downloadProcess.HasExited)
                                {
                                    downloadProcess.Kill();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            connection.Dispose();
                            // Any pipe error is logged with its stack trace and the helper is
                            // killed. status keeps whatever it already held, so an error after the
                            // reply was read still reports that reply.
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            //读写的时候出现异常情况的处理
                            if (!downloadProcess.HasExited)
                            {
                                downloadProcess.Kill();
                            }
                        }

                        // Maps the reply text to the enum by exact, case-sensitive match; any
                        // other text, including an empty string, gives Failed.
                        switch (status)
                        {
                            case "Success":
                                response = UpdateStatueEnum.Success;
                                break;
                            case "Failed":
                                response = UpdateStatueEnum.Failed;
                                break;
                            case "NoNetwork":
                                response = UpdateStatueEnum.NoNetwork;
                                break;
                            case "NetworkNotAllowAccess":
                                response = UpdateStatueEnum.NetworkNotAllowAccess;
                                break;
                            case "ServerRespondError":
                                response = UpdateStatueEnum.ServerRespondError;
                                break;
                            case "BadRequest":
                                response = UpdateStatueEnum.BadRequest;
                                break;
                            default:
                                response = UpdateStatueEnum.Failed;
                                break;
                        }
                        // update.xml is read whenever it exists, whatever status says. The old
                        // file was deleted at the start, so a file found here was created after
                        // this check began.
                        if (File.Exists(filePath))
                        {
                            List<UpdateInfo> updateList = ParseUpdateXml(filePath);                            
                            GetlatestUpdate(updateList, ref updateItem);
                        }
                    }
                    else
                    {
                        //calriVioUpdate.exe启动后未再运行的处理
                        if (!downloadProcess.HasExited)
                        {
                            downloadProcess.Kill();
                        }
                        response = UpdateStatueEnum.Failed;
                    }
                }                
                else
                {
                        //calriVioUpdate.exe不存在的处理
                        response = UpdateStatueEnum.NoDownLoadDLL;
                }
            }
            else
            {
                //清理当前的旧的文件时发生了错误
                response = UpdateStatueEnum.Failed;
            }
        }

        /// <summary>
        /// Takes the version of the first loaded assembly whose simple name equals ProgramAppName.
        /// This is the baseline that entries must exceed in ParseUpdateXml, where it is evaluated
        /// once per candidate element.
        /// </summary>
        private Version GetLocalAppVersion()
        {
            Version localversion = null;
            Assembly[] astArr = AppDomain.CurrentDomain.GetAssemblies();
            var versionArr = from ass in astArr
                             where ass.GetName().Name == ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName
                             select ass.GetName().Version;
            if (versionArr != null)
            {
                localversion = versionArr.First();
            }
            return localversion;
        }

        /// <summary>
        /// Picks the entry with the latest UpdateDateTime. Because the comparison is &lt;=, a tie
        /// goes to the later entry in the list: with A at 10:00, B at 12:00 and C at 12:00, C wins.
        /// The starting floor lets any ordinary date qualify, and a null or empty list leaves
        /// updateItem as passed in.
        /// </summary>
        private void GetlatestUpdate(List<UpdateInfo> updateList,ref UpdateInfo updateItem)
        {
            DateTime updateTime = new DateTime(1900, 01, 01, 0, 0, 0);
            if (updateList != null && updateList.Count > 0)
            {
                foreach (var item in updateList)
                {
                    if (updateTime <= item.UpdateDateTime)
                    {
                        updateTime = item.UpdateDateTime;
                        updateItem = item;
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous HTTP GET that streams the body into FilePath in 1 KB chunks. Append mode
        /// keeps any existing file content and writes the download after it. DoEvents runs between
        /// chunks so a WinForms message loop keeps pumping.
        /// </summary>
        public void DownFile(string FilePath, string StrUri,out UpdateStatueEnum response)
        {
            string strResult = "";
            HttpWebRequest hWebRequest = (HttpWebRequest)WebRequest.Create(StrUri);
            HttpWebResponse hWebResponse = null;
            try
            {
                hWebResponse = (HttpWebResponse)hWebRequest.GetResponse();
            }
            catch (WebException ex)
            {                
                // The failure kind is kept as the WebExceptionStatus name and mapped below; other
                // exception types are not caught here.
                strResult = ex.Status.ToString();
                hWebResponse = null;
            }

            if (hWebResponse != null)
            {
                long totalLength;
                totalLength = hWebResponse.ContentLength;           
                
                Stream smWrite = hWebResponse.GetResponseStream();
                Stream sResult = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.Write);  //打开文件流 

                long count = 0;            
                Byte[] downBytes = new Byte[1024];  //设置小段缓存用来存放数据 

                int bytesSize = smWrite.Read(downBytes, 0, downBytes.Length);
                while (bytesSize > 0)
                {   
                    count = bytesSize + count;
                    System.Windows.Forms.Application.DoEvents();
                    sResult.Write(downBytes, 0, bytesSize);//写入文件流
                    bytesSize = smWrite.Read(downBytes, 0, downBytes.Length);//从远程流里面读出
                }
                
                sResult.Close();//关闭文件流 
                smWrite.Close();//关闭http读流
                response = UpdateStatueEnum.Success;
            }
            else
            {
                // NameResolutionFailure becomes NoNetwork, ProtocolError (an HTTP error status,
                // for example) becomes ServerRespondError, ConnectFailure becomes
                // NetworkNotAllowAccess, and any other status becomes Failed.
                if (strResult == "NameResolutionFailure")
                {
                    response = UpdateStatueEnum.NoNetwork;
                }
                else if (strResult == "ProtocolError")
                {
                    response = UpdateStatueEnum.ServerRespondError;
                }
                else if (strResult == "ConnectFailure")
                {
                    response = UpdateStatueEnum.NetworkNotAllowAccess;
                }
                else
                {
                    response = UpdateStatueEnum.Failed;
                }
            }
        }

        /// <summary>
        /// 解析xml
        /// </summary>
        /// <param name="LocalConfPath"></param>
        private List<UpdateInfo> ParseUpdateXml(string LocalConfPath)
        {
            // Expected layout is root, then software elements with a name attribute, then update
            // elements. Only updates under the software named ProgramAppName whose version child
            // parses higher than the local version are kept.
            XDocument document = XDocument.Load(LocalConfPath);
            //根据应用名称获取符合要求的列表

            IEnumerable<XElement> updateList = from e in document.Root.Elements("software").Elements("update")
                                               where e.Parent.Attribute("name").Value.Trim() == ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName

                                               && new Version(e.Element("version").Value.ToString()) > GetLocalAppVersion()
                                               select e;
            // Returns null rather than an empty list when nothing matches; GetlatestUpdate accepts
            // either.
            List<UpdateInfo> resultList = null;
            
            UpdateInfo updateInfo = null;
            if (updateList != null && updateList.Count() > 0)
            {
                resultList = new List<UpdateInfo>();
                foreach (var item in updateList)
                {
                    updateInfo = new UpdateInfo();
                    //解析相关的对象
                    updateInfo.AppName = item.Element("name").Value.Trim();
                    updateInfo.AppVersion = new Version(item.Element("version").Value.Trim());
                    try
                    {
                        // An unparseable or absent datetime falls back to the current time, which
                        // beats any entry dated earlier in GetlatestUpdate.
                        updateInfo.UpdateDateTime = Convert.ToDateTime(item.Attribute("datetime").Value.Trim());
                    }
                    catch
                    {
                        updateInfo.UpdateDateTime = DateTime.Now;
                    }

                    try
                    {
                        updateInfo.ReleaseDateTime = Convert.ToDateTime(item.Element("release_date").Value.Trim());
                    }
                    catch
                    {
                        updateInfo.ReleaseDateTime = DateTime.Now;
                    }

                    // Only the exact text "1" marks a mandatory update; anything else gives false.
                    updateInfo.MustUpdate = item.Element("mustupdate").Value.Trim() == "1" ? true : false;

                    updateInfo.UpdateURI = item.Element("uri").Value.Trim();

                    // Release notes are looked up by this entry's raw datetime attribute text.
                    updateInfo.ReleaseLogList = GetUpdateLog(item.Attribute("datetime").Value.Trim(), item);

                    updateInfo.Remark = item.Element("remark").Value.Trim();               
                    resultList.Add(updateInfo);
                }
            }
            return resultList;
        }

        private List<ReleaseLog> GetUpdateLog(string datetime, XElement e)
        {
            List<ReleaseLog> retList = null;
            ReleaseLog releaseLog = null;

            // The culture from LanguageResManager is inserted into the XPath as the language
            // attribute value.
            var currentCulture = LanguageResManager.Culture;
                        
            // The path starts with "//", so it searches the whole document for update elements
            // with this datetime attribute, not only the elements below e.
            var logNodeList = from item in e.XPathSelectElements("//update[@datetime='" + datetime + "']/release_log/content[@language='" + currentCulture + "']")
                              select item;            

            if (logNodeList == null ||(logNodeList != null && logNodeList.Count() == 0))
            {
                // Falls back to en-US when the current culture has no content. For example, with a
                // de-DE culture and only en-US notes, the English notes are returned; if neither
                // language has entries, null is returned.
                logNodeList = from item in e.XPathSelectElements("//update[@datetime='" + datetime + "']/release_log/content[@language='en-US']")
                              select item;
            }            

            if (logNodeList != null && logNodeList.Count() > 0)
            {
                retList = new List<ReleaseLog>();
                foreach (var item in logNodeList)
                {
                    releaseLog = new ReleaseLog();
                    releaseLog.LogType = item.Attribute("type").Value.Trim();
                    // Display is true only for the exact lowercase text "true".
                    releaseLog.Display = item.Attribute("display").Value.Trim() == "true" ? true : false;
                    releaseLog.Detail = item.Value.Trim();
                    retList.Add(releaseLog);
                }
            }
            return retList;
        }

        /// <summary>
        /// 获取更新文件的缓存路径
        /// </summary>
        /// <returns></returns>
        private string GetUpdateCachePath()
        {
            // Stays empty when no app-data path is available. In that case no folder is created,
            // and callers combine file names with an empty base, giving a path relative to the
            // working directory.
            string tempPath = "";
            string appdata_path = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(appdata_path))
            {
                tempPath = Path.Combine(appdata_path, "AutoUpdate");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);                
                }
            }
            return tempPath;
        }

        private void GetLocalUpdateInfo()
        {
        }

        private void WriteUpdateXml()
        { 

        }

        #region IDisposable Members

        /// <summary>
        /// Forwards to the virtual OnDispose hook, which does nothing here.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion
    }
}
