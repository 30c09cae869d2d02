/*
 * Reads a phone's message database into chat, message and attachment models, and deletes chats,
 * messages or attachment links from it. QuerySMSTableContent opens the connection, loads every
 * chat row, then loads each chat's messages and, for messages flagged as having attachments, their
 * attachment rows, which are matched against the backup manifest through SMSBackUpAttachment. Each
 * public delete method opens the connection and starts one transaction. Inside it, the method
 * drops the delete_attachment_files trigger, runs its deletes, refreshes the sqlite_sequence
 * counters and a record-sequence property, and recreates the trigger before committing. The
 * connection, ConnDatabase, CloseDataBase and FormatDate come from SMSDBAbstract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    /// <summary>
    /// 短信薄数据库管理类
    /// </summary>
    public class SMSDataBase_6 : SMSDBAbstract
    {
        /// <summary>
        /// Neither field is read anywhere except where QueryMessageAttachmentJoinTable passes both
        /// to MatchAttachmentManifestDB.
        /// </summary>
        private CalrivioPodLib.IPod _ipod;
        private string _deviceUUID = "";


        /// <summary>
        /// The database path goes to the base class; the device handle and UUID are kept only for
        /// attachment manifest matching.
        /// </summary>
        public SMSDataBase_6(CalrivioPodLib.IPod ipod,string DeviceUUID,string dataBasePath)
            : base(dataBasePath)
        {
            this._deviceUUID = DeviceUUID;
            this._ipod = ipod;
        }


        /// <summary>
        /// 移除触发器
        /// </summary>
        public override void RemoveTrigger()
        {
            // SQLite raises an error on DROP TRIGGER when no trigger of that name exists, so
            // calling this twice without CreateTrigger in between ends in the catch below.
            string SqlString = "DROP TRIGGER delete_attachment_files;";
            StringBuilder sbSqlString = new StringBuilder();
            sbSqlString.Append(SqlString);
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sbSqlString.ToString(), this.SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with its stack trace, then rethrown as a plain Exception
                // that carries only the message text, so callers lose the original exception type.
                string Exception = String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message);
                LogMessager.Write(Exception, LogMessager.LogMessageType.ERROR);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 创建触发器
        /// </summary>
        public override void CreateTrigger()
        {
            // The trigger runs delete_attachment_path for each deleted attachment row; CREATE
            // fails if a trigger of this name already exists, so it must follow RemoveTrigger.
            string SqlString = "CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN SELECT delete_attachment_path(old.filename); END;";
            StringBuilder sbSqlString = new StringBuilder();
            sbSqlString.Append(SqlString);
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sbSqlString.ToString(), this.SMSConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                string Exception = String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message);
                LogMessager.Write(Exception, LogMessager.LogMessageType.ERROR);
                throw new Exception(ex.Message);
            }
        }





        /// <summary>
        /// 查询短信表
        /// </summary>
        public override List<SMSChatModel> QuerySMSTableContent()
        {
            // Stays null when ConnDatabase fails, so callers must tell a failed connection (null)
            // from a database with no chats (empty list).
            List<SMSChatModel> SMSMessageList = null;
            if (this.ConnDatabase())
            {
                SMSMessageList = new List<SMSChatModel>();
                this.QueryChatTable(SMSMessageList);
                if (SMSMessageList != null && SMSMessageList.Count > 0)
                {
                    foreach (SMSChatModel ChatItem in SMSMessageList)
                    {
                        // Runs one message query per chat, and one attachment query per message
                        // with attachments, all on the same open connection.
                        ChatItem.MsgModelList = this.QueryChatMessageTable(ChatItem.RowId);
                    }
                }
                // The connection is closed only on the success path; an exception from the queries
                // above leaves it open.
                this.CloseDataBase();
            }
            return SMSMessageList;
        }


        #region 查询表数据的方法
        /// <summary>
        /// Appends to the caller's list rather than returning a new one.
        /// </summary>
        private void QueryChatTable(List<SMSChatModel> SMSMessageList)
        {
            StringBuilder SqlString = new StringBuilder();
            // Each chat is paired with its lowest linked handle in chat_handle_join. A chat with no
            // linked handle is listed with empty handle fields.
            SqlString.Append("select a.ROWID,a.guid,b.id,b.service,a.chat_identifier from chat as a left join handle as b on b.ROWID=(select min(c.handle_id) from chat_handle_join as c where c.chat_id=a.ROWID)");
            using (SQLiteCommand cmd=new SQLiteCommand(SqlString.ToString(),this.SMSConnection))
            {
                using(SQLiteDataReader SqlReader=cmd.ExecuteReader())
                {
                    if (SqlReader.HasRows)
                    {
                        while (SqlReader.Read())
                        {
                            SMSChatModel SMSMessage = new SMSChatModel();
                            // A SQL NULL comes back as DBNull, which is not null, so these checks
                            // pass. For the string columns DBNull.ToString() yields an empty
                            // string, which is how the left join's missing handle becomes empty
                            // fields.
                            SMSMessage.RowId = SqlReader["ROWID"] != null ? Convert.ToInt32(SqlReader["ROWID"]) : 0;
                            SMSMessage.ChatGuid = SqlReader["guid"] != null ? SqlReader["guid"].ToString() : "";
                            SMSMessage.HandleId = SqlReader["id"] != null ? SqlReader["id"].ToString() : "";
                            SMSMessage.HandleService = SqlReader["service"] != null ? SqlReader["service"].ToString() : "";
                            SMSMessage.ChatIdentifier = SqlReader["chat_identifier"] != null ? SqlReader["chat_identifier"].ToString() : "";
                            SMSMessageList.Add(SMSMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the chat's messages through chat_message_join and fills each model's flags,
        /// dates and formatted date text; attachments are loaded only when cache_has_attachments is
        /// set.
        /// </summary>
        private List<MessageModel> QueryChatMessageTable(int ChatID)
        {
            List<MessageModel> MessageList = new List<MessageModel>();
            StringBuilder SqlString = new StringBuilder();
            SqlString.Append("select");
            SqlString.Append(" ROWID,text,handle_id,subject,date,date_read,is_delivered,is_finished,cache_has_attachments,is_read,is_sent ");
            SqlString.Append("from Message where ROWID in (select message_id from chat_message_join where chat_id=");
            SqlString.Append(ChatID);
            SqlString.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                using (SQLiteDataReader SqlReader = cmd.ExecuteReader())
                {
                    if (SqlReader.HasRows)
                    {
                        while (SqlReader.Read())
                        {
                            MessageModel MsgModel = new MessageModel();
                            MsgModel.RowId = SqlReader["ROWID"] != null ? Convert.ToInt32(SqlReader["ROWID"]) : 0;
                            MsgModel.MsgText = SqlReader["text"] != null ? SqlReader["text"].ToString() : "";
                            if (!String.IsNullOrEmpty(MsgModel.MsgText))
                            {
                                // A message counts as having text only if something remains after
                                // the placeholder character is stripped. Text made only of
                                // placeholders stays IsTextMedia = false, which later decides
                                // whether removing all its attachments deletes the whole message.
                                string Temp = MsgModel.MsgText.Replace("￼", "");
                                if (!String.IsNullOrEmpty(Temp))
                                {
                                    MsgModel.IsTextMedia = true;
                                }
                            }
                            MsgModel.HandleId = SqlReader["handle_id"] != null ? Convert.ToInt32(SqlReader["handle_id"]) : 0;
                            MsgModel.Subject = SqlReader["subject"] != null ? SqlReader["subject"].ToString() : "";
                            MsgModel.MsgDate = SqlReader["date"] != null ? long.Parse(SqlReader["date"].ToString()) : 0;
                            MsgModel.MsgReadDate = SqlReader["date_read"] != null ? long.Parse(SqlReader["date_read"].ToString()) : 0;
                            MsgModel.IsDelivered = SqlReader["is_delivered"] != null ? Convert.ToBoolean(SqlReader["is_delivered"]) : false;
                            MsgModel.IsFinished = SqlReader["is_finished"] != null ? Convert.ToBoolean(SqlReader["is_finished"]) : false;
                            MsgModel.IsAttachments = SqlReader["cache_has_attachments"] != null ? Convert.ToBoolean(SqlReader["cache_has_attachments"]) : false;
                            MsgModel.IsRead = SqlReader["is_read"] != null ? Convert.ToBoolean(SqlReader["is_read"]) : false;
                            MsgModel.IsSent = SqlReader["is_sent"] != null ? Convert.ToBoolean(SqlReader["is_sent"]) : false;
                            // Attachment loading depends on the cached flag alone, so a message
                            // whose flag is 0 gets no AttachmentList even if join rows exist.
                            if (MsgModel.IsAttachments)
                            {
                                MsgModel.AttachmentList = this.QueryMessageAttachmentJoinTable(MsgModel.RowId);
                            }
                            MsgModel.MsgDateText = this.FormatDate(MsgModel.MsgDate);
                            MsgModel.MsgReadDateText = this.FormatDate(MsgModel.MsgReadDate);
                            MessageList.Add(MsgModel);
                        }
                    }
                }
            }
            return MessageList;
        }

        /// <summary>
        /// Loads the attachment rows linked to one message, stamps each with that message id, then
        /// lets the backup manifest matcher fill in file data for the whole list.
        /// </summary>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(int MsgID)
        {
            List<AttachmentModel> AttachList = new List<AttachmentModel>();
            StringBuilder SqlString = new StringBuilder();
            SqlString.Append("SELECT * FROM attachment where ROWID in (select attachment_id from message_attachment_join where message_id=");
            SqlString.Append(MsgID);
            SqlString.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                using (SQLiteDataReader SqlReader = cmd.ExecuteReader())
                {
                    if (SqlReader.HasRows)
                    {
                        while (SqlReader.Read())
                        {
                            AttachmentModel AttachModel = new AttachmentModel();
                            AttachModel.MsgID = MsgID;
                            AttachModel.RowID = SqlReader["ROWID"] != null ? Convert.ToInt32(SqlReader["ROWID"]) : 0;
                            // Only guid and the two dates are compared with DBNull, so NULL there
                            // gives "" or 0. The other columns rely on DBNull.ToString() or
                            // Convert on the value.
                            AttachModel.AttGUID = SqlReader["guid"]!=DBNull.Value ? SqlReader["guid"].ToString() : "";
                            AttachModel.CreateDate = SqlReader["created_date"] != DBNull.Value ? long.Parse(SqlReader["created_date"].ToString()) : 0;
                            AttachModel.StartDate = SqlReader["start_date"] != DBNull.Value ? long.Parse(SqlReader["start_date"].ToString()) : 0;
                            AttachModel.FileName = SqlReader["filename"] != null ? SqlReader["filename"].ToString() : "";
                            AttachModel.UtiName = SqlReader["uti"] != null ? SqlReader["uti"].ToString() : "";
                            AttachModel.MimeType = SqlReader["mime_type"] != null ? SqlReader["mime_type"].ToString() : "";
                            AttachModel.TransferState = SqlReader["transfer_state"] != null ? Convert.ToInt32(SqlReader["transfer_state"]) : 0;
                            AttachModel.IsOutgoing = SqlReader["is_outgoing"] != null ? Convert.ToBoolean(SqlReader["is_outgoing"]) : false;
                            AttachModel.CreateDateText = this.FormatDate(AttachModel.CreateDate);
                            AttachList.Add(AttachModel);
                        }
                    }
                }
            }
            //匹配附件清单文件
            SMSBackUpAttachment BackUpmatchResource = SMSBackUpAttachment.CreateInstence();
            // Matching runs even on an empty list, once per message with the attachment flag set.
            BackUpmatchResource.MatchAttachmentManifestDB(this._ipod,this._deviceUUID, AttachList);
            return AttachList;
        }
        #endregion


        #region 删除数据一系列相关方法
        /// <summary>
        /// 删除消息表里的数据
        /// </summary>
        public override void RemoveMessageAttachment(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem)
        {
            // Throws before touching the database when there is nothing to remove or no message.
            // If ConnDatabase fails, the method returns without doing anything.
            if (RemoveAttachList == null || RemoveAttachList.Count == 0 || MessageItem == null)
            {
                throw new Exception("Delete the object does not exist");
            }
            if (this.ConnDatabase())
            {
                using (SQLiteTransaction transaction = this.SMSConnection.BeginTransaction())
                {

                    // Dropping the trigger inside the transaction means a rollback restores it,
                    // since SQLite DDL is transactional.
                    this.RemoveTrigger();
                    /*
                     * step1:
                     *      Delete message attachment content in join table
                     * step2:
                     *      Determine whether itisall deleted in the message attachment, Determine who delete text information，
                     * step3:
                     *      Delete selected message attachment
                    */
                    bool isDeleteAll = this.CheckIsDeleteAll(RemoveAttachList, MessageItem);
                    // CheckIsDeleteAll compares counts only: a message with 2 attachments and a
                    // removal list of 2 counts as all removed, whichever ids the list holds.
                    int RemoveAttachCount = RemoveAttachList.Count;
                    bool isUpdateMsgText = false;
                    bool isDeleteMsg = false;
                    if (isDeleteAll && !MessageItem.IsTextMedia)//全长附件被删除，且消息体无非空文本
                    {
                        isDeleteMsg = true;
                    }
                    if (isDeleteAll && MessageItem.IsTextMedia)//全长附件被删除，且消息体有非空文本
                    {
                        isUpdateMsgText = true;
                    }
                    if (!isDeleteAll && MessageItem.MsgText.Contains(""))//部分附件被删，且消息体附件标识不为“”
                    {
                        isUpdateMsgText = true;
                    }
                    string whereSql = this.CreateDeleteAttachmentWhereSql(RemoveAttachList);
                    DeleteAttachementContent(whereSql);
                    // Only message_attachment_join rows are removed here; the attachment rows
                    // themselves stay in the attachment table.
                    if (isDeleteMsg)
                    {
                        //CASE 1
                        StringBuilder RemoveMesssageSql = new StringBuilder();
                        RemoveMesssageSql.Append("delete FROM message where ROWID =");
                        RemoveMesssageSql.Append(MessageItem.RowId);
                        using (SQLiteCommand cmdmsg = new SQLiteCommand(RemoveMesssageSql.ToString(), this.SMSConnection))
                        {
                            cmdmsg.ExecuteNonQuery();
                        }
                        //CASE 2
                        StringBuilder RemoveChatMessageJoinSql = new StringBuilder();
                        RemoveChatMessageJoinSql.Append("Delete FROM chat_message_join where message_id=");
                        RemoveChatMessageJoinSql.Append(MessageItem.RowId);
                        using (SQLiteCommand cmdhandlejoin = new SQLiteCommand(RemoveChatMessageJoinSql.ToString(), this.SMSConnection))
                        {
                            cmdhandlejoin.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        if (isUpdateMsgText && !String.IsNullOrEmpty(MessageItem.MsgText))
                        {
                            string MsgText = MessageItem.MsgText;
                            bool flag = false;
                            try
                            {
                                //CASE 3
                                string regValue = "(￼)";
                                // The message text carries one placeholder character per
                                // attachment; counting them gives how many attachment slots the
                                // text shows.
                                MatchCollection Matches = Regex.Matches(MsgText, regValue);
                                if (Matches != null)
                                {
                                    // Example: 3 placeholders and 1 removed attachment give
                                    // tempCount 2, so the text becomes two placeholders followed
                                    // by the text with all placeholders stripped. When tempCount
                                    // is 0 all placeholders are stripped, and when it is negative
                                    // the text is written back unchanged.
                                    int tempCount = Matches.Count - RemoveAttachCount;
                                    StringBuilder TempStrMsgText = new StringBuilder();
                                    if (tempCount > 0)
                                    {
                                        for (int i = 0; i < tempCount; i++)
                                        {
                                            TempStrMsgText.Append("￼");
                                        }
                                        MsgText = MsgText.Replace("￼", "");
                                        MsgText = TempStrMsgText.Append(MsgText).ToString();
                                    }
                                    else if(tempCount==0)
                                    {
                                        MsgText = MsgText.Replace("￼", "");
                                    }
                                }
                                flag = true;
                            }
                            catch (Exception)
                            {
                                flag = false;
                            }
                            
                            if (flag)
                            {
                                StringBuilder SqlString = new StringBuilder();
                                SqlString.Append("update message set text=@text where ROWID=");
                                SqlString.Append(MessageItem.RowId);
                                using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
                                {
                                    // The text goes in as a parameter, so quotes or other
                                    // characters in the message need no escaping.
                                    cmd.Parameters.AddWithValue("@text", MsgText);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }
                    }
                    // Runs on every path through this method, after the deletes and before the
                    // trigger is recreated, so the counters reflect the rows left.
                    this.UpdateSqlite_Sequence_Properties();
                    CreateTrigger();
                    transaction.Commit();
                }
                this.CloseDataBase();
            }
        }




        /// <summary>
        /// 依据所选择的消息集，删除
        /// </summary>
        public override List<string> DeleteSelectMessageSet(List<MessageModel> RemoveMsgList)
        {            
            // Returns the GUIDs of attachments whose links were removed. The list stays empty when
            // the connection fails and is cleared when any delete fails.
            List<string> RemoveAttachment = new List<string>();
            if (this.ConnDatabase())
            {
                using (SQLiteTransaction transaction = this.SMSConnection.BeginTransaction())
                {
                    this.RemoveTrigger();
                    // On failure CommonDeleteMsgMethod has already rolled the transaction back, so
                    // this method only clears the result and skips the commit.
                    bool flag = this.CommonDeleteMsgMethod(RemoveMsgList, RemoveAttachment,transaction);
                    if (flag)
                    {
                        this.UpdateSqlite_Sequence_Properties();
                        CreateTrigger();
                        transaction.Commit();
                    }
                    else
                    {
                        // Callers use the returned GUIDs to remove attachment files, so clearing
                        // the list keeps files of rolled-back messages from being removed.
                        RemoveAttachment.Clear();
                    }
                }
                this.CloseDataBase();
            }
            return RemoveAttachment;
        }
        /// <summary>
        /// 依据所选择的会话集，删除
        /// </summary>
        public override List<string> DeleteSelectChatSet(List<SMSChatModel> RemoveChatList)
        {
            // Unlike DeleteSelectMessageSet, an empty or null chat list is rejected with an
            // exception.
            if (RemoveChatList == null||RemoveChatList.Count==0)
            {
                throw new Exception("Remove Object Is Null");
            }
            List<string> RemoveAttachment = new List<string>();
            if (this.ConnDatabase())
            {
                using (SQLiteTransaction transaction = this.SMSConnection.BeginTransaction())
                {
                    this.RemoveTrigger();
                    bool flag = true;
                    int ResulteRow = 0;
                    foreach(SMSChatModel Item in RemoveChatList)
                    {
                        if (Item.MsgModelList != null && Item.MsgModelList.Count > 0)
                        {
                            // Messages are deleted before their chat row, using the message list
                            // already loaded into the model; chats with no loaded messages skip
                            // this step.
                            bool isTrue = this.CommonDeleteMsgMethod(Item.MsgModelList, RemoveAttachment, transaction);
                            if (!isTrue)
                            {
                                RemoveAttachment.Clear();
                                flag = false;
                                if (transaction.Connection != null)
                                {
                                    transaction.Rollback();
                                }
                                break;
                            }
                        }
                        //删除chat数据
                        StringBuilder SqlChat = new StringBuilder();
                        SqlChat.Append("DELETE FROM chat WHERE ROWID=");
                        SqlChat.Append(Item.RowId);
                        // Zero affected rows means the chat ROWID no longer exists, which rolls
                        // back every chat processed so far in this call.
                        using (SQLiteCommand cmdChat = new SQLiteCommand(SqlChat.ToString(), this.SMSConnection))
                        {
                            ResulteRow = cmdChat.ExecuteNonQuery();
                            if (ResulteRow <= 0)
                            {
                                RemoveAttachment.Clear();
                                flag = false;
                                transaction.Rollback();
                                break;
                            }
                        }
                        //删除handle相关数据
                        List<int> HandleROWIDSet = this.QueryChatHandle(Item.RowId);
                        if (HandleROWIDSet != null && HandleROWIDSet.Count > 0)
                        {
                            ResulteRow = this.DeleteHandleRelevanceTable(HandleROWIDSet);
                            if (ResulteRow <= 0)
                            {
                                RemoveAttachment.Clear();
                                flag = false;
                                transaction.Rollback();
                                break;
                            }
                        }
                    }
                    if (flag)
                    {
                        this.UpdateSqlite_Sequence_Properties();
                        CreateTrigger();
                        transaction.Commit();
                    }
                }
                this.CloseDataBase();
            }
            return RemoveAttachment;
        }
        /// <summary>
        /// 公共删除消息方法，不包括附件事务的处理
        /// </summary>
        private bool CommonDeleteMsgMethod(List<MessageModel> RemoveMsgList,List<string> RemoveAttachment,SQLiteTransaction transaction)
        {
            // Processes messages in order and stops at the first failure after rolling back the
            // caller's transaction, so earlier messages in the list are undone too. A false result
            // means the transaction can no longer be committed.
            bool flag = true;
            foreach (MessageModel MsgItem in RemoveMsgList)
            {
                int ResulteRow = 0;
                // A message whose attachment list is present but yields no ids, or whose join
                // delete affects no rows, counts as a failure.
                if (MsgItem.AttachmentList != null && MsgItem.AttachmentList.Count > 0)
                {
                    string whereSql = this.CreateDeleteAttachmentWhereSql(MsgItem.AttachmentList);
                    if (!string.IsNullOrEmpty(whereSql))
                    {
                        ResulteRow = this.DeleteAttachementContent(whereSql);
                        if (ResulteRow <= 0)
                        {
                            flag = false;
                        }
                        else
                        {
                            foreach (AttachmentModel AttachItem in MsgItem.AttachmentList)
                            {
                                // GUIDs are collected only after the join rows for that message
                                // are gone, so the list names attachments that lost their links.
                                RemoveAttachment.Add(AttachItem.AttGUID);
                            }
                        }

                    }
                    else
                    {
                        flag = false;
                    }

                }
                if (!flag)
                {
                    transaction.Rollback();
                    break;
                }
                //删除chat_message_join关联的数据
                ResulteRow = DeleteChatMessage(MsgItem.RowId);
                if (ResulteRow <= 0)
                {
                    flag = false;
                    transaction.Rollback();
                    break;
                }
                // The delete result is not checked, so a message row that is already missing does
                // not fail the batch once its join row is gone.
                using (SQLiteCommand cmdMsg = new SQLiteCommand("DELETE FROM message WHERE ROWID=@rowid", this.SMSConnection))
                {
                    cmdMsg.Parameters.AddWithValue("@rowid", MsgItem.RowId);
                    cmdMsg.ExecuteNonQuery();
                }

            }
            return flag;
        }


        private int DeleteChatMessage(int RowID)
        {
            int ResulteRow = 0;
            StringBuilder SqlString = new StringBuilder();
            SqlString.Append("DELETE FROM chat_message_join where message_id=");
            SqlString.Append(RowID);
            using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                ResulteRow=cmd.ExecuteNonQuery();
            }
            return ResulteRow;
        }

        /// <summary>
        /// Bumps __IMDRecordSequenceNumber by one, then sets each AUTOINCREMENT counter for chat,
        /// handle, message and attachment to that table's current row count. Example: 120 message
        /// rows leave seq at 120, whatever the largest ROWID is.
        /// </summary>
        private void UpdateSqlite_Sequence_Properties()
        {
            string SqlChat = "update sqlite_sequence set seq=(select count(*) from chat) where name='chat'";
            string SqlHandle = "update sqlite_sequence set seq=(select count(*) from handle) where name='handle'";
            string SqlMessage = "update sqlite_sequence set seq=(select count(*) from message) where name='message'";
            string SqlAttachment = "update sqlite_sequence set seq=(select count(*) from attachment) where name='attachment'";
            StringBuilder SqlProperties = new StringBuilder();
            // Only an existing key row is incremented; if the property is absent the update
            // changes nothing.
            SqlProperties.Append("update _SqliteDatabaseProperties set value=value+1 where key='__IMDRecordSequenceNumber'");
            using (SQLiteCommand cmd = new SQLiteCommand(SqlProperties.ToString(), this.SMSConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdChat = new SQLiteCommand(SqlChat, this.SMSConnection))
            {
                cmdChat.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdHandle = new SQLiteCommand(SqlHandle, this.SMSConnection))
            {
                cmdHandle.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdMessage = new SQLiteCommand(SqlMessage, this.SMSConnection))
            {
                cmdMessage.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdAttachment = new SQLiteCommand(SqlAttachment, this.SMSConnection))
            {
                cmdAttachment.ExecuteNonQuery();
            }
        }

        private int DeleteAttachementContent(string whereSql)
        {
            int ResulteRow = 0;
            StringBuilder SqlString = new StringBuilder();
            // whereSql must be a non-empty comma list of attachment ROWIDs; an empty string would
            // make the IN clause invalid SQL.
            SqlString.Append("delete  FROM message_attachment_join where attachment_id in (");
            SqlString.Append(whereSql);
            SqlString.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                ResulteRow=cmd.ExecuteNonQuery();
            }
            return ResulteRow;
        }

        /// <summary>
        /// Returns every handle id linked to the chat, dropping values of 0 or less, which is also
        /// what NULL and missing ids are turned into.
        /// </summary>
        private List<int> QueryChatHandle(int chatid)
        {
            List<int> HandleROWIDSet = new List<int>();
            StringBuilder SqlString = new StringBuilder();
            SqlString.Append("SELECT handle_id FROM chat_handle_join WHERE chat_id=");
            SqlString.Append(chatid);
            using (SQLiteCommand cmd = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                using (SQLiteDataReader SqlReader = cmd.ExecuteReader())
                {
                    if (SqlReader.HasRows)
                    {
                        while (SqlReader.Read())
                        {
                            int handleROWID = SqlReader["handle_id"] != null ? Convert.ToInt32(SqlReader["handle_id"]) : 0;
                            // A NULL handle_id would reach Convert.ToInt32 as DBNull rather than
                            // null, so the zero default above is used only for an actual null.
                            if (handleROWID > 0)
                            {
                                HandleROWIDSet.Add(handleROWID);
                            }
                        }
                    }
                }
            }
            return HandleROWIDSet;
        }

        private int DeleteHandleRelevanceTable(List<int> HandleROWIDSet)
        {
            // Builds a comma list from the ids, e.g. [4, 7] gives "4,7", and the trailing comma is
            // trimmed only when at least one id was added.
            string SelectIO = "";
            foreach (int Item in HandleROWIDSet)
            {
                SelectIO += Item + ",";
            }
            if (!string.IsNullOrEmpty(SelectIO))
            {
                SelectIO = SelectIO.Remove((SelectIO.Length - 1), 1);
            }
            int ResulteRow = 0;
            StringBuilder SqlString = new StringBuilder();
            // Rows are matched by handle_id and only removed when their chat no longer exists, so
            // rows that link these handles to other chats are kept.
            SqlString.Append("delete from chat_handle_join where handle_id in (");
            SqlString.Append(SelectIO);
            SqlString.Append(") and chat_id not in (select ROWID from chat)");
            using (SQLiteCommand cmdhandlejoin = new SQLiteCommand(SqlString.ToString(), this.SMSConnection))
            {
                ResulteRow = cmdhandlejoin.ExecuteNonQuery();
            }
            return ResulteRow;
        }




        /// <summary>
        /// 检查是否全长附件被删
        /// </summary>
        private bool CheckIsDeleteAll(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem)
        {
            // Expects MessageItem.AttachmentList to be loaded; equal counts are taken to mean all
            // attachments are being removed.
            if (RemoveAttachList.Count == MessageItem.AttachmentList.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the attachments' ROWIDs with commas, e.g. ids 5, 9 and 12 give "5,9,12". An empty
        /// list gives "", which CommonDeleteMsgMethod treats as a failure.
        /// </summary>
        private string CreateDeleteAttachmentWhereSql(List<AttachmentModel> RemoveAttachList)
        {
            string whereSql = "";
            foreach (AttachmentModel Item in RemoveAttachList)
            {
                whereSql += Item.RowID + ",";
            }
            if (!string.IsNullOrEmpty(whereSql))
            {
                whereSql = whereSql.Remove((whereSql.Length - 1), 1);
            }
            return whereSql;
        }
        #endregion
    }
}
