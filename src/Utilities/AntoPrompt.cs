/*
 * Fetches a news configuration XML file through a separate updater process and parses it into
 * software, trigger and per-language display models. DownLoadNewsFiles clears the cached file at
 * LocalNewsPath, restarts the updater, waits for it to appear through WMI, then talks to it over a
 * local named pipe in three steps: a ready handshake, a plist-style message naming the destination
 * file and the source URI, and a quit message. The updater's reply word becomes the returned
 * status. DownLoadXMlAnalyzeContent then reads that same cached file, and QueryInfo and QueryMode
 * turn each trigger and its mode block into TriggerInfo and ModeInfo objects. Until a download has
 * written the file, parsing returns null.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using NamePipe;
using ToolsHelper.Plist;
using System.Management;
using PhoneBrowseUI.Model;

namespace PhoneBrowseUI.Utilities
{
    public class AntoPrompt
    {
         // 消息文件名称
        private string _localNewsPath;
        /// <summary>
        /// Public and settable, so parsing can be pointed at another file; every method reads it at
        /// call time rather than caching it.
        /// </summary>
        public string LocalNewsPath
        {
            get { return _localNewsPath; }
            set { _localNewsPath = value; }
        }

        public AntoPrompt()
        {
            // Computing the path also creates the AutoUpdate folder when it is missing, so
            // constructing the object already touches the file system.
            LocalNewsPath = System.IO.Path.Combine(GetUpdateCachePath(), "infomer.xml");
           
        }

        public void DeleteFile()
        {
            // Unlike DownLoadNewsFiles, a failed delete here, such as a locked file, throws to the
            // caller.
            if (System.IO.File.Exists(LocalNewsPath))
            {
                System.IO.File.Delete(LocalNewsPath);
            }
        }

        /// <summary>
        /// 下载消息的配置文件
        /// </summary>
        /// <param name="UpdatePath"></param>
        /// <returns></returns>
        public UpdateStatueEnum DownLoadNewsFiles(string UpdatePath)
        {
            // The old file is removed first so that a later parse cannot read stale content; if
            // the delete throws, nothing is started and the method returns Failed.
            bool isdeletefile = true;
            if (System.IO.File.Exists(LocalNewsPath))
            {
                try
                {
                    System.IO.File.Delete(LocalNewsPath);
                }
                catch (Exception ex)
                {
                    isdeletefile = false;
                }
            }
            if (isdeletefile)
            {
                // The updater must sit in the application's base directory; when it is absent the
                // result is NoDownLoadDLL and no process is touched.
                string update_app = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "calriVioUpdate.exe");
                if (File.Exists(update_app))
                {
                    // Every running instance is killed first so that only the newly started one
                    // can answer the pipe.
                    Process[] procs = Process.GetProcessesByName("calriVioUpdate");
                    foreach (Process pro in procs)
                    {
                        pro.Kill();
                    }
                    ProcessStartInfo startInfo = new ProcessStartInfo(update_app);
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.Arguments = "calriVioUpdate";
                    Process proc = System.Diagnostics.Process.Start(startInfo);
                    // FilePath tells the updater where to save and URI where to fetch from; both
                    // are concatenated into the markup exactly as given.
                    string address = "<?xml version=\"1.0\" encoding=\"utf-8\"?><plist><FilePath>" + LocalNewsPath + "</FilePath><URI>" + UpdatePath + "</URI></plist>";
                    IInterProcessConnection pipeClientfile = null;
                    int counttime = 0;
                    string result = "";
                    int waittime = 0;
                    bool CanDownload = false;
                    // Polls WMI once a second for the updater: waittime takes the values 1 to 9
                    // before the tenth increment breaks, so there are at most nine queries, about
                    // nine seconds. Finding the process sets CanDownload and leaves the loop at
                    // once.
                    while (true)
                    {
                        waittime++;
                        if (waittime >= 10)
                        {
                            break;
                        }
                        using (ManagementObjectSearcher exeSearcher = new ManagementObjectSearcher("Select * From Win32_Process Where Name=\"calriVioUpdate.exe\""))
                        using (ManagementObjectCollection collection = exeSearcher.Get())
                        {
                            if (collection.Count > 0)
                            {
                                CanDownload = true;
                                break;
                            }
                        }
                        if (CanDownload)
                        {
                            Thread.Sleep(1000);
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    // An extra second passes whether or not the process was found.
                    Thread.Sleep(1000);
                    if (CanDownload)
                    {
                        try
                        {
                            // "." names the local machine, and the pipe name is DownLoadFile.
                            pipeClientfile = new ClientPipeConnection("DownLoadFile", ".");
                            // Handshake: counttime reaches 6 on the sixth pass, so there are at
                            // most five attempts, each a fresh connect, write "ready", read and
                            // close, 500 ms apart. A thrown attempt resets result to empty and the
                            // loop tries again.
                            while (result != "ready")
                            {
                                counttime++;
                                if (counttime >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    pipeClientfile.Connect();
                                    pipeClientfile.Write("ready");
                                    result = pipeClientfile.Read();
                                    pipeClientfile.Close();
                                    if (result == "ready")
                                    {
                                        break;
                                    }
                                }
                                catch
                                {

                                    result = "";
                                }
                                Thread.Sleep(500);
                            }
                            // After the handshake the request goes out on a new connection and the
                            // updater's reply is kept in result; a third connection sends quit,
                            // and no reply is read after it.
                            if (result == "ready")
                            {
                                pipeClientfile.Connect();
                                pipeClientfile.Write(address);
                                result = pipeClientfile.Read();
                                pipeClientfile.Close();
                                pipeClientfile.Connect();
                                pipeClientfile.Write("quit");
                                pipeClientfile.Close();

                            }
                            else
                            {
                                // No handshake within five tries: the pipe is disposed and the
                                // updater is killed if it is still running. result keeps its last
                                // non-ready value, usually empty.
                                pipeClientfile.Dispose();
                                if (!proc.HasExited)
                                {
                                    proc.Kill();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception, including one from the exchange after the handshake,
                            // is logged as FATAL and the updater is killed. result keeps its last
                            // value, so a reply already read before the throw still decides the
                            // return.
                            pipeClientfile.Dispose();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.FATAL);
                            if (!proc.HasExited)
                            {
                                proc.Kill();
                            }
                        }
                        // Reply words map one to one onto the enum; any other text, including
                        // empty or "ready", gives Failed.
                        switch (result)
                        {
                            case "Success":
                                return UpdateStatueEnum.Success;
                            case "Failed":
                                return UpdateStatueEnum.Failed;
                            case "NoNetwork":
                                return UpdateStatueEnum.NoNetwork;
                            case "NetworkNotAllowAccess":
                                return UpdateStatueEnum.NetworkNotAllowAccess;
                            case "ServerRespondError":
                                return UpdateStatueEnum.ServerRespondError;
                            case "BadRequest":
                                return UpdateStatueEnum.BadRequest;
                            default:
                                return UpdateStatueEnum.Failed;
                        }
                    }
                    else
                    {
                        // The updater never showed up in WMI within the polling window, so the
                        // started process is killed if it is alive and Failed is returned.
                        if (!proc.HasExited)
                        {
                            proc.Kill();
                        }
                        return UpdateStatueEnum.Failed;
                    }
                }
                else
                {
                    return UpdateStatueEnum.NoDownLoadDLL;
                }
            }
            else
            {
                return UpdateStatueEnum.Failed;
            }
        }

        /// <summary>
        /// 下载xml文件中的解析内容
        /// </summary>
        public SoftwareInfomer DownLoadXMlAnalyzeContent(string QueryXmlNodeName,string QueryVersion)
        {
            // Returns null for an empty node name, path or version, a missing file, no newsinfo
            // with that version, or no software with that name; otherwise it returns the filled
            // object.
            SoftwareInfomer SoftInfomation = new SoftwareInfomer();
            if (string.IsNullOrEmpty(QueryXmlNodeName)) return null;
            if (string.IsNullOrEmpty(LocalNewsPath)) return null;
            if (!System.IO.File.Exists(LocalNewsPath)) return null;
            
            if (string.IsNullOrEmpty(QueryVersion)) return null;
            SoftInfomation.SoftwareName = QueryXmlNodeName;

            if (System.IO.File.Exists(LocalNewsPath))
            {
                // XDocument.Load throws on malformed XML, and nothing here catches it.
                XDocument newsNode = XDocument.Load(LocalNewsPath);

                // order.Document is the whole loaded document, so a match only proves that some
                // newsinfo carries this version; XmlNode is the full file again.
                XDocument XmlNode = (from order in newsNode.Descendants("newsinfo")
                                     where (string)order.Attribute("version") == QueryVersion
                                     select order.Document).FirstOrDefault();
                // 先找版本
                if (XmlNode!=null)
                {
                    // Takes the version attribute of the first newsinfo element in the document.
                    SoftInfomation.Version = (from node in XmlNode.Descendants("newsinfo")
                            select (string)node.Attribute("version")).FirstOrDefault();
                    // The matched software element is copied into its own document, so later
                    // target and trigger lookups stay within that entry.
                    XDocument softwareNode = (from customer in XmlNode.Descendants("software")
                                                 where (string)customer.Attribute("name") == QueryXmlNodeName
                                                 select new XDocument(customer)).FirstOrDefault();
                    // The software search spans every newsinfo element and keeps the first
                    // software whose name matches; finding none returns null.
                    if (softwareNode == null) return null;
                    // TargetName comes from the first target element, while the triggers below are
                    // gathered from all targets.
                    SoftInfomation.TargetName = (from node in softwareNode.Descendants("target")
                                        select (string)node.Attribute("name")).FirstOrDefault();

                    // Every trigger needs a name attribute, since .Value is read directly; a
                    // trigger without one throws once the sequence is enumerated.
                    IEnumerable<Named<string>> TriggerNode = from order in softwareNode.Descendants("target").Descendants("trigger")
                                                             select new Named<string>(order.Attribute("name").Value);

                    if (TriggerNode != null)
                    {
                        if (TriggerNode.Count() > 0)
                        {
                            // The query is lazy, so Count() and this loop each run it again.
                            // Duplicate trigger names each add an entry, but QueryInfo fills every
                            // one of them from the first trigger with that name.
                            foreach (var node in TriggerNode)
                            {
                                TriggerInfo ti = QueryInfo(softwareNode, node.Name);
                                SoftInfomation.AddTriggerItem(ti);
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return SoftInfomation;
        }

        /// <summary>
        /// Builds one TriggerInfo from the first trigger under any target whose name matches; with
        /// no such trigger, or one with no children, only TriggerName is set. Example: children
        /// newsid 7, wait 3 and display 2 give NewsId "7", Wait "3" and Display "2", kept as
        /// strings.
        /// </summary>
        private TriggerInfo QueryInfo(XDocument softwareNode,string name)
        {
            TriggerInfo TrgerInfo = new TriggerInfo();
            TrgerInfo.TriggerName = name;
            IEnumerable<XElement> Xnodes = (from order in softwareNode.Descendants("target").Descendants("trigger")
                                           where order.Attribute("name").Value == name
                                            select order.Elements()).FirstOrDefault();

            if (Xnodes == null || Xnodes.Count() == 0) return TrgerInfo;

            // Children are matched by exact element name; unknown names are ignored, and a
            // repeated name overwrites the earlier value.
            foreach (XElement node in Xnodes)
            {
                if (node.Name == "newsid")
                {
                    TrgerInfo.NewsId = node.Value;
                }
                else if (node.Name == "wait")
                {
                    TrgerInfo.Wait = node.Value;
                }
                else if (node.Name == "display")
                {
                    TrgerInfo.Display = node.Value;
                }
                else if (node.Name == "mode")
                {
                    // A mode needs a non-empty name attribute and at least one child; otherwise
                    // ModeItem keeps whatever TriggerInfo starts with.
                    string modename = node.Attribute("name")!=null? node.Attribute("name").Value:"";
                    if (!String.IsNullOrEmpty(modename))
                    {
                        if (node.Elements() != null && node.Elements().Count() > 0)
                        {
                            TrgerInfo.ModeItem = QueryMode(modename, node.Elements());
                        }
                    }
                }

            }
            return TrgerInfo;
        }

        /// <summary>
        /// Each child of the mode element becomes one LanguageMode keyed by its language attribute,
        /// which is empty when absent, and each grandchild is then read by its name.
        /// </summary>
        private ModeInfo QueryMode(string ModeName,IEnumerable<XElement> XnodeList)
        {
            ModeInfo _modeinfo = new ModeInfo();
            _modeinfo.ModeName = ModeName;
            if (XnodeList != null && XnodeList.Count()>0)
            {
                foreach (XElement _node in XnodeList)
                {
                    LanguageMode LangMode = new LanguageMode();
                    LangMode.LangName = _node.Attribute("language") != null ? _node.Attribute("language").Value : "";

                    foreach (XElement node in _node.Elements())
                    {
                        string name = node.Name.ToString();
                        if (name == "width")
                        {
                            LangMode.Width = (!string.IsNullOrEmpty(node.Value)) ? Convert.ToDouble(node.Value) : 0;
                        }
                        else if (name == "height")
                        {
                            LangMode.Heigth = (!String.IsNullOrEmpty(node.Value)) ? Convert.ToDouble(node.Value) : 0;
                        }
                        else if (name == "head")
                        {
                            LangMode.Head = node.Value;
                        }
                        else if (name == "url")
                        {
                            LangMode.LinkUrl = node.Value;
                        }
                        else if (name.Contains("p") || name.Contains("btn"))
                        {
                            // Reached for any other element whose name contains a lowercase p or
                            // btn, after the width, height, head and url checks, for example p1,
                            // btn2 or tip.
                            AttributeContent _att = new AttributeContent();
                            _att.AttributeName = name;
                            if (node.Attribute("id") != null)
                            {
                                // An empty id gives 0 and an absent id leaves the AttributeContent
                                // default. The same pattern follows for the other attributes: an
                                // empty size gives 12, an empty color #000, an empty bold false
                                // and an empty align left.
                                _att.AttributeID = !string.IsNullOrEmpty(node.Attribute("id").Value) ? Convert.ToInt32(node.Attribute("id").Value) : 0;
                            }
                            if (node.Attribute("size") != null)
                            {
                                _att.FontSize = !string.IsNullOrEmpty(node.Attribute("size").Value) ? Convert.ToInt32(node.Attribute("size").Value) : 12;
                            }
                            if (node.Attribute("color") != null)
                            {
                                _att.FontColor = !string.IsNullOrEmpty(node.Attribute("color").Value) ? node.Attribute("color").Value : "#000";
                            }
                            if (node.Attribute("bold") != null)
                            {
                                // Convert.ToBoolean accepts true or false in any letter case; any
                                // other text throws FormatException.
                                _att.FontBold = !string.IsNullOrEmpty(node.Attribute("bold").Value) ? Convert.ToBoolean(node.Attribute("bold").Value) : false;
                            }
                            if (node.Attribute("align") != null)
                            {
                                _att.FontAlign = !string.IsNullOrEmpty(node.Attribute("align").Value) ? node.Attribute("align").Value : "left";
                            }
                            // Section is the default; any name containing btn switches to Button,
                            // so btnp becomes a Button.
                            _att.AttributeType = AttributeType.Section;
                            _att.AttributeValue = node.Value;
                            
                            if (name.Contains("btn"))
                            {
                                _att.AttributeType = AttributeType.Button;
                                if (node.Attribute("text") != null)
                                {
                                    _att.AttributeText = !string.IsNullOrEmpty(node.Attribute("text").Value) ? node.Attribute("text").Value : "";
                                }
                            }
                            LangMode.AttributeContentList.Add(_att);
                        }

                    }
                    _modeinfo.LanguageList.Add(LangMode);
                }

            }
            return _modeinfo;
            
        }

        /// <summary>
        /// Lowercases the name, then tests for title, p and btn in that order. For example, BTN2
        /// gives Button, but pbtn gives Section because the p test comes first; null or empty gives
        /// Unknown.
        /// </summary>
        private AttributeType CheckAttributeType(string AttributeName)
        {
            if (!string.IsNullOrEmpty(AttributeName))
            {
                string name = AttributeName.ToString().ToLower();
                if (name == "title")
                    return AttributeType.Title;
                else if (name.Contains("p"))
                    return AttributeType.Section;
                else if(name.Contains("btn"))
                    return AttributeType.Button;
                else 
                    return AttributeType.Unknown;
            }
            else
                return AttributeType.Unknown;
        }

        /// <summary>
        /// 获取缓存文件路径
        /// </summary>
        /// <returns></returns>
        public string GetUpdateCachePath()
        {
            // Returns the AutoUpdate folder under the CommonTools path, creating it on demand. An
            // empty path is returned unchanged, and Path.Combine in the constructor then yields
            // the bare file name, resolved against the working directory.
            string appDataPath = CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(appDataPath))
            {
                appDataPath = System.IO.Path.Combine(appDataPath, "AutoUpdate");
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
            }
            return appDataPath;
        }
    }

}
