/*
 * Holds the details of one backed-up file entry as plain mutable values: a key, name, original
 * path, backup-copy path, an existence flag, size, edit timestamp and domain. Each property reads
 * and writes its backing field directly, with no checks or conversion. The parameterless
 * constructor leaves the field defaults in place, so callers fill an instance property by
 * property.
 */
namespace PhoneBrowseUI.BackUp.ManifestMBDB
{
    /// <summary>
    /// MBDB中存储的一个FILES备份信息
    /// </summary>
    public class ManifestDataModel
    {
        #region 字段
        private bool _isFileExist = false;

        /// <summary>
        /// The string fields start empty rather than null and the size starts at zero, so an
        /// instance whose properties were never set can still be read without null checks.
        /// </summary>
        private string _filekey = "";
        private string _fileName = "";
        private string _filePath = "";
        private string _fileBackUpPath = "";
        private long _fileSize = 0;
        /// <summary>
        /// The edit timestamp is held as text, and nothing here parses it or checks its format.
        /// </summary>
        private string _editTime = "";
        private string _fileDomain = "";
        #endregion

        #region 属性
        /// <summary>
        /// 文件key
        /// </summary>
        public string Filekey
        {
            get { return _filekey; }
            set { _filekey = value; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// 文件备份路径
        /// </summary>
        public string FileBackUpPath
        {
            get { return _fileBackUpPath; }
            set { _fileBackUpPath = value; }
        }

        /// <summary>
        /// 文件是否存在
        /// </summary>
        public bool IsFileExist
        {
            get { return _isFileExist; }
            set { _isFileExist = value; }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        /// <summary>
        /// 编辑时间戳
        /// </summary>
        public string EditTime
        {
            get { return _editTime; }
            set { _editTime = value; }
        }

        /// <summary>
        /// 文件分支
        /// </summary>
        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }
        #endregion

        #region 构造器
        /// <summary>
        /// 构造器
        /// </summary>
        public ManifestDataModel()
        {
        }
        #endregion
    }
}
