/*
 * Describes one app: name, key, icon bytes, document count and total size, plus path lists and
 * device file entries. Count and size are each kept as a number and as a string, with no code
 * tying the two together, so callers must update both. The list properties start as empty lists,
 * while ScanFolderPath starts null.
 */
using System.Collections.Generic;
using IPhoneConnector;

namespace PhoneBrowseUI.Model
{
    public class AppInfo
    {
        /// <summary>
        /// Creating AppPath here means a new instance can be added to at once without a null check,
        /// though the setter can still replace it with null.
        /// </summary>
        public AppInfo()
        {
            AppPath = new List<string>();
        }

        /// <summary>
        /// 应用名称
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 应用标识
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// 文档数量(字符串)
        /// </summary>
        public string StrAppFileCount { get; set; }
        /// <summary>
        /// 文档数量(数字)
        /// </summary>
        private int _appFileCount = -1;
        /// <summary>
        /// 文档数量
        /// </summary> 
        public int AppFileCount
        {
            get { return _appFileCount; }
            set { _appFileCount = value; }
        }
        /// <summary>
        /// 文档总大小(数字)
        /// </summary>
        public long AppFileSize { get; set; }
        /// <summary>
        /// 文档总大小(字符串)
        /// </summary>
        public string StrAppFileSize { get; set; }
        /// <summary>
        /// 应用图标
        /// </summary>
        public byte[] AppIconBytes { get; set; }
        /// <summary>
        /// 文档内容
        /// </summary>
        public List<string> AppPath { get; set; }

        /// <summary>
        /// 共享文件夹，取到一个有大小的文件夹即赋值
        /// </summary>
        private string _scanFolderName = "";
        /// <summary>
        /// 文件夹的名称
        /// </summary>
        public string ScanFolderName
        {
            get { return _scanFolderName; }
            set { _scanFolderName = value; }
        }
        /// <summary>
        /// No initializer, so it stays null until assigned, unlike the list properties.
        /// </summary>
        private string[] _scanFolderPath;
        /// <summary>
        /// 文件夹的绝对路径
        /// </summary>
        public string[] ScanFolderPath
        {
            get { return _scanFolderPath; }
            set { _scanFolderPath = value; }
        }

        /// <summary>
        /// 共享文件
        /// </summary>
        private List<IPhoneFileInfo> _appJunkFilePath =
            new List<IPhoneFileInfo>();
        /// <summary>
        /// 文件列表
        /// </summary>
        public List<IPhoneFileInfo> AppJunkFilePath
        {
            get { return _appJunkFilePath; }
            // Assigning replaces the whole list, so references taken earlier still point at the
            // old list.
            set { _appJunkFilePath = value; }
        }

        /// <summary>
        /// 共享文件夹
        /// </summary>
        private List<IPhoneFileInfo> _appJunkFolderPath =
            new List<IPhoneFileInfo>();
        /// <summary>
        /// 文件夹列表
        /// </summary>
        public List<IPhoneFileInfo> AppJunkFolderPath
        {
            get { return _appJunkFolderPath; }
            set { _appJunkFolderPath = value; }
        }

    }
}
