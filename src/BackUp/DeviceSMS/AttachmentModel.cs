/*
 * Plain data holders for a message attachment record. AttachmentModel carries one message's
 * identifiers, time values, type information and direction, and owns a list of AttachDetailModel
 * entries. Each entry describes one stored file by name, size, backup path and preview flag. No
 * property validates input or derives one value from another, so whoever fills these objects must
 * keep them consistent.
 */
using System.Collections.Generic;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    public class AttachmentModel
    {
        private int _msgID;
        /// <summary>
        /// 用于唯一标识某一条消息记录，时间排序
        /// </summary>
        public int MsgID
        {
            get { return _msgID; }
            set { _msgID = value; }
        }
        private int _rowID;
        /// <summary>
        /// 用于判定短信是否重复的值
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }
        /// <summary>
        /// Starts as an empty string rather than null, so it can be joined into a folder path
        /// without a null check; FileName, UtiName and MimeType below have no initializer and stay
        /// null until set.
        /// </summary>
        private string _attGUID = "";
        /// <summary>
        /// GUID的名字，就是文件夹的名字
        /// </summary>
        public string AttGUID
        {
            get { return _attGUID; }
            set { _attGUID = value; }
        }
        /// <summary>
        /// Nothing here converts this raw long, so CreateDateText must be filled separately and can
        /// disagree with it if only one is updated.
        /// </summary>
        private long _createDate;
        /// <summary>
        /// 收到短信的具体时间
        /// </summary>
        public long CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        private string _createDateText = "";
        /// <summary>
        /// 时间字符串，方便输出XML
        /// </summary>
        public string CreateDateText
        {
            get { return _createDateText; }
            set { _createDateText = value; }
        }
        /// <summary>
        /// Independent of CreateDate; no code in this class sets one from the other.
        /// </summary>
        private long _startDate;

        public long StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        /// <summary>
        /// 生成的文件名字，包含后綴名不影响生成单个附件XML
        /// </summary>
        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        private string _utiName;
        /// <summary>
        /// 文件类型比如jpeg
        /// </summary>
        public string UtiName
        {
            get { return _utiName; }
            set { _utiName = value; }
        }
        private string _mimeType;
        /// <summary>
        /// MIME类型
        /// </summary>
        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }
        /// <summary>
        /// Kept as a plain int with no range check, so any value read in is stored unchanged.
        /// </summary>
        private int _transferState;
        /// <summary>
        /// 手机原设计就是处理状态，很少有用到，记录一下
        /// </summary>
        public int TransferState
        {
            get { return _transferState; }
            set { _transferState = value; }
        }
        private bool _isOutgoing;
        /// <summary>
        /// 是否是发送出去的短信
        /// </summary>
        public bool IsOutgoing
        {
            get { return this._isOutgoing; }
            set { this._isOutgoing = value; }
        }
        /// <summary>
        /// Starts null, unlike the string fields, so a list must be assigned before calling Add on
        /// AttachDetailList or a NullReferenceException is thrown.
        /// </summary>
        private List<AttachDetailModel> _attachDetailList;

        public List<AttachDetailModel> AttachDetailList
        {
            get { return _attachDetailList; }
            set { _attachDetailList = value; }
        }
    }
    /// <summary>
    /// 用于保存附件详细信息的实体
    /// </summary>
    public class AttachDetailModel
    {
        /// <summary>
        /// Every string field in this class starts empty, so a detail with only FileSize set still
        /// yields non-null names and paths.
        /// </summary>
        private string _fileName = "";
        /// <summary>
        /// 生成的文件名字，包含后綴名不影响生成单个附件XML
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// No sign check; a zero or negative size is stored as given.
        /// </summary>
        private long _fileSize;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
        private string _backUpFilePath = "";
        /// <summary>
        /// 文件存储路径
        /// </summary>
        public string BackUpFilePath
        {
            get { return _backUpFilePath; }
            set { _backUpFilePath = value; }
        }
        private bool _isPerviewImage;
        /// <summary>
        /// 是否为预览图片
        /// </summary>
        public bool IsPerviewImage
        {
            get { return _isPerviewImage; }
            set { _isPerviewImage = value; }
        }
    }
}
