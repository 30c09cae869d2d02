/*
 * Gives the SMS database classes a shared SQLite connection and helpers for formatting stored
 * values. A subclass is built with a database file path. ConnDatabase opens the connection into
 * the protected field, and the subclass's query, delete and trigger methods then work through that
 * field until CloseDataBase closes and disposes it. The two delete methods report their failures
 * as lists of strings.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using CalrivioPodLib;
using CalrivioPodLib.Parsers;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    public abstract class SMSDBAbstract
    {
        /// <summary>
        /// Null until ConnDatabase succeeds; a failed open clears it back to null, so subclasses
        /// must connect before using it.
        /// </summary>
        protected SQLiteConnection SMSConnection;
        /// <summary>
        /// 删除回滚触发器
        /// </summary>
        public abstract void RemoveTrigger();

        /// <summary>
        /// 创建回滚触发器
        /// </summary>
        public abstract void CreateTrigger();

        /// <summary>
        /// 查询短信表内容
        /// </summary>
        /// <returns>短信会话集合</returns>
        public abstract List<SMSChatModel> QuerySMSTableContent();

        /// <summary>
        /// 移除信息附件
        /// </summary>
        /// <param name="RemoveAttachList">信息附件集合</param>
        /// <param name="MessageItem">信息条目</param>
        public abstract void RemoveMessageAttachment(List<AttachmentModel> RemoveAttachList, MessageModel MessageItem);


        /// <summary>
        /// 删除短信表中选中的聊天记录
        /// </summary>
        /// <param name="RemoveMsgList">短信信息条目集合</param>
        /// <returns>删除失败的短信集合</returns>
        public abstract List<String> DeleteSelectMessageSet(List<MessageModel> RemoveMsgList);

        /// <summary>
        /// 删除短信表中选中的信息
        /// </summary>
        /// <param name="RemoveChatList">短信会话列表集合</param>
        /// <returns>删除失败的短信集合</returns>
        public abstract List<String> DeleteSelectChatSet(List<SMSChatModel> RemoveChatList);

        /// <summary>
        /// Stored as given by the constructor; nothing touches the file until ConnDatabase runs.
        /// </summary>
        private String _dbPath = "";

        /// <summary>
        /// 数据库名称地址
        /// </summary>
        public SMSDBAbstract(String DataBasePath)
        {
            this._dbPath = DataBasePath;
        }

        /// <summary>
        /// 链接设备中的短信数据库
        /// </summary>
        public bool ConnDatabase()
        {
            bool result = false;
            try
            {
                // The path goes into the connection string unchanged; Version=3 selects the SQLite
                // 3 file format.
                SMSConnection = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;");
                SMSConnection.Open();
                result = true;
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
                // A failed open is logged, the connection object is disposed and the field
                // cleared, and the caller sees only a false return.
                SMSConnection.Dispose();
                SMSConnection = null;
            }
            return result;
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseDataBase()
        {
            // Skips the close when no connection was ever opened or the last open failed and
            // cleared the field.
            if (SMSConnection != null)
            {
                SMSConnection.Close();
                SMSConnection.Dispose();
            }
        }

        /// <summary>
        /// Returns null, not an empty string, for a null or empty array. Each byte is written as
        /// two lowercase hexadecimal digits.
        /// </summary>
        public String bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder("");
            if (src == null || src.Length <= 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                // Convert.ToString with radix 16 gives one digit for values below 16, so a zero is
                // added in front: 0x0A gives "a", written as "0a", and the array {0x0A, 0xFF}
                // yields "0aff".
                String hv = Convert.ToString(src[i], 16);
                if (hv.Length < 2)
                {
                    stringBuilder.Append('0');
                }
                stringBuilder.Append(hv);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 2001年1月1号至今的秒数
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public String FormatDate(Int64 date)
        {
            String ret = "";
            try
            {
                // Zero is taken as no date and gives an empty string; a conversion exception is
                // logged and also gives an empty string, otherwise the text uses the
                // year-month-day pattern with a 24-hour clock.
                if (date != 0L)
                {
                    ret = Helpers.GetDateTimeFromTimeStamp2001((UInt32)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            return ret;
        }
    }
}
