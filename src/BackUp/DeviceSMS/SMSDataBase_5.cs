/*
 * Reads chats, messages and attachments out of an SMS SQLite database into SMSChatModel,
 * MessageModel and AttachmentModel objects, and deletes messages, chats or single attachments from
 * it. Reading starts in QuerySMSTableContent: it lists madrid_chat rows and pulls each chat's
 * message rows by handle. It then parses each message's madrid_attachmentInfo blob into keyed byte
 * chunks and uses their GUID keys to load madrid_attachment rows. Each public edit opens the
 * connection, begins a transaction, drops the message triggers, deletes or rewrites rows,
 * refreshes the sequence counters, recreates the triggers, commits, and closes the connection. The
 * edit methods take back the models filled by the read path, relying on their RowId,
 * AttachmentList and parsed AttachmentInfoDic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    /// <summary>
    /// Works through the inherited SMSConnection: public members open it with ConnDatabase and
    /// close it with CloseDataBase around their work, while the private helpers neither open nor
    /// close it and expect it already open.
    /// </summary>
    public class SMSDataBase_5 : SMSDBAbstract
    {
        private string _deviceUUID = "";

        /// <summary>
        /// Passes the database path to the base class and keeps the device UUID in _deviceUUID.
        /// </summary>
        public SMSDataBase_5(string DeviceUUID, string dataBasePath)
            : base(dataBasePath)
        {
            _deviceUUID = DeviceUUID;
        }

        /// <summary>
        /// 移除数据库触发器
        /// </summary>
        public override void RemoveTrigger()
        {
            // Drops the seven triggers on message one statement at a time, in the order
            // CreateTrigger makes them. They call read(), which is not a core SQLite function, and
            // keep msg_group's unread_count and newest_message and the msg_pieces rows in step
            // with message. While they are dropped, deletes here change none of those. DROP
            // TRIGGER is used without IF EXISTS, so a missing trigger fails the call.
            try
            {
                var strBuilder = new System.Text.StringBuilder();
                strBuilder.Append("DROP TRIGGER delete_message;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER delete_newest_message;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER delete_pieces;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER insert_newest_message;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER insert_unread_message;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER mark_message_read;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("DROP TRIGGER mark_message_unread;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged with its stack trace and rethrown as a new Exception
                // carrying only the message, so callers see the text but not the original
                // exception type or stack.
                ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 创建数据库触发器
        /// </summary>
        public override void CreateTrigger()
        {
            // Recreates the same seven triggers that RemoveTrigger drops, with the bodies written
            // here. CREATE TRIGGER fails when a trigger of that name already exists, so this must
            // follow RemoveTrigger in the same transaction; callers run it after
            // UpdateSqlite_Sequence_Properties and just before Commit.
            try
            {
                var strBuilder = new System.Text.StringBuilder();
                // Deleting an unread message lowers its group's unread_count by one.
                strBuilder.Append("CREATE TRIGGER delete_message AFTER DELETE ON message WHEN NOT read(old.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = old.group_id) - 1 WHERE ROWID = old.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                // When the deleted row was its group's newest_message, that column is reset to the
                // highest remaining ROWID in the group, which is NULL once the group has no rows
                // left.
                strBuilder.Append("CREATE TRIGGER delete_newest_message AFTER DELETE ON message WHEN old.ROWID = (SELECT newest_message FROM msg_group WHERE ROWID = old.group_id) BEGIN UPDATE msg_group SET newest_message = (SELECT ROWID FROM message WHERE group_id = old.group_id AND ROWID = (SELECT max(ROWID) FROM message WHERE group_id = old.group_id)) WHERE ROWID = old.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                // Deleting a message also deletes every msg_pieces row whose message_id equals its
                // ROWID.
                strBuilder.Append("CREATE TRIGGER delete_pieces AFTER DELETE ON message BEGIN DELETE from msg_pieces where old.ROWID == msg_pieces.message_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                // The MAX already includes the row just inserted, so the condition holds only when
                // the new ROWID is the highest in its group, and that row becomes newest_message.
                strBuilder.Append("CREATE TRIGGER insert_newest_message AFTER INSERT ON message WHEN new.ROWID >= IFNULL((SELECT MAX(ROWID) FROM message WHERE message.group_id = new.group_id), 0) BEGIN UPDATE msg_group SET newest_message = new.ROWID WHERE ROWID = new.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                // Inserting an unread row raises its group's unread_count by one.
                strBuilder.Append("CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                // A flags change from unread to read lowers unread_count; mark_message_unread
                // below raises it again for the reverse change.
                strBuilder.Append("CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                strBuilder.Clear();

                strBuilder.Append("CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read(old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;");
                using (SQLiteCommand cmd = new SQLiteCommand(strBuilder.ToString(), SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 查询聊天表中数据内容
        /// </summary>
        /// <returns></returns>
        public override List<SMSChatModel> QuerySMSTableContent()
        {
            // Stays null when ConnDatabase fails, so callers get null for no connection and a
            // possibly empty list otherwise.
            List<SMSChatModel> SMSMessageList = null;

            if (ConnDatabase())
            {
                SMSMessageList = new List<SMSChatModel>();
                QueryChatTable(SMSMessageList);
                if (SMSMessageList != null && SMSMessageList.Count > 0)
                {
                    foreach (var item in SMSMessageList)
                    {
                        // Each chat's messages are loaded with a separate query, one per chat,
                        // keyed by its ChatIdentifier, while the connection is still open.
                        item.MsgModelList = QueryChatMessageTable(item.ChatIdentifier);
                    }
                }
                CloseDataBase();
            }

            return SMSMessageList;
        }

        /// <summary>
        /// 查询表中的数据内容
        /// </summary>
        /// <param name="SMSMessageList"></param>
        private void QueryChatTable(List<SMSChatModel> SMSMessageList)
        {
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("select ROWID,chat_identifier,service_name from madrid_chat");
            // The query has no filter or ordering, so every chat is read, in whatever order SQLite
            // returns the rows.
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Appends one SMSChatModel per madrid_chat row to the caller's list
                            // instead of returning a new list.
                            SMSChatModel model = new SMSChatModel();
                            model.RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                            model.ChatIdentifier = reader["chat_identifier"] != null ? reader["chat_identifier"].ToString() : "";
                            // HandleId is copied from the chat identifier; QueryChatMessageTable
                            // matches this same value against message.madrid_handle.
                            model.HandleId = model.ChatIdentifier;
                            model.HandleService = reader["service_name"] != null ? reader["service_name"].ToString() : "";

                            SMSMessageList.Add(model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 关联查询聊天表中的内容
        /// </summary>
        /// <param name="ChatIdentifier"></param>
        /// <returns></returns>
        private List<MessageModel> QueryChatMessageTable(string ChatIdentifier)
        {
            // Builds one MessageModel per message row whose madrid_handle equals ChatIdentifier,
            // bound as a parameter, with a null identifier searched as an empty string.
            List<MessageModel> SMSChatMessageList = new List<MessageModel>();
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("SELECT ROWID,text,subject,date,madrid_date_read,madrid_date_delivered,madrid_attachmentInfo FROM message where madrid_handle =@handle");
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                cmd.Parameters.AddWithValue("@handle", ChatIdentifier ?? "");
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            MessageModel msgModel = new MessageModel();
                            msgModel.RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                            msgModel.MsgText = reader["text"] != null ? reader["text"].ToString() : "";
                            // IsTextMedia becomes true only when characters remain after every
                            // placeholder character is removed: text made only of placeholders
                            // gives false, a word followed by one placeholder gives true.
                            // RemoveMessageAttachment uses this flag to choose between deleting
                            // the message and rewriting its text.
                            if (!String.IsNullOrEmpty(msgModel.MsgText))
                            {
                                string txtTemp = msgModel.MsgText.Replace("￼", "");
                                if (!String.IsNullOrEmpty(txtTemp))
                                {
                                    msgModel.IsTextMedia = true;
                                }
                            }
                            msgModel.Subject = reader["subject"] != null ? reader["subject"].ToString() : "";
                            msgModel.MsgDate = reader["date"] != null ? long.Parse(reader["date"].ToString()) : 0;
                            msgModel.MadridDateRead = reader["madrid_date_read"] != null ? long.Parse(reader["madrid_date_read"].ToString()) : 0;
                            msgModel.MadridDateDelivered = reader["madrid_date_delivered"] != null ? long.Parse(reader["madrid_date_delivered"].ToString()) : 0;
                            // The two madrid dates set the flags: read 0 with delivered above 0
                            // marks the message sent, read above 0 with delivered 0 marks it read,
                            // and both cases set IsFinished. When both are 0 or both are above 0,
                            // none of the three flags is set here.
                            if (msgModel.MadridDateRead == 0 && msgModel.MadridDateDelivered > 0)
                            {
                                msgModel.IsSent = true;
                                msgModel.IsFinished = true;
                            }
                            else if (msgModel.MadridDateRead > 0 && msgModel.MadridDateDelivered == 0)
                            {
                                msgModel.IsRead = true;
                                msgModel.IsFinished = true;
                            }

                            // A non-empty blob is parsed into keyed chunks; the chunks stay on the
                            // model for later rewriting, and their GUID keys select the attachment
                            // rows.
                            object AttachmentInfoValue = reader["madrid_attachmentInfo"];
                            if (AttachmentInfoValue != null && !String.IsNullOrEmpty(AttachmentInfoValue.ToString()))
                            {
                                try
                                {
                                    // If the parse yields no entries, the model keeps no
                                    // dictionary and no attachment query is run.
                                    Dictionary<string, object> AttachmentInfoDic = AnalyzeAttachmentInfoData(AttachmentInfoValue);
                                    if (AttachmentInfoDic.Count > 0)
                                    {
                                        msgModel.AttachmentInfoDic = AttachmentInfoDic;
                                        string AttachmentWhereSql = CreateSelectAttachmentWhereSQL(AttachmentInfoDic);

                                        if (!String.IsNullOrEmpty(AttachmentWhereSql))
                                        {
                                            msgModel.AttachmentList = QueryMessageAttachmentJoinTable(AttachmentWhereSql, msgModel.RowId);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A blob that cannot be parsed or queried is logged and the
                                    // message is still added, keeping whatever attachment fields
                                    // were set before the failure.
                                    ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                                }
                            }

                            SMSChatMessageList.Add(msgModel);
                        }
                    }
                }
            }
            return SMSChatMessageList;
        }

        /// <summary>
        /// 关联聊天表中的附件信息
        /// </summary>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(string whereSql, int MsgID)
        {
            // Loads madrid_attachment rows whose attachment_guid is in the list from
            // CreateSelectAttachmentWhereSQL, whose text is pasted into the IN clause as it
            // stands. Each row is tagged with MsgID, the owning message's ROWID.
            List<AttachmentModel> modelList = new List<AttachmentModel>();
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("SELECT ROWID,attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state  FROM madrid_attachment WHERE attachment_guid in (");
            queryBuilder.Append(whereSql);
            queryBuilder.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            AttachmentModel attModel = new AttachmentModel();
                            attModel.MsgID = MsgID;
                            attModel.RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                            // The guid and the two dates are compared with DBNull.Value, so a NULL
                            // guid becomes "" and a NULL date 0.
                            attModel.AttGUID = reader["attachment_guid"] != DBNull.Value ? reader["attachment_guid"].ToString() : "";
                            attModel.CreateDate = reader["created_date"] != DBNull.Value ? long.Parse(reader["created_date"].ToString()) : 0;
                            attModel.StartDate = reader["start_date"] != DBNull.Value ? long.Parse(reader["start_date"].ToString()) : 0;
                            attModel.FileName = reader["filename"] != null ? reader["filename"].ToString() : "";
                            attModel.UtiName = reader["uti_type"] != null ? reader["uti_type"].ToString() : "";
                            attModel.MimeType = reader["mime_type"] != null ? reader["mime_type"].ToString() : "";
                            attModel.TransferState = reader["transfer_state"] != null ? Convert.ToInt32(reader["transfer_state"]) : 0;

                            // CreateDateText is derived from the raw created_date by FormatDate,
                            // so a NULL date reaches it as 0.
                            attModel.CreateDateText = FormatDate(attModel.CreateDate);
                            modelList.Add(attModel);
                        }
                    }
                }
            }
            return modelList;
        }

        /// <summary>
        /// 创建selete 语句的where语句 attachment_guid in where语句
        /// </summary>
        /// <param name="AttDictionary"></param>
        /// <returns></returns>
        private string CreateSelectAttachmentWhereSQL(Dictionary<string, object> AttDictionary)
        {
            // Turns the parsed blob keys into a quoted, comma-separated list for an SQL IN clause.
            string value = "";
            var strBuilder = new System.Text.StringBuilder();
            foreach (var item in AttDictionary)
            {
                // Only keys longer than ten characters that contain a hyphen are kept, which drops
                // "head" and "f" and keeps the GUID keys; the "spac-" keys pass this test too.
                // Single quotes inside a key are doubled so each stays one SQL string literal.
                if (item.Key.Length > 10 && item.Key.Contains("-"))
                {
                    strBuilder.Append("'");
                    strBuilder.Append(item.Key.Replace("'", "''"));
                    strBuilder.Append("',");
                }
            }
            if (strBuilder.Length > 0)
            {
                value = strBuilder.ToString();
                if (!String.IsNullOrEmpty(value))
                {
                    // The trailing comma is removed, so keys A and B give 'A','B'. When no key
                    // passes, an empty string is returned and the caller skips the attachment
                    // query.
                    value = value.Remove(value.Length - 1, 1);
                }
            }
            return value;
        }

        /// <summary>
        /// 解析madrid_attachmentInfo字段数据
        /// </summary>
        /// <param name="attchmentObj"></param>
        /// <returns></returns>
        private Dictionary<string, object> AnalyzeAttachmentInfoData(object attchmentObj)
        {
            // Splits the blob into a dictionary of byte chunks, added in blob order: a header
            // under "head", then repeated 38-byte GUID chunks, each followed by a 4-byte chunk
            // keyed "spac-" plus that GUID, and a last single byte under "f".
            // RemoveAttachmentInfoGUID later removes entries and joins the values back into a
            // blob. The value must be a byte array, or the cast throws.
            byte[] attachmentInfo = (byte[])attchmentObj;
            Dictionary<string, object> dataDictionary = new Dictionary<string, object>();
            // The byte at index 66 sets the header size: "$" there gives a 66-byte header,
            // anything else a 103-byte one. The blob must be longer than 66 bytes for this read.
            string isOneHead = Encoding.ASCII.GetString(new byte[] { attachmentInfo[66] });
            byte[] fileHeadBytes = null;
            int endCount = 0;
            if (isOneHead == "$")
            {//前66字节为header
                endCount = 66;
                fileHeadBytes = new byte[66];
            }
            else
            {//前103字节为header
                endCount = 103;
                fileHeadBytes = new byte[103];
            }
            // i is shared by every loop below, so each chunk starts where the previous one ended:
            // with a 66-byte header, the first GUID chunk covers bytes 66 to 103.
            int i = 0;
            string attGUID = "";
            for (; i < endCount; i++)
            {
                fileHeadBytes[i] = attachmentInfo[i];
            }
            dataDictionary.Add("head", fileHeadBytes);

            for (; ; )
            {
                byte[] attGUIDBytes = new byte[38];
                int k = 0;
                for (; k < 38; k++)
                {
                    attGUIDBytes[k] = attachmentInfo[i];
                    i++;
                }
                // The key is the ASCII text of the 38 bytes with every "$" and "?" removed. The
                // raw bytes, not the cleaned text, are stored as the value so the blob can be
                // rebuilt unchanged. Two chunks with the same cleaned key make Add throw.
                string attGUIDKey = Encoding.ASCII.GetString(attGUIDBytes);
                if (String.IsNullOrEmpty(attGUIDKey))
                {
                    break;
                }
                attGUIDKey = attGUIDKey.Replace("$", "").Replace("?", "");
                dataDictionary.Add(attGUIDKey, attGUIDBytes);
                attGUID = attGUIDKey;
                // The loop stops here when exactly one byte is left after a GUID chunk, and that
                // byte is kept under "f". Example: a 66-byte header and one attachment leave i at
                // 66 + 38 = 104, so a 105-byte blob stops here with byte 104 as "f".
                if (i == attachmentInfo.Length - 1)
                {
                    dataDictionary.Add("f", new byte[] { attachmentInfo[i] });
                    break;
                }

                // Otherwise the next four bytes are stored under "spac-" plus the GUID key just
                // read, and the loop moves on to the next GUID chunk; reading past the end throws,
                // which QueryChatMessageTable logs.
                byte[] AttGUIDSpac = new byte[4];
                int j = 0;
                for (; j < 4; j++)
                {
                    AttGUIDSpac[j] = attachmentInfo[i];
                    i++;
                }
                dataDictionary.Add("spac-" + attGUID, AttGUIDSpac);
            }
            return dataDictionary;
        }

        /// <summary>
        /// 删除信息中的指定附件
        /// </summary>
        /// <param name="RemoveAttachList"></param>
        /// <param name="MessageItem"></param>
        public override void RemoveMessageAttachment(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem)
        {
            // Removes the given attachments from one message inside a transaction: their
            // madrid_attachment rows are deleted, then the whole message row is either deleted or
            // has its text and madrid_attachmentInfo rewritten. Nothing happens when ConnDatabase
            // fails.
            if (ConnDatabase())
            {
                using (SQLiteTransaction sqliteTransaction = SMSConnection.BeginTransaction())
                {
                    RemoveTrigger();
                    // All attachments count as removed when the list is as long as the message's
                    // AttachmentList; the GUIDs themselves are not compared.
                    bool IsDeleteAll = CheckIsDeleteAll(RemoveAttachList, MessageItem);
                    // RemoveCount is the number of placeholders the text rewrite below takes out.
                    int RemoveCount = RemoveAttachList.Count;
                    bool UpdateMessage = false;
                    bool DeleteMessage = false;
                    // With every attachment removed and no text besides placeholders, the message
                    // row itself is deleted; with every attachment removed but real text left, the
                    // row is kept and rewritten.
                    if (IsDeleteAll && !MessageItem.IsTextMedia)
                    {
                        DeleteMessage = true;
                    }
                    else if (IsDeleteAll && MessageItem.IsTextMedia)
                    {
                        UpdateMessage = true;
                    }
                    else if (!IsDeleteAll && MessageItem.MsgText.Contains(""))
                    {
                        UpdateMessage = true;
                    }

                    // The attachment rows are deleted by ROWID before the message row is deleted
                    // or updated.
                    string whereSql = CreateDeleteAttachmentWhereSql(RemoveAttachList);
                    DeleteAttachementContent(whereSql);

                    if (DeleteMessage)
                    {
                        //附件全部删除且无文本内容时删除整条信息
                        var deleteBuilder = new System.Text.StringBuilder();
                        // RowId is an int, so it is appended as a bare number. Since the triggers
                        // are dropped at this point, no msg_pieces rows and no msg_group counts
                        // change with this delete.
                        deleteBuilder.Append("delete FROM message where ROWID =");
                        deleteBuilder.Append(MessageItem.RowId);
                        using (SQLiteCommand cmd = new SQLiteCommand(deleteBuilder.ToString(), SMSConnection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else if (UpdateMessage && !String.IsNullOrEmpty(MessageItem.MsgText))
                    {
                        string MsgText = MessageItem.MsgText;
                        bool ReplaceSign = false;
                        try
                        {
                            // The code treats each placeholder as one attachment, so the number
                            // kept is the match count minus RemoveCount. Example: a word plus
                            // three placeholders, removing one, gives two placeholders placed
                            // before the word; removing three strips them all; a negative count
                            // leaves the text as it was.
                            string pattern = "(￼)";
                            MatchCollection matches = Regex.Matches(MsgText, pattern);
                            if (matches != null)
                            {
                                int RemainCount = matches.Count - RemoveCount;
                                var textBuilder = new System.Text.StringBuilder();
                                if (RemainCount > 0)
                                {
                                    for (int i = 0; i < RemainCount; i++)
                                    {
                                        textBuilder.Append("￼");
                                    }
                                    MsgText = MsgText.Replace("￼", "");
                                    MsgText = textBuilder.Append(MsgText).ToString();
                                }
                                else if (RemainCount == 0)
                                {
                                    MsgText = MsgText.Replace("￼", "");
                                }
                            }
                            // ReplaceSign records whether the text rewrite finished; only then is
                            // the row updated.
                            ReplaceSign = true;
                        }
                        catch (Exception)
                        {
                            ReplaceSign = false;
                        }

                        if (ReplaceSign)
                        {
                            Dictionary<string, object> AttachmentInfoDic = MessageItem.AttachmentInfoDic;
                            if (AttachmentInfoDic.Count > 0)
                            {
                                // The new blob comes from the message's parsed chunks with the
                                // removed GUIDs taken out; the text, blob and ROWID are bound as
                                // parameters rather than pasted into the SQL.
                                object newAttachmentInfo = RemoveAttachmentInfoGUID(RemoveAttachList, MessageItem);
                                var updateBuilder = new System.Text.StringBuilder();
                                updateBuilder.Append("update message set text=@text,");
                                updateBuilder.Append("madrid_attachmentInfo=@attinfo ");
                                updateBuilder.Append("where ROWID=@id");
                                using (SQLiteCommand cmd = new SQLiteCommand(updateBuilder.ToString(), SMSConnection))
                                {
                                    SQLiteParameter[] parameters = new SQLiteParameter[]
                                    {
                                        new SQLiteParameter("@text", DbType.String),
                                        new SQLiteParameter("@attinfo", DbType.Binary),
                                        new SQLiteParameter("@id", DbType.Int32)
                                    };
                                    parameters[0].Value = MsgText;
                                    parameters[1].Value = newAttachmentInfo;
                                    parameters[2].Value = MessageItem.RowId;
                                    foreach (SQLiteParameter parameter in parameters)
                                    {
                                        cmd.Parameters.Add(parameter);
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                sqliteTransaction.Rollback();
                            }
                        }
                        else
                        {
                            sqliteTransaction.Rollback();
                        }
                    }

                    // The sequence counters are refreshed and the triggers recreated inside the
                    // same transaction, so the commit writes the deletes, counters and triggers
                    // together.
                    UpdateSqlite_Sequence_Properties();
                    CreateTrigger();
                    sqliteTransaction.Commit();
                }
                CloseDataBase();
            }
        }

        /// <summary>
        /// 根据数据库的AttachmentInfoDic删除其中的指定节点后并返回一个newAttachmentInfo字段数据
        /// </summary>
        /// <param name="RemoveAttachList"></param>
        /// <param name="MessageItem"></param>
        /// <returns></returns>
        private object RemoveAttachmentInfoGUID(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem)
        {
            // Builds the replacement madrid_attachmentInfo blob from the message's own
            // AttachmentInfoDic, editing that dictionary and its byte arrays in place. It returns
            // null when the dictionary is empty, when every attachment is being removed, or when
            // the header file below is missing.
            Dictionary<string, object> DataListInBytes = MessageItem.AttachmentInfoDic;
            if (DataListInBytes.Count > 0)
            {
                if (RemoveAttachList.Count != MessageItem.AttachmentList.Count())
                {
                    //删除指定节点
                    foreach (AttachmentModel item in RemoveAttachList)
                    {
                        // The GUID chunk and the 4-byte chunk that follows it are removed
                        // together; GUIDs not present in the dictionary are skipped.
                        if (DataListInBytes.ContainsKey(item.AttGUID))
                        {
                            DataListInBytes.Remove(item.AttGUID);
                            DataListInBytes.Remove("spac-" + item.AttGUID);
                        }
                    }
                    //替换字段枋数据中的 ￼[  ]
                    if (DataListInBytes.ContainsKey("head"))//文件头部数据
                    {
                        // The header bytes are replaced by the whole content of
                        // AnalyzeData/headdata under the application base directory, and every
                        // remaining "spac-" chunk gets bytes 2 and 3 set to 96 and 97. Without
                        // that file the method returns null and no blob is built.
                        string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        if (!String.IsNullOrEmpty(BaseDirectory))
                        {
                            string AnalyzeTempFolder = System.IO.Path.Combine(BaseDirectory, "AnalyzeData");
                            AnalyzeTempFolder = System.IO.Path.Combine(AnalyzeTempFolder, "headdata");
                            if (System.IO.File.Exists(AnalyzeTempFolder))
                            {
                                // The reader and stream are closed right after the read, before
                                // the dictionary is walked; the file is opened read-write but only
                                // read.
                                FileStream fs = new FileStream(AnalyzeTempFolder, FileMode.Open, FileAccess.ReadWrite);
                                BinaryReader br = new BinaryReader(fs);
                                byte[] headBytesArray = br.ReadBytes((int)fs.Length);
                                DataListInBytes["head"] = headBytesArray;
                                br.Close();
                                fs.Close();
                                foreach (var item in DataListInBytes)
                                {
                                    string itemKey = item.Key;
                                    if (itemKey.Contains("spac-"))
                                    {
                                        byte[] value = item.Value as byte[];
                                        value[2] = 96;
                                        value[3] = 97;
                                    }
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }

                    // Every byte-array value is concatenated, in the dictionary's enumeration
                    // order, into one array; values that are not byte arrays or are empty add
                    // nothing.
                    List<byte> resultList = new List<byte>();
                    foreach (var item in DataListInBytes)
                    {
                        byte[] itemValue = item.Value as byte[];
                        if (itemValue != null && itemValue.Length > 0)
                        {
                            foreach (byte item1 in itemValue)
                            {
                                resultList.Add(item1);
                            }
                        }
                    }
                    var byteArray = new byte[resultList.Count];
                    for (var i = 0; i < resultList.Count; i++)
                    {
                        byteArray[i] = resultList[i];
                    }
                    return byteArray;
                }
            }
            return null;
        }

        /// <summary>
        /// 批量删除数据表中的信息(信息中的附件信息，附件表中的附件内容，信息表中的信息内容)
        /// </summary>
        /// <param name="RemoveMsgList"></param>
        public override List<string> DeleteSelectMessageSet(List<MessageModel> RemoveMsgList)
        {
            // Deletes the given messages and their attachment rows in one transaction and returns
            // the GUIDs of the deleted attachments. On failure the list is cleared and nothing is
            // committed; when ConnDatabase fails, an empty list is returned.
            List<string> RemoveAttachment = new List<string>();
            if (ConnDatabase())
            {
                using (SQLiteTransaction sqliteTransaction = SMSConnection.BeginTransaction())
                {
                    RemoveTrigger();
                    // CommonDeleteMsgMethod rolls the transaction back itself before returning
                    // false, so only the true path refreshes counters, recreates triggers and
                    // commits.
                    bool Sign = CommonDeleteMsgMethod(RemoveMsgList, RemoveAttachment, sqliteTransaction);
                    if (Sign)
                    {
                        UpdateSqlite_Sequence_Properties();
                        CreateTrigger();
                        sqliteTransaction.Commit();
                    }
                    else
                    {
                        RemoveAttachment.Clear();
                    }
                }
                CloseDataBase();
            }
            return RemoveAttachment;
        }

        /// <summary>
        /// 删除聊天表中聊天对象
        /// </summary>
        /// <param name="RemoveChatList"></param>
        /// <returns></returns>
        public override List<string> DeleteSelectChatSet(List<SMSChatModel> RemoveChatList)
        {
            // A null or empty chat list throws before any connection is opened.
            if (RemoveChatList == null || RemoveChatList.Count == 0)
            {
                throw new Exception("Remove Object Is Null");
            }
            List<string> RemoveAttachment = new List<string>();
            if (ConnDatabase())
            {
                using (SQLiteTransaction sqliteTransaction = SMSConnection.BeginTransaction())
                {
                    RemoveTrigger();
                    bool Sign = true;
                    int Flag = 0;

                    // For each chat, its loaded messages and their attachments are deleted first,
                    // then the madrid_chat row by ROWID; a chat with no loaded messages only loses
                    // its chat row.
                    foreach (var item in RemoveChatList)
                    {
                        if (item.MsgModelList != null && item.MsgModelList.Count > 0)
                        {
                            bool singChat = CommonDeleteMsgMethod(item.MsgModelList, RemoveAttachment, sqliteTransaction);
                            if (!singChat)
                            {
                                RemoveAttachment.Clear();
                                Sign = false;
                                // CommonDeleteMsgMethod has already rolled back when it returns
                                // false; the Connection check keeps this from rolling back a
                                // transaction that has already ended.
                                if (sqliteTransaction.Connection != null)
                                    sqliteTransaction.Rollback();
                                break;
                            }
                        }

                        var deleteBuilder = new System.Text.StringBuilder();
                        deleteBuilder.Append("DELETE FROM madrid_chat WHERE ROWID=");
                        deleteBuilder.Append(item.RowId);
                        SQLiteCommand deleteCmd = new SQLiteCommand(deleteBuilder.ToString(), SMSConnection);
                        try
                        {
                            // A chat row that no longer exists deletes 0 rows, which rolls back
                            // the work for earlier chats too and leaves an empty list to return.
                            Flag = deleteCmd.ExecuteNonQuery();
                            if (Flag <= 0)
                            {
                                RemoveAttachment.Clear();
                                Sign = false;
                                sqliteTransaction.Rollback();
                                break;
                            }
                        }
                        finally
                        {
                            if (deleteCmd != null)
                            {
                                deleteCmd.Dispose();
                            }
                        }
                    }
                    // Counters, triggers and commit follow only when every chat and its messages
                    // were deleted.
                    if (Sign)
                    {
                        UpdateSqlite_Sequence_Properties();
                        CreateTrigger();
                        sqliteTransaction.Commit();
                    }
                }
                CloseDataBase();
            }
            return RemoveAttachment;
        }

        /// <summary>
        /// 判断当前删除的附件是否是当前信息中所有的附件
        /// </summary>
        /// <param name="RemoveAttachList"></param>
        /// <param name="MessageItem"></param>
        /// <returns></returns>
        private bool CheckIsDeleteAll(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem)
        {
            // Compares counts only, so a removal list as long as AttachmentList counts as all of
            // them; AttachmentList must not be null.
            if (RemoveAttachList.Count == MessageItem.AttachmentList.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 创建删除附件的where语句
        /// </summary>
        /// <param name="RemoveAttachList"></param>
        /// <returns></returns>
        private string CreateDeleteAttachmentWhereSql(List<AttachmentModel> RemoveAttachList)
        {
            // Joins the RowIDs with commas for an IN list: RowIDs 5 and 9 give "5,9", and an empty
            // list gives an empty string.
            string value = "";
            foreach (AttachmentModel item in RemoveAttachList)
            {
                value += item.RowID + ",";
            }
            if (!String.IsNullOrEmpty(value))
            {
                value = value.Remove(value.Length - 1, 1);
            }
            return value;
        }

        /// <summary>
        /// 删除附件的表中的信息
        /// </summary>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        private int DeleteAttachementContent(string whereSql)
        {
            // Deletes the madrid_attachment rows listed in whereSql, which is pasted into the IN
            // clause as given, and returns how many rows were deleted. The callers here pass only
            // the integer lists from CreateDeleteAttachmentWhereSql.
            int value = 0;
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("Delete from madrid_attachment where ROWID in (");
            queryBuilder.Append(whereSql);
            queryBuilder.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                value = cmd.ExecuteNonQuery();
            }
            return value;
        }

        /// <summary>
        /// 公用的删除信息和表中保存的附件内容的方法
        /// </summary>
        /// <param name="RemoveMsgList"></param>
        /// <param name="RemoveAttachment"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private bool CommonDeleteMsgMethod(List<MessageModel> RemoveMsgList, List<string> RemoveAttachment, SQLiteTransaction transaction)
        {
            // Deletes each message in turn, first its attachment rows and then the message row. At
            // the first message where either delete removes no rows, it rolls back the shared
            // transaction itself and returns false, so callers must not commit. GUIDs of deleted
            // attachments are appended to RemoveAttachment as it goes, and callers clear that list
            // on failure.
            bool Sign = true;
            foreach (MessageModel item in RemoveMsgList)
            {
                int flag1 = 0;
                string whereSql;
                // A message without attachments goes straight to deleting its own row.
                if (item.AttachmentList != null && item.AttachmentList.Count > 0)
                {
                    whereSql = CreateDeleteAttachmentWhereSql(item.AttachmentList);
                    if (!String.IsNullOrEmpty(whereSql))
                    {
                        flag1 = DeleteAttachementContent(whereSql);
                        // Zero deleted attachment rows, as when they are already gone, counts as
                        // failure for the whole batch.
                        if (flag1 <= 0)
                        {
                            Sign = false;
                        }
                        else
                        {
                            foreach (var att in item.AttachmentList)
                            {
                                RemoveAttachment.Add(att.AttGUID);
                            }
                        }
                    }
                    else
                    {
                        Sign = false;
                    }
                }
                if (!Sign)
                {
                    transaction.Rollback();
                    break;
                }

                flag1 = DeleteChatMessage(item.RowId);
                if (flag1 <= 0)
                {
                    Sign = false;
                    transaction.Rollback();
                    break;
                }
            }
            return Sign;
        }

        /// <summary>
        /// 删除指定RowID
        /// </summary>
        /// <param name="RowID"></param>
        /// <returns></returns>
        private int DeleteChatMessage(int RowID)
        {
            // Deletes one message row by ROWID and returns the rows affected, 0 when no row has
            // that ROWID. With the triggers dropped, msg_group and msg_pieces are left unchanged.
            int value = 0;
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("DELETE FROM message where ROWID=");
            queryBuilder.Append(RowID);
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                value = cmd.ExecuteNonQuery();
            }
            return value;
        }

        /// <summary>
        /// 更新原先数据库中的相关值
        /// </summary>
        private void UpdateSqlite_Sequence_Properties()
        {
            // Raises the __CPRecordSequenceNumber value in _SqliteDatabaseProperties by one, then
            // sets the sqlite_sequence counters of madrid_chat, message and madrid_attachment to
            // each table's current highest ROWID.
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append("update _SqliteDatabaseProperties set value=value+1 where key='__CPRecordSequenceNumber'");
            using (SQLiteCommand cmd = new SQLiteCommand(queryBuilder.ToString(), SMSConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // Example: after deleting the last two of messages 1 to 120, the message counter drops
            // from 120 to 118, so the next row inserted with AUTOINCREMENT gets ROWID 119.
            string commantText = "update sqlite_sequence set seq=(select max(ROWID) from madrid_chat) where name='madrid_chat'";
            using (SQLiteCommand cmd = new SQLiteCommand(commantText, SMSConnection))
            {
                cmd.ExecuteNonQuery();
            }
            commantText = "update sqlite_sequence set seq=(select max(ROWID) from message) where name='message'";
            using (SQLiteCommand cmd = new SQLiteCommand(commantText, SMSConnection))
            {
                cmd.ExecuteNonQuery();
            }

            commantText = "update sqlite_sequence set seq=(select max(ROWID) from madrid_attachment) where name='madrid_attachment'";
            using (SQLiteCommand cmd = new SQLiteCommand(commantText, SMSConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
