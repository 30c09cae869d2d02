/*
 * Reads and changes the calendars on a connected phone by exchanging plist-encoded message arrays
 * with its mobile sync service, and can also pull the phone's calendar database files through the
 * file relay service. OpenMobileSync must run first: it sets the iPhone handle and the mobieSync
 * service that SendMessageGetReply uses for every message, and IsValid reports whether that
 * worked. Each sync operation sends its messages in the same order: a version exchange, an
 * SDMessageSyncDataClassWithDevice message, the operation's own messages, then finish,
 * finished-session and disconnect messages. QueryAllCalendars fills AllCalendarsDic as a tree of
 * calendars, events and records attached to events, and ModifyCalendar edits records it finds in
 * that tree, so a query has to come before a modify. GetContactSqlitePathFileRelay works apart
 * from the sync session: it extracts the fetched archive into a FileRelay folder and locates
 * Calendar.sqlitedb and Extras.db in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace PhoneBrowseUI.MessageInformation
{
    public class Calendar_Manager
    {
        #region  日历管理器构造函数
        /// <summary>
        /// 日历管理器构造函数
        /// </summary>
        public Calendar_Manager(CalrivioPodLib.IPod ipod)
        {
            // Only the device handle is stored here; nothing asks it for a provider until
            // OpenMobileSync or GetContactSqlitePathFileRelay runs.
            iPod = ipod;
        }
        #endregion

        #region 公有属性定义
        /// <summary>
        /// Becomes true only when OpenMobileSync gets both a provider and a sync service.
        /// CloseMobileSync sets it back to false, and the public setter lets callers overwrite it.
        /// </summary>
        private bool _isValid = false;
        public bool IsValid
        {
            get 
            { 
                return _isValid; 
            }
            set 
            { 
                _isValid = value; 
            }
        }
        /// <summary>
        /// Filled by QueryAllCalendars and keyed by calendar record id. Each value is a dictionary
        /// whose DOMAIN_CALENDAR entry is the calendar record and whose DOMAIN_CALENDARS_EVENT
        /// entry, once an event arrives, maps event ids to event records. Other record types are
        /// stored inside each event record under their entity name, keyed by their own record id.
        /// </summary>
        private Dictionary<string, object> _allCalendarsDic = new Dictionary<string, object>();
        public Dictionary<string, object> AllCalendarsDic
        {
            get { return _allCalendarsDic; }
            set { _allCalendarsDic = value; }
        }

        #endregion

        #region 日历管理器变量定义
        CalrivioPodLib.IPod iPod = null;
        /// <summary>
        /// Set by OpenMobileSync and again by GetContactSqlite. CheckCalendarsValid reads device
        /// values through it, so one of those two must run first.
        /// </summary>
        IPhoneConnector.IPhone iPhone = null;

        
        /// <summary>
        /// Every message goes through this service in SendMessageGetReply, so each sync method
        /// needs OpenMobileSync to have set it.
        /// </summary>
        IPhoneConnector.MobileSyncService mobieSync;

        /// <summary>
        /// 增量
        /// </summary>
        private int increNum = 0;
        #endregion

        #region  日历管理器变量定义

        #region 定位文件
        /// <summary>
        /// Key inside each record dictionary whose value names the record's entity type.
        /// QueryAllCalendars compares that value with the domain constants below to decide where
        /// the record is filed.
        /// </summary>
        public const string CALENDARS_ENTITY_NAME = "com.apple.syncservices.RecordEntityName";
        public const string DOMAIN_CALENDAR = "com.apple.calendars.Calendar";
        public const string DOMAIN_CALENDARS_EVENT = "com.apple.calendars.Event";
        public const string DOMAIN_CALENDARS_DISPLAYALARM = "com.apple.calendars.DisplayAlarm";
        public const string DOMAIN_CALENDARS_RECURRENCE = "com.apple.calendars.Recurrence";

        /// <summary>
        /// Event records list the ids of their calendars under this key. Other records list the ids
        /// of the events they belong to under ITEM_OWNER_KEY.
        /// </summary>
        public const string ITEM_CALENDAR_KEY = "calendar";
        public const string ITEM_OWNER_KEY = "owner";
        #endregion

        #region 文件路径
        // iphone 系统内的文件路径
        private string calendarFilePath = ""; //  var\mobile\Library\Calendar  Calendar.sqlitedb
        /// <summary>
        /// GetContactSqlitePathFileRelay sets both paths to the first candidate that exists under
        /// the extract folder, or to null when neither candidate exists.
        /// </summary>
        private string extrasFilePath = "";

        /// <summary>
        /// calendar备份文件对应的connection
        /// </summary>
        private SQLiteConnection _calendarConnection = null;
        #endregion
        #endregion

        #region 日历管理器功能函数
        /// <summary>
        /// 投推连接
        /// </summary>
        public void OpenMobileSync()
        {
            // The provider object is cast straight to IPhone. A null provider leaves the sync
            // service unset and IsValid false.
            object o = iPod.FileSystem.GetProvider();
            if (o != null)
            {
                iPhone = (IPhoneConnector.IPhone)o;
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
            else
            {
                IsValid = false;
            }
        }
        /// <summary>
        /// 关闭投推连接
        /// </summary>
        public void CloseMobileSync()
        {
            // Only a service that was created is stopped. The mobieSync reference itself is kept,
            // and IsValid is left untouched when there is nothing to stop.
            if (mobieSync != null)
            {
                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }

        /// <summary>
        /// 检验日历是否未使用iCloud同步
        /// </summary>
        public bool CheckCalendarsValid()
        {
            bool ret = true;
            // Reads the device's data_sync settings as a plist string and parses it again through
            // UTF-8 bytes. Returns false when the Calendars entry lists iCloud among its
            // AccountNames or, failing that, among its Sources. Settings that parse to no
            // dictionary, or that lack a Calendars entry, return true.
            string drstr = this.iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            byte[] drarray = System.Text.Encoding.UTF8.GetBytes(drstr);
            object replyMessageprist = ToolsHelper.Plist.PListReadWrite.readPlist(drarray);

            Dictionary<string, object> checkDic = null;
            if (replyMessageprist != null)
            {
                checkDic = replyMessageprist as Dictionary<string, object>;

            }

            if (checkDic != null && checkDic.Count() > 0)
            {
                if (checkDic.ContainsKey("Calendars"))
                {
                    // The Calendars value is cast directly, so a value of any other type throws
                    // here instead of being skipped.
                    Dictionary<string, object> dic2 = (Dictionary<string, object>)checkDic["Calendars"];
                    if (dic2 != null)
                    {
                        List<object> AccountNamesList = (List<object>)dic2["AccountNames"];
                        // Contains compares each list element with the string by value, so only an
                        // exact, case-sensitive "iCloud" entry counts.
                        if ((AccountNamesList != null) && AccountNamesList.Contains("iCloud"))
                        {
                            ret = false ;
                        }
                        // Sources is read only when AccountNames has not already decided the
                        // result.
                        if (ret)
                        {
                            List<object> SourcesList = (List<object>)dic2["Sources"];
                            if ((SourcesList != null) && SourcesList.Contains("iCloud"))
                            {
                                ret = false;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 逐条读取日历信息
        /// </summary>
        public void QueryAllCalendars()
        {
            // Earlier results are dropped, so the tree holds only the records from this session.
            if (this.AllCalendarsDic.Keys.Count > 0)
            {
                this.AllCalendarsDic.Clear();
            }

            //可能读取不完全 多重循环 主要是判断源[SDMessageDeviceReadyToReceiveChanges]

            List<object> msg_obj_array = null;
            List<object> replyMessage = null;

            string strMessageSendOut = "";

            // The version exchange opens the session. Its reply, like the replies to the next two
            // messages, is not inspected.
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageVersionExchange");
            msg_obj_array.Add("DLVersionsOk");
            msg_obj_array.Add(100);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            // Passes "---" and the current local time to the second, then 106 and the
            // empty-parameter marker, in the order the device is sent them.
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageSyncDataClassWithDevice");
            msg_obj_array.Add("com.apple.Calendars");
            msg_obj_array.Add("---");
            msg_obj_array.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            msg_obj_array.Add(106);
            msg_obj_array.Add("___EmptyParameterString___");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            // Asks for all records. ModifyCalendar, DelCalendars and InsertCalendars ask only for
            // changes.
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetAllRecordsFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageAcknowledgeChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            // The reply to this first acknowledge carries the first batch of records. Every record
            // in that batch is taken as a calendar, whatever its entity name.
            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            Dictionary<string, object> calendarDic = GetDictionaryFromReply(replyMessage);
            Dictionary<string, object> newDic = null;
                       
            if (calendarDic != null && calendarDic != null && calendarDic.Count() > 0)
            {
                Dictionary<string, object> itemDic = null;
                // Example: a batch {"A": calA} gives AllCalendarsDic["A"] = { DOMAIN_CALENDAR:
                // calA }. A later event "E1" whose calendar list is ["A"] then lands at
                // AllCalendarsDic["A"][DOMAIN_CALENDARS_EVENT]["E1"].
                foreach (KeyValuePair<string, object> KVP in calendarDic)
                {
                    newDic = new Dictionary<string,object>(); //这里是把原来的dictionary包装在另一个字典中，因为不同类型的数据（表）都有自己的字典。
                    itemDic = (Dictionary<string, object>)KVP.Value;
                    newDic[DOMAIN_CALENDAR] = itemDic;
                    AllCalendarsDic[KVP.Key] = newDic;
                }
            }

            // Resends the same acknowledge message to pull each further batch. The loop stops when
            // no reply comes or when the reply's first element is
            // SDMessageDeviceReadyToReceiveChanges.
            while (true)
            {
                replyMessage = SendMessageGetReply(strMessageSendOut, true);

                if (replyMessage == null || replyMessage[0].ToString().Trim() == "SDMessageDeviceReadyToReceiveChanges")
                {
                    break;
                }

                // A batch reply that holds no dictionary adds nothing, and the loop asks again.
                calendarDic = GetDictionaryFromReply(replyMessage);
                if(calendarDic != null)
                {
                    foreach (KeyValuePair<string, object> calendarKVP in calendarDic)
                    {
                        Dictionary<string, object> iCalendarDic = (Dictionary<string, object>)calendarKVP.Value;

                        /// 确定数据类型 如果是Calendars 还需要处理
                        string itemType = null;
                        if (iCalendarDic.ContainsKey(CALENDARS_ENTITY_NAME))
                        {
                            itemType = iCalendarDic[CALENDARS_ENTITY_NAME].ToString();
                        }
                        // Records whose entity name is DOMAIN_CALENDARS_EVENT are filed under
                        // calendars. Records of any other type are filed under events.
                        if (itemType == DOMAIN_CALENDARS_EVENT)
                        {
                            List<object> itemOwnerCalList = null;
                            if (iCalendarDic.ContainsKey(ITEM_CALENDAR_KEY)) //获得所有属于Calendar的ID集。
                            {
                                itemOwnerCalList = (List<object>)iCalendarDic[ITEM_CALENDAR_KEY];
                            }

                            // The event must carry its calendar list, and each id in it must
                            // already be a key of AllCalendarsDic from the first batch. The event
                            // record is stored in that calendar's event table, which is created on
                            // first use; a later batch with the same event id replaces the stored
                            // record.
                            foreach (string calItemKey in itemOwnerCalList)
                            {
                                Dictionary<string, object> itemDic = (Dictionary<string, object>)AllCalendarsDic[calItemKey];
                                if (itemDic.ContainsKey(itemType)) //确定改数据表是否存在
                                {
                                    newDic = (Dictionary<string, object>)itemDic[itemType];
                                }
                                else
                                {
                                    newDic = new Dictionary<string, object>();
                                    itemDic[itemType] = newDic;
                                }
                                newDic[calendarKVP.Key] = calendarDic[calendarKVP.Key];
                            }
                        }
                        else
                        {
                            List<object> itemOwnerList = null;
                            // Records other than events, such as alarms, are added under each
                            // event their owner list names, or under every event when they have
                            // no owner list.
                            if (iCalendarDic.ContainsKey(ITEM_OWNER_KEY)) //这里将所有逆序属于event的item单独存到一个字典中。
                            {
                                itemOwnerList = (List<object>)iCalendarDic[ITEM_OWNER_KEY];
                            }
                            // Example: an alarm "X" with owner list ["E1"] ends up at
                            // AllCalendarsDic["A"][DOMAIN_CALENDARS_EVENT]["E1"][its entity
                            // name]["X"], next to the fields of event E1.
                            foreach (string calItemKey in AllCalendarsDic.Keys)
                            {
                                Dictionary<string, object> itemDic = (Dictionary<string, object>)AllCalendarsDic[calItemKey];
                                Dictionary<string, object> eventDic = null;
                                // The dictionary indexer throws for a calendar that never received
                                // an event table, and the catch turns that into null.
                                try
                                {
                                    eventDic = (Dictionary<string, object>)itemDic[DOMAIN_CALENDARS_EVENT]; //获得与当前item对应的calendar
                                }
                                catch (Exception)
                                {
                                    eventDic = null;
                                }
                                
                                if (eventDic == null)
                                { 
                                    // A calendar with no events is skipped.
                                    continue;
                                }
                                // The event ids are copied out first. The loop below then writes
                                // only into the event records, never into eventDic itself.
                                List<string> eventkeyList = new List<string>();

                                foreach (KeyValuePair<string, object> eventkey in eventDic) //将calendar与该calendar所包含的item关联。
                                {
                                    eventkeyList.Add(eventkey.Key);
                                }

                                foreach (string eventItemKey in eventkeyList)
                                {
                                    Dictionary<string, object> eventitemDic = (Dictionary<string, object>)eventDic[eventItemKey];

                                    // A null entry in the event table is passed over.
                                    if (eventitemDic != null && (itemOwnerList == null || itemOwnerList.Contains(eventItemKey)))
                                    {
                                        // The per-type table inside the event is created on first
                                        // use. A later record with the same id overwrites the
                                        // earlier one, so a record sent again does not throw.
                                        if (eventitemDic.ContainsKey(itemType))
                                        {
                                            newDic = (Dictionary<string, object>)eventitemDic[itemType];

                                            if (!newDic.ContainsKey(calendarKVP.Key))
                                            {
                                                newDic.Add(calendarKVP.Key, calendarDic[calendarKVP.Key]);
                                            }
                                            else
                                            {
                                                newDic[calendarKVP.Key] = calendarDic[calendarKVP.Key];
                                            }

                                        }
                                        else
                                        {
                                            Dictionary<string, object> alarmItemDic = new Dictionary<string, object>();
                                            alarmItemDic.Add(calendarKVP.Key, calendarDic[calendarKVP.Key]);

                                            eventitemDic.Add(itemType, alarmItemDic);
                                        }
                                    }                                    
                                }
                                eventkeyList.Clear();
                            }                       
                        }                    
                    }
                }           
            }

            // After the last batch the session is closed in order: finish on device, device
            // finished, disconnect.
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageFinishSessionOnDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageDeviceFinishedSession");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            // Sent with waitingReply false here, whereas ModifyCalendar, DelCalendars and
            // InsertCalendars send this message with true.
            replyMessage = SendMessageGetReply(strMessageSendOut, false);

            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageDisconnect");
            msg_obj_array.Add("So long and thanks for all the fish");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, false);

            return;
        }

        /// <summary>
        /// 修改单个日程
        /// </summary>
        /// <returns></returns>
        public bool ModifyCalendar(string title, string description, string url, string location, string calendarkey)
        {
            // Returns true once the whole sequence is sent, because no reply is checked. The
            // record to edit is looked up in AllCalendarsDic, so QueryAllCalendars must already
            // have run on this instance; otherwise an empty change set is sent.
            List<object> msg_obj_array = null;
            List<object> replyMessage = null;
            string strMessageSendOut = "";

            //DLMessageVersionExchange
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageVersionExchange");
            msg_obj_array.Add("DLVersionsOk");
            msg_obj_array.Add(100);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageSyncDataClassWithDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageSyncDataClassWithDevice");
            msg_obj_array.Add("com.apple.Calendars");
            // Uses the fixed anchor "Calendars-Device-Anchor" where QueryAllCalendars sends "---".
            msg_obj_array.Add("Calendars-Device-Anchor");
            msg_obj_array.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            msg_obj_array.Add(106);
            msg_obj_array.Add("___EmptyParameterString___");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageGetChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageAcknowledgeChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageAcknowledgeChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            bool isSessionok = false;

            // Loops until some reply has a false boolean or there is no reply; if the device keeps
            // replying without one, this never ends.
            while (!isSessionok)
            {
                replyMessage = SendMessageGetReply(strMessageSendOut, true);

                if (replyMessage != null)
                {
                    foreach (object oo in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(oo.GetType()))
                        {
                            if ((bool)oo == false)
                            {
                                isSessionok = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            //DLMessagePing
            msg_obj_array = new List<object>();
            // After the acknowledge loop, a ping and a second request for changes come before the
            // change message. DelCalendars sends its changes without these two steps.
            msg_obj_array.Add("DLMessagePing");
            msg_obj_array.Add("Preparing to get changes for device");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageGetChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);
         
            // PrepareModifyData edits the cached record in place and sends that whole record back,
            // so fields not passed here keep the values from the query.
            msg_obj_array = PrepareModifyData(title, description,url,location,calendarkey);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageFinishSessionOnDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageFinishSessionOnDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageDeviceFinishedSession
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageDeviceFinishedSession");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            // Only the disconnect is sent without waiting for a reply in this session.
            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //DLMessageDisconnect
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageDisconnect");
            msg_obj_array.Add("So long and thanks for all the fish");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, false);

            return true;
        }

        /// <summary>
        /// 封装修改日程所用到的信息
        /// </summary>
        private List<object> PrepareModifyData(string title, string description, string url, string location, string calendarkKey)
        {
            // Builds [SDMessageProcessChanges, data class, changes, false, empty-parameter
            // marker], where changes maps the event id to its updated record. Only the first
            // calendar whose event table holds the id is used. When no calendar holds it, changes
            // stays empty.
            List<object> msg_obj_array = new List<object>();                // Process changes message entries
            msg_obj_array.Add("SDMessageProcessChanges");
            msg_obj_array.Add("com.apple.Calendars");
            Dictionary<string, object> nextDic = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> KVP in this.AllCalendarsDic) //将修改后的记录添加到奇怪的数据结构中。
            {
                Dictionary<string, object> itemDic = KVP.Value as Dictionary<string, object>;
                string tableType = DOMAIN_CALENDARS_EVENT;
                if (itemDic.ContainsKey(tableType))
                {
                    Dictionary<string, object> tableDic = itemDic[tableType] as Dictionary<string, object>;
                    if (tableDic != null && tableDic.Count > 0 && tableDic.ContainsKey(calendarkKey)) //只有确定伐表存在 才去 添加
                    {
                        Dictionary<string, object> calendarDic = tableDic[calendarkKey] as Dictionary<string, object>;

                        // These writes change the record object shared with AllCalendarsDic, so
                        // the cached tree shows the new values whatever the device replies.
                        // Example: title "Lunch" sets summary to "Lunch", and the record is sent
                        // under its own id.
                        calendarDic["summary"] = title;
                        calendarDic["description"] = description;
                        calendarDic["url"] = url;
                        calendarDic["location"] = location;

                        nextDic[calendarkKey] = calendarDic;
                        break;
                    }
                }
            }

            msg_obj_array.Add(nextDic);

            msg_obj_array.Add(false);
            msg_obj_array.Add("___EmptyParameterString___");

            return msg_obj_array;
        }
        
        /// <summary>
        /// 删除日程
        /// </summary>
        /// <returns></returns>
        public bool DelCalendars(List<object> delCalendarsIDList)
        {
            // Runs the same handshake as ModifyCalendar, without the ping and the second change
            // request. Returns true whatever the device replies.
            List<object> msg_obj_array = null;
            List<object> replyMessage = null;
            string strMessageSendOut = "";

            //DLMessageVersionExchange
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageVersionExchange");
            msg_obj_array.Add("DLVersionsOk");
            msg_obj_array.Add(100);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageSyncDataClassWithDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageSyncDataClassWithDevice");
            msg_obj_array.Add("com.apple.Calendars");
            msg_obj_array.Add("Calendars-Device-Anchor");
            msg_obj_array.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            msg_obj_array.Add(106);
            msg_obj_array.Add("___EmptyParameterString___");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageGetChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageAcknowledgeChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageAcknowledgeChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            bool isSessionok = false;
            
            // Keeps resending the acknowledge until some reply element is the boolean false or no
            // reply comes. A device that keeps replying without a false keeps this loop running.
            while (!isSessionok)
            {
                replyMessage = SendMessageGetReply(strMessageSendOut, true);

                if (replyMessage != null)
                {
                    foreach (object oo in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(oo.GetType()))
                        {
                            if ((bool)oo == false)
                            {
                                isSessionok = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            msg_obj_array = PrepareDelData(delCalendarsIDList);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageFinishSessionOnDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageFinishSessionOnDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageDeviceFinishedSession
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageDeviceFinishedSession");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //DLMessageDisconnect
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageDisconnect");
            msg_obj_array.Add("So long and thanks for all the fish");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, false);

            return true;
        }

        public void InsertCalendars(Dictionary<string, object> allcalendars)
        {
            // Follows the same message order as ModifyCalendar but sends the caller's dictionary
            // unchanged as the change set. Nothing here builds or checks the records in it.
            List<object> msg_obj_array = null;
            List<object> replyMessage = null;
            string strMessageSendOut = "";

            //DLMessageVersionExchange
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageVersionExchange");
            msg_obj_array.Add("DLVersionsOk");
            msg_obj_array.Add(100);
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageSyncDataClassWithDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageSyncDataClassWithDevice");
            msg_obj_array.Add("com.apple.Calendars");
            msg_obj_array.Add("Calendars-Device-Anchor");
            msg_obj_array.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            msg_obj_array.Add(106);
            msg_obj_array.Add("___EmptyParameterString___");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageGetChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageAcknowledgeChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageAcknowledgeChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            bool isSessionok = false;

            // Same acknowledge loop as in ModifyCalendar: it stops on a false boolean in any reply
            // element, or when no reply comes.
            while (!isSessionok)
            {
                replyMessage = SendMessageGetReply(strMessageSendOut, true);

                if (replyMessage != null)
                {
                    foreach (object oo in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(oo.GetType()))
                        {
                            if ((bool)oo == false)
                            {
                                isSessionok = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            //DLMessagePing
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessagePing");
            msg_obj_array.Add("Preparing to get changes for device");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageGetChangesFromDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageGetChangesFromDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            msg_obj_array = PrepareInsetData(allcalendars);

            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageFinishSessionOnDevice
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageFinishSessionOnDevice");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //SDMessageDeviceFinishedSession
            msg_obj_array = new List<object>();
            msg_obj_array.Add("SDMessageDeviceFinishedSession");
            msg_obj_array.Add("com.apple.Calendars");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, true);

            //DLMessageDisconnect
            msg_obj_array = new List<object>();
            msg_obj_array.Add("DLMessageDisconnect");
            msg_obj_array.Add("So long and thanks for all the fish");
            strMessageSendOut = ToolsHelper.Plist.PListReadWrite.writeXml(msg_obj_array);

            replyMessage = SendMessageGetReply(strMessageSendOut, false);

        }

        private List<object> PrepareInsetData(Dictionary<string, object> allcalendars)
        {
            // Wraps the caller's dictionary in the same five-element layout that PrepareModifyData
            // and PrepareDelData use. The dictionary itself is added, not a copy.
            List<object> msg_obj_array = new List<object>();                // Process changes message entries
            msg_obj_array.Add("SDMessageProcessChanges");
            msg_obj_array.Add("com.apple.Calendars");

            msg_obj_array.Add(allcalendars);

            msg_obj_array.Add(false);
            msg_obj_array.Add("___EmptyParameterString___");
            return msg_obj_array;
        }
#endregion

        public void GetContactSqlitePathFileRelay()
        {
            // A connection still open from an earlier run is closed first, so its database file is
            // not held open while the folder below is deleted.
            if (this._calendarConnection != null && this._calendarConnection.State == ConnectionState.Open)
            {
                this._calendarConnection.Close();
                this._calendarConnection.Dispose();
                this._calendarConnection = null;
            }

            // Each call wipes and recreates the FileRelay folder under the app data path, so the
            // files from any earlier extraction are gone.
            string filesPath = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "FileRelay");

            if (Directory.Exists(filesPath))

            {
                Directory.Delete(filesPath, true);

            }
            Directory.CreateDirectory(filesPath);

            string cachePathFilePath = Path.Combine(filesPath, "UserDataBase.cpio.gz");
            bool ret = false;
            // Makes up to three attempts (i = 3, 2, 1) and stops at the first one that leaves the
            // archive file on disk.
            for (int i = 3; i > 0; i--)
            {
                ret = this.GetContactSqlite(cachePathFilePath);
                if (ret)
                {
                    break;
                }
            }

            if (ret)
            {
                ToolsHelper.Tool.Com7zHelpers helper = ToolsHelper.Tool.Com7zHelpers.getInstence();

                ret = helper.DeCompress(cachePathFilePath, filesPath, 2);

                // The downloaded archive is deleted after extraction whether or not extraction
                // succeeded. The extracted files stay in filesPath.
                if (File.Exists(cachePathFilePath))
                {
                    File.Delete(cachePathFilePath);
                }

                if (ret)
                {
                    // Tries the path under var/ first, then the one under private/var/, and sets a
                    // path to null when neither file exists. Example: an archive holding only
                    // private/var/mobile/Library/Calendar/Calendar.sqlitedb leaves
                    // calendarFilePath pointing at that second path.
                    this.calendarFilePath = Path.Combine(filesPath, "var/mobile/Library/Calendar/Calendar.sqlitedb");
                    this.extrasFilePath = Path.Combine(filesPath, "var/mobile/Library/Calendar/Extras.db");

                    if (!File.Exists(this.calendarFilePath)) //存在该文件夹则不修改 不存在则尝试修改
                    {
                        this.calendarFilePath = Path.Combine(filesPath, "private/var/mobile/Library/Calendar/Calendar.sqlitedb");
                        if (!File.Exists(this.calendarFilePath))
                        {
                            this.calendarFilePath = null;
                        }
                    }
                    if (!File.Exists(this.extrasFilePath))
                    {
                        this.extrasFilePath = Path.Combine(filesPath, "private/var/mobile/Library/Calendar/Extras.db");
                        if (!File.Exists(this.extrasFilePath))
                        {
                            this.extrasFilePath = null;
                        }
                    }
                }
            }

            if (this.calendarFilePath != null)
            {
                // Opens the extracted database, sets its journal mode to WAL, closes and disposes
                // the connection, and then deletes any -shm and -wal files next to it.
                this._calendarConnection = new SQLiteConnection("Data Source=" + this.calendarFilePath + ";Version=3;");

                this._calendarConnection.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("pragma journal_mode = WAL", _calendarConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                this._calendarConnection.Close();
                this._calendarConnection.Dispose();

                if (File.Exists(this.calendarFilePath + "-shm"))
                {
                    File.Delete(this.calendarFilePath + "-shm");
                }

                if (File.Exists(this.calendarFilePath + "-wal"))
                {
                    File.Delete(this.calendarFilePath + "-wal");
                }
            }
        }

        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> replyMessage = null;
            Byte[] data = null;

            // Hands the plist XML to mobieSync and passes waitingReply through. A null result
            // gives null. Otherwise the parsed plist must be an array, because it is cast to
            // List<object>.
            data = mobieSync.SendReciveMessage(SendMsg, waitingReply);
            if (data != null)
            {
                replyMessage = (List<object>)ToolsHelper.Plist.PListReadWrite.readPlist(data);
            }
            return replyMessage;
        }

        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            // Returns the last element of the reply that is a Dictionary<string, object>, or null
            // when the reply is null or holds no dictionary. Example: a reply ["X", dict1, "Y",
            // dict2] yields dict2.
            Dictionary<string, object> diction = null;
            if (replyMessage != null)
            {
                foreach (object oo in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(oo.GetType()))
                    {
                        diction = (Dictionary<string, object>)oo;
                    }
                }
            }
            return diction;
        }

        /// <summary>
        /// 封装删除日程所需要的数据
        /// </summary>
        private List<object> PrepareDelData(List<object> delCalendarsIDList)
        {
            // Each id to delete maps to the empty-parameter marker instead of to a record.
            // Example: ids ["5", "9"] give {"5": marker, "9": marker}. A repeated id collapses to
            // one entry, and an element that is not a string throws in the foreach cast.
            List<object> msg_obj_array = new List<object>();

            // Process changes message entries
            msg_obj_array.Add("SDMessageProcessChanges");
            msg_obj_array.Add("com.apple.Calendars");

            Dictionary<string, object> objList_0 = new Dictionary<string, object>();

            foreach (string id in  delCalendarsIDList)
            {
                objList_0[id] = "___EmptyParameterString___";
            }

            msg_obj_array.Add(objList_0);
            msg_obj_array.Add(false);
            msg_obj_array.Add("___EmptyParameterString___");
            return msg_obj_array;
        }

        private bool GetContactSqlite(string cacheFilePath)
        {
            // Fetches a fresh provider on each attempt and stores it in iPhone. It then asks the
            // file relay service to write the UserDatabases source to cacheFilePath and stops the
            // service. Success is judged only by whether the file exists afterwards, and a null
            // provider returns false.
            bool ret = false;
            object o = iPod.FileSystem.GetProvider();
            if (o != null)
            {
                iPhone = (IPhoneConnector.IPhone)o;

                IPhoneConnector.FileRelayService fileRelay = iPhone.CreateFileRelay();
                fileRelay.GetFiles("UserDatabases", cacheFilePath);
                fileRelay.StopFileRelayService();

                if (File.Exists(cacheFilePath))
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;

        }

    }
}
