/*
 * Holds one SMS message as a plain record of mutable properties, each a direct get and set over a
 * private field with no checks or conversion. Dates are kept twice, as raw long values and as
 * separate text strings, and boolean flags record media, delivery, completion, attachment, read
 * and sent states. The class keeps no rule that ties any of these values together, so the code
 * that fills a model must keep them consistent.
 */
using System.Collections.Generic;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    public class MessageModel
    {
        #region 定义相关属性
        /// <summary>
        /// The ints start at 0 and the strings at empty, so an unfilled model reads as zeros and
        /// empty text rather than as null.
        /// </summary>
        int _rowId = 0;
        string _msgText = "";
        int _handleId = 0;
        string _subject = "";
        long _msgDate = 0;            //最基本的时间字段,Apple使用时间缀(从1970年1月1日开始)的100万倍的值来保存,需要转换
        long _msgReadDate = 0;        //需要转换算法将获得信息的阅读时间变成DateTime类型
        /// <summary>
        /// The text forms of the two dates are plain stored strings: nothing in this class derives
        /// them from _msgDate or _msgReadDate, so whoever fills the model must set both forms.
        /// </summary>
        string _msgDateText = "";
        string _msgReadDateText = "";

        bool _isTextMedia = false;        //信息是否包含多媒体信息
        bool _isDelivered = false;        //信息是否已成功寄出或发出
        bool _isFinished = false;         //是否已经编辑完成信息
        bool _isAttachments = false;      //是否有附件
        bool _isRead = false;         //信息是否已被阅读
        bool _isSent = false;          //信息是否已成功发出

        /// <summary>
        /// Attachment details are kept in two independent shapes, this untyped dictionary and the
        /// typed list below. Neither is created here, so both stay null until assigned and readers
        /// must check for null.
        /// </summary>
        private Dictionary<string, object> _attachmentInfoDic;

        long _madridDateRead = 0;
        long _madridDateDelivered = 0;
        List<AttachmentModel> _attachmentList;

        #endregion

        #region 属性
        /// <summary>
        /// 添加消息的ID
        /// </summary>
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }
        /// <summary>
        /// 用来辨别不同手机号码的字段，相同的联系人数据具有相同的字段
        /// </summary>
        public int HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>
        /// 最基本的时间字段,Apple使用时间缀(从1970年1月1日开始)的100万倍的值来保存,需要转换
        /// </summary>
        public long MsgDate
        {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        /// <summary>
        /// 需要转换算法将获得信息的阅读时间变成DateTime类型
        /// </summary>
        public long MsgReadDate
        {
            get { return _msgReadDate; }
            set { _msgReadDate = value; }
        }

        public string MsgDateText
        {
            get { return _msgDateText; }
            set { _msgDateText = value; }
        }
        public string MsgReadDateText
        {
            get { return _msgReadDateText; }
            set { _msgReadDateText = value; }
        }


        public bool IsTextMedia
        {
            get { return _isTextMedia; }
            set { _isTextMedia = value; }
        }
        public bool IsDelivered
        {
            get { return _isDelivered; }
            set { _isDelivered = value; }
        }
        public bool IsFinished
        {
            get { return _isFinished; }
            set { _isFinished = value; }
        }
        /// <summary>
        /// IsAttachments is a separate stored flag, not computed from AttachmentList or
        /// AttachmentInfoDic, so it can disagree with them if only one side is set.
        /// </summary>
        public bool IsAttachments
        {
            get { return _isAttachments; }
            set { _isAttachments = value; }
        }
        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }
        public bool IsSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }

        public Dictionary<string, object> AttachmentInfoDic
        {
            get { return _attachmentInfoDic; }
            set { _attachmentInfoDic = value; }
        }

        public long MadridDateRead
        {
            get
            {
                return _madridDateRead;
            }

            set
            {
                _madridDateRead = value;
            }
        }

        public long MadridDateDelivered
        {
            get
            {
                return _madridDateDelivered;
            }

            set
            {
                _madridDateDelivered = value;
            }
        }

        public List<AttachmentModel> AttachmentList
        {
            get
            {
                return _attachmentList;
            }

            set
            {
                _attachmentList = value;
            }
        }
        #endregion

        /// <summary>
        /// The constructor sets nothing beyond the field initializers, leaving both attachment
        /// collections null.
        /// </summary>
        public MessageModel()
        {
        }
    }
}
