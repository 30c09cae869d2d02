using System.IO;
using CalrivioPodLib;
using IPhoneConnector;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View.Dialog;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// View model of FolderEditWindow: takes the new name of a folder or file (rename) or of a new
    /// folder, checks it, and closes the window with OperationResult, NewFolderName and
    /// NewFolderPath set for the caller, which then runs the rename or new-folder procedure.
    /// </summary>
    public class FolderEditViewModel : ViewModelBase
    {
        private readonly string _currentPath;
        private readonly string _oldName;
        private readonly FolderEditWindow _window;
        private readonly IPod _ipod;
        private readonly bool _forJailBreak;

        public FolderEditViewModel(string currentPath, string oldName, FolderEditWindow window, IPod ipod, bool forJailBreak, bool isNewFolder)
        {
            _currentPath = currentPath;
            _oldName = oldName;
            _window = window;
            _ipod = ipod;
            _forJailBreak = forJailBreak;
            IsNewFolder = isNewFolder;
            _txtContent = oldName;
        }

        public FolderEditViewModel(string currentPath, FolderEditWindow window, IPod ipod, bool forJailBreak, bool isNewFolder)
            : this(currentPath, "", window, ipod, forJailBreak, isNewFolder)
        {
        }

        public bool IsNewFolder { get; private set; }

        private string _txtContent;
        public string TxtContent
        {
            get { return _txtContent; }
            set
            {
                _txtContent = value;
                OnPropertyChanged("TxtContent");
            }
        }

        public string NewFolderName { get; private set; }
        public string NewFolderPath { get; private set; }
        public bool OperationResult { get; private set; }

        public System.Windows.Input.ICommand OkCommand
        {
            get { return new RelayCommand(o => CheckValuesOrCloseWindow()); }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return new RelayCommand(o => _window.Close()); }
        }

        /// <summary>
        /// Closes the window when the name is unchanged; otherwise an empty name, one with
        /// characters a file name cannot hold, or one already used in the folder is refused with
        /// a notice, and a good name closes the window with OperationResult true.
        /// </summary>
        public void CheckValuesOrCloseWindow()
        {
            string name = (TxtContent ?? "").Trim();
            if (!IsNewFolder && name == _oldName)
            {
                _window.Close();
                return;
            }
            if (name.Length == 0 || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_File_Invalid"));
                return;
            }
            string path = (_currentPath ?? "").TrimEnd('/') + "/" + name;
            IPhone provider = _ipod == null ? null : (_forJailBreak ? _ipod.JailbreakFileSystem : _ipod.FileSystem).GetProvider() as IPhone;
            if (provider != null && provider.ItemExists(path))
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_File_Exists"));
                return;
            }
            NewFolderName = name;
            NewFolderPath = path;
            OperationResult = true;
            _window.Close();
        }
    }
}
