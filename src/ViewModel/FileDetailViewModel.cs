/*
 * Holds one row of the main window's lists as bindable properties. Each setter stores its value
 * and then raises OnPropertyChanged with the property's own name, so a bound view refreshes. Rows
 * link into a tree through Father and Children, which are set independently, so whoever builds the
 * tree assigns both sides. Path, name, size and date are text for display, while FileType,
 * FileSystem and the flags steer how the row is treated.
 */
using System.Collections.Generic;
using System.Windows.Media;
using CalrivioPodLib.Applications;
using PhoneBrowseUI.BackUp.ManifestMBDB;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// One row of the main window's lists: a file or folder of the device, an app, a backup or an
    /// entry of a backup.
    /// </summary>
    public class FileDetailViewModel : ViewModelBase
    {
        // A blank row is the "SpecialFile" marker the history pushes when an app or backup opens.
        public FileDetailViewModel() : this(string.Empty)
        {
            // The chained constructor has already set the path to empty, and the name is then
            // replaced with the marker. IsSpecialFile is not set here and stays false until
            // assigned.
            _fileName = "SpecialFile";
        }

        public FileDetailViewModel(string filePath)
        {
            // Every other field keeps its default: FileType is Folder (value 0) and FileSystem is
            // FileSystem. Every flag is false, and Children, Father and the app fields are null.
            _filePath = filePath;
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                // Every assignment raises the notification, even when the value is unchanged. The
                // string passed must match the property name, or bound views will not refresh.
                OnPropertyChanged("FilePath");
            }
        }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        private string _fileSize;
        public string FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// EditDate holds display text, such as the "yyyy-MM-dd HH:mm:ss" form
        /// CommonTool.GetFileLastEditedTime returns, or the device's own text when that text is no
        /// date.
        /// </summary>
        private string _editDate;
        public string EditDate
        {
            get { return _editDate; }
            set
            {
                _editDate = value;
                OnPropertyChanged("EditDate");
            }
        }

        /// <summary>
        /// With no value assigned this reads Folder, because Folder is the first member of
        /// TypeOfFile.
        /// </summary>
        private TypeOfFile _fileType;
        public TypeOfFile FileType
        {
            get { return _fileType; }
            set
            {
                _fileType = value;
                OnPropertyChanged("FileType");
            }
        }

        private SystemType _fileSystem;
        public SystemType FileSystem
        {
            get { return _fileSystem; }
            set
            {
                _fileSystem = value;
                OnPropertyChanged("FileSystem");
            }
        }

        /// <summary>
        /// Setting IsChecked only raises the notification; it does not change the flags of Children
        /// or Father.
        /// </summary>
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private bool _isTopFile;
        public bool IsTopFile
        {
            get { return _isTopFile; }
            set
            {
                _isTopFile = value;
                OnPropertyChanged("IsTopFile");
            }
        }

        private bool _isSpecialFile;
        public bool IsSpecialFile
        {
            get { return _isSpecialFile; }
            set
            {
                _isSpecialFile = value;
                OnPropertyChanged("IsSpecialFile");
            }
        }

        private bool _isDotAppFile;
        public bool IsDotAppFile
        {
            get { return _isDotAppFile; }
            set
            {
                _isDotAppFile = value;
                OnPropertyChanged("IsDotAppFile");
            }
        }

        private string _loacalPath;
        public string LoacalPath
        {
            get { return _loacalPath; }
            set
            {
                _loacalPath = value;
                OnPropertyChanged("LoacalPath");
            }
        }

        private string _tag;
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        private string _domainKey;
        public string DomainKey
        {
            get { return _domainKey; }
            set
            {
                _domainKey = value;
                OnPropertyChanged("DomainKey");
            }
        }

        /// <summary>
        /// Setting Father does not add this row to the parent's Children, and filling Children does
        /// not set each child's Father.
        /// </summary>
        private FileDetailViewModel _father;
        public FileDetailViewModel Father
        {
            get { return _father; }
            set
            {
                _father = value;
                OnPropertyChanged("Father");
            }
        }

        /// <summary>
        /// Children is null until assigned, not an empty list, so code walking the tree must check
        /// for null before enumerating it.
        /// </summary>
        private List<FileDetailViewModel> _children;
        public List<FileDetailViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        private ManifestDataModel _manifestModel;
        public ManifestDataModel ManifestModel
        {
            get { return _manifestModel; }
            set
            {
                _manifestModel = value;
                OnPropertyChanged("ManifestModel");
            }
        }

        private ApplicationEntry _appEntry;
        public ApplicationEntry AppEntry
        {
            get { return _appEntry; }
            set
            {
                _appEntry = value;
                OnPropertyChanged("AppEntry");
            }
        }

        private string _appKey;
        public string AppKey
        {
            get { return _appKey; }
            set
            {
                _appKey = value;
                OnPropertyChanged("AppKey");
            }
        }

        private string _appVersion;
        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                OnPropertyChanged("AppVersion");
            }
        }

        /// <summary>
        /// AppIconBytes and AppIcon are independent: assigning the bytes does not build or replace
        /// the ImageSource.
        /// </summary>
        private byte[] _appIconBytes;
        public byte[] AppIconBytes
        {
            get { return _appIconBytes; }
            set
            {
                _appIconBytes = value;
                OnPropertyChanged("AppIconBytes");
            }
        }

        private ImageSource _appIcon;
        public ImageSource AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                OnPropertyChanged("AppIcon");
            }
        }
    }
}
