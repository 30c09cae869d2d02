/*
 * Reads, adds, changes and deletes notes on a connected device by exchanging property-list
 * messages with its mobile sync service, one request and one reply at a time. OpenMobileSync must
 * run first: it takes the device's file system provider as an IPhone and creates the sync service,
 * and SendMessageGetReply sends every message through that service. Each insert, modify and delete
 * runs a whole session of its own: a version exchange, a sync request for com.apple.Notes,
 * acknowledgements resent until a reply holds a boolean false, one SDMessageProcessChanges message
 * built by a Prepare helper, then finish and disconnect messages. QueryAllNotes fills AllNotesDic
 * with the device's records, and PrepareModifyData edits records taken from that cache, so a
 * modify by key depends on an earlier query. When the reply to a modify shows failure, ModifyNotes
 * reopens the service, deletes the note and inserts it again.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

using IPhoneConnector;
using CalrivioPodLib;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.MessageInformation
{
    /// <summary>
    /// Keeps one device and one sync service per instance, and every message method shares them, so
    /// the sessions run one after another on the same service and are not meant to overlap.
    /// </summary>
    public class Note_Manager
    {
       
        #region property

        private IPod iPod;
        private IPhone iPhone;
        /// <summary>
        /// Created by OpenMobileSync and used by SendMessageGetReply for every send; none of the
        /// message methods check it first, so calling them before a successful OpenMobileSync ends
        /// in a null reference.
        /// </summary>
        private MobileSyncService mobieSync;
        private int increNum = 0;

        /// <summary>
        /// Maps each record key returned by the device to its record dictionary. QueryAllNotes
        /// replaces the contents on every call, and PrepareModifyData changes the cached records in
        /// place, so after a modify the cache shows the new content whatever the device answered.
        /// </summary>
        public Dictionary<string, object> AllNotesDic {
            get { return _allNotesDic; }
            set { _allNotesDic = value; }
        
        }
        private Dictionary<string, object> _allNotesDic = new Dictionary<string, object>();

        private bool _isValid;
        /// <summary>
        /// Becomes true only when OpenMobileSync gets both a provider and a sync service, and false
        /// after CloseMobileSync; the message methods do not read it, so callers must check it
        /// themselves.
        /// </summary>
        public bool IsValid {

            get
            {
                return _isValid;
            }
            set {
                _isValid = value;
            }
            
        }
        #endregion

        /// <summary>
        /// Only stores the device; no service is opened until OpenMobileSync is called.
        /// </summary>
        public Note_Manager(IPod ipod)
        {
            iPod = ipod;
        }

        /// <summary>
        /// Builds a new sync service on every call, replacing the old reference, which is why
        /// ModifyNotes can call it again after a session has been disconnected.
        /// </summary>
        public void OpenMobileSync()
        {
            object obj = iPod.FileSystem.GetProvider();
            if (obj != null)
            {
                // The cast throws if the provider is some other type, so this path assumes the
                // file system belongs to a phone-class device.
                iPhone = (IPhone)obj;
                mobieSync = iPhone.CreateMobileSync();
                if (mobieSync != null)
                {
                    IsValid = true;
                }
                else
                {
                    IsValid = false;
                }
            }
            else {
                IsValid = false;
            }
        }

        /// <summary>
        /// Stops the service and clears IsValid, but the field still holds the stopped service, so
        /// a later send goes to that object unless OpenMobileSync runs again first.
        /// </summary>
        public void CloseMobileSync() {

            if (mobieSync != null) {

                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }


        /// <summary>
        /// Reports whether notes can be synced here: it returns false when the device's data_sync
        /// settings list the string iCloud among the Notes accounts or sources, and true otherwise,
        /// including when there is no Notes entry at all. It uses the iPhone field, so
        /// OpenMobileSync must have run first.
        /// </summary>
        public bool CheckNotesValid()
        {
            bool isValid = true;
            // Asks the device for the whole com.apple.mobile.data_sync domain as a property-list
            // string, which is then turned into UTF-8 bytes so the plist reader can parse it.
            string lockDownFile = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            byte[] data = Encoding.UTF8.GetBytes(lockDownFile);
            object tempObj = ToolsHelper.Plist.PListReadWrite.readPlist(data);
            Dictionary<string, object> tempLockDown = null;
            if (tempObj != null) {
                tempLockDown = tempObj as Dictionary<string, object>;
            }
            // A reply that does not parse to a dictionary, an empty dictionary, or one with no
            // Notes key leaves the result at true.
            if (tempLockDown != null && tempLockDown.Keys.Count() > 0 && tempLockDown.ContainsKey("Notes"))
            {
                Dictionary<string, object> tempNotesDic = (Dictionary<string, object>)tempLockDown["Notes"];
                if (tempNotesDic != null)
                {
                    // The indexer throws if the Notes dictionary has no AccountNames key, and the
                    // cast throws if that value is not a list, so this relies on the device
                    // sending both in this shape.
                    List<object> accountList = (List<object>)tempNotesDic["AccountNames"];
                    if (accountList != null && accountList.Count > 0)
                    {
                        if (accountList.Contains("iCloud"))
                        {
                            isValid = false;
                        }
                    }
                    // Sources is read only when the account names gave no match; the Sources key
                    // must then exist, or the indexer throws.
                    if (isValid)
                    {
                        List<object> sourceList = (List<object>)tempNotesDic["Sources"];
                        if (sourceList != null)
                        {
                            if (sourceList.Contains("iCloud"))
                            {
                                isValid = false;
                            }

                        }
                    }
                }
                
            }
            return isValid;
        }
        //获取note对象数据字典
        public void QueryAllNotes() {

            // Clears the cache first so that records deleted on the device do not stay from an
            // earlier query.
            if (AllNotesDic.Keys.Count > 0)
            {
                AllNotesDic.Clear();
            }
            //内部传输通讯
            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The reply to the version exchange is not checked; each later step goes ahead
            // whatever the device answers.
            replyMessage = SendMessageGetReply(strPlist, true);

            //对应iTunes传出方式
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            // The read session passes "---" here, while every write session passes
            // "Notes-Device-Anchor" in the same position.
            sendMsg.Add("---");
            // The time is formatted from local time, whereas the record dates built in the Prepare
            // helpers come from UTC.
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetAllRecordsFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // This reply is replaced by the next send without being read; the records are taken
            // from the reply to the acknowledgement below.
            replyMessage = SendMessageGetReply(strPlist, true);


            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            //此步会返回all note数据
            //桌面返回可能是all note数据,也可能是游动数据（如中间有人在妙笔或手机上操作了note）
            replyMessage = SendMessageGetReply(strPlist, true);

            // Only the last dictionary found in the reply is used, so a reply carrying records
            // split over several dictionaries keeps just the final one.
            Dictionary<string, object> allNotesOut = GetDictionaryFromReply(replyMessage);

            if (allNotesOut != null && allNotesOut != null && allNotesOut.Keys.Count() > 0) {
                Dictionary<string, object> notesDic = null;
                foreach (KeyValuePair<string, object> kv in allNotesOut) {
                    // Each value must be a record dictionary, or this cast throws and the query
                    // stops with AllNotesDic only partly filled.
                    notesDic = (Dictionary<string, object>)kv.Value;
                    AllNotesDic[kv.Key] = notesDic;
                }               
            }
            // handle loop back data until get "SDMessageDeviceReadyToReceiveChanges" message
            do
            {
                // The same acknowledgement is sent again at least once and then until a reply
                // starts with SDMessageDeviceReadyToReceiveChanges or no reply comes; records in
                // each reply overwrite cached entries with the same key, so the newest copy of a
                // note wins.
                replyMessage = SendMessageGetReply(strPlist, true);
                Dictionary<string, object> moreNotesOut = GetDictionaryFromReply(replyMessage);
                if (moreNotesOut != null)
                {
                    foreach (KeyValuePair<string, object> kv in moreNotesOut)
                    {
                        AllNotesDic[kv.Key] = kv.Value;
                    }
                }
            } while (((replyMessage != null) && (replyMessage[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges")));


            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // Finish and session-finished are sent in this order, after the loop, to close the
            // session before disconnecting.
            replyMessage = SendMessageGetReply(strPlist, true);

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The disconnect is sent with waitingReply false, so no reply is awaited and
            // replyMessage is not read afterwards.
            replyMessage = SendMessageGetReply(strPlist, false);

            return ;
        }

        /// <summary>
        /// Adds one note under a freshly generated random key; title, content and author go into
        /// the record unchanged, and the content is marked as HTML.
        /// </summary>
        public Dictionary<string, object> InsertNotes(string title, string content, string author)
        {

            Dictionary<string, object> ret = null;


            //send Message------------------------------------------------------

            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // Write sessions send the fixed anchor "Notes-Device-Anchor" together with the current
            // local time.
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // Changes are requested here and again in step 6, after the acknowledgement loop and
            // the ping, and the new record is sent only after that second request.
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            // 循环发送直到 收到 SDMessageDeviceReadyToReceiveChanges

            bool finded = false;
            // The acknowledge message is resent until some reply holds a boolean false. A reply
            // with no boolean simply sends again, while a null reply ends the loop.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);

                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            ////step 5
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The ping's reply is not read; only the order of messages matters before the change
            // request in step 6.
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 6
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 7
            sendMsg = PrepareInsetData(title, content, author);
            // The record built above is sent as an SDMessageProcessChanges message; its reply is
            // not checked, so a rejected insert is not reported to the caller.
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 8
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            ////step 9
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 10
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // As in every session here, the disconnect does not wait for a reply.
            replyMessage = SendMessageGetReply(strPlist, false);


            return ret;
        }
        /// <summary>
        /// Sends every note in the list in one SDMessageProcessChanges message, within one session,
        /// rather than one session per note.
        /// </summary>
        public Dictionary<string, object> InsertNotes(List<LibNotesInfor> infolist)
        {

            Dictionary<string, object> ret = null;
            //send Message------------------------------------------------------
            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            // 循环发送直到 收到 SDMessageDeviceReadyToReceiveChanges

            bool finded = false;
            // This loop follows the same rule as the single-note insert: a boolean false in a
            // reply, or a null reply, ends the resending.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);

                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            ////step 5
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 6
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 7
            sendMsg = PrepareInsetData(infolist);//title,content,author
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 8
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            ////step 9
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 10
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, false);


            return ret;
        }
        /// <summary>
        /// Used by the LibNotesInfor overload of ModifyNotes to put a deleted note back; unlike the
        /// public inserts it keeps the caller's ID as the record key and sends the given creation
        /// date.
        /// </summary>
        private Dictionary<string, object> InsertNotes(LibNotesInfor infor)
        {

            Dictionary<string, object> ret = null;
            //send Message------------------------------------------------------
            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            // 循环发送直到 收到 SDMessageDeviceReadyToReceiveChanges

            bool finded = false;
            // This loop follows the same rule: a boolean false in a reply, or a null reply, ends
            // the resending.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);

                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            ////step 5
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 6
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 7
            sendMsg = PrepareInsetData(infor);
            // The record carries the ID and subject from infor, and a creation date shifted to UTC
            // by PrepareInsetData.
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 8
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            ////step 9
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 10
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, false);


            return ret;
        }
        /// <summary>
        /// Replaces the subject and content of the cached note stored under orgNoteKey and sends
        /// that record back under the same key. AllNotesDic must already hold orgNoteKey from
        /// QueryAllNotes, or an empty change set is sent. The result is true on every path,
        /// including the fallback.
        /// </summary>
        public bool ModifyNotes(string title, string noteContent,string orgNoteKey)
        {

            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            // 循环发送直到 收到 SDMessageDeviceReadyToReceiveChanges

            bool finded = false;
            // Changes cannot be pushed until this loop sees a boolean false in a reply. A null
            // reply ends the loop early.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);
                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            {
            // Set false only by the check after step 7; that flag alone decides whether the
            // delete-and-insert fallback runs after the session ends.
            bool isModifySuccess=true;
            //step 5
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 6
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 7
            sendMsg = PrepareModifyData(title,noteContent, orgNoteKey);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The sent record is the cached dictionary, now holding the new content, subject and
            // modification time.
            replyMessage = SendMessageGetReply(strPlist, true);//此时发送改的数据并不马上生效，要第八步发送才能使之生效，但因出现试验中发现返回值接收不是在连接状态，修改note实际也成功了（但还没发第八步）

            // List.Contains compares each element with the string by value, so the check matches
            // only a reply element that is exactly this text; a null reply also counts as failure.
            if (replyMessage == null || replyMessage.Contains("Connection is being deleted"))//此步会返回無法產生
            {
                isModifySuccess = false;
            }

            //step 8
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            ////step 9
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 10
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, false);//在此步中设置完成后,会自动复位同步服务


            // The fallback runs only after the disconnect above, so it always starts from a new
            // service created by OpenMobileSync.
            if (!isModifySuccess) {
                /* 
                    此处解决问题为,在ios9.3中点击保存,数据不会修改,是因为ios设计为使用IPhone.CopyDataFrom(字符串<IPhone.cs>)在接受数据时直接出错,在对IPhone.CopyDataFrom/MobileSyncService.cs中的辨别流文件字符转换注释后,得到流文件,并且新加入解决流文件过长的,修改后需要解决问题,因每次错,在读流文件中最后一个错误,得到的数据包不全,会导致第二次发送修改数据产生异常,致使连锁发展AbortException 86000016 exception,所以此步最后用一个方法，取消连接第一步建立连接---即为关闭同步服务,重新建立连接
                */
                OpenMobileSync();
                this.OpenMobileSync();
                List<object> tempList = new List<object>();

                //删除原始note信息
                tempList.Add(orgNoteKey);
                // DelNotes runs a whole session of its own and ends with a disconnect, which is
                // why OpenMobileSync is called again before the insert.
                this.DelNotes(tempList);
    
    
                this.OpenMobileSync();
                // The note comes back under a new random key, with author "NoteAuthor" and a new
                // creation time, so the orgNoteKey held by the caller and by AllNotesDic no longer
                // matches it.
                InsertNotes(title, noteContent, "NoteAuthor");
            }
            return true;
        }

        }
        /// <summary>
        /// Works like the title-and-content overload, but takes the subject, content and key from
        /// info, and in the fallback re-inserts the note with the same ID and its own creation date
        /// through the private InsertNotes.
        /// </summary>
        public bool ModifyNotes(LibNotesInfor info)
        {
            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            // 循环发送直到 收到 SDMessageDeviceReadyToReceiveChanges

            bool finded = false;
            // This loop follows the same rule as the other ModifyNotes overload: a boolean false
            // in a reply, or a null reply, ends it.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);
                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            {
                bool isModifySuccess = true;
                //step 5
                sendMsg = new List<object>();
                sendMsg.Add("DLMessagePing");
                sendMsg.Add("Preparing to get changes for device");
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, true);

                //step 6
                sendMsg = new List<object>();
                sendMsg.Add("SDMessageGetChangesFromDevice");
                sendMsg.Add("com.apple.Notes");
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, true);

                //step 7
                sendMsg = PrepareModifyData(info.Subject, info.Content, info.ID);
                // info.ID is the AllNotesDic key to change; if the cache has no such key, the
                // device receives an empty change set.
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, true);//此时发送改的数据并不马上生效，要第八步发送才能使之生效，但因出现试验中发现返回值接收不是在连接状态，修改note实际也成功了（但还没发第八步）

                // The same failure test as the other overload: no reply, or a reply holding
                // exactly this string.
                if (replyMessage == null || replyMessage.Contains("Connection is being deleted"))//此步会返回無法產生
                {
                    isModifySuccess = false;
                }

                //step 8
                sendMsg = new List<object>();
                sendMsg.Add("SDMessageFinishSessionOnDevice");
                sendMsg.Add("com.apple.Notes");
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, true);

                ////step 9
                sendMsg = new List<object>();
                sendMsg.Add("SDMessageDeviceFinishedSession");
                sendMsg.Add("com.apple.Notes");
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, true);

                //step 10
                sendMsg = new List<object>();
                sendMsg.Add("DLMessageDisconnect");
                sendMsg.Add("So long and thanks for all the fish");
                strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
                replyMessage = SendMessageGetReply(strPlist, false);//在此步中设置完成后,会自动复位同步服务


                if (!isModifySuccess)
                {
                    /* 
                        此处解决问题为,在ios9.3中点击保存,数据不会修改,是因为ios设计为使用IPhone.CopyDataFrom(字符串<IPhone.cs>)在接受数据时直接出错,在对IPhone.CopyDataFrom/MobileSyncService.cs中的辨别流文件字符转换注释后,得到流文件,并且新加入解决流文件过长的,修改后需要解决问题,因每次错,在读流文件中最后一个错误,得到的数据包不全,会导致第二次发送修改数据产生异常,致使连锁发展AbortException 86000016 exception,所以此步最后用一个方法，取消连接第一步建立连接---即为关闭同步服务,重新建立连接
                    */
                    this.OpenMobileSync();
                    List<object> tempList = new List<object>();

                    //删除原始note信息
                    tempList.Add(info.ID);
                    this.DelNotes(tempList);


                    this.OpenMobileSync();
                    // The private overload keeps info.ID as the record key, so the note is stored
                    // again under the key it had before the delete.
                    InsertNotes(info);
                }
                return true;
            }
        }

        /// <summary>
        /// Deletes the notes whose keys are in the list, all in one session; every element must be
        /// a string key, as PrepareDelData casts each one. The result is true on every path,
        /// whatever the device answers.
        /// </summary>
        public bool DelNotes(List<object> delNotesIDList)
        {
            List<object> sendMsg = null;
            List<object> replyMessage = null;
            string strPlist = "";

            //send Message------------------------------------------------------
            //step 1
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 2
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Notes");
            sendMsg.Add("Notes-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 3
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 4
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            //获取同步是否已经同步完成，若同步完成则取到SdMessageDeviceReadyToReceiveChanges字段
            bool finded = false;
            // The delete records are sent once this loop sees a boolean false or a null reply.
            // Unlike insert and modify, no ping or second change request follows.
            while (!finded)
            {
                replyMessage = SendMessageGetReply(strPlist, true);
                if (replyMessage != null)
                {
                    foreach (object msg in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(msg.GetType()))
                        {
                            if (!((bool)msg))
                            {
                                finded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            //step 7
            sendMsg = PrepareDelData(delNotesIDList);
            // Sent right after the acknowledgement loop; the session has no ping or second change
            // request, as the step numbers jumping from 4 to 7 show.
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 8
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            ////step 9
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Notes");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, true);

            //step 10
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            strPlist = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            replyMessage = SendMessageGetReply(strPlist, false);



            // The replies to the delete and to the closing messages are not read, so true here
            // does not confirm that anything was removed.
            return true;
        }

        #region private Method

        /// <summary>
        /// Turns one XML plist string into a send on the sync service and parses the returned bytes
        /// as a plist. With waitingReply false, or when the service returns no bytes, the result is
        /// null, which the acknowledgement loops treat as a reason to stop.
        /// </summary>
        private List<object> SendMessageGetReply(string SendMsg,bool waitingReply=true) {
            List<object> retObj = null;
            byte[] retByte = null;
            retByte = mobieSync.SendReciveMessage(SendMsg, waitingReply);
            if (retByte != null)
            {
                // The reply root must be a plist array; any other root type makes this cast throw.
                retObj = (List<object>)ToolsHelper.Plist.PListReadWrite.readPlist(retByte);
            }
            return retObj;
        }

        /// <summary>
        /// Scans the whole reply and keeps the last element that is a string-keyed dictionary. For
        /// a reply of a string, dictionary A and dictionary B, the result is B; a null or empty
        /// reply, or one with no dictionary, gives null.
        /// </summary>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage) {

            Dictionary<string, object> retDic = null;
            if (replyMessage != null && replyMessage.Count > 0)
            {
                foreach (object obj in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(obj.GetType()))
                    {
                        retDic = (Dictionary<string, object>)obj;
                    }
                }
            }
            return retDic;
        }

        /// <summary>
        /// Builds the change message for one new note: the command name, the data class, a
        /// dictionary from the new record key to the record's fields, then false and the
        /// placeholder string as the last two items.
        /// </summary>
        private List<object> PrepareInsetData(string title, string content,string author)
        {
            List<object> ret = new List<object>();
            //发送东西给iPhone，这样根据SDMessageProcessChanges，iPhone就知道你是干什么了，然后iPhone手机就会开始处理
            //自己要Make一个器械传的手机数据，要符合规则才会创建，规则是
            //1.[3]的widgets和data的Note Dictionary是对应的,即data下Note dictionary的key值存储在widget中
            //2.Note的值是一些必须冲传的属性, 目前只测出6个参数
            ret.Add("SDMessageProcessChanges");
            ret.Add("com.apple.Notes");
            // widgets

            int recordId = 0;

            // A new random source is created on each try, and four random bytes are drawn until
            // they form a positive Int32; zero and negative values are rejected, so the key never
            // holds a minus sign or zero.
            while (recordId <= 0)
            {
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                byte[] r = new byte[4];
                rng.GetBytes(r);
                // BitConverter follows the machine's byte order; on a little-endian machine the
                // bytes 01 00 00 00 give 1, while any draw whose last byte has its top bit set
                // gives a negative number and the loop draws again.
                recordId = BitConverter.ToInt32(r, 0);
            }
            
            // With recordId 1 the key is "Note/1"; the same key becomes the record's entry in the
            // map sent to the device.
            string noteID = String.Format("Note/{0}", recordId);
            Dictionary<string, object> d_ID_Value = new Dictionary<string, object>();
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["author"] = author;
            d["com.apple.syncservices.RecordEntityName"] = "com.apple.notes.Note";
            d["content"] = content;
            d["contentType"] = "text/html";
            // Formatting to whole seconds and parsing back drops the fractional part, so a UTC
            // clock reading of 10:15:30.742 is stored as 10:15:30; both dates get the same value.
            DateTime curTime = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
            d["dateCreated"] = curTime;
            d["dateModified"] = curTime;
            d["subject"] = title;
            d_ID_Value[noteID] = d;
         

            // Only one record goes into the map, so this message changes exactly one note.
            ret.Add(d_ID_Value);


            // Every change message in this class ends with these two items, whether it inserts,
            // modifies or deletes.
            ret.Add(false);
            ret.Add("___EmptyParameterString___");

            return ret;
        }
        /// <summary>
        /// Builds the same insert message as the title overload, but keeps the caller's ID as the
        /// key and tries to keep the original creation date.
        /// </summary>
        private List<object> PrepareInsetData(LibNotesInfor libinfor)
        {
            List<object> ret = new List<object>();

            ret.Add("SDMessageProcessChanges");
            ret.Add("com.apple.Notes");
            // The ID is used as given, with no check; if it is null, the dictionary assignment
            // below throws.
            string noteID = libinfor.ID;
            Dictionary<string, object> d_ID_Value = new Dictionary<string, object>();
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["author"] = libinfor.Author;
            d["com.apple.syncservices.RecordEntityName"] = "com.apple.notes.Note";
            d["content"] = libinfor.Content;
            d["contentType"] = "text/html";
            DateTime curTime;
            DateTime tempNow = DateTime.UtcNow;
            curTime = Convert.ToDateTime(tempNow.ToString("yyyy-MM-dd HH:mm:ss"));
            {
                try
                {
                    // Subtracts the device's UTC offset in seconds to turn the stored local
                    // creation time into UTC; with an offset of 3600, a stored 09:00 becomes
                    // 08:00.
                    d["dateCreated"] = Convert.ToDateTime(libinfor.CreateDate).AddSeconds(0-iPod.DeviceInfo.TimeZoneOffsetFromUTC);
                }
                catch (Exception ex) {
                    // If the date cannot be converted or shifted, the current whole-second UTC
                    // time is used instead and the exception is written to the debug log, so the
                    // insert still goes ahead.
                    d["dateCreated"] = curTime;
                    LogMessager.WriteDebug(string.Format("note creatdate error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                
            }
            d["dateModified"] = curTime;
            d["subject"] = libinfor.Subject;
            d_ID_Value[noteID] = d;

            ret.Add(d_ID_Value);


            ret.Add(false);
            ret.Add("___EmptyParameterString___");

            return ret;
        }
        /// <summary>
        /// Builds one change message for several new notes, giving each a separate random key; an
        /// empty list sends an empty record map.
        /// </summary>
        private List<object> PrepareInsetData(List<LibNotesInfor> infoList)
        {
            List<object> ret = new List<object>();

            ret.Add("SDMessageProcessChanges");
            ret.Add("com.apple.Notes");
            // widgets

            int recordId = 0;

            Dictionary<string, object> d_ID_Value= new Dictionary<string,object>();

            foreach (LibNotesInfor info in infoList)
            {
                // The ID is reset for each note so that the positive-number loop draws a new key
                // instead of reusing the previous one.
                recordId = 0;

                while (recordId <= 0)
                {
                    RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                    byte[] r = new byte[4];
                    rng.GetBytes(r);
                    recordId = BitConverter.ToInt32(r, 0);
                }

                string noteID = String.Format("Note/{0}", recordId);
                Dictionary<string, object> d =new Dictionary<string, object>();
                d["author"] = info.Author;
                d["com.apple.syncservices.RecordEntityName"] = "com.apple.notes.Note";
                d["content"] = info.Content;
                // Unlike the single-note builders, the content type comes from each item instead
                // of being fixed to text/html.
                d["contentType"] = info.ContentType;
                DateTime curTime = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                d["dateCreated"] = curTime;
                d["dateModified"] = curTime;
                d["subject"] = info.Subject;
                // If two draws give the same key, the later note overwrites the earlier one in the
                // map and only one of them is sent.
                d_ID_Value[noteID] = d;
            }
            ret.Add(d_ID_Value);

            ret.Add(false);
            ret.Add("___EmptyParameterString___");

            return ret;
        }
        /// <summary>
        /// Builds a modify message that sends the whole cached record under its original key, with
        /// new content, subject and modification time. Only when QueryAllNotes has stored
        /// orgNoteKey does the map hold a record; otherwise an empty map is sent.
        /// </summary>
        private List<object> PrepareModifyData(string title, string noteContent, string orgNoteKey)
        {
            List<object> ret = new List<object>();

            ret.Add("SDMessageProcessChanges");
            ret.Add("com.apple.Notes");
            // widgets
            //原始note的信息也要传入

            
            Dictionary<string, object> d = new Dictionary<string, object>();
            Dictionary<string, object> matchNoteDic = null;
            if (AllNotesDic.ContainsKey(orgNoteKey))
            {
                matchNoteDic =(Dictionary<string, object>) AllNotesDic[orgNoteKey];
                // The cached dictionary itself is changed, not a copy, so AllNotesDic holds the
                // new values before the device has accepted them.
                matchNoteDic["content"] = noteContent;
                matchNoteDic["dateModified"] = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                matchNoteDic["subject"] = title;
                d[orgNoteKey] = matchNoteDic;
            }
            ret.Add(d);


            ret.Add(false);
            ret.Add("___EmptyParameterString___");

            return ret;
        }

        /// <summary>
        /// Builds a delete message with the same shape as the insert and modify messages, except
        /// that each key maps to the placeholder string instead of a record dictionary.
        /// </summary>
        private List<object> PrepareDelData(List<object> delNotesIDList)
        {
            List<object> ret = new List<object>();

            ret.Add("SDMessageProcessChanges");
            ret.Add("com.apple.Notes");
            // widgets

            Dictionary<string, object> d = new Dictionary<string, object>();
            // The foreach casts each element to string and throws on any other type; duplicate IDs
            // collapse into one key.
            foreach (string noteID in delNotesIDList) {
                d[noteID] = "___EmptyParameterString___";
            }
            ret.Add(d);


            ret.Add(false);
            ret.Add("___EmptyParameterString___");

            return ret;
        }
        #endregion
    }
}
