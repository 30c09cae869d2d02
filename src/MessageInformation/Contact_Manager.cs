/*
 * Reads, edits and deduplicates the contacts of a connected device through two channels: a
 * device-link sync session that exchanges plist messages through SendMessageGetReply, and a copy
 * of the device's address-book SQLite databases fetched by file relay. The public sync methods
 * each start with a version exchange and a sync-start message and end with finish and disconnect
 * messages, and they expect a service opened by OpenMobileSync. Records from both channels share
 * one nested shape: contact id, then domain name, then item key, then a field map, with
 * DOMAIN_CONTACT holding the contact's own fields directly. QueryImilarContact and
 * QueryRedundancyItemInContact fill SimilarDic and RedundancyDic from that shape. mergerContact
 * then uses ClearContact and GetModifyDicContent to write one merged contact back and delete the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalrivioPodLib;
using ToolsHelper;
using System.IO;
using ToolsHelper.Tool;
using System.Data.SQLite;
using System.Data;
using System.Threading;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using IPhoneConnector;

namespace PhoneBrowseUI.MessageInformation
{
    /// <summary>
    /// Holds per-device state that later calls read: the sync service handle, the two SQLite
    /// connections, a running key counter and four result dictionaries. No locking is done around
    /// any of it.
    /// </summary>
    public class Contact_Manager
    {
        #region 常量定义
        /// <summary>
        /// Key present in every record dictionary, naming its entity type. QueryAllContact files
        /// each incoming sub-record under the domain this key names, and the SQLite readers set it
        /// on every record they build.
        /// </summary>
        public const string RECORD_ENTITY_NAME = "com.apple.syncservices.RecordEntityName";
        /// <summary>
        /// The constants from here to RECORD_IMAGE are field keys inside the DOMAIN_CONTACT map.
        /// QueryContact fills the name, phonetic name, company, department, notes, birthday, job,
        /// nickname, title and suffix keys from ABPerson columns, and QueryImilarContact compares
        /// the first, middle and last name keys.
        /// </summary>
        public const string RECORD_DISPLAY_AS_COMPANY = "display as company";
        public const string RECORD_FIRST_NAME = "first name";
        public const string RECORD_FIRST_NAME_YOMI = "first name yomi";
        public const string RECORD_MIDDLE_NAME = "middle name";
        public const string RECORD_LAST_NAME = "last name";
        public const string RECORD_LAST_NAME_YOMI = "last name yomi";
        public const string RECORD_NICK_NAME = "nickname";
        public const string RECORD_BIRTHDAY = "birthday";
        public const string RECORD_COMPANY_NAME = "company name";
        public const string RECORD_DEPARTMENT = "department";
        public const string RECORD_JOB_NAME = "job title";
        public const string RECORD_SUFFIX = "suffix";
        public const string RECORD_TITLE = "title";
        public const string RECORD_NOTES = "notes";
        /// <summary>
        /// QueryContact adds this key when the images database has a picture for the contact.
        /// GetModifyDicContent leaves alone any domain key that contains this text.
        /// </summary>
        public const string RECORD_IMAGE = "image";

        /// <summary>
        /// Domain names are the keys of one contact's map, one per group of items.
        /// QueryPersionFromSqliteByContactID maps the ABMultiValue property numbers to them (3
        /// phone, 4 e-mail, 5 address, 12 date, 13 IM, 22 and 44 URL, 23 related name), and the add
        /// and modify messages use the same numbers as the first part of item keys.
        /// </summary>
        public const string DOMAIN_CONTACT = "com.apple.contacts.Contact";
        public const string DOMAIN_DATE = "com.apple.contacts.Date";
        public const string DOMAIN_URL = "com.apple.contacts.URL";
        public const string DOMAIN_STREET_ADDRESS = "com.apple.contacts.Street Address";
        public const string DOMAIN_PHONE_NUMBER = "com.apple.contacts.Phone Number";
        public const string DOMAIN_EMAIL_ADDRESS = "com.apple.contacts.Email Address";
        public const string DOMAIN_RELATED_NAME = "com.apple.contacts.Related Name";
        public const string DOMAIN_IM = "com.apple.contacts.IM";

        /// <summary>
        /// Field keys inside one item record. ITEM_CONTACT_KEY holds a list of the owning contact
        /// ids. The others are the fields that the duplicate checks compare: value, or service and
        /// user, or the six address fields.
        /// </summary>
        public const string ITEM_CONTACT_KEY = "contact";
        public const string ITEM_LABEL_KEY = "label";
        public const string ITEM_TYPE_KEY = "type";
        public const string ITEM_VALUE_KEY = "value";
        public const string ITEM_CITY_KEY = "city";
        public const string ITEM_COUNTRY_KEY = "country";
        public const string ITEM_COUNTRY_CODE_KEY = "country code";
        public const string ITEM_POSTAL_CODE_KEY = "postal code";
        public const string ITEM_STATE_KEY = "state";
        public const string ITEM_STREET_KEY = "street";
        public const string ITEM_SERVICE_KEY = "service";
        public const string ITEM_USER_KEY = "user";
        #endregion

        #region 变量
        /// <summary>
        /// Source of the device connection. OpenMobileSync and GetContactSqlite both ask its file
        /// system for the provider and cast that provider to IPhone.
        /// </summary>
        private CalrivioPodLib.IPod iPod;
        /// <summary>
        /// Set by OpenMobileSync or GetContactSqlite and read by CheckContactValid. It stays null
        /// until one of them has obtained a provider.
        /// </summary>
        private IPhoneConnector.IPhone iPhone;
        /// <summary>
        /// Session that carries every plist message; SendMessageGetReply gives null for every
        /// message while this is null. CloseMobileSync stops the service but keeps this reference,
        /// so only IsValid shows that the session was closed.
        /// </summary>
        private IPhoneConnector.MobileSyncService mobieSync;
        /// <summary>
        /// Running counter that is turned into the keys "0", "1", ... for item records sent by
        /// PostAddExtraToContact and PostModifyMessageToDevice. Only InsertContact resets it,
        /// before each PostAddExtraToContact call, so during ModifyContact it continues from
        /// wherever the last call left it.
        /// </summary>
        private int increNum = 0;
        /// <summary>
        /// Connections to the local AddressBook and AddressBookImages copies.
        /// GetContactSqlitePathFileRelay opens them, CloseSqliteConnection closes them, and every
        /// SQLite query in this class goes through them.
        /// </summary>
        private SQLiteConnection _addressBookConnection;
        private SQLiteConnection _addressBookImagesConnection;
        /// <summary>
        /// True after OpenMobileSync created a sync service. False after a failed open or after
        /// CloseMobileSync. The merge code reads it to decide whether to close a session before
        /// opening a fresh one.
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
        /// Device records loaded by QueryAllContact, keyed by device contact id. Each value maps
        /// DOMAIN_CONTACT to the contact fields and each other domain name to its items by item
        /// key. ClearContact and GetModifyDicContent change these records in place.
        /// </summary>
        public Dictionary<string, object> AllPersionDic
        {
            get { return _allPersionDic; }
            set { _allPersionDic = value; }
        }

        /// <summary>
        /// Same shape as AllPersionDic, but built from the SQLite copy and keyed by ABPerson ROWID
        /// text. Item keys here follow "{property}/{ROWID}/{identifier}".
        /// </summary>
        public Dictionary<string, object> AllPersionDicFromSqlite
        {
            get { return _allPersionDicFromSqlite; }
            set { _allPersionDicFromSqlite = value; }
        }

        /// <summary>
        /// Filled by QueryImilarContact. Maps the key of a contact that heads a group to a map from
        /// each matching contact's key to the one domain and value that matched it.
        /// </summary>
        public Dictionary<string, object> SimilarDic
        {
            get { return _similarDic; }
            set { _similarDic = value; }
        }
        /// <summary>
        /// Filled by QueryRedundancyItemInContact: contact id, then domain, then item key, then the
        /// list of the other item keys in that domain with the same content. Each duplicate pair is
        /// listed in both directions.
        /// </summary>
        public Dictionary<string, object> RedundancyDic
        {
            get { return _redundancyDic; }
            set { _redundancyDic = value; }
        }

        /// <summary>
        /// Paths of the unpacked database copies. They are set only when a fetch and unpack succeed
        /// and become null when a file is not found.
        /// </summary>
        private string addressBookFilePath = "";
        private string addressBookImagesFilePath = "";
        private Dictionary<string, object> _allPersionDic = new Dictionary<string, object>();
        private Dictionary<string, object> _allPersionDicFromSqlite = new Dictionary<string, object>();
        private Dictionary<string, object> _similarDic = new Dictionary<string, object>();
        private Dictionary<string, object> _redundancyDic = new Dictionary<string, object>();
        #endregion

        /// <summary>
        /// Only stores the device. No connection is made until OpenMobileSync or
        /// GetContactSqlitePathFileRelay runs.
        /// </summary>
        public Contact_Manager(CalrivioPodLib.IPod ipod)
        {
            iPod = ipod;
        }

        #region 与同步服务通用方法
        /// <summary>
        /// 开启同步服务
        /// </summary>
        public void OpenMobileSync()
        {
            // The provider is cast to IPhone with no type check, so a provider of another type
            // throws InvalidCastException. A null provider only marks the manager invalid.
            object objProvider = iPod.FileSystem.GetProvider();
            if (objProvider != null)
            {
                iPhone = (IPhone)objProvider;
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
                IsValid = false;
        }
        /// <summary>
        /// 关闭同步服务
        /// </summary>
        public void CloseMobileSync()
        {
            // Does nothing when no service was ever created. Otherwise it stops the service and
            // clears IsValid, but mobieSync keeps pointing at the stopped service, so later null
            // checks on it still pass.
            if (mobieSync != null)
            {
                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }
        /// <summary>
        /// 向同步服务发送查询消息并获取返回的字节组
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <param name="waitingReply"></param>
        /// <returns></returns>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            // Returns null when there is no sync service or the service returns no bytes. Callers
            // treat null as the end of the device's answers, which ends the acknowledge loops
            // below.
            List<object> replyMessage = null;
            byte[] reply = null;
            if (mobieSync != null)
            {
                // waitingReply is passed straight through; the finish and disconnect messages of
                // some sessions pass false.
                reply = mobieSync.SendReciveMessage(SendMsg, waitingReply);
                if (reply != null)
                {
                    // The reply bytes are parsed as a property list and cast to List<object>, so a
                    // reply whose top level is not an array throws InvalidCastException.
                    replyMessage = (List<object>)PListReadWrite.readPlist((byte[])reply);
                }
            }
            return replyMessage;
        }
        /// <summary>
        /// 获取集合中的字典
        /// </summary>
        /// <param name="replyMessage"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            // Scans the whole reply and keeps the last element that is a Dictionary<string,
            // object>, so a reply with two dictionaries yields only the second. A reply with none,
            // or a null reply, yields null.
            Dictionary<string, object> returnDic = null;
            if (replyMessage != null)
            {
                foreach (object obj in replyMessage)
                {
                    // A null element in the reply would throw here at GetType.
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(obj.GetType()))
                    {
                        returnDic = (Dictionary<string, object>)obj;
                    }
                }
            }
            return returnDic;
        }
        #endregion

        #region 联系人移动同步
        /// <summary>
        /// 检测联系人的同步状态是否正确
        /// </summary>
        /// <returns>联系人的同步状态是否正确</returns>
        public bool CheckContactValid()
        {
            // Starts as true, so a value without a "Contacts" entry, or with neither list, counts
            // as valid. It turns false only when the "AccountNames" or the "Sources" list under
            // "Contacts" holds the exact string "iCloud".
            bool result = true;

            string returnValue = "";
            // Without a sync service, one is opened only for this read and closed again. The value
            // is read through the IPhone reference that OpenMobileSync sets, not through sync
            // messages.
            if (mobieSync == null)
            {
                OpenMobileSync();
                returnValue = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
                CloseMobileSync();
            }
            else
            {
                returnValue = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            }


            // The returned text is turned back into UTF-8 bytes and parsed as a plist. Its top
            // level must be a dictionary; otherwise readerDic stays null and the method returns
            // true.
            byte[] buffer = Encoding.UTF8.GetBytes(returnValue);
            object objReader = PListReadWrite.readPlist(buffer);

            Dictionary<string, object> readerDic = null;
            if (objReader != null)
            {
                readerDic = objReader as Dictionary<string, object>;
            }
            if (readerDic != null && readerDic.Keys.Count() > 0 && readerDic.ContainsKey("Contacts"))
            {
                // The "Contacts" value is cast directly, so a non-dictionary value there throws
                // InvalidCastException.
                Dictionary<string, object> subDic = (Dictionary<string, object>)readerDic["Contacts"];
                if (subDic != null)
                {
                    List<object> accountNamesList = null;
                    if (subDic.ContainsKey("AccountNames"))
                    {
                        accountNamesList = (List<object>)subDic["AccountNames"];
                    }
                    if (accountNamesList != null && accountNamesList.Contains("iCloud"))
                    {
                        result = false;
                    }

                    if (result)
                    {
                        // "Sources" is read with the indexer rather than ContainsKey, so once
                        // AccountNames has not decided the result, a "Contacts" entry without
                        // "Sources" throws KeyNotFoundException.
                        List<object> sourcesList = (List<object>)subDic["Sources"];
                        if (sourcesList != null && sourcesList.Contains("iCloud"))
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// 查询所有的联系人
        /// </summary>
        public void QueryAllContact()
        {
            // Replaces AllPersionDic with the device's current contacts. It needs a session from
            // OpenMobileSync: without one every reply is null, so nothing is added.
            if (AllPersionDic.Keys.Count > 0)
            {
                AllPersionDic.Clear();
            }
            List<object> sendMsgList = null;
            List<object> replyMessage = null;
            string sendMsgXml = "";


            sendMsgList = new List<object>();
            // The first three messages are sent only for their effect; each reply is overwritten
            // before it is read.
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Contacts");
            // Unlike the insert, modify and delete sessions, which pass "Contacts-Device-Anchor"
            // and then ask with SDMessageGetChangesFromDevice, this one passes "---" and then
            // sends SDMessageGetAllRecordsFromDevice.
            sendMsgList.Add("---");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            // The same marker fills an empty message slot here and stands for each record to
            // delete in PostDelData.
            sendMsgList.Add("___EmptyParameterString___");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetAllRecordsFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            // The reply to the first acknowledge is read as the contact batch. Each entry maps a
            // contact id to its contact fields and is stored as a new map holding only
            // DOMAIN_CONTACT, so that later sub-records can be added beside it.
            Dictionary<string, object> resultDic = GetDictionaryFromReply(replyMessage);
            if (resultDic != null && resultDic != null && resultDic.Keys.Count() > 0)
            {
                Dictionary<string, object> singlePersonDic;
                foreach (KeyValuePair<string, object> keyvalue in resultDic)
                {
                    singlePersonDic = new Dictionary<string, object>();
                    // resultDic[keyvalue.Key] is the same object as keyvalue.Value; the contact
                    // map is stored by reference.
                    singlePersonDic[DOMAIN_CONTACT] = resultDic[keyvalue.Key];
                    AllPersionDic[keyvalue.Key] = singlePersonDic;
                }
            }
            if (AllPersionDic != null && AllPersionDic.Count > 0)
            {
                // Repeats the acknowledge message every 100 ms until the device answers
                // "SDMessageDeviceReadyToReceiveChanges" or gives no reply. Each other reply
                // carries records of the sub-entities (phone, e-mail, address and so on), and each
                // record is filed under every contact listed in its "contact" field. This loop
                // runs only when the first batch held at least one contact.
                while (true)
                {
                    // sendMsgXml still holds the acknowledge message built above, so each pass
                    // resends it unchanged.
                    replyMessage = SendMessageGetReply(sendMsgXml, true);
                    if (replyMessage != null)
                    {
                        // A reply must have at least one element; an empty list throws
                        // ArgumentOutOfRangeException here.
                        if (replyMessage[0].ToString().Trim() == "SDMessageDeviceReadyToReceiveChanges")
                        {
                            break;
                        }
                        else
                        {
                            Dictionary<string, object> tempDic = GetDictionaryFromReply(replyMessage);
                            if (tempDic != null && tempDic.Keys.Count() > 0)
                            {
                                Dictionary<string, object> singleDic;
                                string entityName;
                                List<object> contactIDList;
                                Dictionary<string, object> contactDic;
                                foreach (KeyValuePair<string, object> keyValue in tempDic)
                                {
                                    // Each sub-record must carry RECORD_ENTITY_NAME and a
                                    // "contact" list whose ids are already keys of AllPersionDic.
                                    // A missing list makes the inner foreach throw
                                    // NullReferenceException, an unknown id throws
                                    // KeyNotFoundException, and a missing entity name makes
                                    // ContainsKey(null) throw ArgumentNullException.
                                    singleDic = (Dictionary<string, object>)tempDic[keyValue.Key];
                                    entityName = null;
                                    if (singleDic.ContainsKey(RECORD_ENTITY_NAME))
                                    {
                                        entityName = (string)singleDic[RECORD_ENTITY_NAME];
                                    }
                                    contactIDList = null;
                                    if (singleDic.ContainsKey(ITEM_CONTACT_KEY))
                                    {
                                        contactIDList = (List<object>)singleDic[ITEM_CONTACT_KEY];
                                    }
                                    foreach (object contactID in contactIDList)
                                    {
                                        contactDic = (Dictionary<string, object>)AllPersionDic[contactID.ToString()];
                                        // The first item of a domain for a contact creates that
                                        // domain's map, and later items join it. Example: a phone
                                        // record under key k that names contacts "57" and "60" is
                                        // stored under k in the phone map of both contacts.
                                        if (contactDic.ContainsKey(entityName))
                                        {
                                            // resultDic is reused here as a scratch variable for
                                            // the current contact's domain map; the contact batch
                                            // it held earlier is no longer needed.
                                            resultDic = (Dictionary<string, object>)contactDic[entityName];
                                        }
                                        else
                                        {
                                            resultDic = new Dictionary<string, object>();
                                            contactDic[entityName] = resultDic;
                                        }
                                        resultDic[keyValue.Key] = tempDic[keyValue.Key];
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                    // Waits 100 ms between acknowledge rounds.
                    System.Threading.Thread.Sleep(100);
                }
            }


            // In this session the three closing messages pass false for waitingReply, and their
            // replies are ignored.
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            replyMessage = SendMessageGetReply(sendMsgXml, false);


            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);


            replyMessage = SendMessageGetReply(sendMsgXml, false);


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            // The disconnect text is sent as written and is the same in every session.
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            replyMessage = SendMessageGetReply(sendMsgXml, false);
        }
        /// <summary>
        /// 添加新联系人
        /// </summary>
        /// <param name="addContent">联系人信息</param>
        public Dictionary<string, object> InsertContact(Dictionary<string, object> addContent)
        {
            // addContent maps a caller key to a full record: DOMAIN_CONTACT plus any item domains.
            // PostAddContact rewrites those keys in place. Each key of the reply it gets back is
            // looked up in addContent, and its value becomes the contact id for the follow-up
            // messages. That reply map is returned, or null when it is empty or there was no
            // reply.
            Dictionary<string, object> returnDic = null;
            List<object> sendMsgList = null;
            List<object> replyMessage = null;
            string sendMsgXml = "";
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Contacts");
            // "Contacts-Device-Anchor" and the current local time are the start arguments shared
            // by the insert, modify and delete sessions.
            sendMsgList.Add("Contacts-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            // The changes reply is not read; only the acknowledge loop that follows checks its
            // replies.
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            //此包每发一次到手机端，都需要返回一次确认包
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            //每发一次奇数次的确认包，都会返回一次数据，需要屏蔽此数据
            bool hadReplyData = false;

            // Keeps sending the acknowledge message until a reply holds a boolean false or there is
            // no reply; replies without one are read and dropped. There is no retry limit, so a
            // device that keeps replying without false keeps this loop running.
            while (!hadReplyData)
            {
                // Each reply is scanned for a boolean false element, and the rest of its contents
                // are dropped.
                replyMessage = SendMessageGetReply(sendMsgXml, true);
                if (replyMessage != null)
                {
                    foreach (object obj in replyMessage)
                    {
                        // A boxed bool passes the IsAssignableFrom test; true values and every
                        // other type are ignored.
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && !(bool)obj)
                        {
                            hadReplyData = true;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            // The ping reply is ignored, and the process-changes messages start right after it.
            replyMessage = SendMessageGetReply(sendMsgXml, true);


            // Contact fields are sent first and on their own. Item domains follow per contact,
            // once the reply has given the id to use for each contact.
            replyMessage = PostAddContact(addContent);

            if (replyMessage != null)
            {
                returnDic = GetDictionaryFromReply(replyMessage);
                Dictionary<string, object> tempDic = null;
                Dictionary<string, object> singlePersionDic = new Dictionary<string, object>();
                if (returnDic != null && returnDic.Keys.Count() > 0)
                {
                    string newPidKey;
                    foreach (KeyValuePair<string, object> keyValue in returnDic)
                    {
                        // addContent is indexed with the reply key, so a reply key that addContent
                        // lacks throws KeyNotFoundException.
                        newPidKey = returnDic[keyValue.Key].ToString();
                        tempDic = (Dictionary<string, object>)addContent[keyValue.Key];
                        if (tempDic != null && tempDic.Keys.Count() > 0)
                        {
                            // singlePersionDic is reused for each reply key and holds exactly one
                            // entry when it reaches PostAddExtraToContact. That method adds fixed
                            // keys with Dictionary.Add, which needs one entry.
                            singlePersionDic.Clear();
                            //由于是新添加的联系人，需要在删除手机的原有联系人之后返回并保存新的联系人信息。   
                            singlePersionDic.Add(keyValue.Key, tempDic);
                            foreach (KeyValuePair<string, object> item in tempDic)
                            {
                                // DOMAIN_CONTACT is skipped because the contact fields already
                                // went out in PostAddContact.
                                if (item.Key != DOMAIN_CONTACT)
                                {
                                    //由于在添加联系人的过程中，需要循环发送多次请求，故需要使用添加的联系人的子项初始值
                                    increNum = 0;
                                    // Called once per item domain of the record. Example: a record
                                    // with phones and e-mails leads to four more messages, two for
                                    // phones and then two for e-mails.
                                    PostAddExtraToContact(item.Key, singlePersionDic, newPidKey);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An empty reply dictionary returns null, the same as no reply, even though
                    // the contact fields were already sent.
                    returnDic = null;
                }
            }

            // Finish and disconnect are sent whether or not the insert produced a reply.
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            replyMessage = SendMessageGetReply(sendMsgXml, true);


            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);


            replyMessage = SendMessageGetReply(sendMsgXml, true);


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            replyMessage = SendMessageGetReply(sendMsgXml, false);
            
            
            // Callers read the returned map to learn which id each new contact was given.
            return returnDic;
        }
        /// <summary>
        /// 修改联系人
        /// </summary>
        /// <param name="modifyContent">修改之后的联系人信息</param>
        /// <param name="orgPersionDic">修改之前的联系人信息</param>
        /// <returns>操作结果</returns>
        public bool ModifyContact(Dictionary<string, object> modifyContent, Dictionary<string, object> orgPersionDic)
        {
            // Runs the same session frame as InsertContact. modifyContent maps contact ids to full
            // records, and orgPersionDic is one record from before the edit whose contact fields
            // fill in what the new record leaves out. It always returns true; failures show up
            // only as exceptions.
            List<object> sendMsgList = null;
            List<object> replyMessage = null;
            string sendMsgXml = "";


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgList.Add("Contacts-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            //此包每发一次到手机端，都需要返回一次确认包
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            //每发一次奇数次的确认包，都会返回一次数据，需要屏蔽此数据
            bool hadReplyData = false;
            while (!hadReplyData)
            {
                replyMessage = SendMessageGetReply(sendMsgXml, true);
                if (replyMessage != null)
                {
                    foreach (object obj in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && !(bool)obj)
                        {
                            hadReplyData = true;
                        }
                    }
                }
                else
                {
                    break;
                }
            }


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            
            
            // PostContact receives the whole modifyContent, not the current entry. It is called
            // once for every entry that has a DOMAIN_CONTACT map, and each call sends all entries.
            if(modifyContent != null)
            {
                Dictionary<string, object> tempDic=null;
                foreach (KeyValuePair<string, object> item in modifyContent)
                {
                    // Each value must be a dictionary; a value of another type leaves tempDic
                    // null, and ContainsKey then throws.
                    tempDic = item.Value as Dictionary<string, object>;
                    if(tempDic.ContainsKey(DOMAIN_CONTACT))
                    {
                        PostContact(modifyContent, orgPersionDic);
                    }
                }
            }
            Dictionary<string, object> singlePersionDic = null;
            foreach (KeyValuePair<string, object> keyValue in modifyContent)
            {
                // For each non-empty record all seven item domains are sent, each time with the
                // whole modifyContent. With two contacts every domain is therefore sent twice, and
                // each send carries both contacts.
                singlePersionDic = (Dictionary<string, object>)modifyContent[keyValue.Key];
                if (singlePersionDic != null && singlePersionDic.Keys.Count() > 0)
                {
                    // Each domain goes out as its own pair of process-changes messages, after the
                    // contact fields.
                    PostModifyMessageToDevice(DOMAIN_DATE, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_EMAIL_ADDRESS, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_IM, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_RELATED_NAME, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_PHONE_NUMBER, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_URL, modifyContent);

                    PostModifyMessageToDevice(DOMAIN_STREET_ADDRESS, modifyContent);
                }
            }

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, false);
            // The result does not depend on any reply.
            return true;
        }
        /// <summary>
        /// 删除指定联系人
        /// </summary>
        /// <param name="delContent">删除内容</param>
        /// <returns>操作结果</returns>
        public bool DelContract(List<object> delContent)
        {
            // Same frame as the other edit sessions. The ToString of each entry in delContent
            // becomes a key of the delete message, and a null or empty list sends only the frame.
            // It always returns true.
            List<object> sendMsgList = null;
            List<object> replyMessage = null;
            string sendMsgXml = "";


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgList.Add("Contacts-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            //此包每发一次到手机端，都需要返回一次确认包
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            //每发一次奇数次的确认包，都会返回一次数据，需要屏蔽此数据
            bool hadReplyData = false;
            while (!hadReplyData)
            {
                replyMessage = SendMessageGetReply(sendMsgXml, true);
                if (replyMessage != null)
                {
                    foreach (object obj in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && !(bool)obj)
                        {
                            hadReplyData = true;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            // Count() here is the LINQ extension on the list; any non-empty list is sent whole in
            // one message.
            if (delContent != null && delContent.Count() > 0)
            {
                PostDelData(delContent);
            }

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, false);
            return true;
        }
        /// <summary>
        /// 向同步服务中添加新的联系人
        /// </summary>
        /// <param name="addContent">联系人内容</param>
        /// <returns>操作结果</returns>
        private List<object> PostAddContact(Dictionary<string, object> addContent)
        {
            // Gives every new contact a temporary numeric key, counting up from 100, that is
            // neither taken by an earlier contact in this call nor a key of AllPersionDic.
            // Example: with "100" and "101" already in AllPersionDic and two contacts to add, they
            // get "102" and "103".
            List<object> returnMessage = null;
            string sendMsgXml = null;
            List<object> sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageProcessChanges");
            sendMsgList.Add("com.apple.Contacts");
            Dictionary<string, object> jsonDic = new Dictionary<string, object>();
            Dictionary<string, object> singlePersionDic = null;
            int newKey = 100;
            List<int> allKeyNumList = new List<int>();
            Dictionary<string, object> newContentDic = new Dictionary<string, object>();

            Dictionary<string, object> tempDic;
            foreach (KeyValuePair<string, object> keyValue in addContent)
            {
                tempDic = (Dictionary<string, object>)addContent[keyValue.Key];
                // Each entry must hold a DOMAIN_CONTACT map. Only that map goes into the message;
                // the item domains stay in addContent for InsertContact to send later.
                singlePersionDic = (Dictionary<string, object>)tempDic[DOMAIN_CONTACT];
                // The search stops at the first free number. newKey is not reset between contacts,
                // so numbering continues upward from the previous contact's key.
                while (true)
                {
                    //已经新的key重复了，则递增+1
                    if (allKeyNumList.Contains(newKey))
                    {
                        newKey++;
                    }
                    else
                    {
                        if (AllPersionDic == null)
                        {
                            allKeyNumList.Add(newKey);
                            break;
                        }
                        else
                        {
                            if (AllPersionDic != null && !AllPersionDic.ContainsKey(newKey.ToString()))
                            {
                                allKeyNumList.Add(newKey);
                                break;
                            }
                            else
                            {
                                newKey++;
                            }
                        }
                    }
                }
                // When the new key differs from the caller's key, every item key and contact list
                // inside the record is rewritten to it by ChangeSingleKey, so the later per-domain
                // messages use the same number. A caller key that already equals the new key is
                // left as it is.
                if (newKey.ToString() != keyValue.Key)
                {
                    if (tempDic.ContainsKey(DOMAIN_URL))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_URL);
                    }
                    if (tempDic.ContainsKey(DOMAIN_DATE))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_DATE);
                    }
                    if (tempDic.ContainsKey(DOMAIN_EMAIL_ADDRESS))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_EMAIL_ADDRESS);
                    }
                    if (tempDic.ContainsKey(DOMAIN_IM))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_IM);
                    }
                    if (tempDic.ContainsKey(DOMAIN_PHONE_NUMBER))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_PHONE_NUMBER);
                    }
                    if (tempDic.ContainsKey(DOMAIN_RELATED_NAME))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_RELATED_NAME);
                    }
                    if (tempDic.ContainsKey(DOMAIN_STREET_ADDRESS))
                    {
                        ChangeSingleKey(tempDic, newKey.ToString(), DOMAIN_STREET_ADDRESS);
                    }
                }
                // The caller's full record is kept under the new key, while only its contact
                // fields go into the outgoing map.
                newContentDic[newKey.ToString()] = keyValue.Value;
                jsonDic[newKey.ToString()] = singlePersionDic;
            }
            // addContent is rebuilt in place with the new keys, so InsertContact can find each
            // record by the keys of the reply.
            addContent.Clear();
            foreach (KeyValuePair<string, object> keyValue in newContentDic)
            {
                addContent.Add(keyValue.Key, keyValue.Value);
            }
            // Message layout: command, data class, record map, true, then a dictionary naming the
            // entity types in the change, which are contact and group.
            sendMsgList.Add(jsonDic);

            sendMsgList.Add(true);
            Dictionary<string, object> tranDic = new Dictionary<string, object>();
            // This pair of keys, with the entity list, ends every process-changes message built in
            // this class.
            tranDic["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entityList = new List<object>();
            entityList.Add(DOMAIN_CONTACT);
            entityList.Add("com.apple.contacts.Group");
            tranDic["SyncDeviceLinkEntityNamesKey"] = entityList;
            sendMsgList.Add(tranDic);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            returnMessage = SendMessageGetReply(sendMsgXml, true);
            return returnMessage;
        }
        /// <summary>
        /// 修改键，防止和新添加的联系人的子项相同的键导致修改的结果不完整。
        /// </summary>
        /// <param name="singlePersionDic"></param>
        /// <param name="key"></param>
        private void ChangeSingleKey(Dictionary<string, object> singlePersionDic, string key, string domain)
        {
            // Rewrites the middle part of every item key in one domain to key and sets each item's
            // contact list to [key]. Example: with key "102", item "3/57/0" becomes "3/102/0".
            if (singlePersionDic != null && singlePersionDic.ContainsKey(domain))
            {
                Dictionary<string, object> dateDic = singlePersionDic[domain] as Dictionary<string, object>;
                if (dateDic != null && dateDic.Count() > 0)
                {
                    Dictionary<string, object> newDateDic = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> item in dateDic)
                    {
                        try
                        {
                            // A key with fewer than two slashes makes Remove throw
                            // ArgumentOutOfRangeException. The catch then drops that item from the
                            // rebuilt map.
                            int oneRoundIndex = item.Key.IndexOf("/");
                            int twoRoundIftndex = item.Key.IndexOf("/", oneRoundIndex + 1);
                            // Traced for "3/57/0": the slashes are at 1 and 4, Remove(2, 2) gives
                            // "3//0", and the Insert below gives "3/102/0".
                            string newKey = item.Key.Remove(oneRoundIndex + 1, twoRoundIftndex - oneRoundIndex - 1);
                            newKey = newKey.Insert(oneRoundIndex + 1, key.ToString());
                            Dictionary<string, object> dic = item.Value as Dictionary<string, object>;
                            if (dic != null)
                            {
                                // The item map is changed in place, so the caller's item objects
                                // get the new contact list as well as the new key.
                                dic[ITEM_CONTACT_KEY] = new List<object>() { key };
                            }
                            newDateDic[newKey] = dic;
                        }
                        catch (Exception)
                        {
                        }

                    }
                    // If every item failed, the old map is left in place unchanged.
                    if (newDateDic != null && newDateDic.Count() > 0)
                    {
                        singlePersionDic[domain] = newDateDic;
                    }
                }
            }
        }
        /// <summary>
        /// 添加新的联系人后，发送此方法给底层处理
        /// </summary>
        /// <param name="domain">需要修改的域名</param>
        /// <param name="addContent">联系人信息</param>
        /// <param name="newPidKey">新添加联系人的编号</param>
        private void PostAddExtraToContact(string domain, Dictionary<string, object> addContent, string newPidKey)
        {
            // Sends two process-changes messages for one item domain of a contact that was just
            // created. The first maps 100 generated keys "{prefix}/{newPidKey}/{0..99}" to
            // themselves. The second carries the actual items under counter keys from increNum,
            // with each contact list replaced by [newPidKey].
            string sendMsgXml = null;

            List<object> jsonList = new List<object>();
            jsonList.Add("SDMessageProcessChanges");
            jsonList.Add("com.apple.Contacts");
            List<object> sendList = new List<object>();
            sendList.Add("SDMessageProcessChanges");
            sendList.Add("com.apple.Contacts");
            Dictionary<string, object> sendMessageDic = new Dictionary<string, object>();

            Dictionary<string, object> jsonMessageDic = new Dictionary<string, object>();

            string extraCheakNum = null;
            bool checkSubLable = true;
            // Each domain has a fixed key prefix and boolean, and only dates get false. A domain
            // outside these seven leaves the format null, and string.Format then throws
            // ArgumentNullException.
            switch (domain)
            {
                case DOMAIN_EMAIL_ADDRESS:
                    extraCheakNum = "4/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_PHONE_NUMBER:
                    extraCheakNum = "3/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_STREET_ADDRESS:
                    extraCheakNum = "5/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_RELATED_NAME:
                    extraCheakNum = "23/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_IM:
                    extraCheakNum = "13/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_DATE:
                    extraCheakNum = "12/{0}/{1}";
                    checkSubLable = false;
                    break;
                case DOMAIN_URL:
                    extraCheakNum = "22/{0}/{1}";
                    checkSubLable = true;
                    break;
            }




            Dictionary<string, object> singlePersionDic = null;

            foreach (KeyValuePair<string, object> keyvalue in addContent)
            {
                singlePersionDic = (Dictionary<string, object>)addContent[keyvalue.Key];
                // The domain map is read with the indexer, so the domain must be present in the
                // record; InsertContact only passes keys it found in the record.
                Dictionary<string, object> extraDic = (Dictionary<string, object>)singlePersionDic[domain];
                string keyString = null;
                // Example: for e-mail with newPidKey "512" the keys run from "4/512/0" to
                // "4/512/99". Dictionary.Add throws on a repeated key, so addContent must hold a
                // single entry.
                for (int index = 0; index < 100; index++)
                {
                    keyString = string.Format(extraCheakNum, newPidKey, index);
                    jsonMessageDic.Add(keyString, keyString);
                }
                // An empty domain returns before anything is sent. A null domain map passes this
                // check, and the foreach below then throws.
                if (extraDic != null && extraDic.Keys.Count() == 0)
                {
                    return;
                }
                Dictionary<string, object> dic = null;
                Dictionary<string, object> oneSetDic = null;
                foreach (KeyValuePair<string, object> item in extraDic)
                {
                    dic = (Dictionary<string, object>)extraDic[item.Key];
                    oneSetDic = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> keyvalue1 in dic)
                    {
                        if (keyvalue1.Key == ITEM_CONTACT_KEY)
                        {
                            // The item's own contact list is replaced with a new one holding only
                            // the new contact's id.
                            List<object> tranContactIDNumList = new List<object>();
                            tranContactIDNumList.Add(newPidKey);
                            oneSetDic[keyvalue1.Key] = tranContactIDNumList;
                        }
                        else
                        {
                            object value = keyvalue1.Value;
                            // Fields with null values are left out of the copy.
                            if (value != null)
                            {
                                oneSetDic[keyvalue1.Key] = value;
                            }
                        }
                    }
                    // Example: with increNum at 0 and two items in the domain, they go out as "0"
                    // and "1", and increNum ends at 2.
                    string increKey = string.Format("{0}", increNum);
                    increNum++;
                    sendMessageDic[increKey] = oneSetDic;
                }
            }
            // Both messages end with the same boolean and the same entity dictionary, which names
            // only this domain.
            jsonList.Add(jsonMessageDic);
            sendList.Add(sendMessageDic);
            jsonList.Add(checkSubLable);
            sendList.Add(checkSubLable);

            Dictionary<string, object> tranDic = new Dictionary<string, object>();
            tranDic["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> tranEntityList = new List<object>();
            tranEntityList.Add(domain);
            tranDic["SyncDeviceLinkEntityNamesKey"] = tranEntityList;
            jsonList.Add(tranDic);
            sendList.Add(tranDic);
            sendMsgXml = PListReadWrite.writeXml(jsonList);
            // The key message goes first and the item message second. Replies are waited for but
            // not read.
            SendMessageGetReply(sendMsgXml, true);
            sendMsgXml = PListReadWrite.writeXml(sendList);
            SendMessageGetReply(sendMsgXml, true);
        }
        /// <summary>
        /// 修改联系人
        /// </summary>
        /// <param name="modifyContent">修改后的数据</param>
        /// <param name="orgPersionDic">修改之前的数据</param>
        private void PostContact(Dictionary<string, object> modifyContent, Dictionary<string, object> orgPersionDic)
        {
            // Builds one process-changes message holding a contact-field map for every entry of
            // modifyContent and sends it. orgPersionDic is a single record, not keyed by contact,
            // and its DOMAIN_CONTACT map is used for every entry.
            string sendMsgXml = null;
            List<object> sendMsgddList = new List<object>();
            sendMsgddList.Add("SDMessageProcessChanges");
            sendMsgddList.Add("com.apple.Contacts");


            Dictionary<string, object> sendMessageDic = new Dictionary<string, object>();
            Dictionary<string, object> singlePersionDic = null;
            foreach (KeyValuePair<string, object> keyValue in modifyContent)
            {
                singlePersionDic = (Dictionary<string, object>)modifyContent[keyValue.Key];
                Dictionary<string, object> contractInfo = new Dictionary<string, object>();

                // orgPersionDic must have a DOMAIN_CONTACT key, or the indexer throws
                // KeyNotFoundException; the key may map to null.
                Dictionary<string, object> orginContractInfo = (Dictionary<string, object>)orgPersionDic[DOMAIN_CONTACT];
                // A copy of the new fields, so that taking them out below leaves the caller's record
                // as it was.
                Dictionary<string, object> newContractInfo = singlePersionDic[DOMAIN_CONTACT] == null ? null : new Dictionary<string, object>((Dictionary<string, object>)singlePersionDic[DOMAIN_CONTACT]);
                // With no old record the new fields alone are sent; otherwise (else branch) the new
                // fields are merged into the old record, so fields the edit does not give are kept.
                if (orginContractInfo == null)
                {
                    if (newContractInfo != null)
                    {
                        // Walks a copy of the keys so that entries can be removed from
                        // newContractInfo inside the loop.
                        List<string> newContractKeyList = newContractInfo.Keys.ToList<string>();
                        foreach (string key in newContractKeyList)
                        {
                            object newContractObj = newContractInfo[key];
                            if (newContractObj != null)
                            {
                                contractInfo[key] = newContractObj;
                            }
                            newContractInfo.Remove(key);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, object> item in orginContractInfo)
                    {
                        // A field that the new record sets to null is dropped instead of keeping
                        // the old value. Example: old {first: A, last: B} with new {last: null,
                        // nickname: N} gives {first: A, nickname: N}.
                        if (newContractInfo.ContainsKey(item.Key))
                        {
                            object newContractObj = newContractInfo[item.Key];
                            if (newContractObj != null)
                            {
                                contractInfo[item.Key] = newContractObj;
                            }
                            newContractInfo.Remove(item.Key);
                        }
                        else
                        {
                            contractInfo[item.Key] = orginContractInfo[item.Key];
                        }
                    }
                    // Fields left in newContractInfo are the ones the old record did not have, and
                    // they are added after the merge.
                    if (newContractInfo.Keys.Count() > 0)
                    {
                        foreach (KeyValuePair<string, object> item in newContractInfo)
                        {
                            contractInfo[item.Key] = newContractInfo[item.Key];
                        }

                    }
                }



                // The merged map is sent under the entry's own contact key.
                sendMessageDic[keyValue.Key] = contractInfo;
            }
            sendMsgddList.Add(sendMessageDic);
            // The layout after the record map matches PostAddContact: true, then the contact and
            // group entity list.
            sendMsgddList.Add(true);
            Dictionary<string, object> tranDic = new Dictionary<string, object>();
            tranDic["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> tranEntityList = new List<object>();
            tranEntityList.Add(DOMAIN_CONTACT);
            tranEntityList.Add("com.apple.contacts.Group");
            tranDic["SyncDeviceLinkEntityNamesKey"] = tranEntityList;
            sendMsgddList.Add(tranDic);
            sendMsgXml = PListReadWrite.writeXml(sendMsgddList);
            SendMessageGetReply(sendMsgXml, true);
        }
        /// <summary>
        /// 发送修改消息
        /// </summary>
        /// <param name="domain">要修改项的域</param>
        /// <param name="modifyContent">修改的数据信息</param>
        private void PostModifyMessageToDevice(string domain, Dictionary<string, object> modifyContent)
        {
            // Works like PostAddExtraToContact but for existing contacts. The key message lists
            // 100 keys "{prefix}/{contactKey}/{0..99}" for every contact in modifyContent, and the
            // item message carries each item unchanged under the next increNum values. Both
            // messages are sent even when no contact has items in this domain, in which case the
            // item map is empty.
            string sendMsgXml = null;
            List<object> sendMsgddList = new List<object>();
            sendMsgddList.Add("SDMessageProcessChanges");
            sendMsgddList.Add("com.apple.Contacts");
            List<object> sendList = new List<object>();
            sendList.Add("SDMessageProcessChanges");
            sendList.Add("com.apple.Contacts");
            Dictionary<string, object> sendMessageDic = new Dictionary<string, object>();

            Dictionary<string, object> jsonMessageDic = new Dictionary<string, object>();

            string extraCheakNum = null;
            bool checkSubLable = true;
            switch (domain)
            {
                case DOMAIN_EMAIL_ADDRESS:
                    extraCheakNum = "4/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_PHONE_NUMBER:
                    extraCheakNum = "3/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_STREET_ADDRESS:
                    extraCheakNum = "5/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_RELATED_NAME:
                    extraCheakNum = "23/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_IM:
                    extraCheakNum = "13/{0}/{1}";
                    checkSubLable = true;
                    break;
                case DOMAIN_DATE:
                    extraCheakNum = "12/{0}/{1}";
                    checkSubLable = false;
                    break;
                case DOMAIN_URL:
                    extraCheakNum = "22/{0}/{1}";
                    checkSubLable = true;
                    break;
            }




            Dictionary<string, object> tempDic = null;

            foreach (KeyValuePair<string, object> keyvalue in modifyContent)
            {
                tempDic = (Dictionary<string, object>)modifyContent[keyvalue.Key];
                Dictionary<string, object> extraDic = null;
                // A contact without this domain, or with a null map for it, still adds its 100
                // keys to the key message.
                if (tempDic != null && tempDic.ContainsKey(domain) && tempDic[domain] != null)
                {
                    extraDic = (Dictionary<string, object>)tempDic[domain];
                }
                string keyString = null;
                for (int index = 0; index < 100; index++)
                {
                    // Contact keys differ, so the generated keys of two contacts never collide
                    // here.
                    keyString = string.Format(extraCheakNum, keyvalue.Key, index);
                    jsonMessageDic.Add(keyString, keyString);
                }
                if (extraDic != null && extraDic.Keys.Count() > 0)
                {
                    foreach (KeyValuePair<string, object> item in extraDic)
                    {
                        string newKey = string.Format("{0}", increNum);
                        increNum++;
                        // Item maps are passed by reference and keep their own contact lists and
                        // fields.
                        sendMessageDic[newKey] = extraDic[item.Key];
                    }
                }
            }
            sendMsgddList.Add(jsonMessageDic);
            sendList.Add(sendMessageDic);
            sendMsgddList.Add(checkSubLable);
            sendList.Add(checkSubLable);

            Dictionary<string, object> tranDic = new Dictionary<string, object>();
            tranDic["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> tranEntityList = new List<object>();
            tranEntityList.Add(domain);
            // Unlike PostAddExtraToContact, the entity list here names the group type as well as
            // this domain.
            tranEntityList.Add("com.apple.contacts.Group");
            tranDic["SyncDeviceLinkEntityNamesKey"] = tranEntityList;
            sendMsgddList.Add(tranDic);
            sendList.Add(tranDic);
            sendMsgXml = PListReadWrite.writeXml(sendMsgddList);
            // Sent in the same order as in PostAddExtraToContact, keys first and items second,
            // each waiting for a reply that is not read.
            SendMessageGetReply(sendMsgXml, true);
            sendMsgXml = PListReadWrite.writeXml(sendList);
            SendMessageGetReply(sendMsgXml, true);
        }
        /// <summary>
        /// 发送删除消息
        /// </summary>
        /// <param name="ContactIDList">联系人编号集合</param>
        private void PostDelData(List<object> ContactIDList)
        {
            // Maps each id to the "___EmptyParameterString___" marker and sends the message
            // without waiting for a reply. Ids with the same text collapse into one key.
            string sendMsgXml = null;
            List<object> sendMsgddList = new List<object>();
            sendMsgddList.Add("SDMessageProcessChanges");
            sendMsgddList.Add("com.apple.Contacts");
            Dictionary<string, object> sendMessageDic = new Dictionary<string, object>();
            foreach (object item in ContactIDList)
            {
                sendMessageDic[item.ToString()] = "___EmptyParameterString___";
            }
            sendMsgddList.Add(sendMessageDic);
            sendMsgddList.Add(true);
            Dictionary<string, object> tranDic = new Dictionary<string, object>();
            tranDic["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> tranEntityList = new List<object>();
            tranEntityList.Add(DOMAIN_CONTACT);
            tranEntityList.Add("com.apple.contacts.Group");
            tranDic["SyncDeviceLinkEntityNamesKey"] = tranEntityList;
            sendMsgddList.Add(tranDic);
            sendMsgXml = PListReadWrite.writeXml(sendMsgddList);
            SendMessageGetReply(sendMsgXml, false);
        }
        #endregion

        #region 从本地的联系人sqlite获取信息
        /// <summary>
        /// 获取文件备份中联系人的sqlite文件
        /// </summary>
        /// <param name="cacheFilePath">缓存文件路径</param>
        /// <returns>操作结果</returns>
        private bool GetContactSqlite(string cacheFilePath)
        {
            // Asks the file relay service for the "UserDatabases" set and writes it to
            // cacheFilePath. Success is judged only by whether that file exists afterwards, and a
            // null provider returns false without trying.
            bool returnResult = false;

            object objProvider = iPod.FileSystem.GetProvider();
            if (objProvider != null)
            {
                // Also sets the shared iPhone field, as OpenMobileSync does.
                iPhone = (IPhone)objProvider;
                FileRelayService myrelay = iPhone.CreateFileRelay();
                myrelay.GetFiles("UserDatabases", cacheFilePath);
                // The relay service is stopped right after the copy, so each attempt uses a new
                // one.
                myrelay.StopFileRelayService();
                if (File.Exists(cacheFilePath))
                {
                    returnResult = true;
                }
                else
                {
                    returnResult = false;
                }
            }
            return returnResult;
        }
        /// <summary>
        /// 关闭所有Sqlite连接
        /// </summary>
        public void CloseSqliteConnection()
        {
            // Closes, disposes and clears each connection that exists. Calling it again does
            // nothing.
            if (_addressBookConnection != null)
            {
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                _addressBookConnection = null;
            }
            if (_addressBookImagesConnection != null)
            {
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                _addressBookImagesConnection = null;
            }
        }
        /// <summary>
        /// 获取备份文件中的联系人 sqlite 文件
        /// </summary>
        public void GetContactSqlitePathFileRelay()
        {
            // Open connections are closed before the FileRelay directory, which holds their
            // database files, is deleted and recreated.
            if (_addressBookConnection != null && _addressBookConnection.State == ConnectionState.Open)
            {
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                _addressBookConnection = null;
            }
            if (_addressBookImagesConnection != null && _addressBookImagesConnection.State == ConnectionState.Open)
            {
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                _addressBookImagesConnection = null;
            }

            // Wiping the directory means the existence checks below can only find files from this
            // fetch.
            string FileRelayPath = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "FileRelay");
            if (Directory.Exists(FileRelayPath))
            {
                Directory.Delete(FileRelayPath, true);
            }
            Directory.CreateDirectory(FileRelayPath);

            // The relay result is saved as a gzip archive and unpacked into the same folder below.
            string addressBookSqliteCachePath = Path.Combine(FileRelayPath, "UserDataBase.cpio.gz");
            bool returnBool = false;

            // Makes up to three fetch attempts and stops at the first one that leaves the archive
            // on disk.
            for (int i = 3; i > 0; i--)
            {
                returnBool = GetContactSqlite(addressBookSqliteCachePath);
                if (returnBool)
                {
                    break;
                }
            }
            if (returnBool)
            {
                Com7zHelpers szhelper = Com7zHelpers.getInstence();
                // The archive is unpacked into the FileRelay folder, and the archive file is
                // deleted whether or not unpacking succeeded.
                returnBool = szhelper.DeCompress(addressBookSqliteCachePath, FileRelayPath, 2);
                if (File.Exists(addressBookSqliteCachePath))
                {
                    File.Delete(addressBookSqliteCachePath);
                }

                if (returnBool)
                {
                    // Each database is looked for first under var/mobile/... and then under
                    // private/var/mobile/...; when neither exists the path becomes null and that
                    // database is skipped. If the fetch or unpacking failed, these fields keep
                    // whatever values they had before this call.
                    addressBookFilePath = Path.Combine(FileRelayPath, @"var/mobile/Library/AddressBook/AddressBook.sqlitedb");
                    addressBookImagesFilePath = Path.Combine(FileRelayPath, @"var/mobile/Library/AddressBook/AddressBookImages.sqlitedb");
                    if (!File.Exists(addressBookFilePath))
                    {
                        addressBookFilePath = Path.Combine(FileRelayPath, @"private/var/mobile/Library/AddressBook/AddressBook.sqlitedb");
                        if (!File.Exists(addressBookFilePath))
                        {
                            addressBookFilePath = null;
                        }
                    }

                    // The images database is searched the same way and on its own, so the address
                    // book can load without pictures.
                    if (!File.Exists(addressBookImagesFilePath))
                    {
                        addressBookImagesFilePath = Path.Combine(FileRelayPath, @"private/var/mobile/Library/AddressBook/AddressBookImages.sqlitedb");
                        if (!File.Exists(addressBookImagesFilePath))
                        {
                            addressBookImagesFilePath = null;
                        }
                    }
                }
            }

            if (addressBookFilePath != null)
            {
                _addressBookConnection = new SQLiteConnection("Data Source=" + addressBookFilePath + ";Version=3;");
                _addressBookConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand("pragma journal_mode = WAL", _addressBookConnection))
                {
                    command.ExecuteNonQuery();
                }
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                // The side files sit next to the database under its own name plus "-shm" or
                // "-wal", and each is deleted only when it exists.
                if (File.Exists(addressBookFilePath + "-shm"))
                {
                    File.Delete(addressBookFilePath + "-shm");
                }
                if (File.Exists(addressBookFilePath + "-wal"))
                {
                    File.Delete(addressBookFilePath + "-wal");
                }
            }
            if (addressBookImagesFilePath != null)
            {
                _addressBookImagesConnection = new SQLiteConnection("Data Source=" + addressBookImagesFilePath + ";Version=3;");
                _addressBookImagesConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand("pragma journal_mode = WAL", _addressBookImagesConnection))
                {
                    command.ExecuteNonQuery();
                }
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                if (File.Exists(addressBookImagesFilePath + "-shm"))
                {
                    File.Delete(addressBookImagesFilePath + "-shm");
                }
                if (File.Exists(addressBookImagesFilePath + "-wal"))
                {
                    File.Delete(addressBookImagesFilePath + "-wal");
                }
            }
            // These connections stay open for QueryAllPersionFromSqlite, QueryContact and
            // GetContactImage until CloseSqliteConnection or the next call to this method.
            if (addressBookFilePath != null)
            {
                _addressBookConnection = new SQLiteConnection("Data Source=" + addressBookFilePath + ";Version=3;");
                _addressBookConnection.Open();
            }
            if (addressBookImagesFilePath != null)
            {
                _addressBookImagesConnection = new SQLiteConnection("Data Source=" + addressBookImagesFilePath + ";Version=3;");
                _addressBookImagesConnection.Open();
            }

        }
        /// <summary>
        /// 查询备份文件中的所有联系人
        /// </summary>
        public void QueryAllPersionFromSqlite()
        {
            // Needs the address-book connection opened by GetContactSqlitePathFileRelay. Each
            // ABPerson row becomes one full record through QueryPersionFromSqliteByContactID,
            // keyed by the ROWID text.
            if (AllPersionDicFromSqlite.Keys.Count() > 0)
            {
                AllPersionDicFromSqlite.Clear();
            }
            using (SQLiteCommand queryCommand = new SQLiteCommand("select ROWID from ABPerson;", _addressBookConnection))
            {
                using (SQLiteDataReader reader = queryCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL ROWID is read as 0, so such rows would share the key "0".
                        int rowID = reader["ROWID"] != DBNull.Value ? Convert.ToInt32(reader["ROWID"]) : 0;
                        AllPersionDicFromSqlite[rowID.ToString()] = QueryPersionFromSqliteByContactID(rowID);
                    }
                }
            }
        }

        /// <summary>
        /// 查询某个联系人按ID
        /// </summary>
        /// <returns>联系人的属性编号</returns>
        public Dictionary<string, object> QueryPersionFromSqliteByContactID(int contactID)
        {
            // Starts from QueryContact's map and adds one map per item domain. The label and
            // entry-key tables are read again on every call, so loading all contacts rereads them
            // once per contact.
            Dictionary<string, object> singlePersionDic = QueryContact(contactID);
            Dictionary<string, object> dicLabel = new Dictionary<string, object>();
            using (SQLiteCommand phoneSinglePersionCommand = new SQLiteCommand("select rowid,value from ABMultiValueLabel;", _addressBookConnection))
            {
                using (SQLiteDataReader reader = phoneSinglePersionCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int currentID = reader["rowid"] != DBNull.Value ? Convert.ToInt32(reader["rowid"]) : 0;
                        string currentName = reader["value"] != DBNull.Value ? reader["value"].ToString() : "";
                        if (!string.IsNullOrEmpty(currentName))
                        {
                            // Labels are cleaned to plain lowercase words, with a space put before
                            // a trailing "page" or "fax". Example: "_$!<HomeFAX>!$_" becomes
                            // "homefax" and then "home fax", and "_$!<Mobile>!$_" becomes
                            // "mobile".
                            currentName = currentName.Replace("_$!<", "").Replace(">!$_", "").ToLower();
                            if (currentName.EndsWith("page"))
                            {
                                currentName = currentName.Insert(currentName.IndexOf("page"), " ");
                            }
                            else if (currentName.EndsWith("fax"))
                            {
                                currentName = currentName.Insert(currentName.IndexOf("fax"), " ");
                            }
                            // NULL or empty labels get no entry, so items that use them fall back
                            // to the type "other".
                            dicLabel[currentID.ToString()] = currentName;
                        }
                    }
                }
            }

            Dictionary<string, object> dicKey = new Dictionary<string, object>();
            using (SQLiteCommand phoneSinglePersionCommand = new SQLiteCommand("select rowid,value from ABMultiValueEntryKey;", _addressBookConnection))
            {
                using (SQLiteDataReader reader = phoneSinglePersionCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int currentID = reader["rowid"] != DBNull.Value ? Convert.ToInt32(reader["rowid"]) : 0;
                        string currentName = reader["value"] != DBNull.Value ? reader["value"].ToString() : "";
                        if (!string.IsNullOrEmpty(currentName))
                        {
                            // Entry keys become the field names used in address and IM maps.
                            // Example: "CountryCode" becomes "countrycode" and then "country
                            // code", "ZIP" becomes "postal code", and "username" becomes "user",
                            // matching the ITEM_* keys that the comparison methods read.
                            currentName = currentName.ToLower();
                            if (currentName.EndsWith("code"))
                            {
                                currentName = currentName.Insert(currentName.IndexOf("code"), " ");
                            }
                            if (currentName.EndsWith("zip"))
                            {
                                currentName = ITEM_POSTAL_CODE_KEY;
                            }
                            else if (currentName == "username")
                            {
                                currentName = ITEM_USER_KEY;
                            }
                            dicKey[currentID.ToString()] = currentName;
                        }
                    }
                }
            }

            // Item keys are "{property}/{contactID}/{identifier}". Example: contact 57's phone
            // (property 3) with identifier 2 gets "3/57/2".
            string singleLableKey = "{0}/{1}/{2}";

            string currentSingleKey = null;

            using (SQLiteCommand phoneSingleInfoCommand = new SQLiteCommand("select property from ABMultiValue where record_id=@record_id;", _addressBookConnection))
            {
                phoneSingleInfoCommand.Parameters.AddWithValue("@record_id", contactID);
                using (SQLiteDataReader sqlreader = phoneSingleInfoCommand.ExecuteReader())
                {
                    // This query returns one row per item, so a property with three items runs its
                    // case three times. Each run reads all items of that property again and
                    // replaces the domain map, so the final map is the same.
                    while (sqlreader.Read())
                    {
                        int markType = sqlreader["property"] != DBNull.Value ? Convert.ToInt32(sqlreader["property"]) : 0;

                        using (SQLiteCommand sqlContact = new SQLiteCommand("select UID,identifier,label,value from ABMultiValue where record_id=@record_id and property=@property;", _addressBookConnection))
                        {
                            sqlContact.Parameters.AddWithValue("@record_id", contactID);
                            sqlContact.Parameters.AddWithValue("@property", markType);
                            using (SQLiteDataReader singleInfoReader = sqlContact.ExecuteReader())
                            {
                                // Property numbers without a case here are ignored.
                                switch (markType)
                                {
                                    //电话、传真等
                                    case 3:
                                        {
                                            Dictionary<string, object> phoneDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader[ITEM_LABEL_KEY] != DBNull.Value ? Convert.ToInt32(singleInfoReader[ITEM_LABEL_KEY]) : 0;
                                                string value = singleInfoReader[ITEM_VALUE_KEY] != DBNull.Value ? singleInfoReader[ITEM_VALUE_KEY].ToString() : "";
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_PHONE_NUMBER;
                                                // The contact list holds the ROWID as text, the same
                                                // form as the keys of AllPersionDicFromSqlite.
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                    // An "iphone" label is kept as the label field
                                                    // "iPhone", and the type becomes "other". Any other
                                                    // known label becomes the type, and an unknown label
                                                    // id gives "other".
                                                    if (typeString == "iphone")
                                                    {
                                                        innerDic[ITEM_LABEL_KEY] = "iPhone";
                                                        typeString = "other";
                                                    }
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                innerDic[ITEM_VALUE_KEY] = value;
                                                phoneDic[currentSingleKey] = innerDic;
                                            }
                                            // The phone map replaces any map stored for this
                                            // domain by an earlier row of the same property.
                                            singlePersionDic[DOMAIN_PHONE_NUMBER] = phoneDic;
                                            break;
                                        }
                                    //EMail
                                    case 4:
                                        {
                                            Dictionary<string, object> emailDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader["label"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["label"]) : 0;
                                                string value = singleInfoReader["value"] != DBNull.Value ? singleInfoReader["value"].ToString() : "";
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_EMAIL_ADDRESS;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                innerDic[ITEM_VALUE_KEY] = value;
                                                emailDic[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_EMAIL_ADDRESS] = emailDic;
                                            break;
                                        }
                                    //住址
                                    case 5:
                                        {
                                            Dictionary<string, object> addrDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                // UID links the address to its field rows in
                                                // ABMultiValueEntry. An address has no value field,
                                                // only the named fields found there.
                                                int UID = singleInfoReader["UID"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["UID"]) : 0;
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader["label"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["label"]) : 0;
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_STREET_ADDRESS;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;

                                                using (SQLiteCommand sqladdr = new SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                                {
                                                    sqladdr.Parameters.AddWithValue("@parent_id", UID);
                                                    using (SQLiteDataReader reader3 = sqladdr.ExecuteReader())
                                                    {
                                                        while (reader3.Read())
                                                        {
                                                            int subKey = reader3["key"] != DBNull.Value ? Convert.ToInt32(reader3["key"]) : 0;
                                                            string value = reader3["value"] != DBNull.Value ? reader3["value"].ToString() : "";
                                                            // Field rows whose key id has no name in dicKey are
                                                            // dropped.
                                                            if (dicKey.ContainsKey(subKey.ToString()))
                                                            {
                                                                string subMarkString = dicKey[subKey.ToString()].ToString();
                                                                innerDic[subMarkString] = value;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Each address holds its entity name, contact list,
                                                // type and whatever named fields were found.
                                                addrDic[currentSingleKey] = innerDic;

                                            }
                                            singlePersionDic[DOMAIN_STREET_ADDRESS] = addrDic;
                                            break;
                                        }
                                    //日期
                                    case 12:
                                        {
                                            Dictionary<string, object> dateDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader["label"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["label"]) : 0;
                                                string value = singleInfoReader["value"] != DBNull.Value ? singleInfoReader["value"].ToString() : "";
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_DATE;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                // Dates are stored as numbers in text, seconds from
                                                // 2001 (negative before it), and an empty value
                                                // leaves the entry without a value field.
                                                if (!string.IsNullOrEmpty(value))
                                                {
                                                    double timeStamp = Convert.ToDouble(value);
                                                    DateTime useTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
                                                    innerDic[ITEM_VALUE_KEY] = useTime;
                                                }
                                                dateDic[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_DATE] = dateDic;
                                            break;
                                        }
                                    //URL
                                    case 22:
                                        {

                                            Dictionary<string, object> dicDomainURL = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader[ITEM_LABEL_KEY] != DBNull.Value ? Convert.ToInt32(singleInfoReader[ITEM_LABEL_KEY]) : 0;
                                                string value = singleInfoReader[ITEM_VALUE_KEY] != DBNull.Value ? singleInfoReader[ITEM_VALUE_KEY].ToString() : "";
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_URL;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                innerDic[ITEM_VALUE_KEY] = value;
                                                dicDomainURL[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_URL] = dicDomainURL;
                                            break;
                                        }
                                    //Related Name
                                    case 23:
                                        {
                                            Dictionary<string, object> relatedNameDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader[ITEM_LABEL_KEY] != DBNull.Value ? Convert.ToInt32(singleInfoReader[ITEM_LABEL_KEY]) : 0;
                                                string value = singleInfoReader[ITEM_VALUE_KEY] != DBNull.Value ? singleInfoReader[ITEM_VALUE_KEY].ToString() : "";
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_RELATED_NAME;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                innerDic[ITEM_VALUE_KEY] = value;
                                                relatedNameDic[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_RELATED_NAME] = relatedNameDic;
                                            break;
                                        }
                                    //IM
                                    case 13:
                                        {
                                            Dictionary<string, object> imDic = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                // IM fields come from ABMultiValueEntry in the same
                                                // way as address fields, and "username" rows become
                                                // the "user" field through dicKey.
                                                int UID = singleInfoReader["UID"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["UID"]) : 0;
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader[ITEM_LABEL_KEY] != DBNull.Value ? Convert.ToInt32(singleInfoReader[ITEM_LABEL_KEY]) : 0;
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_IM;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                using (SQLiteCommand reader2SubCmd = new SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                                {
                                                    reader2SubCmd.Parameters.AddWithValue("@parent_id", UID);
                                                    using (SQLiteDataReader reader2Sub = reader2SubCmd.ExecuteReader())
                                                    {
                                                        while (reader2Sub.Read())
                                                        {
                                                            int subkey = reader2Sub["key"] != DBNull.Value ? Convert.ToInt32(reader2Sub["key"]) : 0;
                                                            string value = reader2Sub["value"] != DBNull.Value ? reader2Sub["value"].ToString() : "";
                                                            if (dicKey.ContainsKey(subkey.ToString()))
                                                            {
                                                                string subkeyString = dicKey[subkey.ToString()].ToString();
                                                                innerDic[subkeyString] = value;
                                                            }

                                                        }
                                                    }
                                                }

                                                imDic[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_IM] = imDic;
                                            break;
                                        }
                                    //URL、社交资料 等其他
                                    case 44:
                                        {
                                            // Property 44 is also stored under DOMAIN_URL, so when
                                            // a contact has both properties 22 and 44, whichever
                                            // is read last replaces the other's map.
                                            Dictionary<string, object> dicDomainURL = new Dictionary<string, object>();
                                            Dictionary<string, object> innerDic = null;
                                            while (singleInfoReader.Read())
                                            {
                                                innerDic = new Dictionary<string, object>();
                                                int UID = singleInfoReader["UID"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["UID"]) : 0;
                                                int id = singleInfoReader["identifier"] != DBNull.Value ? Convert.ToInt32(singleInfoReader["identifier"]) : 0;
                                                int label = singleInfoReader[ITEM_LABEL_KEY] != DBNull.Value ? Convert.ToInt32(singleInfoReader[ITEM_LABEL_KEY]) : 0;
                                                currentSingleKey = string.Format(singleLableKey, markType, contactID, id);
                                                innerDic[RECORD_ENTITY_NAME] = DOMAIN_URL;
                                                innerDic[ITEM_CONTACT_KEY] = new List<object>() { contactID.ToString() };
                                                string typeString = null;
                                                if (dicLabel.ContainsKey(label.ToString()))
                                                {
                                                    typeString = dicLabel[label.ToString()].ToString().ToLower();
                                                }
                                                else
                                                {
                                                    typeString = "other";
                                                }
                                                innerDic[ITEM_TYPE_KEY] = typeString;
                                                using (SQLiteCommand cmdsqladdrss = new SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                                {
                                                    cmdsqladdrss.Parameters.AddWithValue("@parent_id", UID);
                                                    using (SQLiteDataReader sqladdrssreader = cmdsqladdrss.ExecuteReader())
                                                    {
                                                        while (sqladdrssreader.Read())
                                                        {
                                                            int subID = sqladdrssreader["key"] != DBNull.Value ? Convert.ToInt32(sqladdrssreader["key"]) : 0;
                                                            string subValue = sqladdrssreader[ITEM_VALUE_KEY] != DBNull.Value ? sqladdrssreader[ITEM_VALUE_KEY].ToString() : "";
                                                            if (dicKey.ContainsKey(subID.ToString()))
                                                            {
                                                                string subLabel = dicKey[subID.ToString()].ToString();
                                                                innerDic[subLabel] = subValue;
                                                            }

                                                        }
                                                    }
                                                }


                                                dicDomainURL[currentSingleKey] = innerDic;
                                            }
                                            singlePersionDic[DOMAIN_URL] = dicDomainURL;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }


            return singlePersionDic;
        }

        /// <summary>
        /// Fills AllPersionDicFromSqlite with QueryContact's map for every ABPerson row: contact
        /// fields and image only, with no item domains. Entries with the same ROWID are replaced.
        /// </summary>
        public Dictionary<string, object> QueryAllPersionBaseInfoFromSqlite()
        {
            Dictionary<string, object> allPersionBaseInfo = new Dictionary<string, object>();
            using (SQLiteCommand gerenrowidNoSql = new SQLiteCommand("select ROWID from ABPerson;", _addressBookConnection))
            {
                using (SQLiteDataReader reader = gerenrowidNoSql.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int rowid = reader.GetInt32(0);
                        AllPersionDicFromSqlite[rowid.ToString()] = QueryContact(rowid);
                    }
                }
            }
            return allPersionBaseInfo;
        }

        /// <summary>
        /// 查询并获取所有联系人的主要信息以及具体子项信息
        /// </summary>
        /// <param name="contactID">联系人ID</param>
        /// <returns>联系人的主要信息</returns>
        private Dictionary<string, object> QueryContact(int contactID)
        {
            // Returns an empty map when the connection is not open or no row has this ROWID.
            // Otherwise DOMAIN_CONTACT maps to the non-empty text columns under the RECORD_* keys.
            Dictionary<string, object> singlePersionDic = new Dictionary<string, object>();
            if (_addressBookConnection.State == ConnectionState.Open)
            {
                using (SQLiteCommand sqlpersion = new SQLiteCommand("select ROWID,First,Last,Middle,FirstPhonetic,MiddlePhonetic,LastPhonetic,Organization,Department,Note,Kind,Birthday,JobTitle,Nickname,Prefix,Suffix from ABPerson where ROWID=@rowid;", _addressBookConnection))
                {
                    sqlpersion.Parameters.AddWithValue("@rowid", contactID);
                    using (SQLiteDataReader personInfoReader = sqlpersion.ExecuteReader())
                    {
                        Dictionary<string, object> contactInfoDic = null;
                        while (personInfoReader.Read())
                        {
                            contactInfoDic = new Dictionary<string, object>();
                            contactInfoDic[RECORD_ENTITY_NAME] = DOMAIN_CONTACT;

                            // Columns are read by their position in the select list: 1 First, 2
                            // Last, 3 Middle, 4 FirstPhonetic, 6 LastPhonetic, 7 Organization and
                            // so on up to 15 Suffix. Any change to the select list must change
                            // these positions with it.
                            string first = personInfoReader.IsDBNull(1) ? "" : personInfoReader.GetString(1);
                            if (!string.IsNullOrEmpty(first))
                            {
                                contactInfoDic[RECORD_FIRST_NAME] = first;
                            }
                            string last = personInfoReader.IsDBNull(2) ? "" : personInfoReader.GetString(2);
                            if (!string.IsNullOrEmpty(last))
                            {
                                contactInfoDic[RECORD_LAST_NAME] = last;
                            }
                            string middle = personInfoReader.IsDBNull(3) ? "" : personInfoReader.GetString(3);
                            if (!string.IsNullOrEmpty(middle))
                            {
                                contactInfoDic[RECORD_MIDDLE_NAME] = middle;
                            }
                            string firstYomi = personInfoReader.IsDBNull(4) ? "" : personInfoReader.GetString(4);
                            if (!string.IsNullOrEmpty(firstYomi))
                            {
                                contactInfoDic[RECORD_FIRST_NAME_YOMI] = firstYomi;
                            }
                            string lastYomi = personInfoReader.IsDBNull(6) ? "" : personInfoReader.GetString(6);
                            if (!string.IsNullOrEmpty(lastYomi))
                            {
                                contactInfoDic[RECORD_LAST_NAME_YOMI] = lastYomi;
                            }

                            string companyName = personInfoReader.IsDBNull(7) ? "" : personInfoReader.GetString(7);
                            if (!string.IsNullOrEmpty(companyName))
                            {
                                contactInfoDic[RECORD_COMPANY_NAME] = companyName;
                            }
                            string department = personInfoReader.IsDBNull(8) ? "" : personInfoReader.GetString(8);
                            if (!string.IsNullOrEmpty(department))
                            {
                                contactInfoDic[RECORD_DEPARTMENT] = department;
                            }
                            string note = personInfoReader.IsDBNull(9) ? "" : personInfoReader.GetString(9);
                            if (!string.IsNullOrEmpty(note))
                            {
                                contactInfoDic[RECORD_NOTES] = note;
                            }
                            // Birthday is read as text and converted like item dates: seconds from
                            // 2001-01-01 UTC, shown in local time.
                            string birthday = personInfoReader.IsDBNull(11) ? "" : personInfoReader.GetString(11);
                            if (!string.IsNullOrEmpty(birthday))
                            {
                                double timeStamp = Convert.ToDouble(birthday);
                                DateTime useTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
                                contactInfoDic[RECORD_BIRTHDAY] = useTime;
                            }
                            string jobTitle = personInfoReader.IsDBNull(12) ? "" : personInfoReader.GetString(12);
                            if (!string.IsNullOrEmpty(jobTitle))
                            {
                                contactInfoDic[RECORD_JOB_NAME] = jobTitle;
                            }
                            string nickName = personInfoReader.IsDBNull(13) ? "" : personInfoReader.GetString(13);
                            if (!string.IsNullOrEmpty(nickName))
                            {
                                contactInfoDic[RECORD_NICK_NAME] = nickName;
                            }
                            string title = personInfoReader.IsDBNull(14) ? "" : personInfoReader.GetString(14);
                            if (!string.IsNullOrEmpty(title))
                            {
                                contactInfoDic[RECORD_TITLE] = title;
                            }
                            string suffix = personInfoReader.IsDBNull(15) ? "" : personInfoReader.GetString(15);
                            if (!string.IsNullOrEmpty(suffix))
                            {
                                contactInfoDic[RECORD_SUFFIX] = suffix;
                            }
                            // Fields that are NULL or empty are left out, so the map may hold only
                            // the entity name.
                            singlePersionDic[DOMAIN_CONTACT] = contactInfoDic;
                        }
                    }
                }
            }

            if (singlePersionDic != null && singlePersionDic.ContainsKey(DOMAIN_CONTACT))
            {
                Dictionary<string, object> dicContact = singlePersionDic[DOMAIN_CONTACT] as Dictionary<string, object>;
                // The image is added only when the images connection is open and has a row for
                // this contact.
                if (dicContact != null && !dicContact.ContainsKey(RECORD_IMAGE))
                {
                    object contactImage = GetContactImage(contactID);
                    if (contactImage != null)
                    {
                        dicContact.Add(RECORD_IMAGE, contactImage);
                    }
                }
            }


            return singlePersionDic;
        }

        /// <summary>
        /// 获取联系人的头像
        /// </summary>
        /// <param name="ContactRowID">联系人ID</param>
        /// <returns>头像的二进制包</returns>
        private object GetContactImage(int ContactRowID)
        {
            // Returns the data column of the first ABFullSizeImage row for this record. Returns
            // null when the images connection is missing or closed, or when no row matches.
            object ret = null;
            if (_addressBookImagesConnection != null && _addressBookImagesConnection.State == ConnectionState.Open)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SELECT data FROM ABFullSizeImage WHERE record_id =@record_id");
                using (SQLiteCommand sQLiteCommand = new SQLiteCommand(stringBuilder.ToString(), _addressBookImagesConnection))
                {
                    sQLiteCommand.Parameters.AddWithValue("@record_id", ContactRowID);
                    ret = sQLiteCommand.ExecuteScalar();
                }

            }
            return ret;
        }
        #endregion

        #region 计算联系人信息并返回结果
        /// <summary>
        /// 查询所有相似联系人
        /// </summary>
        public void QueryImilarContact()
        {
            // Reloads AllPersionDic through a session it opens and closes itself, then groups
            // contacts that share a full name, a phone value or an e-mail value.
            if (SimilarDic.Keys.Count() > 0)
            {
                SimilarDic.Clear();
            }
            OpenMobileSync();
            QueryAllContact();
            CloseMobileSync();
            // notNeedKeyList holds every contact already recorded in a group. Such a contact is
            // neither compared again nor used as a group head, so each contact is recorded as a
            // member at most once.
            List<string> notNeedKeyList = new List<string>();
            if (AllPersionDic != null && AllPersionDic.Keys.Count() > 0)
            {
                Dictionary<string, object> allPersionDicTemp = null;
                string firstName;
                string lastName;
                string middlesName;
                Dictionary<string, object> allContactDic;
                Dictionary<string, object> oneContactDic;
                foreach (KeyValuePair<string, object> item in AllPersionDic)
                {
                    if (!notNeedKeyList.Contains(item.Key))
                    {
                        allPersionDicTemp = (Dictionary<string, object>)item.Value;
                        allContactDic = new Dictionary<string, object>();
                        if (allPersionDicTemp.ContainsKey(DOMAIN_CONTACT))
                        {
                            oneContactDic = (Dictionary<string, object>)allPersionDicTemp[DOMAIN_CONTACT];
                            // Missing name parts count as "", so two contacts with no first,
                            // middle or last name match each other.
                            firstName = null;
                            lastName = null;
                            middlesName = null;
                            if (oneContactDic.ContainsKey(RECORD_FIRST_NAME))
                            {
                                firstName = oneContactDic[RECORD_FIRST_NAME].ToString();
                            }
                            else
                            {
                                firstName = "";
                            }
                            if (oneContactDic.ContainsKey(RECORD_LAST_NAME))
                            {
                                lastName = oneContactDic[RECORD_LAST_NAME].ToString();
                            }
                            else
                            {
                                lastName = "";
                            }
                            if (oneContactDic.ContainsKey(RECORD_MIDDLE_NAME))
                            {
                                middlesName = oneContactDic[RECORD_MIDDLE_NAME].ToString();
                            }
                            else
                            {
                                middlesName = "";
                            }


                            Dictionary<string, object> tempPersionDic = null;
                            foreach (KeyValuePair<string, object> item1 in AllPersionDic)
                            {
                                // A head is never compared with itself, and contacts claimed by an
                                // earlier head are skipped.
                                if (!item1.Key.Equals(item.Key) && !notNeedKeyList.Contains(item1.Key))
                                {
                                    tempPersionDic = (Dictionary<string, object>)item1.Value;
                                    if (tempPersionDic.ContainsKey(DOMAIN_CONTACT))
                                    {
                                        oneContactDic = (Dictionary<string, object>)tempPersionDic[DOMAIN_CONTACT];
                                        string firstName1 = null;
                                        string lastName1 = null;
                                        string middlesName1 = null;
                                        if (oneContactDic.ContainsKey(RECORD_FIRST_NAME))
                                        {
                                            firstName1 = oneContactDic[RECORD_FIRST_NAME].ToString();
                                        }
                                        else
                                        {
                                            firstName1 = "";
                                        }
                                        if (oneContactDic.ContainsKey(RECORD_LAST_NAME))
                                        {
                                            lastName1 = oneContactDic[RECORD_LAST_NAME].ToString();
                                        }
                                        else
                                        {
                                            lastName1 = "";
                                        }
                                        if (oneContactDic.ContainsKey(RECORD_MIDDLE_NAME))
                                        {
                                            middlesName1 = oneContactDic[RECORD_MIDDLE_NAME].ToString();
                                        }
                                        else
                                        {
                                            middlesName1 = "";
                                        }
                                        // A match needs all three name parts to be equal, compared
                                        // case-sensitively. Example: A, B and C all have first
                                        // name "Li" and last name "Wei", and A comes first in
                                        // AllPersionDic; A's pass records B and C, and both are
                                        // then skipped as heads.
                                        if (firstName.Equals(firstName1) && middlesName.Equals(middlesName1) && lastName.Equals(lastName1))
                                        {
                                            if (!notNeedKeyList.Contains(item1.Key))
                                            {
                                                notNeedKeyList.Add(item1.Key);
                                            }
                                            if (allContactDic.ContainsKey(item1.Key))
                                            {
                                                Dictionary<string, object> tempDic3 = (Dictionary<string, object>)allContactDic[item1.Key];
                                                Dictionary<string, object> tempDic4 = new Dictionary<string, object>();
                                                tempDic4[RECORD_FIRST_NAME] = firstName;
                                                tempDic4[RECORD_LAST_NAME] = lastName;
                                                tempDic4[RECORD_MIDDLE_NAME] = middlesName;
                                                // The map stored for a match holds only the head's
                                                // name parts, not the other contact's record.
                                                tempDic3[DOMAIN_CONTACT] = tempDic4;
                                            }
                                            else
                                            {
                                                Dictionary<string, object> tempDic20 = new Dictionary<string, object>();
                                                Dictionary<string, object> tempDic21 = new Dictionary<string, object>();
                                                tempDic21[RECORD_FIRST_NAME] = firstName;
                                                tempDic21[RECORD_LAST_NAME] = lastName;
                                                tempDic21[RECORD_MIDDLE_NAME] = middlesName;
                                                tempDic20[DOMAIN_CONTACT] = tempDic21;
                                                allContactDic[item1.Key] = tempDic20;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The phone pass compares each of the head's values with every value of
                        // each remaining contact. A match records that contact with the matching
                        // number under DOMAIN_PHONE_NUMBER.
                        if (allPersionDicTemp.ContainsKey(DOMAIN_PHONE_NUMBER))
                        {
                            Dictionary<string, object> phoneNumberDic = (Dictionary<string, object>)allPersionDicTemp[DOMAIN_PHONE_NUMBER];
                            foreach (KeyValuePair<string, object> item2 in phoneNumberDic)
                            {
                                Dictionary<string, object> singlePhoneNumberDic = (Dictionary<string, object>)item2.Value;
                                if (singlePhoneNumberDic.ContainsKey(ITEM_VALUE_KEY))
                                {
                                    string phoneNumberValue = singlePhoneNumberDic[ITEM_VALUE_KEY].ToString();
                                    Dictionary<string, object> tempDic5 = null;

                                    foreach (KeyValuePair<string, object> item3 in AllPersionDic)
                                    {
                                        if (!item3.Key.Equals(item.Key) && !notNeedKeyList.Contains(item3.Key))
                                        {
                                            tempDic5 = (Dictionary<string, object>)item3.Value;
                                            if (tempDic5.ContainsKey(DOMAIN_PHONE_NUMBER))
                                            {
                                                Dictionary<string, object> tempDic6 = (Dictionary<string, object>)tempDic5[DOMAIN_PHONE_NUMBER];
                                                foreach (KeyValuePair<string, object> item4 in tempDic6)
                                                {
                                                    Dictionary<string, object> tempDic7 = (Dictionary<string, object>)item4.Value;
                                                    if (tempDic7.ContainsKey(ITEM_VALUE_KEY))
                                                    {
                                                        string phoneNumberValue1 = tempDic7[ITEM_VALUE_KEY].ToString();
                                                        // Plain string equality is used, so the same number
                                                        // written with different spacing or prefixes does
                                                        // not match.
                                                        if (phoneNumberValue.Equals(phoneNumberValue1))
                                                        {
                                                            if (!notNeedKeyList.Contains(item3.Key))
                                                            {
                                                                notNeedKeyList.Add(item3.Key);
                                                            }
                                                            if (allContactDic.ContainsKey(item3.Key))
                                                            {
                                                                Dictionary<string, object> tempDic8 = (Dictionary<string, object>)allContactDic[item3.Key];
                                                                Dictionary<string, object> tempDic9 = new Dictionary<string, object>();
                                                                tempDic9[ITEM_VALUE_KEY] = phoneNumberValue;
                                                                tempDic8[DOMAIN_PHONE_NUMBER] = tempDic9;
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, object> tempDic10 = new Dictionary<string, object>();
                                                                Dictionary<string, object> tempDic11 = new Dictionary<string, object>();
                                                                tempDic11[ITEM_VALUE_KEY] = phoneNumberValue;
                                                                tempDic10[DOMAIN_PHONE_NUMBER] = tempDic11;
                                                                allContactDic[item3.Key] = tempDic10;
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Runs the same test on e-mail values. Contacts already recorded by the
                        // name or phone pass are skipped.
                        if (allPersionDicTemp.ContainsKey(DOMAIN_EMAIL_ADDRESS))
                        {
                            Dictionary<string, object> emailDic = (Dictionary<string, object>)allPersionDicTemp[DOMAIN_EMAIL_ADDRESS];
                            foreach (KeyValuePair<string, object> item5 in emailDic)
                            {
                                Dictionary<string, object> singleEmailDic = (Dictionary<string, object>)item5.Value;
                                if (singleEmailDic.ContainsKey(ITEM_VALUE_KEY))
                                {
                                    string emailAdressValue = singleEmailDic[ITEM_VALUE_KEY].ToString();
                                    Dictionary<string, object> tempDic12 = null;
                                    foreach (KeyValuePair<string, object> item6 in AllPersionDic)
                                    {
                                        if (!item6.Key.Equals(item.Key) && !notNeedKeyList.Contains(item6.Key))
                                        {
                                            tempDic12 = (Dictionary<string, object>)item6.Value;
                                            if (tempDic12.ContainsKey(DOMAIN_EMAIL_ADDRESS))
                                            {
                                                Dictionary<string, object> tempDic13 = (Dictionary<string, object>)tempDic12[DOMAIN_EMAIL_ADDRESS];
                                                foreach (KeyValuePair<string, object> item7 in tempDic13)
                                                {
                                                    Dictionary<string, object> tempDic14 = (Dictionary<string, object>)item7.Value;
                                                    if (tempDic14.ContainsKey(ITEM_VALUE_KEY))
                                                    {
                                                        string emailAdressValue1 = tempDic14[ITEM_VALUE_KEY].ToString();
                                                        if (emailAdressValue.Equals(emailAdressValue1))
                                                        {
                                                            if (!notNeedKeyList.Contains(item6.Key))
                                                            {
                                                                notNeedKeyList.Add(item6.Key);
                                                            }
                                                            if (allContactDic.ContainsKey(item6.Key))
                                                            {
                                                                Dictionary<string, object> tempDic15 = (Dictionary<string, object>)allContactDic[item6.Key];
                                                                Dictionary<string, object> tempDic16 = new Dictionary<string, object>();
                                                                tempDic16[ITEM_VALUE_KEY] = emailAdressValue;
                                                                tempDic15[DOMAIN_EMAIL_ADDRESS] = tempDic16;
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, object> tempDic17 = new Dictionary<string, object>();
                                                                Dictionary<string, object> tempDic18 = new Dictionary<string, object>();
                                                                tempDic18[ITEM_VALUE_KEY] = emailAdressValue;
                                                                tempDic17[DOMAIN_EMAIL_ADDRESS] = tempDic18;
                                                                allContactDic[item6.Key] = tempDic17;
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Only heads with at least one match get an entry.
                        if (allContactDic != null && allContactDic.Keys.Count() > 0)
                        {
                            SimilarDic[item.Key] = allContactDic;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 查询指定项中所有域中重复的项
        /// </summary>
        /// <returns>重复相似联系人集合</returns>
        public void QueryRedundancyItemInContact()
        {
            // Works on the SQLite records. When AllPersionDicFromSqlite is empty it loads them
            // through QueryAllPersionFromSqlite, which needs the open address-book connection.
            if (RedundancyDic.Keys.Count() > 0)
            {
                RedundancyDic.Clear();
            }
            // A map left over from an earlier load is reused as it is.
            if (AllPersionDicFromSqlite.Keys.Count() == 0)
            {
                QueryAllPersionFromSqlite();
            }

            if (AllPersionDicFromSqlite != null && AllPersionDicFromSqlite.Keys.Count() > 0)
            {
                Dictionary<string, object> singlePersonDic;
                List<object> replyList;
                Dictionary<string, object> singlePersonRedundancyDic;
                foreach (KeyValuePair<string, object> keyvalue in AllPersionDicFromSqlite)
                {
                    singlePersonDic = (Dictionary<string, object>)keyvalue.Value;
                    singlePersonRedundancyDic = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> item in singlePersonDic)
                    {
                        // Contact fields are not checked; each item domain is checked with the
                        // comparison that fits it.
                        if (item.Key == DOMAIN_CONTACT)
                        {
                            continue;
                        }
                        else if (item.Key == DOMAIN_IM)
                        {
                            #region im
                            Dictionary<string, object> singleDomainDic = (Dictionary<string, object>)item.Value;
                            Dictionary<string, object> tempSingleDomainDic = new Dictionary<string, object>();
                            foreach (KeyValuePair<string, object> keyvalue1 in singleDomainDic)
                            {
                                // Example: two IM items k1 and k2 with the same service and user
                                // give k1 -> [k2] and k2 -> [k1].
                                replyList = CompareIM(keyvalue1.Key, singleDomainDic);
                                if (replyList != null && replyList.Count() > 0)
                                {
                                    tempSingleDomainDic[keyvalue1.Key] = replyList;
                                }
                            }
                            if (tempSingleDomainDic != null && tempSingleDomainDic.Keys.Count() > 0)
                            {
                                singlePersonRedundancyDic[item.Key] = tempSingleDomainDic;
                            }
                            #endregion
                        }
                        else if (item.Key == DOMAIN_STREET_ADDRESS)
                        {
                            #region 街道区域
                            Dictionary<string, object> singleDomainDic = (Dictionary<string, object>)item.Value;
                            Dictionary<string, object> tempSingleDomainDic = new Dictionary<string, object>();
                            foreach (KeyValuePair<string, object> keyvalue1 in singleDomainDic)
                            {
                                replyList = CompareStreetAddress(keyvalue1.Key, singleDomainDic);
                                if (replyList != null && replyList.Count() > 0)
                                {
                                    tempSingleDomainDic[keyvalue1.Key] = replyList;
                                }
                            }
                            if (tempSingleDomainDic != null && tempSingleDomainDic.Keys.Count() > 0)
                            {
                                singlePersonRedundancyDic[item.Key] = tempSingleDomainDic;
                            }
                            #endregion
                        }
                        else if (item.Key == DOMAIN_URL)
                        {
                            #region 社交情况
                            Dictionary<string, object> singleDomainDic = (Dictionary<string, object>)item.Value;
                            Dictionary<string, object> tempSingleDomainDic = new Dictionary<string, object>();
                            foreach (KeyValuePair<string, object> keyvalue1 in singleDomainDic)
                            {
                                replyList = CompareURL(keyvalue1.Key, singleDomainDic);
                                if (replyList != null && replyList.Count() > 0)
                                {
                                    tempSingleDomainDic[keyvalue1.Key] = replyList;
                                }
                            }
                            if (tempSingleDomainDic != null && tempSingleDomainDic.Keys.Count() > 0)
                            {
                                singlePersonRedundancyDic[item.Key] = tempSingleDomainDic;
                            }
                            #endregion
                        }
                        else
                        {
                            #region 其他
                            Dictionary<string, object> singleDomainDic = (Dictionary<string, object>)item.Value;
                            Dictionary<string, object> tempSingleDomainDic = new Dictionary<string, object>();
                            foreach (KeyValuePair<string, object> keyvalue1 in singleDomainDic)
                            {
                                // Phone, e-mail, date and related-name items compare their value
                                // fields as text, so dates compare through DateTime.ToString.
                                replyList = CompareDomain(keyvalue1.Key, singleDomainDic);
                                if (replyList != null && replyList.Count() > 0)
                                {
                                    tempSingleDomainDic[keyvalue1.Key] = replyList;
                                }
                            }
                            if (tempSingleDomainDic != null && tempSingleDomainDic.Keys.Count() > 0)
                            {
                                singlePersonRedundancyDic[item.Key] = tempSingleDomainDic;
                            }
                            #endregion
                        }

                    }
                    // Contacts with no duplicates get no entry, so RedundancyDic lists only
                    // contacts that need cleaning.
                    if (singlePersonRedundancyDic != null && singlePersonRedundancyDic.Keys.Count() > 0)
                    {
                        RedundancyDic[keyvalue.Key] = singlePersonRedundancyDic;
                    }
                }
            }
        }
        /// <summary>
        /// 比较同一联系人中重复的住址
        /// </summary>
        /// <param name="streetAddressDicKey">要比较的住址键</param>
        /// <param name="allStreetAddressDic">联系人的所有住址</param>
        /// <returns>重复住址的键集合</returns>
        private List<object> CompareStreetAddress(string streetAddressDicKey, Dictionary<string, object> allStreetAddressDic)
        {
            // Two addresses match when country, city, country code, state, postal code and street
            // are all equal. A missing field counts as "", so two addresses that lack all six
            // fields match.
            List<object> sameKeyList = new List<object>();
            Dictionary<string, object> checkDic = (Dictionary<string, object>)allStreetAddressDic[streetAddressDicKey];
            string country = checkDic.ContainsKey(ITEM_COUNTRY_KEY) ? checkDic[ITEM_COUNTRY_KEY].ToString() : "";
            string city = checkDic.ContainsKey(ITEM_CITY_KEY) ? checkDic[ITEM_CITY_KEY].ToString() : "";
            string countryCode = checkDic.ContainsKey(ITEM_COUNTRY_CODE_KEY) ? checkDic[ITEM_COUNTRY_CODE_KEY].ToString() : "";
            string state = checkDic.ContainsKey(ITEM_STATE_KEY) ? checkDic[ITEM_STATE_KEY].ToString() : "";
            string postalCode = checkDic.ContainsKey(ITEM_POSTAL_CODE_KEY) ? checkDic[ITEM_POSTAL_CODE_KEY].ToString() : "";
            string street = checkDic.ContainsKey(ITEM_STREET_KEY) ? checkDic[ITEM_STREET_KEY].ToString() : "";
            foreach (KeyValuePair<string, object> item in allStreetAddressDic)
            {
                Dictionary<string, object> addrDic = (Dictionary<string, object>)item.Value;
                string country1 = addrDic.ContainsKey(ITEM_COUNTRY_KEY) ? addrDic[ITEM_COUNTRY_KEY].ToString() : "";
                string city1 = addrDic.ContainsKey(ITEM_CITY_KEY) ? addrDic[ITEM_CITY_KEY].ToString() : "";
                string countryCode1 = addrDic.ContainsKey(ITEM_COUNTRY_CODE_KEY) ? addrDic[ITEM_COUNTRY_CODE_KEY].ToString() : "";
                string state1 = addrDic.ContainsKey(ITEM_STATE_KEY) ? addrDic[ITEM_STATE_KEY].ToString() : "";
                string postalCode1 = addrDic.ContainsKey(ITEM_POSTAL_CODE_KEY) ? addrDic[ITEM_POSTAL_CODE_KEY].ToString() : "";
                string street1 = addrDic.ContainsKey(ITEM_STREET_KEY) ? addrDic[ITEM_STREET_KEY].ToString() : "";
                // The item itself is excluded, so a unique address yields an empty list, never
                // null.
                if (country == country1 && city == city1 && countryCode == countryCode1 && state == state1 && postalCode == postalCode1 && street == street1 && item.Key != streetAddressDicKey)
                {
                    sameKeyList.Add(item.Key);
                }
            }
            return sameKeyList;
        }
        /// <summary>
        /// 比较同一联系人中重复的IM
        /// </summary>
        /// <param name="imDicKey">要比较的IM键</param>
        /// <param name="allIMDic">联系人的所有IM</param>
        /// <returns>重复IM的键集合</returns>
        private List<object> CompareIM(string imDicKey, Dictionary<string, object> allIMDic)
        {
            // Two IM items match when both service and user are equal; a missing field counts as
            // "".
            List<object> sameKeyList = new List<object>();
            Dictionary<string, object> checkDic = (Dictionary<string, object>)allIMDic[imDicKey];
            string service = checkDic.ContainsKey(ITEM_SERVICE_KEY) ? checkDic[ITEM_SERVICE_KEY].ToString() : "";
            string user = checkDic.ContainsKey(ITEM_USER_KEY) ? checkDic[ITEM_USER_KEY].ToString() : "";
            foreach (KeyValuePair<string, object> item in allIMDic)
            {
                Dictionary<string, object> imDic = (Dictionary<string, object>)item.Value;
                string service1 = imDic.ContainsKey(ITEM_SERVICE_KEY) ? imDic[ITEM_SERVICE_KEY].ToString() : "";
                string user1 = imDic.ContainsKey(ITEM_USER_KEY) ? imDic[ITEM_USER_KEY].ToString() : "";
                if (service == service1 && user == user1 && item.Key != imDicKey)
                {
                    sameKeyList.Add(item.Key);
                }
            }
            return sameKeyList;
        }
        /// <summary>
        /// 比较同一联系人中重复的URL
        /// </summary>
        /// <param name="urlDicKey">要比较的URL键</param>
        /// <param name="allURLDic">联系人的所有URL</param>
        /// <returns>重复URL的键集合</returns>
        private List<object> CompareURL(string urlDicKey, Dictionary<string, object> allURLDic)
        {
            // Uses the same service-and-user test as CompareIM, applied to URL items.
            List<object> sameKeyList = new List<object>();
            Dictionary<string, object> checkDic = (Dictionary<string, object>)allURLDic[urlDicKey];
            string service = checkDic.ContainsKey(ITEM_SERVICE_KEY) ? checkDic[ITEM_SERVICE_KEY].ToString() : "";
            string user = checkDic.ContainsKey(ITEM_USER_KEY) ? checkDic[ITEM_USER_KEY].ToString() : "";
            foreach (KeyValuePair<string, object> item in allURLDic)
            {
                Dictionary<string, object> urlDic = (Dictionary<string, object>)item.Value;
                string service1 = urlDic.ContainsKey(ITEM_SERVICE_KEY) ? urlDic[ITEM_SERVICE_KEY].ToString() : "";
                string user1 = urlDic.ContainsKey(ITEM_USER_KEY) ? urlDic[ITEM_USER_KEY].ToString() : "";
                if (service == service1 && user == user1 && item.Key != urlDicKey)
                {
                    sameKeyList.Add(item.Key);
                }
            }
            return sameKeyList;
        }
        /// <summary>
        /// 比较同一联系人某个域中值重复的项
        /// </summary>
        /// <param name="checkKey">要比较的项的键</param>
        /// <param name="allDomainDic">该域的所有项</param>
        /// <returns>重复项的键集合</returns>
        private List<object> CompareDomain(string checkKey, Dictionary<string, object> allDomainDic)
        {
            // Compares the value fields as text. An item without a value matches any other item
            // without one. The result is never null.
            List<object> sameKeyList = new List<object>();
            Dictionary<string, object> checkDic = (Dictionary<string, object>)allDomainDic[checkKey];
            string checkValue = checkDic.ContainsKey(ITEM_VALUE_KEY) ? checkDic[ITEM_VALUE_KEY].ToString() : "";
            foreach (KeyValuePair<string, object> item in allDomainDic)
            {
                Dictionary<string, object> domainDic = (Dictionary<string, object>)item.Value;
                string value = domainDic.ContainsKey(ITEM_VALUE_KEY) ? domainDic[ITEM_VALUE_KEY].ToString() : "";
                if (value.Equals(checkValue) && item.Key != checkKey)
                {
                    sameKeyList.Add(item.Key);
                }
            }
            return sameKeyList;
        }
        /// <summary>
        /// 检查某项是否已存在于主联系人的域中
        /// </summary>
        /// <param name="item">要检查的项</param>
        /// <param name="mainDomain">主联系人的域</param>
        /// <param name="domainName">域名</param>
        /// <returns>是否已存在</returns>
        private bool CheckItemInMainDomian(Dictionary<string, object> item, Dictionary<string, object> mainDomain, string domainName)
        {
            // Uses the same field tests as the Compare methods, but against every item of
            // mainDomain with no key excluded. A null mainDomain counts as not present. Domains
            // other than address, IM and URL compare the value field as text.
            bool isExist = false;
            if (mainDomain != null)
            {
                if (domainName == DOMAIN_STREET_ADDRESS)
                {
                    string country = item.ContainsKey(ITEM_COUNTRY_KEY) ? item[ITEM_COUNTRY_KEY].ToString() : "";
                    string city = item.ContainsKey(ITEM_CITY_KEY) ? item[ITEM_CITY_KEY].ToString() : "";
                    string countryCode = item.ContainsKey(ITEM_COUNTRY_CODE_KEY) ? item[ITEM_COUNTRY_CODE_KEY].ToString() : "";
                    string state = item.ContainsKey(ITEM_STATE_KEY) ? item[ITEM_STATE_KEY].ToString() : "";
                    string postalCode = item.ContainsKey(ITEM_POSTAL_CODE_KEY) ? item[ITEM_POSTAL_CODE_KEY].ToString() : "";
                    string street = item.ContainsKey(ITEM_STREET_KEY) ? item[ITEM_STREET_KEY].ToString() : "";
                    foreach (KeyValuePair<string, object> keyvalue in mainDomain)
                    {
                        Dictionary<string, object> addrDic = (Dictionary<string, object>)keyvalue.Value;
                        string country1 = addrDic.ContainsKey(ITEM_COUNTRY_KEY) ? addrDic[ITEM_COUNTRY_KEY].ToString() : "";
                        string city1 = addrDic.ContainsKey(ITEM_CITY_KEY) ? addrDic[ITEM_CITY_KEY].ToString() : "";
                        string countryCode1 = addrDic.ContainsKey(ITEM_COUNTRY_CODE_KEY) ? addrDic[ITEM_COUNTRY_CODE_KEY].ToString() : "";
                        string state1 = addrDic.ContainsKey(ITEM_STATE_KEY) ? addrDic[ITEM_STATE_KEY].ToString() : "";
                        string postalCode1 = addrDic.ContainsKey(ITEM_POSTAL_CODE_KEY) ? addrDic[ITEM_POSTAL_CODE_KEY].ToString() : "";
                        string street1 = addrDic.ContainsKey(ITEM_STREET_KEY) ? addrDic[ITEM_STREET_KEY].ToString() : "";
                        if (country == country1 && city == city1 && countryCode == countryCode1 && state == state1 && postalCode == postalCode1 && street == street1)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
                else if (domainName == DOMAIN_IM || domainName == DOMAIN_URL)
                {
                    string service = item.ContainsKey(ITEM_SERVICE_KEY) ? item[ITEM_SERVICE_KEY].ToString() : "";
                    string user = item.ContainsKey(ITEM_USER_KEY) ? item[ITEM_USER_KEY].ToString() : "";
                    foreach (KeyValuePair<string, object> keyvalue in mainDomain)
                    {
                        Dictionary<string, object> subDic = (Dictionary<string, object>)keyvalue.Value;
                        string service1 = subDic.ContainsKey(ITEM_SERVICE_KEY) ? subDic[ITEM_SERVICE_KEY].ToString() : "";
                        string user1 = subDic.ContainsKey(ITEM_USER_KEY) ? subDic[ITEM_USER_KEY].ToString() : "";
                        if (service == service1 && user == user1)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
                else
                {
                    string value = item.ContainsKey(ITEM_VALUE_KEY) ? item[ITEM_VALUE_KEY].ToString() : "";
                    foreach (KeyValuePair<string, object> keyvalue in mainDomain)
                    {
                        Dictionary<string, object> subDic = (Dictionary<string, object>)keyvalue.Value;
                        string value1 = subDic.ContainsKey(ITEM_VALUE_KEY) ? subDic[ITEM_VALUE_KEY].ToString() : "";
                        if (value == value1)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
            }
            return isExist;
        }
        #endregion

        #region 合并联系人(重复、合并)
        /// <summary>
        /// 合并联系人
        /// </summary>
        /// <param name="imilarContact">需要合并的联系人</param>
        /// <returns>合并结果</returns>
        public bool mergerContact(Dictionary<string, object> imilarContact, string mainContactKey)
        {
            // Steps run in order, each only if the one before succeeded: ClearContact on every
            // contact to merge, ClearContact on the main contact, GetModifyDicContent, a
            // ModifyContact session that writes the merged record under mainContactKey, and a
            // DelContract session that deletes the merged-away contacts. Exceptions are logged and
            // make the result false, and steps already done stay done.
            bool returnBool = false;
            if (AllPersionDic != null && AllPersionDic.ContainsKey(mainContactKey))
            {
                List<object> originalContactIDList = null;
                // With no contacts to merge, the result stays false and nothing is sent.
                if (imilarContact != null && imilarContact.Keys.Count() > 0)
                {
                    // The keys of imilarContact are the ids of the contacts to merge into the main
                    // one and later delete; its values are not read.
                    originalContactIDList = imilarContact.Keys.ToList<object>();
                    try
                    {
                        foreach (string item in originalContactIDList)
                        {
                            ClearContact(item);
                        }
                        returnBool = true;
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        returnBool = false;
                    }

                }
                if (returnBool)
                {
                    try
                    {
                        // The main contact is cleaned of its own duplicates before items from the
                        // others are merged into it.
                        ClearContact(mainContactKey);
                        returnBool = true;
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        returnBool = false;
                    }
                    if (returnBool)
                    {
                        Dictionary<string, object> orgContentDic = new Dictionary<string, object>();
                        Dictionary<string, object> dicModifyContent = GetModifyDicContent(imilarContact, mainContactKey);
                        // The merged record is both the new content and the before-edit record
                        // passed to ModifyContact, so PostContact's merge of old and new fields
                        // produces the merged fields.
                        orgContentDic[mainContactKey] = dicModifyContent;

                        // A session that is still open is closed and a new one is opened, so
                        // ModifyContact runs its whole frame on a fresh session.
                        if (IsValid)
                        {
                            CloseMobileSync();
                        }
                        OpenMobileSync();
                        try
                        {
                            ModifyContact(orgContentDic, dicModifyContent);
                            returnBool = true;
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            returnBool = false;
                        }
                        if (IsValid)
                        {
                            CloseMobileSync();
                        }

                        if (returnBool)
                        {
                            OpenMobileSync();
                            try
                            {
                                // Deletes only the merged-away contacts; the main contact is kept.
                                DelContract(originalContactIDList);
                                returnBool = true;
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                returnBool = false;
                            }
                            if (IsValid)
                            {
                                CloseMobileSync();
                            }
                        }
                    }
                }
            }
            return returnBool;
        }
        /// <summary>
        /// 清除一个联系人的所有重复信息
        /// </summary>
        /// <param name="contactKey">联系人KEY</param>
        public void ClearContact(string contactKey)
        {
            // Keeps one item of each duplicate group in the contact's AllPersionDic record and
            // empties the others in place, then writes the record back through a ModifyContact
            // session. Example: RedundancyDic holds k1 -> [k2] and k2 -> [k1]; k1 is handled
            // first, so k2's map is cleared and removed from the duplicate map, k2 is then
            // skipped, and k1 stays intact.
            if (AllPersionDic != null && AllPersionDic.ContainsKey(contactKey))
            {
                Dictionary<string, object> modifyContent = new Dictionary<string, object>();
                Dictionary<string, object> redundantDic = null;
                // RedundancyDic starts as an empty map, so it is rebuilt here only after a caller
                // has set it to null. An empty map just yields no duplicates.
                if (RedundancyDic == null)
                {
                    QueryRedundancyItemInContact();
                }
                if (RedundancyDic != null)
                {
                    List<object> redundantKeyList = RedundancyDic.Keys.ToList<object>();
                    if (redundantKeyList.Contains(contactKey))
                    {
                        redundantDic = (Dictionary<string, object>)RedundancyDic[contactKey];
                    }
                }
                if (redundantDic != null)
                {
                    Dictionary<string, object> orgPersionDic = (Dictionary<string, object>)AllPersionDic[contactKey];
                    Dictionary<string, object> dicTemp;
                    Dictionary<string, object> oneContactDic;
                    List<object> allKeyList;
                    foreach (KeyValuePair<string, object> item2 in redundantDic)
                    {
                        allKeyList = new List<object>();
                        oneContactDic = (Dictionary<string, object>)item2.Value;
                        if (orgPersionDic.ContainsKey(item2.Key))
                        {
                            dicTemp = (Dictionary<string, object>)orgPersionDic[item2.Key];
                            // The loop walks a copy of the keys because handled duplicates are
                            // removed from oneContactDic inside it. That removal also stops a
                            // cleared item from clearing its partner in turn.
                            List<object> strKeyList = oneContactDic.Keys.ToList<object>();
                            foreach (string item3 in strKeyList)
                            {
                                if (oneContactDic.ContainsKey(item3))
                                {
                                    List<object> valueList = (List<object>)oneContactDic[item3];
                                    // An item is acted on only if it also exists in the device
                                    // record; duplicates that the device record lacks are ignored.
                                    if (dicTemp.ContainsKey(item3))
                                    {
                                        foreach (string item4 in valueList)
                                        {
                                            if (!allKeyList.Contains(item4))
                                            {
                                                if (dicTemp.ContainsKey(item4))
                                                {
                                                    Dictionary<string, object> currentContent = (Dictionary<string, object>)dicTemp[item4];
                                                    // Clearing instead of removing leaves the item key
                                                    // in place with an empty map, and ModifyContact
                                                    // sends it that way. The duplicate map is changed as
                                                    // well, so a second call finds fewer duplicates.
                                                    currentContent.Clear();
                                                    oneContactDic.Remove(item4);
                                                    allKeyList.Add(item4);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // This point is reached only when the contact had duplicates; otherwise
                    // nothing is sent.
                    modifyContent[contactKey] = orgPersionDic;
                    if (IsValid)
                    {
                        CloseMobileSync();
                    }
                    OpenMobileSync();
                    ModifyContact(modifyContent, orgPersionDic);
                    if (IsValid)
                    {
                        CloseMobileSync();
                    }
                }
            }
        }
        /// <summary>
        /// 获取修改之后的联系人图
        /// </summary>
        /// <param name="imilarContact">包含相似联系人内容的字典</param>
        /// <param name="mainContactKey">要保留的主联系人</param>
        /// <returns></returns>
        public Dictionary<string, object> GetModifyDicContent(Dictionary<string, object> imilarContact, string mainContactKey)
        {
            // Returns the main contact's own AllPersionDic record, changed in place. Contact
            // fields the main record lacks are taken from the first merged contact that has them.
            // For an item domain the main record lacks, all non-empty items are copied; for a
            // domain both have, only items not already present are added. New items get keys
            // "{prefix}/{mainContactKey}/{n}" and the contact list [mainContactKey].
            Dictionary<string, object> modifyDicContent = (Dictionary<string, object>)AllPersionDic[mainContactKey];
            Dictionary<string, object> orgDic;
            Dictionary<string, object> modifyDic;
            Dictionary<string, object> newDic;
            Dictionary<string, object> orgSubDic;
            Dictionary<string, object> newSubDic;
            int column;
            int increColumn;
            string format;
            Dictionary<string, object> insertSubDic;

            foreach (KeyValuePair<string, object> keyvalue in imilarContact)
            {
                // Every merged key must exist in AllPersionDic, or the indexer throws
                // KeyNotFoundException.
                orgDic = (Dictionary<string, object>)AllPersionDic[keyvalue.Key];
                foreach (KeyValuePair<string, object> keyvalue1 in orgDic)
                {
                    if (keyvalue1.Key == DOMAIN_CONTACT)
                    {
                        // The main record must have a DOMAIN_CONTACT map for the contact fields to
                        // merge into.
                        modifyDic = (Dictionary<string, object>)modifyDicContent[keyvalue1.Key];
                        newDic = (Dictionary<string, object>)orgDic[keyvalue1.Key];
                        foreach (string key in newDic.Keys)
                        {
                            if (!modifyDic.ContainsKey(key))
                            {
                                modifyDic[key] = newDic[key];
                            }
                        }
                    }
                    else
                    {
                        // column and increColumn start again for every domain of every merged
                        // contact. increColumn becomes the key prefix, taken from the first key
                        // that has three parts.
                        column = 0;
                        increColumn = 0;
                        format = "{0}/{1}/{2}";
                        if (!modifyDicContent.ContainsKey(keyvalue1.Key))
                        {
                            Dictionary<string, object> tranDic = new Dictionary<string, object>();
                            newSubDic = (Dictionary<string, object>)orgDic[keyvalue1.Key];
                            string currentKeyString = "";
                            foreach (KeyValuePair<string, object> keyvalue2 in newSubDic)
                            {
                                insertSubDic = new Dictionary<string, object>();
                                Dictionary<string, object> value = (Dictionary<string, object>)keyvalue2.Value;
                                // Example: the other contact has phones "3/88/0" and "3/88/2", and
                                // main contact "41" has no phones; they become "3/41/0" and
                                // "3/41/1".
                                if (increColumn == 0)
                                {
                                    string[] keyInfo = keyvalue2.Key.Split('/');
                                    if (keyInfo.Length == 3)
                                    {
                                        increColumn = Convert.ToInt32(keyInfo[0]);
                                    }
                                }
                                // Empty item maps are skipped and do not use up a number.
                                if (value.Count() > 0)
                                {
                                    foreach (KeyValuePair<string, object> keyvalue3 in value)
                                    {
                                        if (keyvalue3.Key != ITEM_CONTACT_KEY)
                                        {
                                            insertSubDic[keyvalue3.Key] = keyvalue3.Value;
                                        }
                                        else
                                        {
                                            insertSubDic[ITEM_CONTACT_KEY] = new List<object>() { mainContactKey };
                                        }
                                    }

                                    currentKeyString = string.Format(format, increColumn, mainContactKey, column);
                                    tranDic[currentKeyString] = insertSubDic;
                                    column++;
                                }
                            }
                            // The copied domain is added to the main record directly, so the
                            // continue skips the duplicate checks that only apply to shared
                            // domains.
                            modifyDicContent[keyvalue1.Key] = tranDic;
                            continue;
                        }
                        else if (keyvalue1.Key.Contains(RECORD_IMAGE))
                        {
                            continue;
                        }
                        else
                        {
                            orgSubDic = (Dictionary<string, object>)modifyDicContent[keyvalue1.Key];
                            newSubDic = (Dictionary<string, object>)orgDic[keyvalue1.Key];
                            List<object> originalTypeList = new List<object>();
                            // column was set to 0 above, so this scan runs every time. It finds
                            // the highest third key part among the main record's items and the
                            // types already used there. Example: main phones "3/41/0" (mobile) and
                            // "3/41/3" (home) give column 4 and the types mobile and home.
                            if (column == 0)
                            {
                                int inccrKey = 0;
                                foreach (KeyValuePair<string, object> subKey in orgSubDic)
                                {
                                    string[] keyInfo = subKey.Key.Split('/');
                                    if (keyInfo.Length == 3)
                                    {
                                        if (increColumn == 0)
                                        {
                                            increColumn = Convert.ToInt32(keyInfo[0]);
                                        }
                                        column = Convert.ToInt32(keyInfo[2]);
                                        if (inccrKey < column)
                                        {
                                            inccrKey = column;
                                        }
                                    }
                                    Dictionary<string, object> tempTypeDic = (Dictionary<string, object>)orgSubDic[subKey.Key];
                                    if (tempTypeDic.ContainsKey(ITEM_TYPE_KEY))
                                    {
                                        string typeString = tempTypeDic[ITEM_TYPE_KEY].ToString();
                                        if (!string.IsNullOrEmpty(typeString))
                                        {
                                            originalTypeList.Add(typeString);
                                        }
                                    }
                                }
                                // When the main domain is empty, no prefix is found: increColumn
                                // stays 0 and numbering starts at 1.
                                column = inccrKey + 1;
                            }
                            string currentKeyString = "";
                            foreach (string keyvalue2 in newSubDic.Keys)
                            {
                                Dictionary<string, object> value = (Dictionary<string, object>)newSubDic[keyvalue2];
                                // Items already in the main domain, by the same field test as the
                                // duplicate check, are skipped.
                                if (!CheckItemInMainDomian(value, orgSubDic, keyvalue1.Key))
                                {
                                    Dictionary<string, object> tempSubDic = new Dictionary<string, object>();
                                    foreach (KeyValuePair<string, object> subKeyValue in value)
                                    {
                                        if (subKeyValue.Key == ITEM_CONTACT_KEY)
                                        {
                                            tempSubDic[ITEM_CONTACT_KEY] = new List<object>() { mainContactKey };
                                        }
                                        else if (subKeyValue.Key == ITEM_TYPE_KEY)
                                        {
                                            string tempTypeString = subKeyValue.Value.ToString();
                                            // A type the main contact already uses is changed to
                                            // "other". Continuing the example, a merged "home"
                                            // phone with a new number is stored as "3/41/4" with
                                            // type "other". originalTypeList is not extended as
                                            // items are added, so two new items of the same unused
                                            // type both keep it.
                                            if (originalTypeList.Contains(tempTypeString))
                                            {
                                                tempSubDic[subKeyValue.Key] = "other";
                                            }
                                            else
                                            {
                                                tempSubDic[subKeyValue.Key] = tempTypeString;
                                            }
                                        }
                                        else
                                        {
                                            tempSubDic[subKeyValue.Key] = subKeyValue.Value;
                                        }
                                    }
                                    currentKeyString = string.Format(format, increColumn, mainContactKey, column);
                                    orgSubDic[currentKeyString] = tempSubDic;
                                    column++;
                                }

                            }



                        }
                    }

                }
            }
            // The returned map is the same object as AllPersionDic[mainContactKey].
            return modifyDicContent;
        }
        #endregion

        #region 修改联系人
        /// <summary>
        /// 修改以后的联系人信息
        /// </summary>
        /// <param name="modifyContent">修改之后的联系人信息</param>
        /// <param name="key">联系人KEY</param>
        /// <returns>操作结果</returns>
        public bool ModifyContact(Dictionary<string, object> modifyContent, string key)
        {
            // Runs the same session frame as the other ModifyContact overload, with
            // PrepareModifyData on the first entry of modifyContent as its work step. An empty
            // modifyContent makes First() throw InvalidOperationException. It always returns true.
            List<object> sendMsgList = null;
            List<object> replyMessage = null;
            string sendMsgXml = "";


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageVersionExchange");
            sendMsgList.Add("DLVersionsOk");
            sendMsgList.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageSyncDataClassWithDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgList.Add("Contacts-Device-Anchor");
            sendMsgList.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsgList.Add(106);
            sendMsgList.Add("___EmptyParameterString___");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageGetChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);

            //此包每发一次到手机端，都需要返回一次确认包
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);

            //每发一次奇数次的确认包，都会返回一次数据，需要屏蔽此数据
            bool hadReplyData = false;
            while (!hadReplyData)
            {
                replyMessage = SendMessageGetReply(sendMsgXml, true);
                if (replyMessage != null)
                {
                    foreach (object obj in replyMessage)
                    {
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && !(bool)obj)
                        {
                            hadReplyData = true;
                        }
                    }
                }
                else
                {
                    break;
                }
            }


            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessagePing");
            sendMsgList.Add("Preparing to get changes for device");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);


            // Only the first key of modifyContent is passed on as orgNoteKey; the whole dictionary
            // is passed as dic.
            PrepareModifyData(modifyContent, modifyContent.First().Key);

            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageFinishSessionOnDevice");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            sendMsgList = new List<object>();
            sendMsgList.Add("SDMessageDeviceFinishedSession");
            sendMsgList.Add("com.apple.Contacts");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, true);
            sendMsgList = new List<object>();
            sendMsgList.Add("DLMessageDisconnect");
            sendMsgList.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsgList);
            replyMessage = SendMessageGetReply(sendMsgXml, false);
            return true;
        }
        /// <summary>
        /// 准备修改工作
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="orgNoteKey"></param>
        /// <returns></returns>
        private List<object> PrepareModifyData(Dictionary<string, object> dic, string orgNoteKey)
        {
            // Builds a process-changes list for the "com.apple.Notes" data class: command, class
            // name, a copy of dic, false, and the empty-parameter marker. The list is returned to
            // the caller.
            List<object> sendList = new List<object>();
            sendList.Add("SDMessageProcessChanges");
            sendList.Add("com.apple.Notes");
            Dictionary<string, object> jsonDic = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> keyvalue in dic)
            {
                // The copy is shallow: the top-level map is new, but its values are the caller's
                // objects.
                jsonDic[keyvalue.Key] = keyvalue.Value;
            }
            sendList.Add(jsonDic);
            sendList.Add(false);
            sendList.Add("___EmptyParameterString___");
            return sendList;
        }
        #endregion



    }
}
