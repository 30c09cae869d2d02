/*
 * Reads and changes the browser bookmarks on a connected device over its mobile sync service.
 * OpenMobileSync must run first, since it resolves the IPhone provider and creates the sync
 * channel that every request uses. Each public operation runs one complete session of plist
 * messages: a version exchange, opening the com.apple.Bookmarks data class, fetching records or
 * changes, an acknowledge loop, the change payload, finish and disconnect. QueryAllBookmarks fills
 * AllBookmarksDic, keyed by record id. PrepareModifyData takes the records it edits from that
 * cache, and PrepareInsetData checks new ids against it, so a query should come before modify and
 * insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using ToolsHelper.Plist;
using CalrivioPodLib;
using ToolsHelper.Tool;

namespace PhoneBrowseUI.MessageInformation
{
    public class Bookmark_Manager
    {
        private IPod iPod;
        /// <summary>
        /// Assigned only in OpenMobileSync when the file system returns a provider;
        /// CheckBookmarksValid reads from it directly.
        /// </summary>
        private IPhone iPhone;
        /// <summary>
        /// The channel behind SendMessageGetReply, which every session message uses; it stays null
        /// until OpenMobileSync creates it.
        /// </summary>
        private MobileSyncService mobieSync;
        private int increNum;
        /// <summary>
        /// Maps a record id to that record's field dictionary. QueryAllBookmarks replaces the
        /// contents, PrepareModifyData changes entries in place, and PrepareInsetData reads the
        /// keys to avoid reusing an id.
        /// </summary>
        private Dictionary<string, object> _allBookmarksDic = new Dictionary<string, object>();
        /// <summary>
        /// True only after OpenMobileSync obtained both a provider and a sync service;
        /// CloseMobileSync sets it back to false.
        /// </summary>
        private bool _isValid;

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        public Dictionary<string, object> AllBookmarksDic
        {
            get { return _allBookmarksDic; }
            set { _allBookmarksDic = value; }
        }


        public Bookmark_Manager(IPod ipod)
        {
            // Only the IPod is stored here; no connection to the device is opened until
            // OpenMobileSync runs.
            iPod = ipod;
        }

        #region 同步通道控制
        /// <summary>
        /// 与设备打开同步通道
        /// </summary>
        public void OpenMobileSync()
        {
            // GetProvider returns an object that is cast to IPhone, so a non-null provider of
            // another type makes the cast throw.
            object iPhone_ = iPod.FileSystem.GetProvider();
            if (iPhone_ != null)
            {
                iPhone = (IPhone)(iPhone_);
                // A null sync service leaves IsValid false, and so does a missing provider;
                // IsValid becomes true only when both exist.
                mobieSync = iPhone.CreateMobileSync();
                if (mobieSync != null)
                {
                    IsValid = true;
                    return;
                }
                IsValid = false;
                return;
            }
            IsValid = false;
            return;
        }

        /// <summary>
        /// 关闭同步通道
        /// </summary>
        public void CloseMobileSync()
        {
            if (mobieSync != null)
            {
                // IsValid is cleared only when a channel existed; the mobieSync reference itself
                // is kept.
                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }
        #endregion

        #region 检测书签是否可用
        /// <summary>
        /// 检测书签是否可用
        /// </summary>
        /// <returns></returns>
        public bool CheckBookmarksValid()
        {
            // The result starts as true, so a missing or empty plist, a root that is not a
            // dictionary, or the lack of a Bookmarks key all report bookmarks as usable.
            bool isValid = true;
            // Reads the com.apple.mobile.data_sync domain from the device as XML text, then turns
            // it back into bytes so the plist reader can parse it.
            string xmlStr = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            Byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlStr);
            object obj = PListReadWrite.readPlist(xmlBytes);
            Dictionary<string, object> dic_Data = null;
            if (obj != null)
            {
                dic_Data = obj as Dictionary<string, object>;
                if (dic_Data != null)
                {
                    if (dic_Data.Count() > 0)
                    {
                        if (dic_Data.ContainsKey("Bookmarks"))
                        {
                            Dictionary<string, object> dic_bookmark = (Dictionary<string, object>)dic_Data["Bookmarks"];
                            if (dic_bookmark != null)
                            {
                                List<object> list_accountNames = null;
                                if (dic_bookmark.ContainsKey("AccountNames"))
                                {
                                    list_accountNames = (List<object>)dic_bookmark["AccountNames"];
                                }
                                // The string "iCloud" in AccountNames turns the result false and
                                // skips the Sources check; for example, AccountNames ["iCloud"]
                                // returns false without reading Sources, while AccountNames
                                // ["Local"] with Sources ["iCloud"] also returns false.
                                if (list_accountNames != null && list_accountNames.Contains("iCloud"))
                                {
                                    isValid = false;
                                }
                                if (isValid)
                                {
                                    List<object> list_sources = null;
                                    if (dic_bookmark.ContainsKey("Sources"))
                                    {
                                        list_sources = (List<object>)dic_bookmark["Sources"];
                                    }
                                    if (list_sources != null && list_sources.Contains("iCloud"))
                                    {
                                        isValid = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return isValid;
        }

        #endregion

        #region 查询所有书签
        /// <summary>
        /// 获取所有书签
        /// </summary>
        public void QueryAllBookmarks()
        {
            // Earlier results are cleared first, so a record deleted on the device does not stay
            // cached after a new query.
            if (AllBookmarksDic.Keys.Count > 0)
                AllBookmarksDic.Clear();

            List<object> sendMsgList = null;
            List<object> replyMsg = null;
            string sendMsg = "";

            #region 发送1向手机发送握手协议
            sendMsgList = new List<object>();
            // The version exchange opens the session; its reply is read but not inspected.
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送2
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            // In this session "---" goes where the change sessions send "Bookmarks-Device-Anchor",
            // followed by the current local time and the number 106.
            sendMsgList.Add("---");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送3向手机发送获取所有书签请求
            sendMsgList = new List<object>();
            // This asks for every record rather than just the changes; that is what separates a
            // query from the edit sessions.
            sendMsgList.Add("SDMessageGetAllRecordsFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送4向手机发送确认
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            // The reply to the first acknowledge carries the first batch of records, which is read
            // just below before the loop asks for more.
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion
            // GetDictionaryFromReply returns the last dictionary in the reply, or null when the
            // reply has none.
            Dictionary<string, object> dicBookmarks = GetDictionaryFromReply(replyMsg);
            if (dicBookmarks != null)
            {
                if (dicBookmarks != null && dicBookmarks.Keys.Count() > 0)
                {
                    Dictionary<string, object> dic_temp = null;
                    foreach (KeyValuePair<string, object> item in dicBookmarks)
                    {
                        // Each record value is cast to a dictionary, so every record in the reply
                        // must be a dictionary.
                        dic_temp = (Dictionary<string, object>)item.Value;
                        // The indexer overwrites an id that has already been stored, whereas Add
                        // would throw on a duplicate id.
                        AllBookmarksDic[item.Key] = dic_temp;
                    }
                }
            }
            // Keeps resending the acknowledge message until there is no reply or a reply's first
            // element is SDMessageDeviceReadyToReceiveChanges. The records of each reply in
            // between are added to AllBookmarksDic.
            while (true)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg == null || replyMsg[0].ToString().Trim() == "SDMessageDeviceReadyToReceiveChanges")
                {
                    break;
                }
                dicBookmarks = GetDictionaryFromReply(replyMsg);
                if (dicBookmarks != null)
                {
                    foreach (KeyValuePair<string, object> item in dicBookmarks)
                    {
                        // Later batches are merged the same way, so a record id sent twice keeps
                        // the last version.
                        AllBookmarksDic[item.Key] = (Dictionary<string, object>)item.Value;
                    }
                }
            }

            #region 发送5
            sendMsgList = new List<object>();
            // The finish and finished-session messages close the data class session; their replies
            // are not used.
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送6
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送8向手机发送message disconnect,关闭同步通道
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            // The disconnect is the only message sent with waitingReply false.
            replyMsg = SendMessageGetReply(sendMsg, false);
            #endregion
        }
        #endregion

        #region 删除指定的书签
        /// <summary>
        /// 删除指定的书签
        /// </summary>
        /// <param name="delBookmarksIDList">需要删除的书签的关键字</param>
        /// <returns></returns>
        public bool DelBookmarks(List<object> delBookmarksIDList)
        {
            // Runs a change session: after the handshake it requests changes instead of all
            // records and drains the acknowledge loop before sending the deletions. It returns
            // true on every normal return, whatever the replies contained.
            List<object> sendMsgList = null;
            List<object> replyMsg = null;
            string sendMsg = "";

            #region 发送1向手机发送握手协议
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送2
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            // Every edit session sends this anchor string with the current time, 106 and the
            // empty-parameter marker.
            sendMsgList.Add("Bookmarks-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送3向手机请求变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送4向手机确认变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            bool isEnd = false;
            // Resends the acknowledge message until some element of a reply is the boolean false.
            // Replies without a false go round again; a null reply ends the loop.
            while (!isEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg != null)
                {
                    foreach (object item in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if ((bool)item == false)
                            {
                                isEnd = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            #endregion

            #region 发送5向手机发送要删除的书签
            // PrepareDelData maps each id to the empty-parameter marker; the device's reply to
            // this payload is not checked.
            sendMsgList = PrepareDelData(delBookmarksIDList);
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送6向手机发送结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送7向手机发送会话结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送8向手机发送message disconnect,关闭同步通道
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, false);
            #endregion
            return true;
        }
        #endregion

        #region 修改手机上的书签
        /// <summary>
        /// 修改手机上的书签
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="url">网址</param>
        /// <param name="orgBookmarkKey">原书签关键字</param>
        /// <param name="isFolder">是否为文件夹</param>
        /// <returns></returns>
        public bool ModifyBookmark(string title, string url, string orgBookmarkKey, bool isFolder)
        {
            // Follows the same steps as DelBookmarks, then sends a ping and a second changes
            // request before the change payload. The payload is built from the cached record, so
            // it needs an earlier QueryAllBookmarks that loaded orgBookmarkKey. The method returns
            // true on every normal return.
            List<object> sendMsgList = null;
            List<object> replyMsg = null;
            string sendMsg = "";

            #region 发送1向手机发送握手协议
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送2
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsgList.Add("Bookmarks-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送3向手机请求变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送4向手机确认变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            bool isEnd = false;
            while (!isEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg != null)
                {
                    foreach (object item in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if ((bool)item == false)
                            {
                                isEnd = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            #endregion

            #region 发送5
            sendMsgList = new List<object>();
            // The ping text and the repeated changes request below come before the ProcessChanges
            // payload in both ModifyBookmark and InsertBookmark.
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送6向手机发送可以开始传输
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送7向手机发送修改的书签
            // If orgBookmarkKey is not in the cache, the payload still goes out, carrying an empty
            // change dictionary.
            sendMsgList = PrepareModifyData(title, url, orgBookmarkKey, isFolder);
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送8向手机发送结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送9向手机发送会话结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送10向手机发送message disconnect,关闭同步通道
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, false);
            #endregion
            return true;
        }
        #endregion

        #region 准备修改书签的数据
        /// <summary>
        /// Edits the cached record in place and sends the whole record back, so fields other than
        /// name and url reach the device unchanged. AllBookmarksDic shows the new values before the
        /// device replies. For example, record "A" {name "Old", url "u1"} with title "New", url
        /// "u2" and isFolder false is sent as {"A": {name "New", url "u2"}}, and with isFolder true
        /// only the name changes.
        /// </summary>
        private List<object> PrepareModifyData(string title, string url, string orgNoteKey, bool isFolder)
        {
            List<object> toReturn = new List<object>();
            toReturn.Add("SDMessageProcessChanges");
            toReturn.Add("com.apple.Bookmarks");

            Dictionary<string, object> dic_ProcessChanger = new Dictionary<string, object>();
            if (AllBookmarksDic.ContainsKey(orgNoteKey))
            {
                Dictionary<string, object> dic_old = (Dictionary<string, object>)AllBookmarksDic[orgNoteKey];
                if (!isFolder)
                    dic_old["url"] = url;
                dic_old["name"] = title;
                dic_ProcessChanger[orgNoteKey] = dic_old;
            }
            toReturn.Add(dic_ProcessChanger);
            // The false flag and the empty-parameter marker end all three ProcessChanges payloads
            // built in this class.
            toReturn.Add(false);
            toReturn.Add("___EmptyParameterString___");
            return toReturn;
        }
        #endregion

        #region 插入新的书签
        /// <summary>
        /// 插入新的书签
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="url">网址</param>
        /// <param name="fatherlist">父文件夹关键字</param>
        /// <param name="folder">是否为文件夹</param>
        /// <returns>始终为null</returns>
        public Dictionary<string, object> InsertBookmark(string title, string url, List<string> fatherlist, bool folder)
        {
            // Runs the same message sequence as ModifyBookmark; only the payload differs, built by
            // PrepareInsetData with a new record id. Nothing assigns toReturn.
            Dictionary<string, object> toReturn = null;
          
            List<object> sendMsgList = null;
            List<object> replyMsg = null;
            string sendMsg = "";

            #region 发送1向手机发送握手协议
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送2
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsgList.Add("Bookmarks-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送3向手机请求变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送4向手机确认变更
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            bool isEnd = false;
            while (!isEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg != null)
                {
                    foreach (object item in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if ((bool)item == false)
                            {
                                isEnd = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            #endregion

            #region 发送5
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送6向手机发送可以开始传输
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送7向手机发送添加的书签
            sendMsgList = PrepareInsetData(title, url, fatherlist, folder);
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送8向手机发送结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送9向手机发送会话结束
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Bookmarks");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, true);
            #endregion

            #region 发送10向手机发送message disconnect,关闭同步通道
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendMsgList);
            replyMsg = SendMessageGetReply(sendMsg, false);
            #endregion

            return toReturn;
        }
        #endregion

        #region 准备添加书签的数据
        private List<object> PrepareInsetData(string title, string url, List<string> fatherlist, bool folder)
        {
            List<object> toReturn = new List<object>();

            toReturn.Add("SDMessageProcessChanges");
            toReturn.Add("com.apple.Bookmarks");

            #region 第一个字典参数
            // Builds a random record id: 16 non-zero random bytes become 32 uppercase hex digits
            // once BitConverter's hyphens are removed. Hyphens are then inserted at 8, 13, 18 and
            // 23; each index counts the hyphens already added, so
            // "0123456789ABCDEF0123456789ABCDEF" becomes "01234567-89AB-CDEF-0123-456789ABCDEF". A
            // new id is drawn whenever the result is already a cached key.
            string orgNoteKey = "x";
            while (true)
            {
                byte[] orgNoteKeys = new byte[16];
                System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
                rng.GetNonZeroBytes(orgNoteKeys);
                orgNoteKey = BitConverter.ToString(orgNoteKeys).Replace("-", "");
                for (int i = 8; i < 24; i += 5)
                {
                    orgNoteKey = orgNoteKey.Insert(i, "-");
                }
                if (AllBookmarksDic.ContainsKey(orgNoteKey))
                {
                    continue;
                }
                else
                    break;
            }


            Dictionary<string, object> dic_ProcessChanger = new Dictionary<string, object>();

            // A new record carries its name and its entity name, either Folder or Bookmark; only
            // bookmarks get a url.
            Dictionary<string, object> dic_Entry = new Dictionary<string, object>();
            dic_Entry["name"] = title;
            if (folder)
            {
                dic_Entry["com.apple.syncservices.RecordEntityName"] = "com.apple.bookmarks.Folder";
            }
            else
            {
                dic_Entry["com.apple.syncservices.RecordEntityName"] = "com.apple.bookmarks.Bookmark";
                dic_Entry["url"] = url;
            }
            // Every inserted entry gets position 100, whatever its parent.
            dic_Entry["position"] = 100;
            // A parent key is written only for a non-empty fatherlist, and the ids are copied into
            // a new List<object>; a null or empty list sends the record without a parent.
            if (fatherlist != null && fatherlist.Count > 0)
            {
                List<object> list = new List<object>();
                foreach (var item in fatherlist)
                {
                    list.Add(item);
                }
                dic_Entry["parent"] = list;
            }
            // The new record is not added to AllBookmarksDic, so it counts in the id collision
            // check only after the next QueryAllBookmarks.
            dic_ProcessChanger[orgNoteKey] = dic_Entry;
            #endregion
            toReturn.Add(dic_ProcessChanger);
            toReturn.Add(false);
            toReturn.Add("___EmptyParameterString___");

            return toReturn;
        }
        #endregion

        #region 发送信息，同时获取回复
        /// <summary>
        /// 发送信息，同时获取回复
        /// </summary>
        /// <param name="SendMsg">发送的信息</param>
        /// <param name="waitingReply">是否等待回复</param>
        /// <returns></returns>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            // Sends one XML plist through mobieSync and parses the reply bytes as a plist whose
            // root is cast to a list. A null reply gives null, which ends the acknowledge loops in
            // every session method. A root that is not a list makes the cast throw.
            List<object> retList = null;
            byte[] replyMessage = null;
            replyMessage = mobieSync.SendReciveMessage(SendMsg, waitingReply);
            if (replyMessage != null)
            {
                retList = (List<object>)ToolsHelper.Plist.PListReadWrite.readPlist(replyMessage);
            }
            return retList;
        }
        #endregion

        #region 从返回的信息里取得数据
        /// <summary>
        /// Scans every element of the reply and keeps the last dictionary it finds, so [string,
        /// dict1, dict2] yields dict2. A null reply or a reply without any dictionary gives null.
        /// </summary>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> retNoteDic = null;
            if (replyMessage != null)
            {
                foreach (object item in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(item.GetType()))
                    {
                        retNoteDic = (Dictionary<string, object>)item;
                    }
                }
            }
            return retNoteDic;
        }
        #endregion

        #region 发送5向手机发送要删除的书签
        /// <summary>
        /// Each id must be a string, because the foreach casts every element. Duplicate ids become
        /// one key, and an empty list sends an empty change dictionary.
        /// </summary>
        private List<object> PrepareDelData(List<object> delBookmarksIDList)
        {
            List<object> toReturn = new List<object>();
            toReturn.Add("SDMessageProcessChanges");
            toReturn.Add("com.apple.Bookmarks");
            Dictionary<string, object> dic_ProcessChanger = new Dictionary<string, object>();
            foreach (string delNoteKey in delBookmarksIDList)
            {
                dic_ProcessChanger[delNoteKey] = "___EmptyParameterString___";
            }
            toReturn.Add(dic_ProcessChanger);
            toReturn.Add(false);
            toReturn.Add("___EmptyParameterString___");
            return toReturn;
        }
        #endregion
    }
}
