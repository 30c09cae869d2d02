/*
 * Reads a device's message database, an SQLite file, into a list of chats, each holding its
 * messages and their attachments. GetChat takes the major version from the connected device's info
 * and calls Get6ChatInfor for 6 and above, or Get5ChatInfor otherwise. Each fetch opens the shared
 * connection field, reads all chat rows, runs one message query per chat and closes the connection
 * at the end. The attachment helpers and FormatDate run inside those loops and rely on that
 * connection being open. The older layout keeps attachment GUIDs in a binary blob per message,
 * which is parsed into an IN list, while the newer one follows message_attachment_join and passes
 * the rows to SMSBackUpAttachment.
 */
using CalrivioPodLib;
using CalrivioPodLib.Parsers;
using PhoneBrowseUI.BackUp.DeviceSMS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.MessageInformation
{
    /// <summary>
    /// Holds its result in Chatlist. Every fetch uses the single connection field, so one fetch
    /// must finish before another starts.
    /// </summary>
    public class SMS_Manager
    {
        /// <summary>
        /// Path to the SQLite file. It is checked with File.Exists before each connection attempt
        /// and is placed unquoted into the connection string.
        /// </summary>
        private string datebasePath;
        /// <summary>
        /// Set by ConnDatabase and used by every query helper, so the helpers only work between
        /// ConnDatabase and CloseDataBase inside one fetch.
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Supplies the version read by GetChat and the device and serial passed to the attachment
        /// backup step in the iOS 6 path.
        /// </summary>
        private IPod ipod;
        /// <summary>
        /// Created on first use and cleared at the start of each fetch, so it holds only the latest
        /// result. It stays empty when the file is missing or cannot be opened.
        /// </summary>
        public List<SMSChatModel> Chatlist { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pod">设备连接</param>
        /// <param name="path">数据库文件路径</param>
        public SMS_Manager(IPod pod, string path)
        {
            // Only stores the arguments; nothing is opened or read until GetChat or one of the
            // fetch methods runs.
            ipod = pod;
            datebasePath = path;
        }

        /// <summary>
        /// 获取简讯信息
        /// </summary>
        public void GetChat()
        {
            // With no device the method returns at once and leaves Chatlist as it was.
            if (ipod != null)
            {
                // The major version chooses the layout: "6.1" and "10.3" use the new one, "5.1" the
                // old one. A version that does not start with a number makes int.Parse throw.
                string iosVersion = ipod.DeviceInfo.Version.Split('.')[0];
                int version = int.Parse(iosVersion);
                if (version >= 6)
                {
                    Get6ChatInfor();
                }
                else
                {
                    Get5ChatInfor();
                }
            }
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        /// <returns>true 连接成功，false 连接失败</returns>
        private bool ConnDatabase()
        {
            // Returns true only after Open succeeds. On any exception the error is logged, the
            // partly built connection is disposed and the field reset to null, and the callers
            // then skip every query.
            bool tag = false;
            try
            {
                connection = new SQLiteConnection("Data Source=" + datebasePath + ";Version=3;");
                connection.Open();
                tag = true;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
            return tag;
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        private void CloseDataBase()
        {
            // Closes and disposes the connection but leaves the reference in the field; the next
            // ConnDatabase call replaces it.
            if (connection != null)
            {
                connection.Close();
                connection.Dispose();
            }
        }

        #region iOS 5.1 获取简讯信息

        /// <summary>
        /// Reads chats from madrid_chat, then, for each chat, reads the messages whose
        /// madrid_handle equals the chat identifier. All chat rows are read and their reader
        /// disposed before any message query runs.
        /// </summary>
        public void Get5ChatInfor()
        {
            if (Chatlist == null)
            {
                Chatlist = new List<SMSChatModel>();
            }
            else
            {
                Chatlist.Clear();
            }

            if (File.Exists(datebasePath) && ConnDatabase())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select ROWID,chat_identifier,service_name from madrid_chat"); //iOS5.1 查询Chat
                using (SQLiteCommand dbCom = new SQLiteCommand(sb.ToString(), connection))
                {
                    using (SQLiteDataReader reader = dbCom.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                SMSChatModel model = new SMSChatModel();
                                model.RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                                model.ChatIdentifier = reader["chat_identifier"] != null ? reader["chat_identifier"].ToString() : "";
                                // The older layout has no separate handle table, so the chat
                                // identifier also serves as the handle id.
                                model.HandleId = model.ChatIdentifier;
                                model.HandleService = reader["service_name"] != null ? reader["service_name"].ToString() : "";
                                Chatlist.Add(model);
                            }
                        }
                    }
                }

                if (Chatlist != null && Chatlist.Count() > 0)
                {
                    foreach (SMSChatModel item in Chatlist)
                    {
                        item.MsgModelList = new List<MessageModel>();
                        string id = item.ChatIdentifier; //iOS5.1 查询Message结果中的Handle对应Chat查询结果表中的Chat_identifier
                        StringBuilder chatMsg = new StringBuilder();
                        chatMsg.Append("SELECT ROWID,text,subject,date,madrid_date_read,madrid_date_delivered,madrid_attachmentInfo FROM message where madrid_handle =@handle");
                        using (SQLiteCommand msgdbcom = new SQLiteCommand(chatMsg.ToString(), connection))
                        {
                            // The identifier is bound as a parameter, so quotes in it do not alter
                            // the SQL.
                            msgdbcom.Parameters.AddWithValue("@handle", id);
                            using (SQLiteDataReader msgReader = msgdbcom.ExecuteReader())
                            {
                                if (msgReader.HasRows)
                                {
                                    while (msgReader.Read())
                                    {
                                        MessageModel msgModel = new MessageModel();
                                        msgModel.RowId = msgReader["ROWID"] != null ? Convert.ToInt32(msgReader["ROWID"]) : 0;
                                        msgModel.MsgText = msgReader["text"] != null ? msgReader["text"].ToString() : "";
                                        // IsTextMedia becomes true when the text still has
                                        // characters after every U+FFFC object replacement
                                        // character is removed. An empty text, or one made only of
                                        // those characters, leaves it false.
                                        if (!string.IsNullOrEmpty(msgModel.MsgText))
                                        {
                                            string textTag = msgModel.MsgText.Replace("￼", "");
                                            if (!string.IsNullOrEmpty(textTag))
                                            {
                                                msgModel.IsTextMedia = true;
                                            }
                                        }
                                        msgModel.Subject = msgReader["subject"] != null ? msgReader["subject"].ToString() : "";
                                        msgModel.MsgDate = msgReader["date"] != null ? long.Parse(msgReader["date"].ToString()) : 0;
                                        msgModel.MadridDateRead = msgReader["madrid_date_read"] != null ? long.Parse(msgReader["madrid_date_read"].ToString()) : 0;
                                        msgModel.MadridDateDelivered = msgReader["madrid_date_delivered"] != null ? long.Parse(msgReader["madrid_date_delivered"].ToString()) : 0;
                                        //iOS5.1暂时处理为 发送未读，发送已读，接收已读
                                        if (msgModel.MadridDateRead == 0 && msgModel.MadridDateDelivered > 0)
                                        {
                                            // Status comes from which timestamps are set. Read 0
                                            // and delivered 5 gives sent and finished; read 5 and
                                            // delivered 0 gives read and finished. Both 0 or both
                                            // non-zero leave IsSent, IsRead and IsFinished at
                                            // their defaults.
                                            msgModel.IsSent = true; //发送未读
                                            msgModel.IsFinished = true;
                                        }
                                        else if (msgModel.MadridDateRead > 0 && msgModel.MadridDateDelivered == 0)
                                        {
                                            msgModel.IsRead = true; //发送已读
                                            msgModel.IsFinished = true;
                                        }

                                        // FormatDate returns an empty string for a zero date.
                                        msgModel.MsgDateText = FormatDate(msgModel.MsgDate);
                                        //分析附件信息
                                        object o = msgReader["madrid_attachmentInfo"];
                                        // Attachment parsing sits inside try. A blob that does not
                                        // fit the expected layout makes AnalyzeAttachmentInfoData
                                        // throw, the error is logged, and the message is still
                                        // added, only without AttachmentList.
                                        if (o != null && !string.IsNullOrEmpty(o.ToString()))
                                        {
                                            try
                                            {
                                                Dictionary<string, object> attDic = AnalyzeAttachmentInfoData(o);
                                                if (attDic.Count > 0)
                                                {
                                                    msgModel.AttachmentInfoDic = attDic;
                                                    // An empty result means no key passed the GUID
                                                    // filter, and then no attachment query runs.
                                                    string whereSql = CreateSelectAttachmentWhereSQL(attDic);
                                                    if (!string.IsNullOrEmpty(whereSql))  //存在满足条件的attchment 
                                                    {
                                                        msgModel.AttachmentList = QueryMessageAttachmentJoinTable(whereSql, msgModel.RowId);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                            }
                                        }
                                        item.MsgModelList.Add(msgModel);
                                    }
                                }
                            }
                        }
                    }
                }
                // The connection is closed once, after every chat's messages have been read.
                CloseDataBase();
            }
        }
        #endregion 

        #region iOS 6.0 获取简讯信息

        /// <summary>
        /// Reads chats with their first linked handle, then for each chat reads the messages listed
        /// for its ROWID in chat_message_join. Attachments are looked up per message, and each
        /// lookup also runs the backup matching step.
        /// </summary>
        public void Get6ChatInfor()
        {
            if (Chatlist == null)
            {
                Chatlist = new List<SMSChatModel>();
            }
            else
            {
                Chatlist.Clear();
            }

            if (File.Exists(datebasePath) && ConnDatabase())
            {
                StringBuilder sb = new StringBuilder();
                // Each chat is paired with its lowest linked handle in chat_handle_join. A chat with
                // no linked handle is listed with empty handle fields.
                sb.Append("select a.ROWID,a.guid,b.id,b.service,a.chat_identifier from chat as a left join handle as b on b.ROWID=(select min(c.handle_id) from chat_handle_join as c where c.chat_id=a.ROWID)");//iOS6.0 查询Chat
                using (SQLiteCommand dbCom = new SQLiteCommand(sb.ToString(), connection))
                {
                    using (SQLiteDataReader reader = dbCom.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                SMSChatModel model = new SMSChatModel();
                                // A ROWID that cannot be converted leaves 0, and the message query
                                // for that chat then asks for chat_id=0.
                                model.RowId = 0;
                                if (reader["ROWID"] != null)
                                {
                                    try
                                    {
                                        model.RowId = Convert.ToInt32(reader["ROWID"]);
                                    }
                                    catch { model.RowId = 0; }
                                }
                                model.ChatGuid = reader["guid"] != null ? reader["guid"].ToString() : "";
                                model.HandleId = reader["id"] != null ? reader["id"].ToString() : "";
                                model.HandleService = reader["service"] != null ? reader["service"].ToString() : "";
                                model.ChatIdentifier = reader["chat_identifier"] != null ? reader["chat_identifier"].ToString() : "";
                                Chatlist.Add(model);
                            }
                        }
                    }
                }

                if (Chatlist != null && Chatlist.Count > 0)
                {
                    foreach (SMSChatModel item in Chatlist)
                    {
                        int chat_id = item.RowId;
                        item.MsgModelList = new List<MessageModel>();
                        StringBuilder msgQueryCmd = new StringBuilder();
                        msgQueryCmd.Append("select");
                        msgQueryCmd.Append(" ROWID,text,handle_id,subject,date,date_read,is_delivered,is_finished,cache_has_attachments,is_read,is_sent ");
                        msgQueryCmd.Append("from Message where ROWID in (select message_id from chat_message_join where chat_id=");
                        // chat_id is an int, so only digits are concatenated into the SQL.
                        msgQueryCmd.Append(chat_id);//代入Chat表的RowId
                        msgQueryCmd.Append(")");

                        using (SQLiteCommand msgdbcom = new SQLiteCommand(msgQueryCmd.ToString(), connection))
                        {
                            using (SQLiteDataReader msgReader = msgdbcom.ExecuteReader())
                            {
                                if (msgReader.HasRows)
                                {
                                    while (msgReader.Read())
                                    {
                                        MessageModel msgModel = new MessageModel();
                                        msgModel.RowId = msgReader["ROWID"] != null ? Convert.ToInt32(msgReader["ROWID"]) : 0;
                                        msgModel.MsgText = msgReader["text"] != null ? msgReader["text"].ToString() : "";
                                        if (!string.IsNullOrEmpty(msgModel.MsgText))
                                        {
                                            string textTag = msgModel.MsgText.Replace("￼", "");
                                            if (!string.IsNullOrEmpty(textTag))
                                            {
                                                msgModel.IsTextMedia = true;
                                            }
                                        }
                                        msgModel.Subject = msgReader["subject"] != null ? msgReader["subject"].ToString() : "";
                                        msgModel.MsgDate = msgReader["date"] != null ? long.Parse(msgReader["date"].ToString()) : 0;
                                        msgModel.MsgReadDate = msgReader["date_read"] != null ? long.Parse(msgReader["date_read"].ToString()) : 0;
                                        // These flags are stored as integers; Convert.ToBoolean
                                        // maps 0 to false and any other number to true.
                                        msgModel.IsDelivered = msgReader["is_delivered"] != null ? Convert.ToBoolean(msgReader["is_delivered"]) : false;
                                        msgModel.IsFinished = msgReader["is_finished"] != null ? Convert.ToBoolean(msgReader["is_finished"]) : false;
                                        msgModel.IsAttachments = msgReader["cache_has_attachments"] != null ? Convert.ToBoolean(msgReader["cache_has_attachments"]) : false;
                                        msgModel.IsRead = msgReader["is_read"] != null ? Convert.ToBoolean(msgReader["is_read"]) : false;
                                        msgModel.IsSent = msgReader["is_sent"] != null ? Convert.ToBoolean(msgReader["is_sent"]) : false;

                                        // Attachments are fetched only when cache_has_attachments
                                        // is set, with one query per such message.
                                        if (msgModel.IsAttachments)
                                        {
                                            msgModel.AttachmentList = QueryMessageAttachmentJoinTable(msgModel.RowId);
                                        }
                                        msgModel.MsgDateText = FormatDate(msgModel.MsgDate);
                                        // A zero read date gives an empty MsgReadDateText.
                                        msgModel.MsgReadDateText = FormatDate(msgModel.MsgReadDate);
                                        item.MsgModelList.Add(msgModel);
                                    }
                                }
                            }
                        }
                    }
                }
                CloseDataBase();
            }
        }

        /// <summary>
        /// 获取message对应的附件 iOS6.0
        /// </summary>
        /// <param name="MsgID"></param>
        /// <returns></returns>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(int MsgID)
        {
            // Collects the attachment rows linked to MsgID through message_attachment_join and
            // tags each row with MsgID. MsgID is an int, so concatenating it adds only digits to
            // the SQL. The list is returned even when empty.
            List<AttachmentModel> attList = new List<AttachmentModel>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * FROM attachment where ROWID in (select attachment_id from message_attachment_join where message_id=");
            sb.Append(MsgID);
            sb.Append(")");
            using (SQLiteCommand dbCom = new SQLiteCommand(sb.ToString(), connection))
            {
                using (SQLiteDataReader dbReader = dbCom.ExecuteReader())
                {
                    if (dbReader.HasRows)
                    {
                        while (dbReader.Read())
                        {
                            AttachmentModel attModel = new AttachmentModel();
                            attModel.MsgID = MsgID;
                            attModel.RowID = dbReader["ROWID"] != null ? Convert.ToInt32(dbReader["ROWID"]) : 0;
                            // guid and the dates are tested against DBNull, so a NULL guid becomes
                            // an empty string and a NULL date 0.
                            attModel.AttGUID = dbReader["guid"] != DBNull.Value ? dbReader["guid"].ToString() : "";
                            attModel.CreateDate = dbReader["created_date"] != DBNull.Value ? long.Parse(dbReader["created_date"].ToString()) : 0;
                            attModel.StartDate = dbReader["start_date"] != DBNull.Value ? long.Parse(dbReader["start_date"].ToString()) : 0;
                            attModel.FileName = dbReader["filename"] != null ? dbReader["filename"].ToString() : "";
                            attModel.UtiName = dbReader["uti"] != null ? dbReader["uti"].ToString() : "";
                            attModel.MimeType = dbReader["mime_type"] != null ? dbReader["mime_type"].ToString() : "";
                            attModel.TransferState = dbReader["transfer_state"] != null ? Convert.ToInt32(dbReader["transfer_state"]) : 0;
                            // is_outgoing is read only here; the iOS 5.1 variant has no such
                            // column and leaves IsOutgoing at its default.
                            attModel.IsOutgoing = dbReader["is_outgoing"] != null ? Convert.ToBoolean(dbReader["is_outgoing"]) : false;
                            attModel.CreateDateText = FormatDate(attModel.CreateDate);
                            attList.Add(attModel);
                        }
                    }
                }
            }
            // Runs after the reader is disposed, once per message that has attachments, and always
            // gets the list, even an empty one. It dereferences ipod, so ipod must be set; GetChat
            // ensures this, a direct Get6ChatInfor call relies on the constructor argument.
            SMSBackUpAttachment backUp = SMSBackUpAttachment.CreateInstence();
            backUp.MatchAttachmentManifestDB(ipod, ipod.DeviceInfo.SerialNumberForHashing, attList);//备份附件

            return attList;
        }
        #endregion 

        #region iOS 5.1 获取简讯信息

        /// <summary>
        /// 获取message对应的附件 iOS5.1
        /// </summary>
        /// <returns></returns>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(string whereSql, int MsgID)
        {
            // Selects the madrid_attachment rows whose attachment_guid appears in whereSql and
            // tags each with MsgID. Unlike the iOS 6 variant, it does not call the backup step.
            List<AttachmentModel> attList = new List<AttachmentModel>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ROWID,attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state  FROM madrid_attachment WHERE attachment_guid in (");
            // whereSql is inserted as SQL text, so it must be the quoted list built by
            // CreateSelectAttachmentWhereSQL, which doubles single quotes.
            sb.Append(whereSql);
            sb.Append(")");
            using (SQLiteCommand dbCom = new SQLiteCommand(sb.ToString(), connection))
            {
                using (SQLiteDataReader dbReader = dbCom.ExecuteReader())
                {
                    if (dbReader.HasRows)
                    {
                        while (dbReader.Read())
                        {
                            AttachmentModel attModel = new AttachmentModel();
                            attModel.MsgID = MsgID;
                            attModel.RowID = dbReader["ROWID"] != null ? Convert.ToInt32(dbReader["ROWID"]) : 0;
                            attModel.AttGUID = dbReader["attachment_guid"] != DBNull.Value ? dbReader["attachment_guid"].ToString() : "";
                            attModel.CreateDate = dbReader["created_date"] != DBNull.Value ? long.Parse(dbReader["created_date"].ToString()) : 0;
                            attModel.StartDate = dbReader["start_date"] != DBNull.Value ? long.Parse(dbReader["start_date"].ToString()) : 0;
                            attModel.FileName = dbReader["filename"] != null ? dbReader["filename"].ToString() : "";
                            attModel.UtiName = dbReader["uti_type"] != null ? dbReader["uti_type"].ToString() : "";
                            attModel.MimeType = dbReader["mime_type"] != null ? dbReader["mime_type"].ToString() : "";
                            attModel.TransferState = dbReader["transfer_state"] != null ? Convert.ToInt32(dbReader["transfer_state"]) : 0;
                            attModel.CreateDateText = FormatDate(attModel.CreateDate);
                            attList.Add(attModel);
                        }
                    }
                }
            }
            return attList;
        }

        /// <summary>
        /// 创建查询附件的where语句
        /// </summary>
        /// <param name="AttDictionary"></param>
        /// <returns></returns>
        private string CreateSelectAttachmentWhereSQL(Dictionary<string, object> AttDictionary)
        {
            // Keeps only keys longer than 10 characters that contain a hyphen, which drops the
            // 'head' and 'f' entries. Each kept key is wrapped in single quotes with its own
            // quotes doubled, and the keys are joined by commas. Keys of the form spac- plus a key
            // also pass. Example: keys head, G and f, where G is a 36-character hyphenated key,
            // give 'G'. If nothing passes, the result is an empty string.
            string sql = "";
            StringBuilder sb = new StringBuilder();
            foreach (var item in AttDictionary)
            {
                if (item.Key.Length > 10 && item.Key.Contains("-"))
                {
                    sb.Append("'");
                    sb.Append(item.Key.Replace("'", "''"));
                    sb.Append("',");
                }
            }

            if (sb.Length > 0)
            {
                sql = sb.ToString();
                if (!string.IsNullOrEmpty(sql))
                {
                    // Drops the trailing comma the loop leaves after the last key.
                    sql = sql.Remove(sql.Length - 1, 1);
                }
            }
            return sql;
        }

        /// <summary>
        /// 分析attachmen info数据
        /// </summary>
        /// <param name="attchmentObj"></param>
        /// <returns></returns>
        private Dictionary<string, object> AnalyzeAttachmentInfoData(Object attchmentObj)
        {
            // Treats the blob as a header, then repeating 38-byte keys separated by 4-byte gaps,
            // ending with one trailing byte. The cast throws if the column value is not a byte
            // array. A blob shorter than 67 bytes, or one whose length does not land exactly on
            // the trailing byte, makes an index go out of range. The caller catches all of these.
            byte[] data = (byte[])attchmentObj;
            Dictionary<string, object> attDic = new Dictionary<string, object>();
            byte[] tag = new byte[1];
            tag[0] = data[66];
            string tag_str = Encoding.ASCII.GetString(tag);
            byte[] usefulA = null;
            int num = 0;
            // The byte at offset 66 chooses the header length: ASCII '$' gives 66 bytes, anything
            // else gives 103.
            if (tag_str == "$")
            {
                num = 66;
                usefulA = new byte[66];
            }
            else
            {
                num = 103;
                usefulA = new byte[103];
            }

            for (int i = 0; i < num; i++)
            {
                usefulA[i] = data[i];
            }
            // The raw header bytes are kept under 'head', and parsing continues right after them.
            attDic.Add("head", usefulA);
            int count = num;
            string AttGUID = "";

            while (true)
            {
                // Each pass reads 38 bytes as a key. With a 66-byte header and a 147-byte blob:
                // the key is bytes 66..103 and count becomes 104, which is not 146, so bytes
                // 104..107 are a gap. The next key is bytes 108..145 and count becomes 146, which
                // equals 146, so byte 146 goes under 'f' and the loop ends.
                byte[] key = new byte[38];
                for (int i = 0; i < 38; i++)
                {
                    key[i] = data[count];
                    count += 1;
                }
                string keyStr = Encoding.ASCII.GetString(key);
                if (!string.IsNullOrEmpty(keyStr))
                {
                    // '$' and '?' are stripped from the decoded key. ASCII decoding turns bytes
                    // above 127 into '?', so those bytes vanish from the key text while the raw
                    // bytes stay as the value. A repeated key makes Add throw.
                    keyStr = keyStr.Replace("$", "").Replace("?", "");
                    attDic.Add(keyStr, key);
                    AttGUID = keyStr;
                }

                if (count == data.Length - 1)
                {
                    byte[] f = new byte[1];
                    f[0] = data[count];
                    attDic.Add("f", f);

                    break;
                }
                else
                {
                    byte[] spac = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        spac[i] = data[count];
                        count += 1;
                    }
                    // Gap bytes are stored under 'spac-' plus the key before them.
                    attDic.Add("spac-" + AttGUID, spac);
                }
            }
            return attDic;
        }
        #endregion

        #region 公用代码

        /// <summary>
        /// 格式化日期时间
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string FormatDate(long date)
        {
            string dateText = "";
            try
            {
                // Zero gives an empty string without conversion. Any other value is cast to uint,
                // which in the default unchecked context keeps its low 32 bits. It is then passed
                // to Helpers.GetDateTimeFromTimeStamp2001 and formatted as yyyy-MM-dd HH:mm:ss. A
                // failure is logged and also yields an empty string.
                if (date != 0)
                {
                    dateText = Helpers.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return dateText;
        }
        #endregion


    }
}
