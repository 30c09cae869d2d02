/*
 * Drives the main window of a desktop browser for a connected phone. It reacts to device connect
 * and disconnect events, keeps the active device handles, and fills bound collections for the
 * plain file system, the jailbreak file system, installed apps, local backups and message data.
 * Left-panel commands switch CurrentSystem and reset navigation. List commands (open, export,
 * import, delete, rename, new folder) branch on CurrentSystem and hand the work to modal progress
 * windows, which then call the public RefreshAfter methods to patch the list. Listing runs on the
 * UI thread or on worker threads, and every collection change goes through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalrivioPodLib;
using PhoneBrowseUI.Utilities;
using CalrivioPodLib.Entity;
using PhoneBrowseUI.View;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.IO;
using CalrivioPodLib.CPod;
using PhoneBrowseUI.View.Dialog;
using System.Windows;
using System.Windows.Controls;
using CalrivioPodLib.Transfer.Method;
using IPhoneConnector;
using PhoneBrowseUI.Model;
using System.Threading;
using CalrivioPodLib.Applications;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using ToolsHelper.SysLog;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.MediaOperate;
using PhoneBrowseUI.View.UserControls;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Util;
using System.Diagnostics;
using PhoneBrowseUI.View.Windows;
using PhoneBrowseUI.View.Windows.MessageModifyWindow;
using ToolsHelper.Tool;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Plist;
using PhoneBrowseUI.Model.Entity;
using PhoneBrowseUI.BackUp.ManifestMBDB;
using PhoneBrowseUI.BackUp;
using PhoneBrowseUI.BackUp.BackUpRestore;
using PhoneBrowseUI.Utilities.NewsManager;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// Built with the main window, from which it takes the file list, summary view and no-connect
    /// view. No device is attached until MonitorMethod has wired the connection events and
    /// OnIpodFinished accepts a device. WindowIntPtr must hold the window handle before
    /// MonitorMethod runs, because device-change listening and the driver installer both use it.
    /// Most private state (currentFileModel, CurrentFilePath and the three history lists) is
    /// rewritten by every listing method, so the order of listing and history calls matters.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The history which will be stored to the database in next 2 lines.
        /// </summary>
        public List<FileDetailViewModel> browseHistory
        {
            // Recently visited folders, newest first. InsertHistory keeps one entry per path,
            // SetHistory clears the list when the system changes, and RefreshAfterDeleted prunes
            // entries under a deleted folder. RecordEnabled follows whether the list has entries
            // worth picking.
            get { return _browseHistory; }
            set
            {
                _browseHistory = value;
                OnPropertyChanged("browseHistory");
            }
        }
        /// <summary>
        /// Sth according to the device you are connecting, such as ipod.
        /// </summary>
        private IPod ipod;

        /// <summary>
        /// Sth according to the device you are connecting, such as iphone.
        /// </summary>
        private IPhone iphone;

        /// <summary>
        /// When it needs to break, use it.
        /// </summary>
        private IPhone breakiphone;   

        /// <summary>
        /// The mainwindow of the software.
        /// </summary>
        private MainWindow mainWindow;
        
        /// <summary>
        /// The fileList you are browsing.
        /// </summary>
        public ListView listViewer;
        
        /// <summary>
        /// The deviceInfoView of the MainWindow. Display the fuction of "Summary".
        /// </summary>
        private DeviceInfoView deviceInfoView;

        /// <summary>
        /// The viewmodel of the DeviceInfoView.
        /// </summary>
        private DeviceInfoViewModel deviceInfoVM;

        /// <summary>
        /// The product's id key.
        /// </summary>
        public String serialnumber = string.Empty;

        /// <summary>
        /// The window's intptr of the movewindow.
        /// </summary>
        public IntPtr WindowIntPtr = IntPtr.Zero;

        /// <summary>
        /// The device connect object.
        /// </summary>
        private CIPodConnect _conn = CIPodConnect.GetInstance();

        /// <summary>
        /// The iPodManager object.
        /// </summary>
        private CIPodManager _maneger = CIPodManager.getInstence();

        /// <summary>
        /// The config file path.
        /// </summary>
        private string _configPath = "";
        
        /// <summary>
        /// The config file header.
        /// </summary>
        private string _sectionName = "";

        /// <summary>
        /// The noconnect display border.
        /// </summary>
        public NoConnectView noConnectView;

        /// <summary>
        /// Set once RefreshAllAppList has loaded the user app list, including when the device
        /// reports no apps. A connect, a disconnect or a failed icon pass resets it to false.
        /// AppSystemMethod reloads only when this flag and SystemAppListExist are both false.
        /// </summary>
        private bool UserAppListExist = false;

        /// <summary>
        /// Same role as UserAppListExist, but for the system app list. Only a jailbroken device
        /// loads that list. A failure in either app loader clears both flags, so the next visit to
        /// the app view reloads both lists.
        /// </summary>
        private bool SystemAppListExist = false;

        /// <summary>
        /// Caache the current file model.
        /// </summary>
        private FileDetailViewModel currentFileModel = new FileDetailViewModel(string.Empty);

        /// <summary>
        /// Caches only the window's controls. ipod, iphone and breakiphone stay null until
        /// OnIpodFinished accepts a device, so commands run before that find no device and do
        /// nothing or list nothing.
        /// </summary>
        public MainWindowViewModel(MainWindow mainView)
        {
            mainWindow = mainView;
            // The export, delete and rename commands act on this list's SelectedItems, and
            // OpenSelectedFolderMethod uses its SelectedItem.
            listViewer = mainView.folderlistview;
            deviceInfoView = mainView._deviceinfoView;
            // Receives the status tips (need connect, connecting, connected) and fades in or out
            // through NoconnectAnimation.
            noConnectView = mainView._noConView;
        }

        #region History about navigation.

        /// <summary>
        /// The push models to record the history for backward.
        /// </summary>
        private List<FileDetailViewModel> backwardHistory = new List<FileDetailViewModel>();

        /// <summary>
        /// The push models to record the history for forward.
        /// </summary>
        private List<FileDetailViewModel> forwardHistory = new List<FileDetailViewModel>();

        /// <summary>
        /// The cookie to record the folders you have visited.(Include the folder-opening and the recording operation.)
        /// </summary>
        private List<FileDetailViewModel> _browseHistory = new List<FileDetailViewModel>();

        /// <summary>
        /// The navigation button's enabled state.
        /// </summary>
        private bool _backwardEnabled;
        /// <summary>
        /// _forwardEnabled and _recordEnabled back ForwardEnabled and RecordEnabled. They are
        /// changed only by SetHistory and by RefreshAfterDeleted, through the public properties, so
        /// the bound buttons are notified.
        /// </summary>
        private bool _forwardEnabled;
        private bool _recordEnabled;

        /// <summary>
        /// Record the current system
        /// </summary>
        private SystemType _currentSystem = SystemType.FileSystem;

        #endregion

        #region Data source for the fileListView.

        /// <summary>
        /// The data source of the DataGird the applications main display.
        /// </summary>
        private ObservableCollection<FileDetailViewModel> _folderListDetail = new ObservableCollection<FileDetailViewModel>();
        /// <summary>
        /// The list shown in the common file area. Plain, jailbreak, system-app folder, user-app
        /// folder and backup listings all clear it and refill it. File-system and app-folder
        /// listings add all folders before any file. Changes go through the dispatcher because
        /// workers also fill it.
        /// </summary>
        public ObservableCollection<FileDetailViewModel> FolderListDetail
        {
            get { return _folderListDetail; }
            set
            {
                _folderListDetail = value;
                OnPropertyChanged("FolderListDetail");
            }
        }

        /// <summary>
        /// One special folder entry per installed app, filled by RefreshAllAppList. Opening an
        /// entry goes through OpenFolder's UserApp branch, which lists the app's root folder in
        /// FolderListDetail.
        /// </summary>
        private ObservableCollection<FileDetailViewModel> _userAppListDetail = new ObservableCollection<FileDetailViewModel>();
        public ObservableCollection<FileDetailViewModel> UserAppListDetail
        {
            get { return _userAppListDetail; }
            set
            {
                _userAppListDetail = value;
                OnPropertyChanged("UserAppListDetail");
            }
        }

        /// <summary>
        /// Filled only on jailbroken devices, with the folders and then the files under
        /// /Applications of the jailbreak file system. Icons are replaced later by a separate
        /// worker.
        /// </summary>
        private ObservableCollection<FileDetailViewModel> _systemAppListDetail = new ObservableCollection<FileDetailViewModel>();
        public ObservableCollection<FileDetailViewModel> SystemAppListDetail
        {
            get { return _systemAppListDetail; }
            set 
            {
                _systemAppListDetail = value;
                OnPropertyChanged("SystemAppListDetail");
            }
        }

        /// <summary>
        /// One entry per local backup folder of the connected device. Tag holds the folder name,
        /// which GetTopFolders and GetBackUpManager use to read its manifest. LoacalPath holds the
        /// full path, which is used for deletion and for matching removals.
        /// </summary>
        private ObservableCollection<FileDetailViewModel> _backupFoldersListDetail = new ObservableCollection<FileDetailViewModel>();
        public ObservableCollection<FileDetailViewModel> BackupFoldersListDetail
        {
           get { return _backupFoldersListDetail; }
            set
            {
               _backupFoldersListDetail = value;
               OnPropertyChanged("BackupFoldersListDetail");
            }
        }
        #endregion

        #region The Summary's databind to deviceinfo.

        /// <summary>
        /// The characteristics of a product. These command is used to summary.
        /// </summary>
        private string _deviceName = string.Empty;
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        private string _iosVersion = string.Empty;
        public string IosVersion
        {
            get { return _iosVersion; }
            set
            {
                _iosVersion = value;
                OnPropertyChanged("IosVersion");
            }
        }
        private string _deviceType = string.Empty;
        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        #endregion

        #region Navigation's delegates command and Others

        /// <summary>
        /// The property to get set the navigation buttons.
        /// </summary>
        public bool BackwardEnabled
        {
            // Enables the back button. SetHistory turns it on whenever backwardHistory gains an
            // entry, and turns it off when a Backward step or a system switch empties the list.
            get { return _backwardEnabled; }
            set
            {
                _backwardEnabled = value;
                OnPropertyChanged("BackwardEnabled");
            }
        }
        public bool ForwardEnabled
        {
            get { return _forwardEnabled; }
            set
            {
                _forwardEnabled = value;
                OnPropertyChanged("ForwardEnabled");
            }
        }
        /// <summary>
        /// Enables the recent-folders list. RefreshAfterDeleted turns it off when the list is empty
        /// or holds only the folder now shown. System switches turn it off through SetHistory.
        /// </summary>
        public bool RecordEnabled
        {
            get { return _recordEnabled; }
            set
            {
                _recordEnabled = value;
                OnPropertyChanged("RecordEnabled");
            }
        }

        /// <summary>
        /// The property to get which system is current browsing.
        /// </summary>
        public SystemType CurrentSystem
        {
            // Chooses the branch taken by back, forward, export, import, delete, rename and
            // reload. It is written only inside this class, by the system methods and OpenFolder.
            // Unlike the other properties it raises no change notification.
            get { return _currentSystem; }
            private set { 
                _currentSystem = value; 
            }
        }

        /// <summary>
        /// The property to record the current browse-file-path.
        /// </summary>
        private string _currentFilePath = string.Empty;
        /// <summary>
        /// Path of the folder whose contents FolderListDetail shows. Import and new folder use it
        /// as the target folder and do nothing while it is empty. For the plain file system its
        /// root is the drive letter rather than "/".
        /// </summary>
        public string CurrentFilePath
        {
            get { return _currentFilePath; }
            set
            {
                _currentFilePath = value;
                OnPropertyChanged("CurrentFilePath");
            }
        }

        private int _userAppRowSpan = 2;
        /// <summary>
        /// Value 2 lets the user app list take both rows. OnIpodFinished sets 1 for a jailbroken
        /// device, whose system app list is then shown as well.
        /// </summary>
        public int UserAppRowSpan
        {
            get { return _userAppRowSpan; }
            set 
            { 
                _userAppRowSpan = value;
                OnPropertyChanged("UserAppRowSpan");
            }
        }

        private Visibility _jailBreakVisibility = Visibility.Collapsed;
        /// <summary>
        /// The property to display the button-"break".
        /// </summary>
        public Visibility JailBreakVisibility
        {
            // Visible only while a jailbroken device is attached. OnIpodFinished sets it for each
            // device it accepts.
            get { return _jailBreakVisibility; }
            set
            {
                _jailBreakVisibility = value;
                OnPropertyChanged("JailBreakVisibility");
            }
        }

        private Visibility _commonFileVisibility = Visibility.Collapsed;
        /// <summary>
        /// The property to set the file's display area visible or not.
        /// </summary>
        public Visibility CommonFileVisibility
        {
            // The content-area flags below are switched as a group: each system method makes one
            // of them visible (common files, app lists, backup folders, other view or summary) and
            // collapses the others. GetChildrenOfDomain swaps between common files and the other
            // view for the SMS folder.
            get { return _commonFileVisibility; }
            set {
                _commonFileVisibility = value;
                OnPropertyChanged("CommonFileVisibility");
            }
        }

        /// <summary>
        /// The property to set the application display area's visibile or not.
        /// </summary>
        private Visibility _appListVisibility = Visibility.Collapsed;
        public Visibility AppListVisibility
        {
            get { return _appListVisibility; }
            set {
                _appListVisibility = value;
                OnPropertyChanged("AppListVisibility");
            }
        }

        /// <summary>
        /// The property to set the system application display area's visible or not.
        /// </summary>
        private Visibility _systemAppListVisibility = Visibility.Collapsed;
        public Visibility SystemAppListVisibility
        {
            get { return _systemAppListVisibility; }
            set{
                _systemAppListVisibility = value;
                OnPropertyChanged("SystemAppListVisibility");
            }
        }

        private Visibility _backUpFolderListVisibility = Visibility.Collapsed;
        public Visibility BackUpFolderListVisibility
        {
            get { return _backUpFolderListVisibility; }
            set { 
                _backUpFolderListVisibility = value;
                OnPropertyChanged("BackUpFolderListVisibility");
            }
        }

        private Visibility _otherViewVisibility = Visibility.Collapsed;
        public Visibility OtherViewVisibility
        {
            get { return _otherViewVisibility; }
            set
            {
                _otherViewVisibility = value;
                OnPropertyChanged("OtherViewVisibility");
            }
        }
       
        /// <summary>
        /// The property to set the device's summary.
        /// </summary>
        private Visibility _summaryVisibility = Visibility.Collapsed;
        public Visibility SummaryVisibility
        {
            get { return _summaryVisibility; }
            set {
                _summaryVisibility = value;
                OnPropertyChanged("SummaryVisibility");
            }
        }

        /// <summary>
        /// The property to set the noconnect display area's visibile or not.
        /// </summary>
        private Visibility _noconnetedVisibility = Visibility.Visible;
        public Visibility NoconnetedVisibility
        {
            // Starts Visible because no device is attached at launch. NoconnectAnimation collapses
            // it only after its fade-out completes, and makes it visible again before fading in on
            // disconnect.
            get { return _noconnetedVisibility; }
            set {
                _noconnetedVisibility = value;
                OnPropertyChanged("NoconnetedVisibility");
            }
        }

        /// <summary>
        /// Functions buttons's displaystatue.
        /// </summary>
        public Visibility ReloadBTVisibility
        {
            // SetFunctionBTVisibility switches import, delete, rename and new folder together. The
            // reload and export flags are not part of that group and keep whatever value they were
            // given.
            get { return _reloadBTVisibility; }
            set
            {
                _reloadBTVisibility = value;
                OnPropertyChanged("ReloadBTVisibility");
            }
        }
        public Visibility ExportBTVisibility
        {
            get { return _exportBTVisibility; }
            set
            {
                _exportBTVisibility = value;
                OnPropertyChanged("ExportBTVisibility");
            }
        }
        public Visibility ImportBTVisibility
        {
            get { return _importBTVisibility; }
            set
            {
                _importBTVisibility = value;
                OnPropertyChanged("ImportBTVisibility");
            }
        }
        public Visibility DeleteBTVisibility
        {
            get { return _deleteBTVisibility; }
            set
            {
                _deleteBTVisibility = value;
                OnPropertyChanged("DeleteBTVisibility");
            }
        }
        public Visibility RenameBTVisibility
        {
            get { return _renameBTVisibility; }
            set
            {
                _renameBTVisibility = value;
                OnPropertyChanged("RenameBTVisibility");
            }
        }
        public Visibility NewFoderBTVisibility
        {
            get { return _newFoderBTVisibility; }
            set
            {
                _newFoderBTVisibility = value;
                OnPropertyChanged("NewFoderBTVisibility");
            }
        }

        /// <summary>
        /// Every function button starts collapsed. The first system method that calls
        /// SetFunctionBTVisibility decides which ones appear.
        /// </summary>
        private Visibility _reloadBTVisibility = Visibility.Collapsed;
        private Visibility _exportBTVisibility = Visibility.Collapsed;
        private Visibility _importBTVisibility = Visibility.Collapsed;
        private Visibility _deleteBTVisibility = Visibility.Collapsed;
        private Visibility _renameBTVisibility = Visibility.Collapsed;
        private Visibility _newFoderBTVisibility = Visibility.Collapsed;

        #endregion

        #region ICommand about Navigation.

        private ICommand _backwardCommand;
        private ICommand _forwardCommand;

        /// <summary>
        /// Each navigation and function getter returns a new RelayCommand that calls the matching
        /// private method, so every read of the property yields a fresh command working on the view
        /// model's current state.
        /// </summary>
        public ICommand BackwardCommand
        {
            get { return new RelayCommand(param => this.BackwardMethod()); }
            set
            {
                _backwardCommand = value;
                OnPropertyChanged("BackwardCommand");
            }
        }
        /// <summary>
        /// Lists the last entry of forwardHistory in the current system. ForwardMethod also pushes
        /// the shown folder onto the back stack.
        /// </summary>
        public ICommand ForwardCommand
        {
            get { return new RelayCommand(param => this.ForwardMethod()); }
            set
            {
                _forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        #endregion

        #region ICommand about Function Operation.

        /// <summary>
        /// The export command.
        /// </summary>
        private ICommand _exportCommand;
        private ICommand _importFilesCommand;
        private ICommand _importFoldersCommand;
        private ICommand _reloadCommand;
        private ICommand _deleteCommand;
        private ICommand _renameCommand;
        private ICommand _newFolderCommand;
        private ICommand _openFolderCommand;
        private ICommand _backupCommand;
        private ICommand _deleteBackupFolderCommand;
        private ICommand _reloadBackupFolderCommand;

        /// <summary>
        /// Works on listViewer.SelectedItems. ExportMethod picks the exporter from CurrentSystem.
        /// </summary>
        public ICommand ExportCommand
        {
            get { return new RelayCommand(param => this.ExportMethod()); }
            set
            {
                _exportCommand = value;
                OnPropertyChanged("ExportCommand");
            }
        }
        public ICommand ImportFilesCommand
        {
            // Both import commands share ImportMethod. The TypeOfFile argument picks a
            // multi-select file dialog or a single folder dialog.
            get { return new RelayCommand(param => this.ImportMethod(TypeOfFile.File)); }
            set
            {
                _importFilesCommand = value;
                OnPropertyChanged("ImportFilesCommand");
            }
        }
        public ICommand ImportFoldersCommand
        {
            get { return new RelayCommand(param => this.ImportMethod(TypeOfFile.Folder)); }
            set
            {
                _importFoldersCommand = value;
                OnPropertyChanged("ImportFoldersCommand");
            }
        }
        public ICommand ReloadCommand
        {
            // Opens the refresh popup with the refresh worker for the current system. The worker
            // relists the current folder and then closes the popup.
            get { return new RelayCommand(param => this.ReloadMethod()); }
            set
            {
                _reloadCommand = value;
                OnPropertyChanged("ReloadCommand");
            }
        }
        public ICommand DeleteCommand
        {
            get { return new RelayCommand(param => this.DeleteMethod()); }
            set
            {
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }
        public ICommand RenameCommand
        {
            get { return new RelayCommand(param => this.RenameMethod()); }
            set
            {
                _renameCommand = value;
                OnPropertyChanged("RenameCommand");
            }
        }
        public ICommand NewFolderCommand
        {
            get { return new RelayCommand(param => this.NewFolderMethod()); }
            set
            {
                _newFolderCommand = value;
                OnPropertyChanged("NewFolderCommand");
            }
        }
        public ICommand OpenFolderCommand
        {
            // Uses the FileSystem stored on the selected item, not CurrentSystem, so an app or
            // backup entry opens through its own branch of OpenFolder.
            get { return new RelayCommand(param => this.OpenSelectedFolderMethod()); }
            set
            {
                _openFolderCommand = value;
                OnPropertyChanged("OpenFolderCommand");
            }
        }
        public ICommand BackupCommand
        {
            // Starts a full device backup after confirmation. See BackupDeviceMethod for the
            // encryption check.
            get { return new RelayCommand(param => this.BackupDeviceMethod()); }
            set
            {
                _backupCommand = value;
                OnPropertyChanged("BackupCommand");
            }
        }
        public ICommand DeleteBackupFolderCommand
        {
            // Acts on the backup folder list view of the main window, not on listViewer.
            get { return new RelayCommand(param => this.DeleteBackupFolderMethod()); }
            set
            {
                _deleteBackupFolderCommand = value;
                OnPropertyChanged("DeleteBackupFolderCommand");
            }
        }
        
        public ICommand ReloadBackupFolderCommand
        {
            // Rescans local backup folders, and only while the backup system is current.
            get { return new RelayCommand(param => this.ReloadBackupFolderMethod()); }
            set
            {
                _reloadBackupFolderCommand = value;
                OnPropertyChanged("ReloadBackupFolderCommand");
            }
        }
        #endregion

        #region ICommand about Left set button.

        private ICommand _fileSystemCommand;
        private ICommand _jailBreakSystemCommand;
        private ICommand _appSystemCommand;
        private ICommand _backupSystemCommand;
        private ICommand _messageSystemCommand;
        private ICommand _summaryCommand;
        private ICommand _refreshAppCommand;
        private ICommand _checkUpdateCommand;

        private ICommand _booksCommand;
        private ICommand _cameraCommand;
        private ICommand _storageCommand;
        private ICommand _musicCommand;
        private ICommand _userRingtonesCommand;
        private ICommand _voiceCommand;

        private ICommand _cydiaCommand;
        private ICommand _installousCommand;
        private ICommand _trashCommand;
        private ICommand _sMSRingtonesCommand;
        private ICommand _systemRingtonesCommand;
        private ICommand _wallpapersCommand;

        private ICommand _backupPhotoCommand;
        private ICommand _backupApplicationCommand;
        private ICommand _backupSmsCommand;

        private ICommand _showSmsCommand;

        public ICommand FileSystemCommand
        {
            // Each left-panel system button calls a method that clears navigation history, sets
            // CurrentSystem, switches the content area and opens or closes the side sub-panels.
            get { return new RelayCommand(param => this.FileSystemMethod()); }
            set
            {
                _fileSystemCommand = value;
                OnPropertyChanged("FileSystemCommand");
            }
        }
        public ICommand JailBreakSystemCommand
        {
            get { return new RelayCommand(param => this.JailBreakSystemMethod()); }
            set
            {
                _jailBreakSystemCommand = value;
                OnPropertyChanged("JailBreakSystemCommand");
            }
        }
        public ICommand AppSystemCommand
        {
            get { return new RelayCommand(param => this.AppSystemMethod()); }
            set
            {
                _appSystemCommand = value;
                OnPropertyChanged("AppSystemCommand");
            }
        }
        public ICommand BackupSystemCommand
        {
            get { return new RelayCommand(param => this.BackupSystemMethod()); }
            set
            {
                _backupSystemCommand = value;
                OnPropertyChanged("BackupSystemCommand");
            }
        }
        public ICommand MessageSystemCommand
        {
            get { return new RelayCommand(param => this.MessageSystemMethod()); }
            set { 
                _messageSystemCommand = value;
                OnPropertyChanged("MessageSystemCommand");
            }
        }
        public ICommand SummaryCommand
        {
            // Passes Connecting false, so any open sub-panel collapses with the 0.2 s animation
            // rather than instantly.
            get { return new RelayCommand(param => this.SummaryMethod(this.serialnumber, false)); }
            set
            {
                _summaryCommand = value;
                OnPropertyChanged("SummaryCommand");
            }
        }
        public ICommand RefreshAppCommand
        {
            // Reloads both app lists through the refresh popup regardless of the loaded flags.
            // AppSystemMethod, by contrast, reloads only when neither list is loaded.
            get { return new RelayCommand(param => CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(RefreshAllAppList))); }
            set
            {
                _refreshAppCommand = value;
                OnPropertyChanged("RefreshAppCommand");
            }
        }

        public ICommand CheckUpdateCommand
        {
            // Shows the update window modally. A mandatory update result disconnects the device.
            get { return new RelayCommand(param => this.ManualCheckUpdateInfo()); }
            set
            {
                _checkUpdateCommand = value;
                OnPropertyChanged("CheckUpdateCommand");
            }
        }

        public ICommand BooksCommand
        {
            // Each shortcut command passes a ShortcutType that ShortcutMethod maps to a fixed
            // device path. The path is then listed in whichever system is current.
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Books)); }
            set { 
                _booksCommand = value;
                OnPropertyChanged("BooksCommand");
            }
        }
        public ICommand CameraCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Camera)); }
            set { 
                _cameraCommand = value;
                OnPropertyChanged("CameraCommand");
            }
        }
        public ICommand StorageCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Storage)); }
            set { 
                _storageCommand = value;
                OnPropertyChanged("StorageCommand");
            }
        }
        public ICommand MusicCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Music)); }
            set { 
                _musicCommand = value;
                OnPropertyChanged("MusicCommand");
            }
        }
        public ICommand UserRingtonesCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.UserRingtones)); }
            set { 
                _userRingtonesCommand = value;
                OnPropertyChanged("UserRingtonesCommand");
            }
        }
        public ICommand VoiceCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Voice)); }
            set { 
                _voiceCommand = value;
                OnPropertyChanged("VoiceCommand");
            }
        }

        public ICommand CydiaCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Cydia)); }
            set { 
                _cydiaCommand = value;
                OnPropertyChanged("CydiaCommand");
            }
        }
        public ICommand InstallousCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Installous)); }
            set { 
                _installousCommand = value;
                OnPropertyChanged("InstallousCommand");
            }
        }
        public ICommand TrashCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Trash)); }
            set { 
                _trashCommand = value;
                OnPropertyChanged("TrashCommand");
            }
        }
        public ICommand SMSRingtonesCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.SMSRingtones)); }
            set { 
                _sMSRingtonesCommand = value;
                OnPropertyChanged("SMSRingtonesCommand");
            }
        }
        public ICommand SystemRingtonesCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.SystemRingtones)); }
            set { 
                _systemRingtonesCommand = value;
                OnPropertyChanged("SystemRingtonesCommand");
            }
        }
        public ICommand WallpapersCommand
        {
            get { return new RelayCommand(param => this.ShortcutMethod(ShortcutType.Wallpapers)); }
            set { 
                _wallpapersCommand = value;
                OnPropertyChanged("WallpapersCommand");
            }
        }

        public ICommand BackupPhotoCommand
        {
            // The three backup shortcuts open a fixed path inside the backup already loaded into
            // backupfilemanager. BackupShortMethod derives the manifest domain from the last
            // segment of the path.
            get { return new RelayCommand(param => this.BackupShortMethod("/CameraRoll/Media/DCIM/100APPLE")); }
            set 
            {
                _backupPhotoCommand = value;
                OnPropertyChanged("BackupPhotoCommand");
            }
        }
        public ICommand BackupApplicationCommand
        {
            get { return new RelayCommand(param => this.BackupShortMethod("/Applications")); }
            set 
            { 
                _backupApplicationCommand = value;
                OnPropertyChanged("BackupApplicationCommand");
            }
        }
        public ICommand BackupSmsCommand
        {
            get { return new RelayCommand(param => this.BackupShortMethod("/Home/Library/SMS")); }
            set 
            { 
                _backupSmsCommand = value;
                OnPropertyChanged("BackupSmsCommand");
            }
        }

        private Visibility _showSmsBTVisibility = Visibility.Collapsed;
        /// <summary>
        /// SetFunctionBTVisibility and GetTopFolders both collapse this button.
        /// SetBackupSmsBTVisbility sets it either way.
        /// </summary>
        public Visibility ShowSmsBTVisibility
        {
            get { return _showSmsBTVisibility; }
            set
            {
                _showSmsBTVisibility = value;
                OnPropertyChanged("ShowSmsBTVisibility");
            }
        }
        public ICommand ShowSmsCommand
        {
            // Shows the SMS data of the backup currently listed, or an empty SMS view when none is
            // found.
            get { return new RelayCommand(param => this.ShowSms()); }
            set 
            {
                _showSmsCommand = value;
                OnPropertyChanged("ShowSmsCommand");
            }
        }

        /// <summary>
        /// Looks in the current listing for the backed-up SMS database entry and opens its local
        /// file in the SMS view. When the entry is missing, has no manifest data, or its backup
        /// file is gone from disk, an empty SMS view is shown instead.
        /// </summary>
        private void ShowSms()
        {
            string smspath = "";
            // Only the first entry with exactly this path counts. A null ManifestModel ends the
            // search with smspath still empty, which leads to the empty view.
            if (FolderListDetail != null && FolderListDetail.Count > 0)
            {
                foreach (FileDetailViewModel model in FolderListDetail)
                {
                    if (model.FilePath == "/Home/Library/SMS/sms.db")
                    {
                        if (model.ManifestModel == null)
                        {
                            break;
                        }
                        smspath = model.ManifestModel.FileBackUpPath;
                        break;
                    }
                }
            }
            // Both checks are needed. The manifest can give an empty backup path, and a non-empty
            // path can name a file that is not on disk.
            if (!string.IsNullOrEmpty(smspath) && File.Exists(smspath))
            {
                SetOtherViewContent(smspath);
            }
            else
            {
                SetOtherViewContent();
            }
        }
        #endregion

        #region Helper Function about Navigation.

        /// <summary>
        /// Backup shortcut method.
        /// </summary>
        /// <param name="path">Path.</param>
        private void BackupShortMethod(string path)
        {
            // The shown folder goes onto the back stack only when the target differs from it, so
            // pressing the same backup shortcut twice adds no step that leads back to the same
            // place. The shown folder still becomes the newest recent entry.
            if (path != currentFileModel.FilePath)
            {
                backwardHistory.Add(currentFileModel);
            }
            InsertHistory(currentFileModel);

            // The domain comes from the ending of the path: "/Home/Library/SMS" gives
            // "HomeDomain", "/CameraRoll/Media/DCIM/100APPLE" gives "CameraRollDomain", and
            // "/Applications" keeps an empty domain.
            string domain = "";
            if (path.EndsWith("SMS"))
            {
                domain = "HomeDomain";
            }
            else if (path.EndsWith("100APPLE"))
            {
                domain = "CameraRollDomain";
            }
            // The name is the text after the last slash. For "/Home/Library/SMS", LastIndexOf("/")
            // is 13, so Substring(14) is "SMS".
            ManifestDataModel smsmodel = new ManifestDataModel()
            {
                FilePath = path,
                FileName = path.Substring(path.LastIndexOf("/") + 1),
                FileDomain = domain
            };
            FileDetailViewModel filemodel = new FileDetailViewModel()
            {
                FileName = smsmodel.FileName,
                FilePath = path,
                FileType = TypeOfFile.Folder,
                FileSystem = SystemType.BackUpSystem,
                ManifestModel = smsmodel
            };
            // Listing uses whatever backupfilemanager already holds, normally from an earlier
            // GetTopFolders. When it is null the list is only cleared. For the SMS path this call
            // also switches to the other view and runs ShowSms.
            this.GetChildrenOfDomain(filemodel);
            // The ShortCut style pushes nothing itself because the back entry was handled above.
            // It only clears the forward stack and refreshes the button states.
            SetHistory(OpenFolderStyle.ShortCut, null);
        }

        /// <summary>
        /// Select child window from backup.
        /// </summary>
        /// <param name="model"></param>
        private void GetBackChildrenChecked(FileDetailViewModel model)
        {
            // Checks the left backup sub-button whose fixed path is a prefix of the listed folder.
            // Any other path, including the backup root "/", checks the first backup child button.
            if (model.FilePath.StartsWith("/Applications"))
            {
                mainWindow.Backupapplication.IsChecked = true;
                return;
            }
            else if (model.FilePath.StartsWith("/CameraRoll/Media/DCIM/100APPLE"))
            {
                mainWindow.Backupphoto.IsChecked = true;
                return;
            }
            else if (model.FilePath.StartsWith("/Home/Library/SMS"))
            {
                mainWindow.Backupsms.IsChecked = true;
                return;
            }
            mainWindow.backupchildrenfirstbt.IsChecked = true;
        }

        /// <summary>
        /// Shortcut method.
        /// </summary>
        /// <param name="shortcuttype">Shortcut type.</param>
        private void ShortcutMethod(ShortcutType shortcuttype)
        {
            // Maps the shortcut to a fixed device path. An unmatched value leaves shortcutpath
            // empty, and the listing then runs with an empty path.
            string shortcutpath = "";
            switch (shortcuttype)
            {
                case ShortcutType.Books:
                    shortcutpath = "/Books";
                    break;
                case ShortcutType.Camera:
                    shortcutpath = "/DCIM/100APPLE";
                    break;
                case ShortcutType.Cydia:
                    shortcutpath = "/var/root/Media/Cydia/AutoInstall";
                    break;
                case ShortcutType.Installous:
                    shortcutpath = "/var/mobile/Documents/Installous/Downloads";
                    break;
                case ShortcutType.Music:
                    shortcutpath = "/iTunes_Control/Music";
                    break;
                case ShortcutType.SMSRingtones:
                    shortcutpath = "/System/Library/Audio/UISounds";
                    break;
                case ShortcutType.Storage:
                    shortcutpath = "/general_storage";
                    break;
                case ShortcutType.SystemRingtones:
                    shortcutpath = "/Library/Ringtones";
                    break;
                case ShortcutType.Trash:
                    shortcutpath = "/var/mobile/Packages";
                    break;
                case ShortcutType.UserRingtones:
                    shortcutpath = "/iTunes_Control/Ringtones";
                    break;
                case ShortcutType.Voice:
                    shortcutpath = "/Recordings";
                    break;
                case ShortcutType.Wallpapers:
                    shortcutpath = "/Library/Wallpaper";
                    break;
            }
            // As with the backup shortcuts, the shown folder is pushed only when it differs from
            // the target, but it is always moved to the front of the recent list.
            if (shortcutpath != currentFileModel.FilePath)
            {
                backwardHistory.Add(currentFileModel);
            }
            InsertHistory(currentFileModel);

            // The shortcut folder is built with no Father and lists in the current system.
            // GetAllFolder and GetAllFile turn any failure into an empty list, so a path absent
            // from that file system shows an empty folder.
            var model = new FileDetailViewModel(shortcutpath) { FileType = TypeOfFile.Folder, FileSystem = CurrentSystem };
            // GetChildren also checks the matching left sub-button, so the shortcut button shown
            // as selected follows the path.
            this.GetChildren(model, CurrentSystem);
            SetHistory(OpenFolderStyle.ShortCut, null);
        }

        /// <summary>
        /// The method to process the backward click.
        /// </summary>
        private void BackwardMethod()
        {
            // Does nothing when the back stack is empty. Otherwise the shown folder moves to
            // forwardHistory and the recent list, the last back entry is listed, and
            // SetHistory(Backward) then removes that entry from the end of the stack.
            if (backwardHistory.Count() > 0)
            {
                forwardHistory.Add(currentFileModel);

                // The folder being left becomes the newest recent entry, so it can be picked from
                // the recent list as well as reached with Forward.
                InsertHistory(currentFileModel);
                switch (CurrentSystem)
                {
                    case SystemType.FileSystem:
                    case SystemType.JailBreakSystem:
                        this.GetChildren(backwardHistory.Last(), CurrentSystem);
                        break;
                    case SystemType.SystemApp:
                        // When the only back entry left is named "SpecialFile", going back returns
                        // to the app list view. AppSystemMethod clears all history, so the
                        // SetHistory(Backward) call below finds empty lists and leaves every
                        // button off.
                        if (backwardHistory.Count() == 1 && backwardHistory.First().FileName == "SpecialFile")
                        {
                            AppSystemMethod();
                        }
                        else
                        {
                            this.GetChildren(backwardHistory.Last(), CurrentSystem);
                        }
                        break;
                    case SystemType.UserApp:
                        if (backwardHistory.Count() == 1 && backwardHistory.First().FileName == "SpecialFile")
                        {
                            AppSystemMethod();
                        }
                        else
                        {
                            // User app folders are listed through the app directory service of
                            // iphone, not through the device file system.
                            this.GetAppFolderChildren(backwardHistory.Last());
                        }
                        break;
                    case SystemType.BackUpSystem:
                        // For backups, a single "SpecialFile" entry leads back to the backup
                        // folder list. Exactly two entries with the last at "/" lead to the
                        // backup's top level, reloaded by its Tag. Any deeper entry is listed from
                        // the manifest.
                        if (backwardHistory.Count() == 1 && backwardHistory.First().FileName == "SpecialFile")
                        {
                            BackupSystemMethod();
                        }
                        else if (backwardHistory.Count() == 2 && backwardHistory.Last().FilePath == "/")
                        {
                            GetTopFolders(backwardHistory.Last().Tag); //The top folder.
                        }
                        else
                        {
                            GetChildrenOfDomain(backwardHistory.Last());
                        }
                        break;
                }
                // Must run after the listing, because it removes from the end of backwardHistory
                // the entry just listed and then enables Forward.
                SetHistory(OpenFolderStyle.Backward, null);
            }
        }


        /// <summary>
        /// Check the left second-level button that matches the clicked folder path.
        /// </summary>
        private void GetLeftSecondChecked(string ClickFolderPath, SystemType system)
        {
            // Checks the left sub-button matching the folder just listed, by path prefix within
            // CurrentSystem. For example "/DCIM/100APPLE/Sub" in the plain file system checks the
            // camera button. A path under no shortcut checks that system's first child button.
            // Other systems change nothing here.
            switch (CurrentSystem)
            {
                case SystemType.FileSystem:
                    if (ClickFolderPath.StartsWith("/Books"))
                    {
                        mainWindow.Booksbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/DCIM/100APPLE"))
                    {
                        mainWindow.Camerabt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/general_storage"))
                    {
                        mainWindow.Storagebt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/iTunes_Control/Music"))
                    {
                        mainWindow.Musicbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/iTunes_Control/Ringtones"))
                    {
                        mainWindow.UserRingtonesbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/Recordings"))
                    {
                        mainWindow.Voicebt.IsChecked = true;
                        return;
                    }
                    // Reached only when no prefix matched. Every matched branch above returns
                    // early.
                    mainWindow.filechildrenfirstbt.IsChecked = true;
                    break;
                case SystemType.JailBreakSystem:
                    if (ClickFolderPath.StartsWith("/var/root/Media/Cydia/AutoInstall"))
                    {
                        mainWindow.Cydiabt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/var/mobile/Documents/Installous/Downloads"))
                    {
                        mainWindow.Installousbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/var/mobile/Packages"))
                    {
                        mainWindow.Trashbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/System/Library/Audio/UISounds"))
                    {
                        mainWindow.SMSRingtonesbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/Library/Ringtones"))
                    {
                        mainWindow.SystemRingtonesbt.IsChecked = true;
                        return;
                    }
                    else if (ClickFolderPath.StartsWith("/Library/Wallpaper"))
                    {
                        mainWindow.Wallpapersbt.IsChecked = true;
                        return;
                    }
                    mainWindow.breakfilechildrenfirstbt.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// The shown folder is pushed onto the back stack and moved to the front of the recent
        /// list. The last forward entry is then listed, and SetHistory(Forward) removes it from the
        /// end of forwardHistory.
        /// </summary>
        private void ForwardMethod()
        {
            backwardHistory.Add(currentFileModel);

            InsertHistory(currentFileModel);
            if (forwardHistory.Count() > 0)
            {
                // SystemApp folders are listed here with CurrentSystem, while OpenFolder passes
                // JailBreakSystem. GetAllFolder and GetAllFile treat every value other than
                // FileSystem alike, so both calls read the jailbreak file system.
                switch (CurrentSystem)
                {
                    case SystemType.FileSystem:
                    case SystemType.JailBreakSystem:
                    case SystemType.SystemApp:
                        this.GetChildren(forwardHistory.Last(), CurrentSystem);
                        break;
                    case SystemType.UserApp:
                        this.GetAppFolderChildren(forwardHistory.Last());
                        break;
                    case SystemType.BackUpSystem:
                        this.GetChildrenOfDomain(forwardHistory.Last());
                        break;
                }
                SetHistory(OpenFolderStyle.Forward, null);
            }
        }

        /// <summary>
        /// Clear the history you have visited and insert the record into the top.
        /// </summary>
        /// <param name="ForInsertingmodel"></param>
        private void InsertHistory(FileDetailViewModel ForInsertingmodel)
        {
            // Moves an entry with the same path to the front instead of adding a duplicate. For
            // example, [B, A, C] with A inserted becomes [A, B, C]. The removal inside the foreach
            // is followed at once by break, so the enumerator never advances after the list
            // changes.
            foreach (FileDetailViewModel model in browseHistory)
            {
                if (model.FilePath == ForInsertingmodel.FilePath)
                {
                    browseHistory.Remove(model);
                    break;
                }
            }
            // Insertion at index 0 keeps the newest visit first. An entry whose path is new simply
            // grows the list.
            browseHistory.Insert(0, ForInsertingmodel);
        }

        /// <summary>
        /// The method to process the record click.
        /// </summary>
        /// <param name="foldermodel"></param>
        private void RecordMethod(FileDetailViewModel foldermodel)
        {
            // Opens a folder picked from the recent list. The shown folder is pushed onto the back
            // stack and the recent list first, and the picked folder is then listed for the
            // current system. A null pick still changes both lists but lists nothing and leaves
            // the button states as they were.
            backwardHistory.Add(currentFileModel);

            InsertHistory(currentFileModel);
            if (foldermodel != null)
            {
                switch (CurrentSystem)
                {
                    case SystemType.FileSystem:
                    case SystemType.JailBreakSystem:
                    case SystemType.SystemApp:
                        this.GetChildren(foldermodel, CurrentSystem);
                        break;
                    case SystemType.UserApp:
                        this.GetAppFolderChildren(foldermodel);
                        break;
                    case SystemType.BackUpSystem:
                        // Top-level backup entries are rebuilt from the backup named in Tag.
                        // Deeper entries come from the manifest through backupfilemanager.
                        if (foldermodel.IsTopFile)
                        {
                            this.GetTopFolders(foldermodel.Tag);
                        }
                        else
                        {
                            this.GetChildrenOfDomain(foldermodel);
                        }
                        break;
                }
                SetHistory(OpenFolderStyle.History, null);
            }
        }

        #endregion

        #region Helper Function about Operation

        /// <summary>
        /// Exports the selected items to a chosen local folder. The file systems and SystemApp use
        /// FileSystemExporter with a jailbreak flag. User apps use the same exporter while an app
        /// connection is open. Backups pass manifest entries to backupfilemanager. In every branch
        /// a modal progress window runs the transfer.
        /// </summary>
        private void ExportMethod()
        {
            // An empty selection only shows a notice, so none of the branches below sees an empty
            // SelectedItems.
            if (this.listViewer.SelectedItems == null || this.listViewer.SelectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }

            if (CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
            {
                List<string> exportpathlist = new List<string>();
                // Only FileDetailViewModel items are collected. Any other selected object is
                // skipped, and an export with nothing collected opens no dialog.
                foreach (object obj in this.listViewer.SelectedItems)
                {
                    if (obj is FileDetailViewModel)
                    {
                        FileDetailViewModel model = obj as FileDetailViewModel;
                        exportpathlist.Add(model.FilePath);
                    }
                }
                if (exportpathlist != null && exportpathlist.Count() > 0)
                {
                    // Cancelling the dialog leaves SelectedPath empty, which the test below treats
                    // as no target folder, so nothing is exported.
                    var dialog = new System.Windows.Forms.FolderBrowserDialog();
                    dialog.ShowDialog();

                    if (dialog.SelectedPath != string.Empty)
                    {
                        string exportpath = dialog.SelectedPath;
                        if (!string.IsNullOrEmpty(exportpath) && exportpathlist.Count > 0)
                        {
                            // The flag is true for JailBreakSystem and SystemApp, since only
                            // FileSystem reads the plain file system.
                            bool forJailBreakFileSystem = CurrentSystem == SystemType.FileSystem ? false : true;
                            AbstractProgress transferFile = new FileSystemExporter(this.serialnumber, exportpathlist, exportpath, forJailBreakFileSystem);
                            var progress = new ProgressView();
                            var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Export);
                            progress.DataContext = progressViewModel;
                            progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                            // ShowDialog blocks until the progress window closes, so this method
                            // returns only after the progress window is gone.
                            progress.ShowDialog();
                        }
                    }
                }
            }
            else if (CurrentSystem == SystemType.UserApp)
            {
                if (this.iphone != null)
                {
                    // User app files are reachable only while the connection for
                    // currentFileModel.AppKey is open. The export runs with the jailbreak flag
                    // false, and the connection is closed after the dialog returns. If
                    // AppConnection fails, nothing happens.
                    if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                    {
                        List<string> exportpathlist = new List<string>();
                        foreach (object obj in this.listViewer.SelectedItems)
                        {
                            if (obj is FileDetailViewModel)
                            {
                                FileDetailViewModel model = obj as FileDetailViewModel;
                                exportpathlist.Add(model.FilePath);
                            }
                        }
                        if (exportpathlist != null && exportpathlist.Count() > 0)
                        {
                            var dialog = new System.Windows.Forms.FolderBrowserDialog();
                            dialog.ShowDialog();

                            if (dialog.SelectedPath != string.Empty)
                            {
                                string exportpath = dialog.SelectedPath;
                                if (!string.IsNullOrEmpty(exportpath) && exportpathlist.Count > 0)
                                {
                                    AbstractProgress transferFile = new FileSystemExporter(this.serialnumber, exportpathlist, exportpath, false);
                                    var progress = new ProgressView();
                                    var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Export);
                                    progress.DataContext = progressViewModel;
                                    progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();
                                }
                            }
                        }
                        if (this.iphone != null)
                        {
                            this.iphone.CloseAppConnection();
                        }
                    }
                }
            }
            else if (CurrentSystem == SystemType.BackUpSystem)
            {
                // The manager is built lazily from the backup named in currentFileModel.Tag. If
                // none can be made, nothing is exported.
                if (backupfilemanager == null)
                {
                    GetBackUpManager(currentFileModel.Tag);
                }
                if (backupfilemanager != null)
                {
                    List<ManifestDataModel> exportpathlist = new List<ManifestDataModel>();
                    foreach (object obj in this.listViewer.SelectedItems)
                    {
                        if (obj is FileDetailViewModel)
                        {
                            FileDetailViewModel model = (FileDetailViewModel)obj;
                            // Backup export works on manifest entries, which locate each file
                            // inside the local backup, rather than on device paths.
                            exportpathlist.Add(model.ManifestModel);
                        }
                    }
                    if (exportpathlist != null && exportpathlist.Count() > 0)
                    {
                        var dialog = new System.Windows.Forms.FolderBrowserDialog();
                        dialog.ShowDialog();

                        if (dialog.SelectedPath != string.Empty)
                        {
                            string exportpath = dialog.SelectedPath;
                            if (!string.IsNullOrEmpty(exportpath) && exportpathlist.Count > 0)
                            {
                                var progress = new ProgressView();
                                // The manager receives the entries and the target folder before
                                // the progress view model starts using it as the transfer.
                                backupfilemanager.RefreshExportInfo(exportpathlist, exportpath);
                                var progressViewModel = new ProgressViewModel(this.serialnumber, backupfilemanager, progress, this, OperatingType.Export);
                                progress.DataContext = progressViewModel;
                                progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                                progress.ShowDialog();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies local files, or one local folder, into CurrentFilePath on the device through a
        /// modal progress window. The chosen paths are also passed to the progress view model.
        /// Systems other than the file systems, SystemApp and UserApp are ignored.
        /// </summary>
        private void ImportMethod(TypeOfFile FileType)
        {
            if (CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
            {
                // Jailbreak and SystemApp imports write through the jailbreak file system. Only
                // FileSystem uses the plain one.
                bool forJailBreakFileSystem = CurrentSystem == SystemType.FileSystem ? false : true;
                if (FileType == TypeOfFile.File)
                {
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Multiselect = true;
                    System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
                    // Only an OK result proceeds. With Multiselect on, FileNames holds every
                    // chosen file.
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        List<string> importfilepath = new List<string>();
                        importfilepath = openFileDialog.FileNames.ToList();
                        // An empty CurrentFilePath means no folder is listed yet, so there is no
                        // target and nothing is imported.
                        if (!string.IsNullOrEmpty(this.CurrentFilePath) && importfilepath.Count() > 0)
                        {
                            AbstractProgress transferFile = new FileSystemImporter(this.serialnumber, importfilepath, this.CurrentFilePath, forJailBreakFileSystem);
                            var progress = new ProgressView();
                            var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Import, importfilepath);
                            progress.DataContext = progressViewModel;
                            progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                            progress.ShowDialog();
                        }
                    }
                }
                else if (FileType == TypeOfFile.Folder)
                {
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        List<string> importfilepath = new List<string>();
                        // A folder import passes a single path, the chosen folder itself.
                        importfilepath.Add(dialog.SelectedPath);
                        if (!string.IsNullOrEmpty(this.CurrentFilePath) && importfilepath.Count() > 0)
                        {
                            AbstractProgress transferFile = new FileSystemImporter(this.serialnumber, importfilepath, this.CurrentFilePath, forJailBreakFileSystem);
                            var progress = new ProgressView();
                            var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Import, importfilepath);
                            progress.DataContext = progressViewModel;
                            progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                            progress.ShowDialog();
                        }
                    }
                }
            }
            else if (CurrentSystem == SystemType.UserApp)
            {
                if (FileType == TypeOfFile.File)
                {
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Multiselect = true;
                    System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        List<string> importfilepath = new List<string>();
                        importfilepath = openFileDialog.FileNames.ToList();
                        if (!string.IsNullOrEmpty(this.CurrentFilePath) && importfilepath.Count() > 0)
                        {
                            // User app imports open the connection for the current app, run with
                            // the jailbreak flag false, and close the connection after the
                            // progress window returns. A failed connection skips the import
                            // without a message.
                            if (this.iphone != null)
                            {
                                if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                                {
                                    AbstractProgress transferFile = new FileSystemImporter(this.serialnumber, importfilepath, this.CurrentFilePath, false);
                                    var progress = new ProgressView();
                                    var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Import, importfilepath);
                                    progress.DataContext = progressViewModel;
                                    progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();
                                    if (this.iphone != null)
                                    {
                                        this.iphone.CloseAppConnection();
                                    }
                                }
                            }
                        }
                    }
                }
                else if (FileType == TypeOfFile.Folder)
                {
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        List<string> importfilepath = new List<string>();
                        importfilepath.Add(dialog.SelectedPath);
                        if (!string.IsNullOrEmpty(this.CurrentFilePath) && importfilepath.Count() > 0)
                        {
                            if (this.iphone != null)
                            {
                                if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                                {
                                    AbstractProgress transferFile = new FileSystemImporter(this.serialnumber, importfilepath, this.CurrentFilePath, false);
                                    var progress = new ProgressView();
                                    var progressViewModel = new ProgressViewModel(this.serialnumber, transferFile, progress, this, OperatingType.Import, importfilepath);
                                    progress.DataContext = progressViewModel;
                                    progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();
                                    if (this.iphone != null)
                                    {
                                        this.iphone.CloseAppConnection();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ReloadMethod()
        {
            // Each branch opens the refresh popup with a worker that relists the current folder
            // and closes the popup. For the message system nothing happens.
            if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.SystemApp)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(this.RefreshFileSystem));
            }
            else if (CurrentSystem == SystemType.UserApp)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(this.RefreshAppFile));
            }
            else if (CurrentSystem == SystemType.BackUpSystem)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(this.RefreshBackupCommonFolder));
            }
        }

        /// <summary>
        /// Deletes the selected device items after a Yes/No confirmation. The work runs in a modal
        /// procedure window, which is given the deleted paths.
        /// </summary>
        private void DeleteMethod()
        {
            if (this.listViewer.SelectedItems == null || this.listViewer.SelectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            string message = LanguageResManager.GetResourceValue("MainWindowModel_MSG_Confirm");
            MessageViewModel messageview = new MessageViewModel(message, ButtonType.YesNO);
            new MessageView() { Owner = MainWindowManager.getInstence().MainWindowObject, DataContext = messageview, Topmost = true }.ShowDialog();
            // DiaResult is a nullable bool. Null counts as No, and only an explicit true
            // continues.
            if (messageview.DiaResult != null && (bool)messageview.DiaResult)
            {
                if (this.CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
                {
                    // The jailbreak flag is true unless the plain file system is current, the same
                    // rule as export and import.
                    bool forJailBreakFs = CurrentSystem == SystemType.FileSystem ? false : true;
                    List<string> deletepath = new List<string>();
                    foreach (object obj in this.listViewer.SelectedItems)
                    {
                        if (obj is FileDetailViewModel)
                        {
                            FileDetailViewModel model = obj as FileDetailViewModel;
                            deletepath.Add(model.FilePath);
                        }
                    }
                    if (deletepath.Count() > 0)
                    {
                        AbstractProcedure recover = new DeleteFileSystem(this.serialnumber, deletepath, forJailBreakFs);
                        var processView = new ProcedureView();
                        var processViewModel = new ProcedureViewModel(this.serialnumber, recover, processView, this, OperatingType.Delete, deletepath);
                        processView.DataContext = processViewModel;
                        processView.ShowDialog();
                    }
                }
                else if (CurrentSystem == SystemType.UserApp)
                {
                    List<string> deletepath = new List<string>();
                    foreach (object obj in this.listViewer.SelectedItems)
                    {
                        if (obj is FileDetailViewModel)
                        {
                            FileDetailViewModel model = obj as FileDetailViewModel;
                            deletepath.Add(model.FilePath);
                        }
                    }
                    if (deletepath.Count() > 0)
                    {
                        if (this.iphone != null)
                        {
                            // User app deletes need the app connection for the current app. It is
                            // closed after the procedure window returns.
                            if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                            {
                                AbstractProcedure recover = new DeleteFileSystem(this.serialnumber, deletepath, false);
                                var processView = new ProcedureView();
                                var processViewModel = new ProcedureViewModel(this.serialnumber, recover, processView, this, OperatingType.Delete, deletepath);
                                processView.DataContext = processViewModel;
                                processView.ShowDialog();
                                if (this.iphone != null)
                                {
                                    this.iphone.CloseAppConnection();
                                }
                            }
                        }
                    }
                }
                else if (CurrentSystem == SystemType.BackUpSystem)
                {
                    List<string> deletepath = new List<string>();
                    foreach (object obj in this.listViewer.SelectedItems)
                    {
                        if (obj is ManifestDataModel)
                        {
                            ManifestDataModel model = obj as ManifestDataModel;
                            deletepath.Add(model.FilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames exactly one selected item. FolderEditWindow collects the new name; when its view
        /// model reports success, RenameFileSystem runs in a modal procedure window that receives
        /// the old path, the new path and the new name.
        /// </summary>
        private void RenameMethod()
        {
            if (this.listViewer.SelectedItems == null || this.listViewer.SelectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            // More than one selected item is refused with a notice rather than renaming only the
            // first.
            if (this.listViewer.SelectedItems.Count > 1)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_OnlyOneOK"));
                return;
            }
            if (CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
            {
                if (this.listViewer.SelectedItems != null && this.listViewer.SelectedItems.Count > 0 && this.listViewer.SelectedItems[0] is FileDetailViewModel)
                {
                    FileDetailViewModel renamemodel = this.listViewer.SelectedItems[0] as FileDetailViewModel;
                    string moldfolderpath = renamemodel.FilePath;
                    bool forJailBreakFileSystem = CurrentSystem == SystemType.FileSystem ? false : true;
                    FolderEditWindow foldereditwindow = new FolderEditWindow();
                    // The edit dialog receives the folder being shown, the current name, the
                    // device and the jailbreak flag. NewFolderMethod uses a different constructor
                    // that ends with true instead of this last false.
                    FolderEditViewModel foldereditvm = new FolderEditViewModel(this.CurrentFilePath, renamemodel.FileName, foldereditwindow, this.ipod, forJailBreakFileSystem, false);
                    foldereditwindow.DataContext = foldereditvm;
                    foldereditwindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                    foldereditwindow.ShowDialog();
                    // When OperationResult is false, the rename is skipped and nothing is
                    // refreshed.
                    if (foldereditvm.OperationResult)
                    {
                        string mnewfolderpath = foldereditvm.NewFolderPath;
                        string mnewfoldername = foldereditvm.NewFolderName;
                        AbstractProcedure recover = new RenameFileSystem(this.serialnumber, moldfolderpath, mnewfolderpath, mnewfoldername, forJailBreakFileSystem);
                        var processView = new ProcedureView();
                        var processViewModel = new ProcedureViewModel(this.serialnumber, recover, processView, this, OperatingType.Rename, moldfolderpath, mnewfolderpath, mnewfoldername);
                        processView.DataContext = processViewModel;
                        processView.Owner = MainWindowManager.getInstence().MainWindowObject;
                        processView.ShowDialog();
                    }
                }
            }
            else if (CurrentSystem == SystemType.UserApp)
            {
                if (this.listViewer.SelectedItems != null && this.listViewer.SelectedItems.Count > 0)
                {
                    if (this.iphone != null)
                    {
                        // The app connection opens before the edit dialog and is closed only after
                        // the procedure window returns, so the check and the rename happen within
                        // one connection.
                        if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                        {

                            if (this.listViewer.SelectedItems[0] is FileDetailViewModel)
                            {
                                FileDetailViewModel renamemodel = this.listViewer.SelectedItems[0] as FileDetailViewModel;
                                string moldfolderpath = renamemodel.FilePath;//原路径
                                FolderEditWindow foldereditwindow = new FolderEditWindow();
                                FolderEditViewModel foldereditvm = new FolderEditViewModel(this.CurrentFilePath, renamemodel.FileName, foldereditwindow, this.ipod, false, false);
                                foldereditwindow.DataContext = foldereditvm;
                                foldereditwindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                                foldereditwindow.ShowDialog();
                                if (foldereditvm.OperationResult)
                                {
                                    string mnewfolderpath = foldereditvm.NewFolderPath;//新路径
                                    string mnewfoldername = foldereditvm.NewFolderName;
                                    AbstractProcedure recover = new RenameFileSystem(this.serialnumber, moldfolderpath, mnewfolderpath, mnewfoldername, false);
                                    var processView = new ProcedureView();
                                    var processViewModel = new ProcedureViewModel(this.serialnumber, recover, processView, this, OperatingType.Rename, moldfolderpath, mnewfolderpath, mnewfoldername);
                                    processView.DataContext = processViewModel;
                                    processView.Owner = MainWindowManager.getInstence().MainWindowObject;
                                    processView.ShowDialog();
                                }
                            }
                            if (this.iphone != null)
                            {
                                this.iphone.CloseAppConnection();
                            }
                        }
                    }
                }
            }
        }

        private void OpenSelectedFolderMethod()
        {
            // Uses the single SelectedItem. A missing selection or an item of another type does
            // nothing.
            FileDetailViewModel model = this.listViewer.SelectedItem as FileDetailViewModel;
            if (model != null)
            {
                this.OpenFolder(model, model.FileSystem);
            }
        }

        /// <summary>
        /// Creates a folder inside CurrentFilePath. FolderEditWindow supplies the new path and
        /// name, and NewFolderFileSystem does the work in a modal procedure window.
        /// </summary>
        private void NewFolderMethod()
        {
            if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.FileSystem || CurrentSystem == SystemType.SystemApp)
            {
                bool forJailBreakFileSystem = CurrentSystem == SystemType.FileSystem ? false : true;
                FolderEditWindow foldereditwindow = new FolderEditWindow();
                FolderEditViewModel foldereditvm = new FolderEditViewModel(CurrentFilePath, foldereditwindow, this.ipod, forJailBreakFileSystem, true);
                foldereditwindow.DataContext = foldereditvm;
                foldereditwindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                foldereditwindow.ShowDialog();
                if (foldereditvm.OperationResult)
                {
                    string mnewfolderpath = foldereditvm.NewFolderPath;
                    string mnewfoldername = foldereditvm.NewFolderName;
                    // Without a folder listed there is no parent for the new folder, so the
                    // procedure is not started.
                    if (!string.IsNullOrEmpty(this.CurrentFilePath))
                    {
                        AbstractProcedure createnewfolder = new NewFolderFileSystem(this.serialnumber, mnewfolderpath, mnewfoldername, forJailBreakFileSystem);
                        var processView = new ProcedureView();
                        var processViewModel = new ProcedureViewModel(this.serialnumber, createnewfolder, processView, this, OperatingType.NewFolder, mnewfolderpath, mnewfoldername);
                        processView.DataContext = processViewModel;
                        processView.Owner = MainWindowManager.getInstence().MainWindowObject;
                        processView.ShowDialog();
                    }
                }
            }
            else if (CurrentSystem == SystemType.UserApp)
            {
                if (this.iphone != null)
                {
                    if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                    {
                        FolderEditWindow foldereditwindow = new FolderEditWindow();
                        FolderEditViewModel foldereditvm = new FolderEditViewModel(CurrentFilePath, foldereditwindow, this.ipod, false, true);
                        foldereditwindow.DataContext = foldereditvm;
                        foldereditwindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                        foldereditwindow.ShowDialog();
                        if (foldereditvm.OperationResult)
                        {
                            string mnewfolderpath = foldereditvm.NewFolderPath;
                            string mnewfoldername = foldereditvm.NewFolderName;
                            if (!string.IsNullOrEmpty(this.CurrentFilePath))
                            {
                                AbstractProcedure createnewfolder = new NewFolderFileSystem(this.serialnumber, mnewfolderpath, mnewfoldername, false);
                                var processView = new ProcedureView();
                                var processViewModel = new ProcedureViewModel(this.serialnumber, createnewfolder, processView, this, OperatingType.NewFolder, mnewfolderpath, mnewfoldername);
                                processView.DataContext = processViewModel;
                                processView.Owner = MainWindowManager.getInstence().MainWindowObject;
                                processView.ShowDialog();
                            }
                        }
                        if (this.iphone != null)
                        {
                            this.iphone.CloseAppConnection();
                        }
                    }
                }   
            }
        }

        private void RefreshFileSystem(object sender)
        {
            // Relists currentFileModel on a worker thread so the refresh popup stays responsive.
            // GetChildren sends each collection change to the UI thread, and the popup is closed
            // there when the listing ends.
            Thread myth = new Thread(new ThreadStart(() =>
            {
                this.GetChildren(this.currentFileModel, this.CurrentSystem);
                //close the messageview.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                // The popup must be closed on the UI thread that owns it, so the call is
                // marshalled through the dispatcher.
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            }));
            myth.Start();
        }

        private void RefreshAppFile(object sender)
        {
            // Same as RefreshFileSystem, but relists through the app directory service for the
            // current app folder.
            Thread myth = new Thread(new ThreadStart(() =>
            {
                this.GetAppFolderChildren(this.currentFileModel);
                //close the messageview.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            }));
            myth.Start();
        }
        #endregion

        #region You must understand.(Update the UI after operating).
        
        /// <summary>
        /// Refresh the fileexplorer after import event has been occurred.
        /// </summary>
        /// <param name="importpath"></param>
        public void RefreshAfterImport(string importpath)
        {
            // Called with one device path after an import. The row is added only if the device
            // reports the item and the list does not already show that path, so repeated calls for
            // the same path add one row. The whole body runs on the UI thread because it changes
            // the bound collection.
            if (!string.IsNullOrEmpty(importpath))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (this.iphone != null)
                    {
                        IPhone mioper = this.iphone;
                        // Jailbreak and SystemApp items are checked through breakiphone, the
                        // provider of the jailbreak file system. All other systems use iphone.
                        if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
                        {
                            mioper = this.breakiphone;
                        }
                        if (mioper.ItemExists(importpath))
                        {
                            bool flagexists = false;
                            // A linear scan by path. A match means the row already exists, for
                            // example when the same file is imported twice.
                            foreach (FileDetailViewModel model in this.FolderListDetail)
                            {
                                if (model.FilePath == importpath)
                                {
                                    flagexists = true;
                                    break;
                                }
                            }
                            if (!flagexists)
                            {
                                IPhoneFileInfo fileinfo = mioper.GetFileInfo(importpath);
                                // Directories get folder type and an empty size. Files get a size
                                // string from GetFileSizeString. The new row inherits AppKey and
                                // FileSystem from the folder being shown.
                                this.FolderListDetail.Add(new FileDetailViewModel(importpath)
                                {
                                    FileName = fileinfo.Name,
                                    AppKey = this.currentFileModel.AppKey,
                                    FileSystem = this.currentFileModel.FileSystem,
                                    FileType = fileinfo.Type == FileType.Directory ? TypeOfFile.Folder : TypeOfFile.File,
                                    Father = this.currentFileModel,
                                    FileSize = fileinfo.Type == FileType.Directory ? "" : CommonTool.GetFileSizeString(fileinfo.Size, 0),
                                    EditDate = CommonTool.GetFileLastEditedTime(fileinfo.LastEdited.ToString(), this.ipod)
                                });
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Refresh the fileexplorer after delete event has been occurred.
        /// </summary>
        /// <param name="deletedpath"></param>
        public void RefreshAfterDeleted(List<string> deletedpath)
        {
            // For each deleted path, its row is removed only if the device no longer has the item.
            // A deleted folder also drops back, forward and recent entries at or under it, and
            // each of the three buttons is turned off if its list ends up empty.
            if (deletedpath != null && deletedpath.Count() > 0)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (this.iphone != null)
                    {
                        IPhone mioper = this.iphone;
                        if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
                        {
                            mioper = this.breakiphone;
                        }
                        foreach (string path in deletedpath)
                        {
                            foreach (FileDetailViewModel model in this.FolderListDetail)
                            {
                                if (model.FilePath == path)
                                {
                                    if (!mioper.ItemExists(path))
                                    {
                                        // Removing from FolderListDetail inside its own foreach is
                                        // followed by the break below, which ends that inner loop
                                        // before it advances again.
                                        this.FolderListDetail.Remove(model);
                                        if (model.FileType == TypeOfFile.Folder)
                                        {
                                            List<FileDetailViewModel> temp = new List<FileDetailViewModel>();
                                            foreach (FileDetailViewModel m in backwardHistory)
                                            {
                                                // Every history entry at or under the deleted folder
                                                // is dropped, so navigation cannot lead into a
                                                // folder that no longer exists; "/AB" stays when
                                                // "/A" is deleted.
                                                if (m.FilePath == path || m.FilePath.StartsWith(path + "/"))
                                                {
                                                    temp.Add(m);
                                                }
                                            }
                                            foreach (FileDetailViewModel m in temp)
                                            {
                                                if (backwardHistory.Contains(m))
                                                {
                                                    backwardHistory.Remove(m);
                                                }
                                            }
                                            // Entries are collected first and removed afterwards,
                                            // because removing from a list while enumerating it
                                            // throws.
                                            if (backwardHistory.Count() == 0)
                                            {
                                                this.BackwardEnabled = false;
                                            }
                                            temp.Clear();

                                            foreach (FileDetailViewModel m in forwardHistory)
                                            {
                                                if (m.FilePath == path || m.FilePath.StartsWith(path + "/"))
                                                {
                                                    temp.Add(m);
                                                }
                                            }
                                            foreach (FileDetailViewModel m in temp)
                                            {
                                                if (forwardHistory.Contains(m))
                                                {
                                                    forwardHistory.Remove(m);
                                                }
                                            }
                                            if (forwardHistory.Count() == 0)
                                            {
                                                this.ForwardEnabled = false;
                                            }
                                            temp.Clear();

                                            foreach (FileDetailViewModel m in browseHistory)
                                            {
                                                if (m.FilePath == path || m.FilePath.StartsWith(path + "/"))
                                                {
                                                    temp.Add(m);
                                                }
                                            }
                                            foreach (FileDetailViewModel m in temp)
                                            {
                                                if (browseHistory.Contains(m))
                                                {
                                                    browseHistory.Remove(m);
                                                }
                                            }
                                            // The recent list is also disabled when its only entry
                                            // is the folder now shown, since that entry would just
                                            // reopen the current place.
                                            if (browseHistory.Count() == 0 || (browseHistory.Count() == 1 && browseHistory.First().FilePath == this.CurrentFilePath))
                                            {
                                                this.RecordEnabled = false;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Refresh the fileexplorer after new the folder event occurred.
        /// </summary>
        /// <param name="newpath"></param>
        /// <param name="newname"></param>
        public void RefreshAfterNewFolder(string newpath, string newname)
        {
            // Adds a row for a new folder once the device reports that it exists. The name comes
            // from the caller, and the edit date comes from the device.
            if (!string.IsNullOrEmpty(newpath) && !string.IsNullOrEmpty(newname))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (this.iphone != null)
                    {
                        IPhone mioper = this.iphone;
                        if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
                        {
                            mioper = this.breakiphone;
                        }
                        // If the device does not report the new path, no row is added. The list
                        // then shows the folder only after the next refresh.
                        if (mioper.ItemExists(newpath))
                        {
                            IPhoneFileInfo fileinfo = mioper.GetFileInfo(newpath);
                            this.FolderListDetail.Add(new FileDetailViewModel(newpath)
                            {
                                FileName = newname,
                                AppKey = this.currentFileModel.AppKey,
                                FileSystem = this.currentFileModel.FileSystem,
                                Father = this.currentFileModel,
                                EditDate = CommonTool.GetFileLastEditedTime(fileinfo.LastEdited.ToString(), this.ipod)
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Refresh the fileexplorer after rename event occurred.
        /// </summary>
        /// <param name="olderpath"></param>
        /// <param name="newpath"></param>
        /// <param name="newname"></param>
        public void RefreshAfterRename(string olderpath, string newpath, string newname)
        {
            // Updates the existing row only when the old path is gone and the new one exists, so a
            // rename that did not take effect leaves the row unchanged.
            if (!string.IsNullOrEmpty(olderpath) && !string.IsNullOrEmpty(newpath) && !string.IsNullOrEmpty(newname))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (this.iphone != null)
                    {
                        IPhone mioper = this.iphone;
                        if (CurrentSystem == SystemType.JailBreakSystem || CurrentSystem == SystemType.SystemApp)
                        {
                            mioper = this.breakiphone;
                        }
                        foreach (FileDetailViewModel model in this.FolderListDetail)
                        {
                            if (model.FilePath == olderpath)
                            {
                                if (!mioper.ItemExists(olderpath) && mioper.ItemExists(newpath))
                                {
                                    var fileinfo = mioper.GetFileInfo(newpath);
                                    // The row object is updated in place rather than replaced. The
                                    // loop stops at the first matching row.
                                    model.FilePath = newpath;
                                    model.FileName = newname;
                                    model.EditDate = CommonTool.GetFileLastEditedTime(fileinfo.LastEdited.ToString(), this.ipod);
                                    break;
                                }
                            }
                        }
                    }
                });
            }
        }

        #endregion
        #region Helper Function about System operation.

        /// <summary>
        /// Switches to the plain file system. It clears all history, shows the common list with the
        /// edit buttons, lists the device root, opens the file-system sub-panel if it is closed,
        /// and closes any other sub-panel that is open.
        /// </summary>
        private void FileSystemMethod()
        {
            // History is cleared first, so the listing below starts with empty back and forward
            // stacks and an empty recent list.
            this.SetHistory(OpenFolderStyle.Special, null);
            this.CommonFileVisibility = Visibility.Visible;
            this.SummaryVisibility = Visibility.Collapsed;
            this.AppListVisibility = Visibility.Collapsed;
            this.BackUpFolderListVisibility = Visibility.Collapsed;
            this.OtherViewVisibility = Visibility.Collapsed;
            // Passing false makes import, rename, delete and new folder visible, and collapses the
            // SMS button.
            this.SetFunctionBTVisibility(false);
            this.mainWindow.filechildrenfirstbt.IsChecked = true;
            CurrentSystem = SystemType.FileSystem;
            // Reads ipod.FileSystem directly, so a device must be attached when this command runs.
            this.GetSystemInitFile(ipod, CurrentSystem);
            if (mainWindow.FileChildrenStack.Height == 0)
            {
                // A height of 0 means the panel is closed. Opening animates it from 0 to 245 over
                // 0.2 s, and closing runs from 245 back to 0.
                ChildrenHeightAnimation(true, true, true);
            }
            if (mainWindow.BreakChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, false, true);
            }
            if (mainWindow.BackupChildrenStack.Height != 0)
            {
                BackupChildrenHeightAimation(false, true);
            }
            if (mainWindow.MessageChildrenStack.Height != 0)
            {
                MessageChildrenHeightAimation(false, true);
            }
        }

        /// <summary>
        /// Same as FileSystemMethod, but for the jailbreak file system, with its own sub-panel and
        /// first child button.
        /// </summary>
        private void JailBreakSystemMethod()
        {
            this.SetHistory(OpenFolderStyle.Special, null);
            this.CommonFileVisibility = Visibility.Visible;
            this.SummaryVisibility = Visibility.Collapsed;
            this.AppListVisibility = Visibility.Collapsed;
            this.BackUpFolderListVisibility = Visibility.Collapsed;
            this.OtherViewVisibility = Visibility.Collapsed;
            this.SetFunctionBTVisibility(false);
            this.mainWindow.breakfilechildrenfirstbt.IsChecked = true;
            CurrentSystem = SystemType.JailBreakSystem;
            GetSystemInitFile(ipod, CurrentSystem);

            // The arguments choose the panel: true as the second argument is the file-system
            // panel, false is the jailbreak panel.
            if (mainWindow.FileChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, true, true);
            }
            if (mainWindow.BreakChildrenStack.Height == 0)
            {
                ChildrenHeightAnimation(true, false, true);
            }
            if (mainWindow.BackupChildrenStack.Height != 0)
            {
                BackupChildrenHeightAimation(false, true);
            }
            if (mainWindow.MessageChildrenStack.Height != 0)
            {
                MessageChildrenHeightAimation(false, true);
            }
        }

        /// <summary>
        /// Shows the app lists and closes every sub-panel. The lists are loaded through the refresh
        /// popup only when neither has been loaded. Otherwise only their selections are cleared.
        /// </summary>
        private void AppSystemMethod()
        {
            this.SetHistory(OpenFolderStyle.Special, null);
            this.AppListVisibility = Visibility.Visible;
            this.CommonFileVisibility = Visibility.Collapsed;
            this.BackUpFolderListVisibility = Visibility.Collapsed;
            this.OtherViewVisibility = Visibility.Collapsed;
            this.SummaryVisibility = Visibility.Collapsed;
            this.SetFunctionBTVisibility(false);
            if (mainWindow.FileChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, true, true);
            }
            if (mainWindow.BreakChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, false, true);
            }
            if (mainWindow.BackupChildrenStack.Height != 0)
            {
                BackupChildrenHeightAimation(false, true);
            }
            if (mainWindow.MessageChildrenStack.Height != 0)
            {
                MessageChildrenHeightAimation(false, true);
            }
            // CurrentSystem becomes UserApp even though system app entries are also shown.
            // OpenFolder uses each item's own FileSystem, so a system app entry still opens
            // through the SystemApp branch.
            CurrentSystem = SystemType.UserApp;
            if (!UserAppListExist && !SystemAppListExist)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(RefreshAllAppList));
            }
            else
            {
                // Clearing the selections means the first click after returning to the app view
                // selects a new entry rather than one left from before.
                mainWindow.UserAppView.SelectedItems.Clear();
                mainWindow.SystemAppView.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Shows the local backups of the connected device and closes every sub-panel. The edit
        /// buttons are hidden, and the backup button shows the right-pointing arrow until a backup
        /// is opened.
        /// </summary>
        private void BackupSystemMethod()
        {
            this.SetHistory(OpenFolderStyle.Special, null);
            this.BackUpFolderListVisibility = Visibility.Visible;
            this.CommonFileVisibility = Visibility.Collapsed;
            this.SummaryVisibility = Visibility.Collapsed;
            this.AppListVisibility = Visibility.Collapsed;
            this.OtherViewVisibility = Visibility.Collapsed;
            // Passing true hides import, rename, delete and new folder.
            this.SetFunctionBTVisibility(true);
            CurrentSystem = SystemType.BackUpSystem;
            mainWindow.backupchildrenfirstbt.IsChecked = true;
             // When called on the UI thread, the dispatcher calls inside GetBackFolderlist run
             // directly, so the scan finishes before this method continues.
             GetBackFolderlist();
            if (mainWindow.FileChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, true, true);
            }
            if (mainWindow.BreakChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, false, true);
            }
            if (mainWindow.BackupChildrenStack.Height != 0)
            {
                BackupChildrenHeightAimation(false, true);
            }
            if (mainWindow.MessageChildrenStack.Height != 0)
            {
                MessageChildrenHeightAimation(false, true);
            }
            // GetTopFolders switches this image to the down arrow when a backup is opened.
            mainWindow.backupsystembutton.TipPressImage = "/Resources/Image/MainWindow/LeftFather/right_arrow.png";
        }

        /// <summary>
        /// Shows the message view for the connected device, opening the message sub-panel if it is
        /// closed. History and function buttons are left untouched.
        /// </summary>
        private void MessageSystemMethod()
        {
            SetOtherViewContent(true);
            this.OtherViewVisibility = Visibility.Visible;
            this.BackUpFolderListVisibility = Visibility.Collapsed;
            this.CommonFileVisibility = Visibility.Collapsed;
            this.SummaryVisibility = Visibility.Collapsed;
            this.AppListVisibility = Visibility.Collapsed;
            // With MessageSystem current, ReloadMethod and the list commands match none of their
            // branches.
            CurrentSystem = SystemType.MessageSystem;
            if (mainWindow.FileChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, true, true);
            }
            if (mainWindow.BreakChildrenStack.Height != 0)
            {
                ChildrenHeightAnimation(false, false, true);
            }
            if (mainWindow.BackupChildrenStack.Height != 0)
            {
                BackupChildrenHeightAimation(false, true);
            }
            if (mainWindow.MessageChildrenStack.Height == 0)
            {
                MessageChildrenHeightAimation(true, true);
            }
        }

        /// <summary>
        /// Loads device details into the summary view when a DeviceInfoViewModel exists, then shows
        /// the summary and shows the edit buttons. With Connecting true, as from OnIpodFinished,
        /// open sub-panels collapse with zero duration. With Connecting false, they collapse with
        /// the 0.2 s animation.
        /// </summary>
        private void SummaryMethod(string Serialnumber, bool Connecting)
        {
            //获取设备信息。
            if (deviceInfoVM != null)
            {
                deviceInfoView.DataContext = deviceInfoVM;
                deviceInfoVM.LoadDeviceInfo();
            }

            this.SummaryVisibility = Visibility.Visible;
            this.AppListVisibility = Visibility.Collapsed;
            this.BackUpFolderListVisibility = Visibility.Collapsed;
            this.CommonFileVisibility = Visibility.Collapsed;
            this.OtherViewVisibility = Visibility.Collapsed;
            this.SetFunctionBTVisibility(false);
            // Both arms close the same four panels and differ only in whether the height change is
            // animated.
            if (!Connecting)
            {
                if (mainWindow.FileChildrenStack.Height != 0)
                {
                    ChildrenHeightAnimation(false, true, true);
                }
                if (mainWindow.BreakChildrenStack.Height != 0)
                {
                    ChildrenHeightAnimation(false, false, true);
                }
                if (mainWindow.BackupChildrenStack.Height != 0)
                {
                    BackupChildrenHeightAimation(false, true);
                }
                if (mainWindow.MessageChildrenStack.Height != 0)
                {
                    MessageChildrenHeightAimation(false, true);
                }
            }
            else
            {
                if (mainWindow.FileChildrenStack.Height != 0)
                {
                    ChildrenHeightAnimation(false, true, false);
                }
                if (mainWindow.BreakChildrenStack.Height != 0)
                {
                    ChildrenHeightAnimation(false, false, false);
                }
                if (mainWindow.BackupChildrenStack.Height != 0)
                {
                    BackupChildrenHeightAimation(false, false);
                }
                if (mainWindow.MessageChildrenStack.Height != 0)
                {
                    MessageChildrenHeightAimation(false, false);
                }
            }
        }
        #endregion

        #region Helper Function for Backup.

        /// <summary>
        /// Manifest-backed reader for the backup that is currently open. GetBackUpManager replaces
        /// it, and backup listing, the backup shortcuts and backup export read it.
        /// </summary>
        private BackupFileManager backupfilemanager;

        /// <summary>
        /// Process the backup device task.
        /// </summary>
        private void BackupDeviceMethod()
        {
            // Runs only while a device is attached and only after OK is chosen in the confirmation
            // dialog.
            if (ipod != null)
            {
                string message = LanguageResManager.GetResourceValue("MainWindowModel_MSG_AboutToBackup");
                MessageViewModel messageview = new MessageViewModel(message, ButtonType.OkCancel);
                new MessageView() { Owner = MainWindowManager.getInstence().MainWindowObject, DataContext = messageview, Topmost = true }.ShowDialog();
                if (messageview.DiaResult != null && (bool)messageview.DiaResult)
                {
                    // An empty SerialNumberForHashing ends the method without a message.
                    string serialnumber = ipod.DeviceInfo.SerialNumberForHashing;
                    if (!string.IsNullOrEmpty(serialnumber))
                    {
                        BREncryption brencryption = new BREncryption(ipod);
                        // A device with backup encryption turned on is not backed up. A notice is
                        // shown instead.
                        bool isencryption = brencryption.CheckDeviceBackUpEncryption();
                        if (!isencryption)
                        {
                            DeviceBackUp backup = new DeviceBackUp(serialnumber, PipeType.BackUp);
                            var progress = new SingleBarProgress();
                            var progressviewmodel = new SingleBarProgressViewModel(serialnumber, ipod, backup, progress, this);
                            progress.DataContext = progressviewmodel;
                            progress.Owner = mainWindow;
                            progress.ShowDialog();
                        }
                        else
                        {
                            CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_CancelSettingForBackup"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process the delete backfolder task.
        /// </summary>
        private void DeleteBackupFolderMethod()
        {
            // Deletes the selected local backup folders after confirmation, using each entry's
            // LoacalPath. It runs only while the backup system is current.
            if (mainWindow.BackupFolderListView.SelectedItems == null || mainWindow.BackupFolderListView.SelectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            string message = LanguageResManager.GetResourceValue("MainWindowModel_MSG_Confirm");
            MessageViewModel messageview = new MessageViewModel(message, ButtonType.YesNO);
            new MessageView() { Owner = MainWindowManager.getInstence().MainWindowObject, DataContext = messageview, Topmost = true }.ShowDialog();
            {
                // Both a Yes answer and the backup system being current are required. Either
                // missing ends the method silently.
                if (messageview.DiaResult != null && (bool)messageview.DiaResult && CurrentSystem == SystemType.BackUpSystem)
                {
                    List<string> deletepath = new List<string>();
                    foreach (object obj in mainWindow.BackupFolderListView.SelectedItems)
                    {
                        if (obj is FileDetailViewModel)
                        {
                            FileDetailViewModel model = obj as FileDetailViewModel;
                            // Deletion works on local disk paths, not on device paths.
                            deletepath.Add(model.LoacalPath);
                        }
                    }
                    if (deletepath.Count() > 0)
                    {
                        AbstractProcedure recover = new DeleteFileSystem(serialnumber, deletepath, true);
                        var processview = new ProcedureView();
                        var processviewmodel = new ProcedureViewModel(processview, this, deletepath);
                        processview.DataContext = processviewmodel;
                        processview.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Process the reloa backfolder task.
        /// </summary>
        private void ReloadBackupFolderMethod()
        {
            // Outside the backup system this command does nothing.
            if (CurrentSystem == SystemType.BackUpSystem)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(this.RefreshBackupFolder));
            }
        }

        /// <summary>
        /// Relists the current backup folder on a worker thread. A top-level folder is reopened by
        /// its Tag, and deeper folders are listed from the manifest. The popup is then closed on
        /// the UI thread.
        /// </summary>
        private void RefreshBackupCommonFolder(object sender)
        {
            Thread myth = new Thread(new ThreadStart(() =>
            {
                if (currentFileModel.IsTopFile)
                {
                    GetTopFolders(currentFileModel.Tag);
                }
                else
                {
                    this.GetChildrenOfDomain(currentFileModel);
                }
                //close the messageview.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            }));
            myth.Start();
        }

        /// <summary>
        /// Rescans the local backup folders on a worker thread and closes the popup when done.
        /// </summary>
        private void RefreshBackupFolder(object sender)
        {
            Thread myth = new Thread(new ThreadStart(() =>
            {
                this.GetBackFolderlist();
                //close the messageview.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            }));
            myth.Start();
        }

        /// <summary>
        /// New the backup folder and refresh UI.
        /// </summary>
        /// <param name="newpath"></param>
        public void RefreshAfterNewBackup(string newpath)
        {
            // Adds a row for a newly created local backup. The visible name is its creation time,
            // formatted as year-month-day hours:minutes:seconds, and Tag is the folder name that
            // GetTopFolders later uses to open it.
            if (Directory.Exists(newpath))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    var newbackupinfo = new System.IO.FileInfo(newpath);
                    // Every backup row shares the path "/backupfolder". Rows are told apart by Tag
                    // and LoacalPath.
                    FileDetailViewModel Filemodel = new FileDetailViewModel("/backupfolder")
                    {
                        FileName = newbackupinfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        IsSpecialFile = true,
                        FileType = TypeOfFile.Folder,
                        LoacalPath = newpath,
                        FileSystem = SystemType.BackUpSystem,
                        Tag = newbackupinfo.Name
                    };
                    BackupFoldersListDetail.Add(Filemodel);
                });
            }
        }

        /// <summary>
        /// delete the backup folder and refresh UI
        /// </summary>
        /// <param name="path"></param>
        public void RefreshAfterDeleteBackupFolder(string path)
        {
            // Removes the row for a deleted backup folder, but only once the folder is really gone
            // from disk.
            if (!Directory.Exists(path))
            {
                foreach (FileDetailViewModel items in this.BackupFoldersListDetail)
                {
                    if (items.LoacalPath == path)
                    {
                        // Invoke returns only after the removal, and the break then ends the loop
                        // before the enumerator sees the changed collection.
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            BackupFoldersListDetail.Remove(items);
                        });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the manifest database of the named local backup. If it yields any entries,
        /// backupfilemanager is replaced with a manager over that data. An empty name, no device,
        /// or no data leave the field as it was.
        /// </summary>
        private void GetBackUpManager(string foldername)
        {
            if (!string.IsNullOrEmpty(foldername) && ipod != null)
            {
                ManifestDataManage manusymanage = new ManifestDataManage(ipod, foldername);
                Dictionary<string, List<ManifestDataModel>> data = manusymanage.ReadManifestDataBase();
                // Data are grouped into lists under string keys, as ReadManifestDataBase returns
                // them.
                if (data != null && data.Count > 0)
                {
                    backupfilemanager = new BackupFileManager(data, serialnumber);
                }
            }
        }


        /// <summary>
        /// get the folderlist for backupfolder.
        /// </summary>    
        private void GetBackFolderlist()
        {
            // Scans local backups for folders that belong to the connected device, with a wait
            // cursor while it runs. The list is cleared first, so a rescan never duplicates rows.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Wait;
                BackupFoldersListDetail.Clear();
            });
            string serialnumber = "";
            if (this.ipod != null)
            {
                serialnumber = this.ipod.DeviceInfo.SerialNumberForHashing;
            }
            // The path returned ends with the device serial.
            string mainFolderPath = HelperClass.CreateInfoPlistOutPutPath(serialnumber);
            // Cutting off the serial's length gives the parent folder to scan. For example, for
            // "D:\B\abcd" and serial "abcd", four characters are removed and "D:\B\" is scanned.
            string cigdesktop = mainFolderPath.Substring(0, mainFolderPath.Count() - serialnumber.Count());
            foreach (string item in Directory.GetDirectories(cigdesktop))
            {
                // GetDirectories returns full paths, so this prefix test accepts the device folder
                // itself and siblings that only extend its name, such as "D:\B\abcd-2".
                if (item.StartsWith(mainFolderPath))
                {
                    string plistpath = item + "//Info.plist";
                    if (System.IO.File.Exists(plistpath))
                    {
                        // A plist that fails to load is logged and treated as empty. That folder
                        // then has no owner value and is not listed for a connected device.
                        Dictionary<string, object> plist = null;
                        try
                        {
                            plist = PListReadWrite.readPlist(plistpath) as Dictionary<string, object>;
                        }
                        catch (Exception error)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message), LogMessager.LogMessageType.ERROR);
                        }
                        string newstr1 = "";
                        // The owner is "Target Identifier" when present, otherwise "Unique
                        // Identifier" in lower case. The folder is listed only when this value
                        // equals the serial exactly. With no device the serial is empty, so only
                        // plists with neither key would match.
                        if (plist != null && plist.Count > 0)
                        {
                            if (plist.ContainsKey("Target Identifier"))
                            {
                                newstr1 = plist["Target Identifier"].ToString();
                            }
                            else if (plist.ContainsKey("Unique Identifier"))
                            {
                                newstr1 = plist["Unique Identifier"].ToString().ToLower();
                            }
                        }
                        // Each matching folder is added as a special entry, which OpenFolder
                        // treats as a whole backup to open at its top level.
                        if (serialnumber == newstr1)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                System.IO.FileInfo newbackupinfo = new System.IO.FileInfo(item);
                                FileDetailViewModel Filemodel = new FileDetailViewModel("/backupfolder")
                                {
                                    FileName = newbackupinfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    IsSpecialFile = true,
                                    FileType = TypeOfFile.Folder,
                                    FileSystem = SystemType.BackUpSystem,
                                    Tag = newbackupinfo.Name,
                                    LoacalPath = item
                                };
                                BackupFoldersListDetail.Add(Filemodel);
                            });
                        }
                    }
                }
            }
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Arrow;
            });
        }

        /// <summary>
        /// Opens a backup at its top level. currentFileModel is reset to a top-file "/" tagged with
        /// the backup folder name, backupfilemanager is loaded from that backup, and the children
        /// of the root manifest model are listed. It may run on a worker, and every UI change goes
        /// through the dispatcher.
        /// </summary>
        private void GetTopFolders(string foldername)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                CommonFileVisibility = Visibility.Visible;
                OtherViewVisibility = Visibility.Collapsed;
                ShowSmsBTVisibility = Visibility.Collapsed;
            });
            if (this.ipod != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    mainWindow.Cursor = Cursors.Wait;
                });
                // IsTopFile tells RecordMethod and RefreshBackupCommonFolder to rebuild this level
                // by Tag, not from the manifest.
                var initFile = new FileDetailViewModel("/") { IsTopFile = true, FileSystem = SystemType.BackUpSystem, Tag = foldername };
                this.currentFileModel = initFile;
                this.CurrentFilePath = initFile.FilePath;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.FolderListDetail.Clear();
                });
                GetBackUpManager(foldername);
                if (backupfilemanager != null)
                {
                    // A root model with path "/" and an empty domain asks the manager for the
                    // top-level entries.
                    ManifestDataModel topmodel = new ManifestDataModel()
                    {
                        FilePath = "/",
                        FileName = "topfile",
                        FileDomain = ""
                    };
                    foreach (ManifestDataModel item in backupfilemanager.GetChildrenByModel(topmodel))
                    {
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            // An entry is a folder when the backup holds no file for it and its
                            // size is 0. With IsFileExist false and size 0 it becomes a folder
                            // with an empty size; with size 1200 it is a file with a formatted
                            // size.
                            FolderListDetail.Add(new FileDetailViewModel(item.FilePath)
                            {
                                Father = initFile,
                                Tag = foldername,
                                FileName = item.FileName,
                                FilePath = item.FilePath,
                                FileType = (!item.IsFileExist && item.FileSize == 0) ? TypeOfFile.Folder : TypeOfFile.File,
                                DomainKey = item.FileDomain,
                                FileSystem = SystemType.BackUpSystem,
                                ManifestModel = item,
                                EditDate = item.EditTime,
                                FileSize = (!item.IsFileExist && item.FileSize == 0) ? "" : CommonTool.GetFileSizeString(item.FileSize, 0)
                            });
                            // The backup sub-panel opens and the arrow flips while the first entry
                            // is added. The height check keeps later entries from restarting the
                            // animation.
                            if (mainWindow.BackupChildrenStack.Height == 0)
                            {
                                BackupChildrenHeightAimation(true, true);
                            }
                            mainWindow.backupsystembutton.TipPressImage = "/Resources/Image/MainWindow/LeftFather/down_arrow.png";
                        });
                    }
                }
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    mainWindow.backupchildrenfirstbt.IsChecked = true;
                    mainWindow.Cursor = Cursors.Arrow;
                });
            }
        }

        /// <summary>
        /// Lists a backup folder from the manifest and makes it the current folder. The SMS folder
        /// switches the content area to the other view and, after listing, loads the SMS view.
        /// Every other folder shows the common list. A null folder only resets the view to the
        /// common list.
        /// </summary>
        private void GetChildrenOfDomain(FileDetailViewModel folder)
        {
            if (folder != null && folder.FilePath.EndsWith("Home/Library/SMS"))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    CommonFileVisibility = Visibility.Collapsed;
                    OtherViewVisibility = Visibility.Visible;
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    CommonFileVisibility = Visibility.Visible;
                    OtherViewVisibility = Visibility.Collapsed;
                });
            }
            if (folder != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    mainWindow.Cursor = Cursors.Wait;
                });
                // currentFileModel and CurrentFilePath change before listing, so refresh, export
                // and navigation refer to this folder.
                this.currentFileModel = folder;
                this.CurrentFilePath = folder.FilePath;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    FolderListDetail.Clear();
                });
                if (backupfilemanager != null)
                {
                    // Children come from folder.ManifestModel. Each child keeps the folder's Tag,
                    // so deeper levels still know which backup they belong to.
                    foreach (ManifestDataModel item in backupfilemanager.GetChildrenByModel(folder.ManifestModel))
                    {
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            this.FolderListDetail.Add(new FileDetailViewModel(item.FilePath)
                            {
                                Father = folder,
                                Tag = folder.Tag,
                                FileName = item.FileName,
                                FilePath = item.FilePath,
                                FileType = (!item.IsFileExist && item.FileSize == 0) ? TypeOfFile.Folder : TypeOfFile.File,
                                DomainKey = item.FileDomain,
                                FileSystem = SystemType.BackUpSystem,
                                ManifestModel = item,
                                EditDate = item.EditTime,
                                FileSize = (!item.IsFileExist && item.FileSize == 0) ? "" : CommonTool.GetFileSizeString(item.FileSize, 0)
                            });
                        });
                    }
                }
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    // The matching backup sub-button is checked once the listing has finished.
                    GetBackChildrenChecked(folder);
                    mainWindow.Cursor = Cursors.Arrow;
                });
            }
            // Runs after the listing, because ShowSms searches FolderListDetail for the SMS
            // database entry.
            if (folder != null && folder.FilePath.EndsWith("Home/Library/SMS"))
            {
                ShowSms();
            }
        }

        #endregion

        #region Helper Function for Predone.

        /// <summary>
        /// Set history stack in predone folder.
        /// </summary>
        /// <param name="style">The type we want to operate.</param>
        /// <param name="historyfolder">The folder to push into the history.</param>
        private void SetHistory(OpenFolderStyle style, FileDetailViewModel historyfolder)
        {
            // Brings the three history lists and the back, forward and recent buttons up to date
            // after a navigation step. Some callers push or pop entries themselves before calling,
            // so each style only completes its own step.
            switch (style)
            {
                // Opening a folder pushes its parent, which is the folder being left, clears the
                // forward stack and records the parent as the newest recent entry. For example, at
                // "/A", opening "/A/B" pushes "/A"; Back then lists "/A" and removes it from the
                // stack.
                case OpenFolderStyle.OpenFolder:
                    backwardHistory.Add(historyfolder);
                    if (backwardHistory.Count > 0 && !this.BackwardEnabled)
                    {
                        this.BackwardEnabled = true;
                    }
                    forwardHistory.Clear();
                    this.ForwardEnabled = false;

                    //Begin to insert the history which will be stored to database.
                    this.InsertHistory(historyfolder);
                    //End.
                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // Opening an app or a whole backup from a list view pushes a fresh model instead
                // of a folder. Nothing is added to the recent list.
                case OpenFolderStyle.OpenAppIcon:
                    FileDetailViewModel appmodel = new FileDetailViewModel();
                    backwardHistory.Add(appmodel);
                    if (backwardHistory.Count > 0 && !this.BackwardEnabled)
                    {
                        this.BackwardEnabled = true;
                    }
                    forwardHistory.Clear();
                    this.ForwardEnabled = false;
                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // For shortcuts, the caller has already pushed the back entry and the recent
                // entry, so only the forward stack is cleared and the buttons refreshed.
                case OpenFolderStyle.ShortCut:
                    if (backwardHistory.Count() > 0 && !this.BackwardEnabled)
                    {
                        this.BackwardEnabled = true;
                    }
                    forwardHistory.Clear();
                    this.ForwardEnabled = false;

                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // A recent-list pick behaves like a shortcut, because RecordMethod has already
                // pushed both entries.
                case OpenFolderStyle.History:
                    if (backwardHistory.Count() > 0 && !this.BackwardEnabled)
                    {
                        this.BackwardEnabled = true;
                    }
                    forwardHistory.Clear();
                    this.ForwardEnabled = false;
                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // Removes the entry just listed from the end of forwardHistory. ForwardMethod has
                // already pushed the folder being left onto the back stack.
                case OpenFolderStyle.Forward:
                    if (this.forwardHistory.Count() > 0)
                    {
                        this.forwardHistory.RemoveAt(this.forwardHistory.Count() - 1);
                    }
                    if (this.forwardHistory.Count() == 0)
                    {
                        this.ForwardEnabled = false;
                    }

                    if (backwardHistory.Count > 0 && !this.BackwardEnabled)
                    {
                        this.BackwardEnabled = true;
                    }
                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // Removes the entry just listed from the end of backwardHistory, and enables
                // Forward now that BackwardMethod has filled it.
                case OpenFolderStyle.Backward:
                    if (this.backwardHistory.Count() > 0)
                    {
                        this.backwardHistory.RemoveAt(this.backwardHistory.Count() - 1);
                    }
                    if (this.backwardHistory.Count() == 0)
                    {
                        this.BackwardEnabled = false;
                    }

                    if (forwardHistory.Count > 0 && !this.ForwardEnabled)
                    {
                        this.ForwardEnabled = true;
                    }
                    if (browseHistory.Count() > 0 && !this.RecordEnabled)
                    {
                        this.RecordEnabled = true;
                    }
                    break;
                // Switching systems or opening an app list clears all three lists and turns off
                // all three buttons.
                case OpenFolderStyle.Special:
                case OpenFolderStyle.UserAppList:
                case OpenFolderStyle.SystemAppList:
                    //清除4个与history相关的变量。
                    this.forwardHistory.Clear();
                    this.backwardHistory.Clear();
                    this.ForwardEnabled = false;
                    this.BackwardEnabled = false;
                    //这个是最近浏览记录，左下角的。
                    this.browseHistory.Clear();
                    this.RecordEnabled = false;
                    break;
            }
        }

        #endregion

        #region Helper Function about Application.

        /// <summary>
        /// True while the system app list is being filled. Together with loadingUserApp, it decides
        /// when the refresh popup is closed.
        /// </summary>
        private bool loadingSystemApp;

        /// <summary>
        /// True while the user app list or its icons are being filled.
        /// </summary>
        private bool loadingUserApp;

        /// <summary>
        /// Click the "app" button call function.
        /// </summary>
        private void listAllApp()
        {
            // Loads apps only while the user list has not been loaded, through the refresh popup.
            if (!UserAppListExist)
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(RefreshAllAppList));
            }
        }

        /// <summary>
        /// The job function for listAllApp.
        /// </summary>
        private void RefreshAllAppList(object sender)
        {
            // Fills the user app list on one worker and, for a jailbroken device, the system app
            // list on another. Each list first gets placeholder icons; a second worker per list
            // then sets the real icons one at a time on the UI thread. A worker that finishes and
            // finds both loading flags clear closes the popup.
            Thread myth = new Thread(new ThreadStart(() =>
            {
                this.loadingUserApp = true;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.UserAppListDetail.Clear();
                });
                List<ApplicationEntry> list = null;
                List<ApplicationEntry> applist = null;
                if (this.ipod != null)
                {
                    // The installed apps come from ParseAppList. The list shown is the result
                    // VerifyAppInfo returns from them.
                    applist = this.ipod.ApplicationManager.ParseAppList();
                }
                if (applist != null)
                {
                    //添加方法(应用通配表添加)
                    VerifyAppInfo apinfo = new VerifyAppInfo(this.ipod);
                    list = apinfo.StartVerifyApp(applist);
                    applist.Clear();
                }
                if (list != null && list.Count() > 0)
                {
                    foreach (var item in list)
                    {
                        // A disconnect sets ipod to null, which stops adding entries part-way.
                        if (this.ipod == null)
                        {
                            break;
                        }
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            FileDetailViewModel model = new FileDetailViewModel(string.Empty)
                            {
                                FileName = item.AppName,
                                AppKey = item.AppKey,
                                IsSpecialFile = true,
                                FileType = TypeOfFile.Folder,
                                AppEntry = item,
                                AppVersion = item.Version,
                                FileSystem = SystemType.UserApp,
                                AppIconBytes = item.AppIcon,
                                AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default.png"))//应用程序的图标目前手动指定
                            };
                            this.UserAppListDetail.Add(model);
                        });
                    }
                    // Icons are set on a separate worker, so the list appears before all icons are
                    // decoded. Each assignment runs on the UI thread, where the bound items live.
                    Thread threadinfo2 = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            foreach (var items in this.UserAppListDetail)
                            {
                                if (this.ipod == null)
                                {
                                    break;
                                }
                                //手动赋值图标
                                if (items.AppIconBytes!=null && items.AppIconBytes.Length>0)
                                {
                                    Application.Current.Dispatcher.Invoke((Action)delegate
                                    {
                                        items.AppIcon = ImageHelper.GetIconBitMapSource(items.AppIconBytes, true);
                                    });
                                }
                                else
                                {
                                    Application.Current.Dispatcher.Invoke((Action)delegate
                                    {
                                        items.AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
                                    });
                                }
                            }
                            // The list is marked loaded even when the loop stopped early because
                            // the device went away.
                            UserAppListExist = true;
                            this.loadingUserApp = false;
                        }
                        catch
                        {
                            // Any failure marks both lists unloaded and clears both loading flags.
                            // The next visit to the app view then reloads everything, and the
                            // popup can still close.
                            this.SystemAppListExist = false;
                            this.UserAppListExist = false;
                            this.loadingUserApp = false;
                            this.loadingSystemApp = false;
                        }
                        // The popup closes only from a worker that finds neither list still
                        // loading.
                        if (!this.loadingSystemApp && !this.loadingUserApp)
                        {
                            MessageViewModel messageviewmodel = sender as MessageViewModel;
                            if (messageviewmodel != null && messageviewmodel.MessageViewObject != null)
                            {
                                Application.Current.Dispatcher.Invoke((Action)delegate
                                {
                                    messageviewmodel.MessageViewObject.Close();
                                });
                            }
                        }
                    }));
                    threadinfo2.Start();
                }
                else
                {
                    // An empty app list still counts as loaded, so AppSystemMethod does not reload
                    // it on the next visit.
                    UserAppListExist = true;
                    this.loadingUserApp = false;
                    if (!this.loadingSystemApp && !this.loadingUserApp)
                    {
                        //设置关闭窗体的动作。
                        MessageViewModel messageviewmodel = sender as MessageViewModel;
                        if (messageviewmodel != null && messageviewmodel.MessageViewObject != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                messageviewmodel.MessageViewObject.Close();
                            });
                        }
                    }
                }
            }));
            myth.Start();
            // Checked on the calling thread right after the user worker starts. Only a jailbroken
            // device starts the system app worker.
            if (this.ipod != null)
            {
                if (this.ipod.IsJailbreaked)
                {
                    ThreadStart labelthread = new ThreadStart(() =>
                    {
                        // Raised at the start of the system worker and cleared by its icon worker.
                        this.loadingSystemApp = true;
                        //判断有无越狱，有越狱的情况下，加载数据。
                        string systemappfilepath = "/Applications";
                        FileDetailViewModel systemappfolder = new FileDetailViewModel(systemappfilepath)
                        {
                            FileType = TypeOfFile.Folder,
                            IsSpecialFile = true,
                            FileName = "SystemApplication",
                            FileSystem = SystemType.SystemApp
                        };
                        // Loading the system list also moves currentFileModel and CurrentFilePath
                        // to /Applications, with type SystemApp.
                        this.CurrentFilePath = systemappfolder.FilePath;
                        this.currentFileModel = systemappfolder;

                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            this.SystemAppListDetail.Clear();
                        });
                        // Folders under /Applications become entries named and keyed from their
                        // Info.plist. Plain files are added after all folders, keep their own
                        // names and have no key.
                        foreach (var items in this.GetAllFolder(systemappfolder.FilePath, SystemType.JailBreakSystem))
                        {
                            FileDetailViewModel foldersmodel;
                            // Name and key are read on the worker, before the dispatcher call,
                            // because reading them copies a file from the device.
                            string[] AppNameAndKey = GetSystemAppNameAndKey(items);
                            string AppName = AppNameAndKey[0];
                            string AppKey = AppNameAndKey[1];
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                foldersmodel = new FileDetailViewModel(items.FilePath)
                                {
                                    FileName = AppName,
                                    IsSpecialFile = true,
                                    Father = systemappfolder,
                                    FileSystem = systemappfolder.FileSystem,
                                    AppKey = AppKey,
                                    AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default.png"))
                                };
                                this.SystemAppListDetail.Add(foldersmodel);
                            });
                        }
                        foreach (var items in this.GetAllFile(systemappfolder.FilePath, SystemType.JailBreakSystem))
                        {
                            FileDetailViewModel filemodel;
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                filemodel = new FileDetailViewModel(items.FilePath)
                                {
                                    FileName = items.FileName,
                                    IsSpecialFile = true,
                                    Father = systemappfolder,
                                    FileType = TypeOfFile.File,
                                    FileSystem = systemappfolder.FileSystem,
                                    AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default.png"))
                                };
                                this.SystemAppListDetail.Add(filemodel);
                            });
                        }
                        // Icons are chosen by key when one is known and by name otherwise; both
                        // lookups fall back to a default image.
                        Thread threadinfo = new Thread(() =>
                        {
                            try
                            {
                                foreach (var items in this.SystemAppListDetail)
                                {
                                    if (this.ipod == null)
                                    {
                                        break;
                                    }
                                    // Pauses 50 ms per entry, so for example 40 entries add about
                                    // 2 s before the list is marked loaded.
                                    Thread.Sleep(50);
                                    //手动赋值图标
                                    Application.Current.Dispatcher.Invoke((Action)delegate
                                    {
                                        if (string.IsNullOrEmpty(items.AppKey))
                                        {
                                            items.AppIcon = GetSystemAppIconFromName(items.FileName);
                                        }
                                        else
                                        {
                                            items.AppIcon = GetSystemAppIcon(items.AppKey);
                                        }
                                    });
                                }
                                SystemAppListExist = true;
                                loadingSystemApp = false;
                            }
                            catch
                            {
                                this.SystemAppListExist = false;
                                this.UserAppListExist = false;
                                this.loadingUserApp = false;
                                this.loadingSystemApp = false;
                            }
                            if (!this.loadingSystemApp && !this.loadingUserApp)
                            {
                                //设置关闭窗体的动作。
                                MessageViewModel messageviewmodel = sender as MessageViewModel;
                                if (messageviewmodel != null && messageviewmodel.MessageViewObject != null)
                                {
                                    Application.Current.Dispatcher.Invoke((Action)delegate
                                    {
                                        messageviewmodel.MessageViewObject.Close();
                                    });
                                }
                            }
                        });
                        threadinfo.Start();
                    });
                    Thread myth1 = new Thread(labelthread);
                    myth1.Start();
                }
            }
        }

        /// <summary>
        /// Returns a bundled image for two known names. Any other name, including an empty one,
        /// gets the default image.
        /// </summary>
        private BitmapSource GetSystemAppIconFromName(string appname)
        {
            if (!string.IsNullOrEmpty(appname))
            {
                if (appname == "Cydia")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Cydia.png"));
                }
                else if (appname == "Loader")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Loader.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
                }
            }
            else
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
            }
        }

        /// <summary>
        /// Maps known bundle identifiers to bundled images, using exact and case-sensitive
        /// comparisons. Any other key, including an empty one, gets the default image. Two
        /// different keys share the Videos image.
        /// </summary>
        private BitmapSource GetSystemAppIcon(string appkey)
        {
            if (!string.IsNullOrEmpty(appkey))
            {
                if (appkey == "com.apple.AdSheetPhone")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/iAd.png"));
                }
                else if (appkey == "com.apple.AppStore")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/AppStore.png"));
                }
                else if (appkey == "com.apple.camera")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Camera.png"));
                }
                else if (appkey == "com.apple.gamecenter" || appkey == "com.apple.gamecenter.GameCenterUIService")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Game Center.png"));
                }
                else if (appkey == "com.apple.Maps")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Maps.png"));
                }
                else if (appkey == "com.apple.videos")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Videos.png"));
                }
                else if (appkey == "com.apple.Preferences")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Settings.png"));
                }
                else if (appkey == "com.apple.Photo-Booth")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Photo Booth.png"));
                }
                else if (appkey == "com.apple.reminders")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Reminders.png"));
                }
                else if (appkey == "com.apple.Music")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Music.png"));
                }
                else if (appkey == "com.apple.mobiletimer")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Clock.png"));
                }
                else if (appkey == "com.apple.MobileStore")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/iTunes.png"));
                }
                else if (appkey == "com.apple.mobileslideshow")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Photos.png"));
                }
                else if (appkey == "com.apple.mobilesafari")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Safari.png"));
                }
                else if (appkey == "com.apple.MobileSMS")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Messages.png"));
                }
                else if (appkey == "com.apple.mobilenotes")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Notes.png"));
                }
                else if (appkey == "com.apple.mobilemail")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Mail.png"));
                }
                else if (appkey == "com.apple.mobilecal")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Calendar.png"));
                }
                else if (appkey == "com.apple.calculator")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Calculator.png"));
                }
                else if (appkey == "com.apple.stocks")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Stocks.png"));
                }
                else if (appkey == "com.apple.VoiceMemos")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/VoiceMemos.png"));
                }
                else if (appkey == "com.apple.weather")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Weather.png"));
                }
                else if (appkey == "com.apple.youtube")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/YouTube.png"));
                }
                else if (appkey == "com.apple.MobileAddressBook")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Contacts.png"));
                }
                else if (appkey == "com.apple.mobileipod")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/Videos.png"));
                }
                else if (appkey == "com.apple.nike")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/nike.png"));
                }
                else if (appkey == "NetDragon.Mobile.iPhone.PandaSpace")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/PandaSpace.png"));
                }
                else if (appkey == "com.apple.mobilephone")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/SystemAppIcon/MobilePhone.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
                }
            }
            else
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
            }
        }

        /// <summary>
        /// 目录和子文件
        /// </summary>
        /// <param name="appfolder">入口文件夹</param>
        private void GetAppFolderChildren(FileDetailViewModel appfolder)
        {
            // Lists a folder inside an installed app through iphone's app directory service. A
            // special entry, which is the app itself, lists the app's root "/" under a new
            // top-file parent. Any other folder lists its own path. In both cases folders are
            // added before files, and a disconnect stops either loop.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Wait;
            });

            //如果是User的第一层 or System 的第一层则清除掉FolderListDetail.
            if (appfolder.IsSpecialFile)
            {
                // The edit buttons are shown or hidden only when a device is attached; without one
                // they keep their current state.
                if (this.ipod != null)
                {
                    // On a device that is not jailbroken and reports version 6.0 or later, the
                    // edit buttons are hidden at the app root. A version below 6.0, or a
                    // jailbroken device, leaves them as they were.
                    System.Version mversion = new System.Version(this.ipod.DeviceInfo.Version);
                    System.Version versioncompare = new System.Version("6.0");
                    if (!this.ipod.IsJailbreaked && mversion >= versioncompare)
                    {
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            this.SetFunctionBTVisibility(true);
                        });
                    }
                }
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.FolderListDetail.Clear();
                });
                CurrentFilePath = "/";
                // A fresh parent with path "/" and the app's key becomes currentFileModel. Export,
                // import, delete, rename and new folder use its AppKey to open the app connection.
                FileDetailViewModel filemodelparent = new FileDetailViewModel("/") { IsTopFile = true, FileName = "AppSystem", AppKey = appfolder.AppKey, FileSystem = appfolder.FileSystem };
                this.currentFileModel = filemodelparent;//设置为顶层目录

                List<IPhoneFileInfo> listitem = null;
                if (this.iphone != null)
                {
                    // Without iphone, listitem stays null and the folder is shown empty.
                    listitem = this.iphone.GetAppDirectory(appfolder.AppKey, "/");
                }
                if (listitem != null && listitem.Count() > 0)
                {
                    //筛选出文件夹先。
                    foreach (var item in listitem)
                    {
                        if (item.Type == FileType.Directory)
                        {
                            if (this.ipod == null)
                            {
                                break;
                            }

                            bool mIsDotAppFile = false;
                            // A root folder ending in ".app" is marked IsDotAppFile. Deeper levels
                            // take the flag from their parent.
                            if (item.Path.EndsWith(".app"))
                            {
                                mIsDotAppFile = true;
                            }

                            //一级dir
                            FileDetailViewModel fileinfo = new FileDetailViewModel(item.Path)
                            {
                                FileName = item.Name,
                                AppKey = appfolder.AppKey,
                                Father = filemodelparent,
                                FileSystem = filemodelparent.FileSystem,
                                IsDotAppFile = mIsDotAppFile,
                                EditDate = CommonTool.GetFileLastEditedTime(item.LastEdited.ToString(), this.ipod)
                            };
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                FolderListDetail.Add(fileinfo);
                            }); //主线程执行集合的更改
                        }
                    }
                    //筛选出文件。
                    foreach (var item in listitem)
                    {
                        if (item.Type != FileType.Directory)
                        {
                            if (this.ipod == null)
                            {
                                break;
                            }

                            //一级dir
                            FileDetailViewModel fileinfo = new FileDetailViewModel(item.Path)
                            {
                                FileName = item.Name,
                                AppKey = appfolder.AppKey,
                                FileType = TypeOfFile.File,
                                Father = filemodelparent,
                                FileSystem = filemodelparent.FileSystem,
                                FileSize = ToolsHelper.Tool.CommonTools.GetFileSizeString(item.Size, 0),
                                EditDate = CommonTool.GetFileLastEditedTime(item.LastEdited.ToString(), this.ipod)
                            };
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                FolderListDetail.Add(fileinfo);
                            }); //主线程执行集合的更改
                        }
                    }
                }
            }
            else
            {

                if (this.ipod != null)
                {
                    System.Version mversion = new System.Version(this.ipod.DeviceInfo.Version);
                    System.Version versioncompare = new System.Version("6.0");
                    if (!this.ipod.IsJailbreaked && mversion >= versioncompare)
                    {
                        // On such devices, folders whose path starts with Documents, Library or
                        // tmp, in the capital forms listed, show the edit buttons, and all others
                        // hide them. This is a plain prefix test, so "/Libraryx" also counts.
                        if (appfolder.FilePath.StartsWith("/Documents") || appfolder.FilePath.StartsWith("/documents") || appfolder.FilePath.StartsWith("/Library") || appfolder.FilePath.StartsWith("/library") || appfolder.FilePath.StartsWith("/tmp") || appfolder.FilePath.StartsWith("/Tmp"))
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                this.SetFunctionBTVisibility(false);
                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                this.SetFunctionBTVisibility(true);
                            });
                        }
                    }
                }
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.FolderListDetail.Clear();
                });
                CurrentFilePath = appfolder.FilePath;
                this.currentFileModel = appfolder;
                List<IPhoneFileInfo> listitem = null;
                if (this.iphone != null)
                {
                    listitem = this.iphone.GetAppDirectory(appfolder.AppKey, appfolder.FilePath);
                }
                if (listitem != null && listitem.Count() > 0)
                {
                    foreach (var item in listitem)
                    {
                        if (item.Type == FileType.Directory)
                        {
                            if (this.ipod == null)
                            {
                                break;
                            }

                            // Inside a top-level folder, ".app" subfolders are marked. Below that,
                            // the parent's flag is copied unchanged.
                            bool mIsDotAppFile = appfolder.IsDotAppFile;
                            if (appfolder.IsTopFile && item.Path.EndsWith(".app"))
                            {
                                mIsDotAppFile = true;
                            }

                            FileDetailViewModel fileinfo = new FileDetailViewModel(item.Path)
                            {
                                FileName = item.Name,
                                AppKey = appfolder.AppKey,
                                Father = appfolder,
                                FileSystem = appfolder.FileSystem,
                                EditDate = CommonTool.GetFileLastEditedTime(item.LastEdited.ToString(), this.ipod),
                                IsDotAppFile = mIsDotAppFile
                            };
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                FolderListDetail.Add(fileinfo);
                            }); //主线程执行集合的更改
                        }
                    }
                    foreach (var item in listitem)
                    {
                        if (item.Type != FileType.Directory)
                        {
                            if (this.ipod == null)
                            {
                                break;
                            }

                            FileDetailViewModel fileinfo = new FileDetailViewModel(item.Path)
                            {
                                FileName = item.Name,
                                AppKey = appfolder.AppKey,
                                FileType = TypeOfFile.File,
                                Father = appfolder,
                                FileSystem = appfolder.FileSystem,
                                FileSize = ToolsHelper.Tool.CommonTools.GetFileSizeString(item.Size, 0),
                                EditDate = CommonTool.GetFileLastEditedTime(item.LastEdited.ToString(), this.ipod),
                                IsDotAppFile = appfolder.IsDotAppFile
                            };
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                FolderListDetail.Add(fileinfo);
                            }); //主线程执行集合的更改
                        }
                    }
                }
            }
            // The wait cursor set at the start is always reset here, whichever branch ran.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Arrow;
            });
        }

        /// <summary>
        /// show the functionbt visibility.
        /// </summary>
        /// <param name="hidden"></param>
        private void SetFunctionBTVisibility(bool hidden)
        {
            // The SMS button is collapsed whatever the argument is.
            this.ShowSmsBTVisibility = Visibility.Collapsed;
            if (hidden)
            {
                this.ImportBTVisibility = Visibility.Collapsed;
                this.RenameBTVisibility = Visibility.Collapsed;
                this.DeleteBTVisibility = Visibility.Collapsed;
                this.NewFoderBTVisibility = Visibility.Collapsed;
            }
            else
            {
                this.ImportBTVisibility = Visibility.Visible;
                this.RenameBTVisibility = Visibility.Visible;
                this.DeleteBTVisibility = Visibility.Visible;
                this.NewFoderBTVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// set the backsms button's visibility.
        /// </summary>
        /// <param name="hidden"></param>
        private void SetBackupSmsBTVisbility(bool hidden)
        {
            // true hides the SMS button and false shows it.
            if (hidden)
            {
                this.ShowSmsBTVisibility = Visibility.Collapsed;
            }
            else 
            {
                this.ShowSmsBTVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 通过遍历plist文件查找SystemApplication中满足一定条件的应用程序.
        /// </summary>
        /// <param name="fileinfo">文件信息类</param>
        /// <returns></returns>
        private string[] GetSystemAppNameAndKey(FileInfoEntity fileinfo)
        {
            // Returns a two-element array: [0] is the display name and [1] is the bundle key. The
            // app's Info.plist is copied from the jailbreak file system into the session temp
            // folder and parsed. On any failure, or when no name is found, the folder name without
            // ".app" is used. For "Maps.app" the last dot is at 4, so four characters are removed,
            // leaving "Maps".
            string[] AppNameandkey = new string[2];
            AppNameandkey[0] = "";
            AppNameandkey[1]="";
            string path = fileinfo.FilePath + "/Info.plist";
            if (this.ipod!=null && this.ipod.JailbreakFileSystem.FileExists(path))
            {
                try
                {
                    //必须要先创建目录。
                    string temporaryfilespath = ipod.Session.TempFilesPath;
                    string temporaryfile = System.IO.Path.Combine(temporaryfilespath, "Info.plist");
                    // The temp folder is created when missing, because the copy below needs it to
                    // exist.
                    if (!Directory.Exists(temporaryfilespath))
                    {
                        Directory.CreateDirectory(temporaryfilespath);
                    }
                    if (Directory.Exists(temporaryfilespath))
                    {
                        // Every app uses the same temp file name. A leftover copy is deleted
                        // first, so a failed copy cannot be parsed as this app's plist.
                        if (File.Exists(temporaryfile))
                        {
                            File.Delete(temporaryfile);
                        }
                        this.ipod.JailbreakFileSystem.CopyFileFromDevice(path, temporaryfile);
                        Dictionary<string, string> data = ParsePlistAppInfo(temporaryfile);
                        if (data.ContainsKey("appkey") && !string.IsNullOrEmpty(data["appkey"]))
                        {
                            AppNameandkey[1] = data["appkey"];
                        }
                        if (data.ContainsKey("appname") && !string.IsNullOrEmpty(data["appname"]))
                        {
                            AppNameandkey[0] = data["appname"];
                        }
                    }
                }
                catch
                {
                    // On failure the key stays empty, so the icon worker later looks the icon up
                    // by name.
                    string AppName = fileinfo.FileName;
                    if (AppName.EndsWith(".app"))
                    {
                        AppName = AppName.Remove(AppName.LastIndexOf("."), 4);
                    }
                    AppNameandkey[0] = AppName;
                }
            }
            // Also covers a plist that parsed but had no name.
            if (string.IsNullOrEmpty(AppNameandkey[0]))
            {
                string AppName = fileinfo.FileName;
                if (AppName.EndsWith(".app"))
                {
                    AppName = AppName.Remove(AppName.LastIndexOf("."), 4);
                }
                AppNameandkey[0] = AppName;
            }
            return AppNameandkey;
        }

        private Dictionary<string, string> ParsePlistAppInfo(string path)
        {
            // Always returns both the "appname" and "appkey" entries, empty when missing. The name
            // prefers CFBundleDisplayName over CFBundleExecutable, and the key comes from
            // CFBundleIdentifier. A plist that fails to load is logged and yields two empty
            // values.
            Dictionary<string, string> appnameandkey = new Dictionary<string, string>();
            Dictionary<string, object> plist = null;
            try
            {
                plist = PListReadWrite.readPlist(path) as Dictionary<string, object>;
            }
            catch (Exception error)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message), LogMessager.LogMessageType.ERROR);
            }
            string AppName = "";
            string AppKey = "";
            if (plist != null && plist.Count > 0)
            {
                if (plist.ContainsKey("CFBundleDisplayName"))
                {
                    AppName = plist["CFBundleDisplayName"].ToString();
                }
                else if (plist.ContainsKey("CFBundleExecutable"))
                {
                    AppName = plist["CFBundleExecutable"].ToString();
                }
                if (plist.ContainsKey("CFBundleIdentifier"))
                {
                    AppKey = plist["CFBundleIdentifier"].ToString();
                }
            }
            appnameandkey.Add("appname", AppName);
            appnameandkey.Add("appkey", AppKey);
            return appnameandkey;
        }

        /// <summary>
        /// 获取系统工作目录下的文件夹的icon图标和plist文件.
        /// </summary>
        private void GetSystemAppIcon()
        {
            // Replaces each system app icon with the icon.png inside its app folder when the
            // jailbreak file system has one. It stops if the device goes away.
            foreach (var item in this.SystemAppListDetail)
            {
                if (this.ipod == null)
                {
                    break;
                }

                string iconpath = item.FilePath + "/icon.png";
                if (this.ipod.JailbreakFileSystem.FileExists(iconpath))
                {
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        item.AppIcon = ImageHelper.GetIconBitMapSource(this.GetIcon(iconpath), false);
                    });
                }
            }
        }

        /// <summary>
        /// 更具路径获取icon图标地址
        /// </summary>
        /// <param name="path">地址</param>
        /// <returns></returns>
        private Byte[] GetIcon(string path)
        {
            // Reads the whole file into a buffer sized to the stream length. It returns null when
            // there is no device or the file system returns no stream.
            if (this.ipod != null)
            {
                Stream stream = this.ipod.JailbreakFileSystem.OpenFile(path, FileAccess.ReadWrite);
                if (stream != null)
                {
                    Byte[] buffer = new Byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    stream.Close();
                    return buffer;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Others

        /// <summary>
        /// Get the initial File under predone folder.
        /// </summary>
        /// <param name="pod">The device to browse.</param>
        /// <param name="systemtype">The file system to browse.</param>
        private void GetSystemInitFile(IPod pod, SystemType systemtype)
        {
            // Lists the root of the chosen file system: the plain one for FileSystem and the
            // jailbreak one for any other value. The root becomes currentFileModel with IsTopFile
            // set, and its Children receives a copy of the finished listing.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Wait;
            });
            string ipoddrive = "/";
            SystemType systemtypeout;
            if (systemtype == SystemType.FileSystem)
            {
                // The root path is the file system's DriveLetter, which also becomes
                // CurrentFilePath.
                ipoddrive = pod.FileSystem.DriveLetter;
                systemtypeout = SystemType.FileSystem;

            }
            else
            {
                ipoddrive = pod.JailbreakFileSystem.DriveLetter;
                systemtypeout = SystemType.JailBreakSystem;
            }
            this.CurrentFilePath = ipoddrive;
            var initFile = new FileDetailViewModel(ipoddrive) { IsTopFile = true, FileName = "FileSystem", FileSystem = systemtypeout };
            this.currentFileModel = initFile;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                this.FolderListDetail.Clear();
            });
            // Folders are added first and then files. A disconnect, which nulls ipod, stops either
            // loop.
            foreach (var items in this.GetAllFolder(ipoddrive, systemtype))
            {
                if (this.ipod == null)
                {
                    break;
                }
      
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.FolderListDetail.Add(new FileDetailViewModel(items.FilePath)
                    {
                        FileName = items.FileName,
                        Father = initFile,
                        FileSystem = initFile.FileSystem,
                        EditDate = CommonTool.GetFileLastEditedTime(items.LastEditedTime, this.ipod)
                    });
                });
            }
            foreach (var items in this.GetAllFile(ipoddrive, systemtype))
            {
                if (this.ipod == null)
                {
                    break;
                }
                
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    this.FolderListDetail.Add(new FileDetailViewModel(items.FilePath)
                    {
                        FileName = items.FileName,
                        Father = initFile,
                        FileType = TypeOfFile.File,
                        FileSystem = initFile.FileSystem,
                        FileSize = items.FileSize,
                        EditDate = CommonTool.GetFileLastEditedTime(items.LastEditedTime, this.ipod)
                    });
                });
            }
            // ToList takes a copy, so later changes to FolderListDetail do not change Children.
            initFile.Children = FolderListDetail.ToList();
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                mainWindow.Cursor = Cursors.Arrow;
            });
        }

        /// <summary>
        /// Get the children folder under a special folder-type-file.
        /// </summary>
        /// <param name="folder">The special folder-type-file.</param>
        private void GetChildren(FileDetailViewModel folder, SystemType systemtype)
        {
            // Lists a folder of the plain or jailbreak file system. It sets the folder as current,
            // clears the list, adds folders then files, and checks the matching left sub-button. A
            // null folder does nothing.
            if (folder != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    mainWindow.Cursor = Cursors.Wait;
                });
                // The folder becomes current before listing, so refresh and history work on it
                // even if the listing stops part-way.
                CurrentFilePath = folder.FilePath;
                currentFileModel = folder;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    FolderListDetail.Clear();
                });
                //处理文件夹
                foreach (var items in this.GetAllFolder(folder.FilePath, systemtype))
                {
                    if (this.ipod == null)
                    {
                        break;
                    }

                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        this.FolderListDetail.Add(new FileDetailViewModel(items.FilePath)
                        {
                            FileName = items.FileName,
                            Father = folder,
                            FileSystem = folder.FileSystem,
                            EditDate = CommonTool.GetFileLastEditedTime(items.LastEditedTime, this.ipod)
                        });
                    });
                }
                //处理文件
                foreach (var items in this.GetAllFile(folder.FilePath, systemtype))
                {
                    if (this.ipod == null)
                    {
                        break;
                    }

                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        this.FolderListDetail.Add(new FileDetailViewModel(items.FilePath)
                        {
                            FileName = items.FileName,
                            Father = folder,
                            FileType = TypeOfFile.File,
                            FileSystem = folder.FileSystem,
                            FileSize = items.FileSize,
                            EditDate = CommonTool.GetFileLastEditedTime(items.LastEditedTime, this.ipod)
                        });
                    });
                }
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    GetLeftSecondChecked(folder.FilePath, systemtype);
                    mainWindow.Cursor = Cursors.Arrow;
                });
            }
        }

        /// <summary>
        /// 获取当前目录下的所有文件夹.
        /// </summary>
        /// <param name="path">指定路径</param>
        /// <param name="systemtype">系统类型</param>
        /// <returns></returns>
        private List<FileInfoEntity> GetAllFolder(string path, SystemType systemtype)
        {
            // Only FileSystem reads the plain file system; every other SystemType reads the
            // jailbreak file system. A null result and any exception, including one from a null
            // ipod, become an empty list, so callers never get null.
            if (systemtype == SystemType.FileSystem)
            {
                try
                {
                    List<FileInfoEntity> list = this.ipod.FileSystem.GetAllFolders(path);
                    if (list == null)
                    {
                        list = new List<FileInfoEntity>();
                    }
                    return list;
                }
                catch
                {
                    return new List<FileInfoEntity>();
                }
            }
            else
            {
                try
                {
                    List<FileInfoEntity> list = this.ipod.JailbreakFileSystem.GetAllFolders(path);
                    if (list == null)
                    {
                        list = new List<FileInfoEntity>();
                    }
                    return list;
                }
                catch
                {
                    return new List<FileInfoEntity>();
                }
            }
        }

        /// <summary>
        /// 获取当前目录下的所有文件.
        /// </summary>
        /// <param name="path">指定路径</param>
        /// <param name="systemtype">系统类型</param>
        /// <returns></returns>
        private List<FileInfoEntity> GetAllFile(string path, SystemType systemtype)
        {
            // Same rules as GetAllFolder, for files. Callers add these after the folders.
            if (systemtype == SystemType.FileSystem)
            {
                try
                {
                    List<FileInfoEntity> list = this.ipod.FileSystem.GetAllFiles(path);
                    if (list == null)
                    {
                        list = new List<FileInfoEntity>();
                    }
                    return list;
                }
                catch
                {
                    return new List<FileInfoEntity>();
                }
            }
            else
            {
                try
                {
                    List<FileInfoEntity> list = this.ipod.JailbreakFileSystem.GetAllFiles(path);
                    if (list == null)
                    {
                        list = new List<FileInfoEntity>();
                    }
                    return list;
                }
                catch
                {
                    return new List<FileInfoEntity>();
                }
            }
        }

        /// <summary>
        /// Process event double click on the FolderViewModel(Object in the fileexplorer). 
        /// </summary>
        /// <param name="folder">The object that is double clicked.</param>
        public void OpenFolder(FileDetailViewModel folder, SystemType systemtype)
        {
            // Handles a double-click on a list entry by branching on the entry's own system, and
            // ignores files. A special entry, meaning an app or a backup in a list view, switches
            // CurrentSystem, shows the common list and resets history with OpenAppIcon. A normal
            // folder is listed and then recorded with OpenFolder, which pushes its parent.
            switch (systemtype)
            {
                case SystemType.FileSystem:
                case SystemType.JailBreakSystem:
                    if (folder.FileType == TypeOfFile.Folder)
                    {
                        this.GetChildren(folder, systemtype);
                        // History is updated after the listing, with folder.Father as the entry
                        // that Back returns to.
                        SetHistory(OpenFolderStyle.OpenFolder, folder.Father);
                    }
                    break;
                case SystemType.SystemApp:
                    if (folder.FileType == TypeOfFile.Folder)
                    {
                        if (folder.IsSpecialFile)
                        {
                            CurrentSystem = SystemType.SystemApp;
                            FolderListDetail.Clear();
                            CommonFileVisibility = Visibility.Visible;
                            AppListVisibility = Visibility.Collapsed;
                            // System app folders are always listed through the jailbreak file
                            // system.
                            this.GetChildren(folder, SystemType.JailBreakSystem);
                            SetHistory(OpenFolderStyle.OpenAppIcon, null);
                        }
                        else
                        {
                            this.GetChildren(folder, SystemType.JailBreakSystem);
                            SetHistory(OpenFolderStyle.OpenFolder, folder.Father);
                        }
                    }
                    break;
                case SystemType.UserApp:
                    if (folder.FileType == TypeOfFile.Folder)
                    {
                        if (folder.IsSpecialFile)
                        {
                            CurrentSystem = SystemType.UserApp;
                            FolderListDetail.Clear();
                            CommonFileVisibility = Visibility.Visible;
                            AppListVisibility = Visibility.Collapsed;
                            this.GetAppFolderChildren(folder);
                            SetHistory(OpenFolderStyle.OpenAppIcon, null);
                        }
                        else
                        {
                            this.GetAppFolderChildren(folder);
                            SetHistory(OpenFolderStyle.OpenFolder, folder.Father);
                        }
                    }
                    break;
                case SystemType.BackUpSystem:
                    if (folder.FileType == TypeOfFile.Folder)
                    {
                        if (folder.IsSpecialFile)
                        {
                            CurrentSystem = SystemType.BackUpSystem;
                            FolderListDetail.Clear();
                            CommonFileVisibility = Visibility.Visible;
                            BackUpFolderListVisibility = Visibility.Collapsed;
                            // A backup opens at its top level, found by the folder name in Tag.
                            this.GetTopFolders(folder.Tag);
                            SetHistory(OpenFolderStyle.OpenAppIcon, null);
                        }
                        else
                        {
                            this.GetChildrenOfDomain(folder);
                            SetHistory(OpenFolderStyle.OpenFolder, folder.Father);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Open the image file in the listview by doubleclick.
        /// </summary>
        /// <param name="imageFile"></param>
        public void OpenImageFile(FileDetailViewModel imageFile, SystemType systemtype)
        {
            // Copies the image into the session temp folder under its own file name, and opens the
            // local copy in the viewer only if the copy exists.
            string localpath = System.IO.Path.Combine(ipod.Session.TempFilesPath, imageFile.FileName);
            // SystemApp files are read through the jailbreak file system, like the other
            // system app operations.
            if (systemtype == SystemType.FileSystem)
            {
                ipod.FileSystem.CopyFileFromDevice(imageFile.FilePath, localpath);
            }
            else if (systemtype == SystemType.UserApp)
            {
                if (this.iphone != null)
                {
                    // User app images are copied while the app connection is open. The connection
                    // is closed afterwards as long as iphone is set, whether or not it opened.
                    if (this.iphone.AppConnection(this.currentFileModel.AppKey))
                    {
                        ipod.FileSystem.CopyFileFromDevice(imageFile.FilePath, localpath);
                    }
                }
                if (this.iphone != null)
                {
                    this.iphone.CloseAppConnection();
                }
            }
            else
            {
                ipod.JailbreakFileSystem.CopyFileFromDevice(imageFile.FilePath, localpath);
            }
            if (System.IO.File.Exists(localpath))
            {
                CommonTool.OpenImageViewer(localpath);
            }
        }
        /// <summary>
        /// Open the folder got from the record list.
        /// </summary>
        /// <param name="folder"></param>
        public void OpenHistoryFolder(FileDetailViewModel folder)
        {
            // Entry point for the recent-folders list. RecordMethod does the listing and the
            // history update.
            RecordMethod(folder);
        }

        /// <summary>
        /// Auto check update.
        /// </summary>
        public void AutoCheckUpdateInfo()
        {
            // Passes this view model to the background update check.
            UpdateViewModel updateviewmodel = new UpdateViewModel();
            updateviewmodel.AutoGetSoftwareUpdateInfo(this);
        }

        /// <summary>
        /// Manual Check update.
        /// </summary>
        public void ManualCheckUpdateInfo()
        {
            // Shows the update window modally. The view model receives the window and its tips
            // text block before the check starts.
            UpdateViewModel updateviewmodel = new UpdateViewModel();
            Window updateview = new UpdateView(true);
            if (mainWindow!=null)
            {
                updateview.Owner = mainWindow;
            }
            updateview.DataContext = updateviewmodel;
            updateviewmodel.updateFrm =(UpdateView)updateview;
            updateviewmodel.TxtTips = ((UpdateView)updateview).txtTips;
            updateviewmodel.ManualGetSoftwareUpdateInfo();
            updateview.ShowDialog();

            // A mandatory update ends the session with the device, and only when the main window
            // is known.
            if (updateviewmodel.IsMustUpdate && mainWindow!=null)
            {
                ReturnToNoConnectView();
            }
        }

        /// <summary>
        /// Return back to the noconnectview if the device need to update.
        /// </summary>
        public void ReturnToNoConnectView()
        {
            // Ejects the current device and removes it from the manager. It then clears device
            // state and lists as a disconnect does, and fades the no-connect view back in.
            LogMessager.WriteInfo(string.Format("The device must need to update({0})",this.serialnumber));
            if (!string.IsNullOrEmpty(this.serialnumber))
            {
                IPod disconnectpod = CIPodManager.getInstence().GetCIPodByKey(this.serialnumber);
                if (disconnectpod != null)
                {
                    disconnectpod.Eject();
                    CIPodManager.getInstence().DestoryCIPodByKey(this.serialnumber);
                }
            }
            // Clearing serialnumber lets OnIpodFinished accept the next device that connects.
            this.serialnumber = string.Empty;
            this.ipod = null;
            this.iphone = null;
            this.breakiphone = null;
            this.UserAppListExist = false;
            this.SystemAppListExist = false;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                this.FolderListDetail.Clear();
                this.UserAppListDetail.Clear();
                this.SystemAppListDetail.Clear();
                this.noConnectView.SetNoticeTips(false, LanguageResManager.GetResourceValue("NoConnect_NeedConnect"));
                this.NoconnectAnimation(false);
            });
        }

        /// <summary>
        /// Check the software version is enable to use .
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrVersionIsEnabled()
        {
            // Decides whether this build may take a device by comparing its version with
            // CleanMaxVersion from the config file. It returns false only when that value exists
            // and the running version is lower. A missing config file or a missing value yields
            // true.
            bool flag = true;
            // The config file under the roaming folder is tried first, and
            // SoftwareInfo.RegFilePath is the fallback.
            _configPath = System.IO.Path.Combine(CommonTool.GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
            LogMessager.WriteInfo("ConfigReg.ini Path:" + _configPath);
            if (!string.IsNullOrEmpty(_configPath))
            {
                if (File.Exists(_configPath))
                {
                    LogMessager.WriteInfo("ConfigPath Path True");
                    flag = true;
                }
                else if (!string.IsNullOrEmpty(SoftwareInfo.RegFilePath) && File.Exists(SoftwareInfo.RegFilePath))
                {
                    LogMessager.WriteInfo("RegFilePath True");
                    _configPath = SoftwareInfo.RegFilePath;
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                if (flag)
                {
                    StringBuilder version = new StringBuilder(500);
                    // The section name is _sectionName, which MonitorMethod sets to the program
                    // name before any connect handler can call this method.
                    Win32API.GetPrivateProfileString(_sectionName, "CleanMaxVersion", null, version, 500, _configPath);
                    if (version != null && !string.IsNullOrEmpty(version.ToString()))
                    {
                        string json = version.ToString();
                        System.Version myversion = new System.Version(json);
                        SoftwareInfo sinfo = SoftwareInfo.getInstence();
                        string thisVersion = sinfo.ProgramBaseInfo.AppVersion;
                        System.Version myVersion = new System.Version(thisVersion);
                        LogMessager.WriteInfo(string.Format("Software AppVersion:,{0}", thisVersion));
                        LogMessager.WriteInfo(string.Format("Software Upgrade Version:,{0}", json));
                        // The running version is blocked only when it is strictly lower; an equal
                        // version passes.
                        if (myVersion < myversion)
                        {
                            flag = false;
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                    else 
                    {
                        LogMessager.WriteInfo("Not found CleanMaxVersion");
                        flag = true;
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Not found ConfigReg.ini");
                    flag=true;
                }
            }
            else
            {
                LogMessager.WriteInfo("ConfigReg.ini Path Is Null");
                flag = false;
            }
            return flag;
        }

        #region 加载内容视图

        /// <summary>
        /// choose the other content which will replace filelistview.
        /// </summary>
        private object _otherViewContent;
        public object OtherViewContent
        {
            // Holds the control shown in place of the file list: either the message control or the
            // backup SMS control.
            get { return _otherViewContent; }
            set
            {
                _otherViewContent = value;
                OnPropertyChanged("OtherViewContent");
            }
        }

        #region 消息视图的数据内容和方法

        private ICommand _contactCommand;//联系人
        private ICommand _bookmarkCommand;//书签
        private ICommand _calendarCommand;//日历
        private ICommand _smsCommand;//短信
        private ICommand _noteCommand;//便签

        public ICommand ContactCommand
        {
            get
            {
                // The five message commands forward a MessageType to the view model of the shared
                // message control.
                return new RelayCommand(param => this.SetMessageControlContent(MessageType.Contact));
            }
            set
            {
                _contactCommand = value;
                OnPropertyChanged("ContactCommand");
            }
        }

        public ICommand BookmarkCommand
        {
            get 
            {
                return new RelayCommand(param => this.SetMessageControlContent(MessageType.Bookmark));
            }
            set
            {
                _bookmarkCommand = value;
                OnPropertyChanged("BookmarkCommand");
            }
        }

        public ICommand CalendarCommand
        {
            get
            {
                return new RelayCommand(param => this.SetMessageControlContent(MessageType.Calendar));
            }
            set
            {
                _calendarCommand = value;
                OnPropertyChanged("CalendarCommand");
            }
        }

        public ICommand SMSCommand
        {
            get
            {
                return new RelayCommand(param => this.SetMessageControlContent(MessageType.SMS));
            }
            set
            {
                _smsCommand = value;
                OnPropertyChanged("SMSCommand");
            }
        }

        public ICommand NoteCommand
        {
            get
            {
                return new RelayCommand(param => this.SetMessageControlContent(MessageType.Note));
            }
            set
            {
                _noteCommand = value;
                OnPropertyChanged("NoteCommand");
            }
        }

        private void SetMessageControlContent(MessageType type)
        {
            // Does nothing until SetOtherViewContent(true) has created the message control, and
            // again after a disconnect drops it.
            if (messageViewControl != null)
            {
                MessageControlViewModel messagecontrolviewmodel = messageViewControl.DataContext as MessageControlViewModel;
                if (messagecontrolviewmodel != null)
                {
                    messagecontrolviewmodel.SetContent(type);
                }
            }
        }
        #endregion

        #region nodata新视图内容和方法

        /// <summary>
        /// Created on first use by SetOtherViewContent(true), and set to null on disconnect after
        /// its content is cleared.
        /// </summary>
        public MessageViewControl messageViewControl = null;

        /// <summary>
        /// Separate control for SMS read from a backup. It is reused across backups and rebuilt
        /// when its view model belongs to another device.
        /// </summary>
        private MessageViewControl backupsmsview;

        private void SetOtherViewContent()
        {
            // Shows an empty SMS view. If the backup SMS control is already shown with SMS
            // content, its chat list is emptied in place. Otherwise a new control with an empty
            // data path replaces it.
            bool updateflag = false;
            if (OtherViewContent!=null && backupsmsview!=null && OtherViewContent == backupsmsview)
            {
                MessageControlViewModel model = backupsmsview.DataContext as MessageControlViewModel;
                if (model != null && model.MessageContent != null && model.MessageContent is SMSViewModel)
                {
                    SMSViewModel smsmodel = model.MessageContent as SMSViewModel;
                    if (smsmodel != null){
                        if (smsmodel.ChatList != null && smsmodel.ChatList.Count > 0)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                smsmodel.ChatList.Clear();
                            });
                        }
                        updateflag = true;
                    }
                }
            }
            // Also reached when the shown content is not the backup SMS control, or when its
            // content is not SMS.
            if (!updateflag)
            {
                backupsmsview = new MessageViewControl();
                MessageControlViewModel model = new MessageControlViewModel(ipod, "");
                backupsmsview.DataContext = model;
                OtherViewContent = backupsmsview;
            }
        }

        private void SetOtherViewContent(string path)
        {
            // Points the backup SMS control at a local SMS database file. The existing view model
            // is reused and reloaded when it belongs to the current device; otherwise a new one is
            // built for this device and path.
            if (backupsmsview == null)
            {
                MessageControlViewModel model = new MessageControlViewModel(ipod, path);
                backupsmsview = new MessageViewControl();
                backupsmsview.DataContext = model;
            }
            else
            {
                MessageControlViewModel model = backupsmsview.DataContext as MessageControlViewModel;
                // Reuse requires the same device object, so reconnecting gives a fresh view model.
                if (model != null && model.ipod!=null && (model.ipod == ipod))
                {
                     model.smsdatapath = path;
                     model.SetContent(MessageType.SMS);
                }
                else
                {
                    MessageControlViewModel model1 = new MessageControlViewModel(ipod, path);
                    backupsmsview.DataContext = model1;
                }
            }
            OtherViewContent = backupsmsview;
        }

        #endregion

        /// <summary>
        /// The method to set the otherview's content.
        /// </summary>
        /// <param name="messageview"></param>
        private void SetOtherViewContent(bool messageview)
        {
            // Only true does anything. The message control is created once and its view model
            // rebuilt when it belongs to another device. The contacts button is checked whenever a
            // new view model is made, so it shows as selected.
            if (messageview)
            {
                if (messageViewControl == null)
                {
                    MessageControlViewModel model = new MessageControlViewModel(ipod);
                    messageViewControl = new MessageViewControl();
                    messageViewControl.DataContext = model;
                    mainWindow.contactbt.IsChecked = true;
                }
                else
                {
                    MessageControlViewModel model = messageViewControl.DataContext as MessageControlViewModel;
                    // A missing or foreign view model is replaced. A matching one keeps its loaded
                    // content.
                    if (model == null || model.ipod == null || model.ipod != ipod)
                    {
                        MessageControlViewModel model1 = new MessageControlViewModel(ipod);
                        messageViewControl.DataContext = model1;
                        mainWindow.contactbt.IsChecked = true;
                    }
                }
                OtherViewContent = messageViewControl;
            }
        }

        #endregion

        #region Analysis backup plist

        private void BackupChildrenHeightAimation(bool open, bool needAnimation)
        {
            // Animates the backup sub-panel between heights 0 and 122 over 0.2 s, or instantly
            // when needAnimation is false. Callers test Height against 0 to tell whether the panel
            // is open.
            double startHeight = 0;
            double endHeight = 122;
            double dtime = 0.2;
            if (!needAnimation)
            {
                dtime = 0;
            }
            if (!open)
            {
                startHeight = 122;
                endHeight = 0;
            }
            StackPanel panel = mainWindow.BackupChildrenStack;
            DoubleAnimation doubleanimation = new DoubleAnimation();
            doubleanimation.From = startHeight;
            doubleanimation.To = endHeight;
            doubleanimation.Duration = System.TimeSpan.FromSeconds(dtime);
            // From is set explicitly, so the panel jumps to the start height if another animation
            // was mid-way, and the new animation replaces it.
            panel.BeginAnimation(FrameworkElement.HeightProperty, doubleanimation);
            double height = (double)panel.GetAnimationBaseValue(FrameworkElement.HeightProperty);
        }

        private void MessageChildrenHeightAimation(bool open, bool needAnimation)
        {
            // Same as the backup panel, with heights 0 and 163 for the message sub-panel.
            double startHeight = 0;
            double endHeight = 163;
            double dtime = 0.2;
            if (!needAnimation)
            {
                dtime = 0;
            }
            if (!open)
            {
                startHeight = 163;
                endHeight = 0;
            }
            StackPanel panel = mainWindow.MessageChildrenStack;
            DoubleAnimation doubleanimation = new DoubleAnimation();
            doubleanimation.From = startHeight;
            doubleanimation.To = endHeight;
            doubleanimation.Duration = System.TimeSpan.FromSeconds(dtime);
            panel.BeginAnimation(FrameworkElement.HeightProperty, doubleanimation);
            double height = (double)panel.GetAnimationBaseValue(FrameworkElement.HeightProperty);
        }

        private void ChildrenHeightAnimation(bool open, bool filesystemchildren, bool needAnimation)
        {
            // Same pattern with heights 0 and 245. filesystemchildren true animates the
            // file-system panel and false animates the jailbreak panel.
            double startHeight = 0;
            double endHeight = 245;
            double dtime = 0.2;
            if (!needAnimation)
            {
                dtime = 0;
            }
            if (!open)
            {
                startHeight = 245;
                endHeight = 0;
            }
            StackPanel panel = mainWindow.FileChildrenStack;
            // The jailbreak panel is chosen by the false second argument, as in the jailbreak
            // calls above.
            if (!filesystemchildren)
            {
                panel = mainWindow.BreakChildrenStack;
            }
            DoubleAnimation doubleanimation = new DoubleAnimation();
            doubleanimation.From = startHeight;
            doubleanimation.To = endHeight;
            doubleanimation.Duration = System.TimeSpan.FromSeconds(dtime);
            panel.BeginAnimation(FrameworkElement.HeightProperty, doubleanimation);
            double height = (double)panel.GetAnimationBaseValue(FrameworkElement.HeightProperty);
        }

        private void NoconnectAnimation(bool connected)
        {
            // Fades the no-connect border over 1 s. On connect it fades from 1 to 0 and is
            // collapsed only when the fade completes. On disconnect it is made visible first and
            // then fades from 0 to 1.
            DoubleAnimation doubleanimation = new DoubleAnimation();
            if (connected)
            {
                doubleanimation.From = 1;
                doubleanimation.To = 0;
                // A handler is added on every connect. It collapses the border and resets its tip
                // once the fade ends.
                doubleanimation.Completed += new EventHandler(doubleanimation_Completed);
            }
            else
            {
                NoconnetedVisibility = Visibility.Visible;
                doubleanimation.From = 0;
                doubleanimation.To = 1;
            }
            doubleanimation.Duration = System.TimeSpan.FromSeconds(1);
            mainWindow.NoConnectBorder.BeginAnimation(UIElement.OpacityProperty, doubleanimation);
        }

        void doubleanimation_Completed(object sender, EventArgs e)
        {
            // Runs after the connect fade-out, leaving the no-connect tip ready for the next
            // disconnect.
            NoconnetedVisibility = Visibility.Collapsed;
            noConnectView.SetNoticeTips(false, LanguageResManager.GetResourceValue("NoConnect_NeedConnect"));
        }
        #endregion

        #region Monitor methods.

        #region Monitor event.
        /// <summary>
        /// The Monitor method.
        /// </summary>
        public void MonitorMethod()
        {
            // Starts device monitoring. The section name is set first, because every connect
            // handler calls CheckCurrVersionIsEnabled, which reads it. If the required device
            // libraries are missing or wrongly signed, the user is offered the driver installer
            // and no events are attached.
            SoftwareInfo sinfo = SoftwareInfo.getInstence();
            _sectionName = sinfo.ProgramBaseInfo.AppName.ToString();
            bool flag = false;
            // The local library copy is refreshed only after the library check passes.
            if (CheckAppleDll())
            {
                CheckiTunesBackup();
                flag = true;
            }
            if (!flag)
            {
                LogMessager.WriteInfo("ready to open driverinstall.");
                OpenNoDriversMessage();
            }
            else
            {
                // Handlers are attached before ConnectedAllIPod and StartListen, so events raised
                // by devices already plugged in, or found at start, reach them.
                LogMessager.WriteInfo(string.Format("iTunes is supported by software. Regist connecting events."));
                //注册连接事件
                _conn.OnIPodConnected += new CIPodConnect.DeviceConnectedHandler(OnMonitorConnected);//监听连接事件
                _conn.OnIPodDisconnected += new CIPodConnect.DeviceDisconnectedHandlder(OnMonitorCloseConnected);//监听关闭连接事件
                IPhoneConnectionListener.FailToConnect += new IPhoneConnectionListener.FailToConnectHandler(OnFailToConnect);//监听连接失败
                _conn.OnIPodCreatedFinished += new CIPodConnect.IPodCreatedFinishedEventHander(OnIpodFinished);//监听创建ipod成功。
                IPhoneConnectionListener.OpenServiceFaildEvent += new IPhoneConnectionListener.OpenServiceFaildHandler(OnOpenServiceFaild);  //监听打开服务失败

                // Handles devices that are already attached when monitoring starts.
                _conn.ConnectedAllIPod(IPodLoadAction.NoLoad);//Listen the iPod has been connected.

                // Device change notifications are tied to WindowIntPtr, which must already hold
                // the main window handle.
                _conn.ListenForDeviceChanges(this.WindowIntPtr);//Listen the device state change. 
                _conn.StartListen();//Start to monitor.
            }
        }

        /// <summary>
        /// open software to install drivers.
        /// </summary>
        public void OpenNoDriversMessage()
        {
            // If the user declines, the no-connect view shows its alternate tip. If the user
            // accepts, any running installer is killed and DriverInstall.exe from the startup
            // folder is started with the window handle and program name on its command line; the
            // main window then registers a hook.
            string description = LanguageResManager.GetResourceValue("Noconect_Tips_ConfirgInstall");
            bool confirmOption = CommonTool.PopConfirmWindow(description);
            if (!confirmOption)
            {
                noConnectView.SetNoticeTips(true, null);
            }
            else
            {
                string prcesspath = CommonTool.GetProcessStartupPath();
                if (!string.IsNullOrEmpty(prcesspath))
                {
                    string driverinstallpath = Path.Combine(prcesspath, "DriverInstall.exe");
                    if (File.Exists(driverinstallpath))
                    {
                        MainWindow mainwindow = MainWindowManager.getInstence().MainWindowObject;
                        if (mainwindow != null)
                        {
                            try
                            {
                                KilliTunesDriverInstall();
                                // The handle is written as a decimal number; for example, a handle
                                // of 0x1A2B gives the command line "6699 PhoneBrowse.exe".
                                long mwindowintptr = WindowIntPtr.ToInt64();
                                string commandLine = mwindowintptr.ToString() + " PhoneBrowse.exe";
                                CommonTool.OpenDrverInstall(WindowIntPtr, driverinstallpath, commandLine);
                                // Hooking runs only after a successful start. An exception skips
                                // it and is logged.
                                mainwindow.RegisterHook();
                            }
                            catch (Exception error)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message), LogMessager.LogMessageType.ERROR);
                            }
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("driverinstall'path is not exist.");
                    }
                }
            }
        } 

        private void KilliTunesDriverInstall()
        {
            try
            {
                // Kills every process named DriverInstall, so only the instance started next is
                // running. Failures are logged at debug level and ignored.
                Process[] process = Process.GetProcessesByName("DriverInstall");
                if (process != null && process.Length > 0)
                {
                    foreach (Process objprocess in process)
                    {
                        objprocess.Kill();
                    }
                }
            }
            catch (Exception error)
            {
                LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message));
            }
        }

        /// <summary>
        /// listen the iphone is connetcted.
        /// </summary>
        /// <param name="sender">serialnumber</param>
        /// <param name="e"></param>
        private void OnMonitorConnected(object sender, EventArgs e)
        {
            // Only shows the connecting tip, and only when the version check passes, the device is
            // not reported as disconnected, and no device is active yet. The device itself is
            // taken later in OnIpodFinished.
            bool versionenabled = CheckCurrVersionIsEnabled();
            if (sender != null)
            {
                if (versionenabled)
                {
                    DeviceBaseInfo baseinfo = sender as DeviceBaseInfo;
                    // While a device is active, a second device's connect event changes nothing
                    // here.
                    if (baseinfo.Connecttype!=CalrivioPodLib.CPod.ConnectType.DisConnect && string.IsNullOrEmpty(this.serialnumber))
                    {
                        LogMessager.WriteInfo(string.Format("A device({0}) is Ready to connect.", baseinfo.Serialnumber));
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            this.noConnectView.SetNoticeTips(false, LanguageResManager.GetResourceValue("NoConnect_Connecting"));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// if connect faild,push the messageview to user.
        /// </summary>
        /// <param name="errorMsgKey"></param>
        private void OnFailToConnect(string errorMsgKey)
        {
            // BeginInvoke queues the notice and returns at once, so the thread raising the event
            // is not blocked by the dialog.
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                LogMessager.WriteInfo(string.Format("Need input user's device keyword."));
                string description = LanguageResManager.GetResourceValue(errorMsgKey);
                CommonTool.PopNoticeWindow(description);
            });
        }

        /// <summary>
        /// if the signer is wrong, push the message to ask for download the newest software.
        /// </summary>
        private void OnOpenServiceFaild()
        {
            LogMessager.WriteInfo("Failed to connect the device.");
            bool result=false;
            #region logic
            SoftwareInfo sinfo = SoftwareInfo.getInstence();
            // If the device library file is absent from the program folder, a dialog offers to
            // open the full download page; otherwise a shorter notice is shown.
            string plistpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"iTunesMobileDevice.dll");
            if (!File.Exists(plistpath))
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    MessageView mview = new MessageView(true);
                    string message = string.Format(LanguageResManager.GetResourceValue("Message_OpenService_Faild"),SoftwareInfo.getInstence().ProductName);
                    MessageViewModel viewmodel = new MessageViewModel(message, ButtonType.Ok);
                    mview.DataContext = viewmodel;
                    mview.Topmost = true;
                    mview.ShowDialog();
                    // A null result counts as false, so the page opens only on an explicit
                    // confirmation.
                    result = viewmodel.DiaResult.GetValueOrDefault();
                    if (result)
                    {
                        UrlEntity uenity = new UrlEntity();
                        CommonTool.OpenWebPage(uenity.DownFullVersionUrl);
                    }
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("Message_OpenService_FaildA"));
                });
            }
            #endregion
        }

        /// <summary>
        /// 处理连接成功事件。
        /// </summary>
        /// <param name="serialnumber"></param>
        private void OnIpodFinished(string serialnumber)
        {
            // Takes a created device only when the version check passes and no device is active,
            // so a second device is ignored while one is attached. A device on the LIBUSBMUXD
            // connection type is not taken.
            bool versionenabled = CheckCurrVersionIsEnabled();
            if (!string.IsNullOrEmpty(serialnumber))
            {
                if (versionenabled && string.IsNullOrEmpty(this.serialnumber))
                {
                    var ipod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
                    // The serial becomes the active one only here. Until then, the disconnect
                    // handler ignores this device.
                    if (ipod != null && ipod.PodConnectType != ConnetTypeEnum.IMOBILEDEVICE_CONNECTION_LIBUSBMUXD)
                    {
                        LogMessager.WriteInfo(string.Format("The device is connected succesfully({0})", serialnumber));
                        this.serialnumber = serialnumber;
                        this.ipod = ipod;
                        // All UI-bound state is set on the UI thread: the jailbreak layout, the
                        // providers, the reset app flags, the selected summary button and the
                        // no-connect fade-out.
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            if (ipod.IsJailbreaked)
                            {
                                this.JailBreakVisibility = Visibility.Visible;
                                this.UserAppRowSpan = 1;
                                this.SystemAppListVisibility = Visibility.Visible;
                                // breakiphone is set only for jailbroken devices. The refresh
                                // methods use it for the jailbreak and SystemApp systems.
                                this.breakiphone = this.ipod.JailbreakFileSystem.GetProvider() as IPhone;
                            }
                            else
                            {
                                this.JailBreakVisibility = Visibility.Collapsed;
                                this.UserAppRowSpan = 2;
                                this.SystemAppListVisibility = Visibility.Collapsed;
                            }
                            // iphone is the provider of the plain file system and serves the user
                            // app connections.
                            this.iphone = this.ipod.FileSystem.GetProvider() as IPhone;
                            this.UserAppListExist = false;
                            this.SystemAppListExist = false;
                            this.mainWindow.sumarrybutton.IsChecked = true;
                            this.noConnectView.SetNoticeTips(false, LanguageResManager.GetResourceValue("NoConnect_ConnectSuccessfully"));
                            this.NoconnectAnimation(true);
                            // The DeviceInfoViewModel must exist before SummaryMethod runs,
                            // because SummaryMethod loads device info only when one is set.
                            this.deviceInfoVM = new DeviceInfoViewModel(this.serialnumber);
                            this.SummaryMethod(this.serialnumber, true);
                        });
                    }

                    // The news check runs on every connect that passes the version test, even when
                    // the device was not taken above. The popup appears only when the informer
                    // reports Success.
                    Thread instancenewstry = new Thread(new ThreadStart(() =>
                    {
                        SingletonInformer singletonInfomer = SingletonInformer.CreateInstence();

                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            // The informer is created on a worker, but the popup is shown on the
                            // UI thread.
                            if (singletonInfomer.StatueEnum == UpdateStatueEnum.Success)//仅仅启用一次
                            {
                                singletonInfomer.PopNewsWindow(TriggerOccasion.OnConnected, true);
                            }
                        });
                    }));
                    instancenewstry.Start();
                }
            }
        }

        /// <summary>
        /// listen the iphone is closed.
        /// </summary>
        private void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            // Reacts only to the active device's serial. It clears the device handles and loaded
            // flags, drops the message control after clearing its content, empties the lists,
            // fades the no-connect view in, and closes any open owned dialogs of the listed types.
            string serialnumber = sender as string;
            if (!string.IsNullOrEmpty(serialnumber) && serialnumber == this.serialnumber)
            {
                LogMessager.WriteInfo(string.Format("The device is closed({0})", serialnumber));
                // Clearing the serial lets OnIpodFinished take the next device.
                this.serialnumber = string.Empty;
                this.ipod = null;
                this.iphone = null;
                this.breakiphone = null;
                this.UserAppListExist = false;
                this.SystemAppListExist = false;
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (messageViewControl != null)
                    {
                        MessageControlViewModel model = messageViewControl.DataContext as MessageControlViewModel;
                        if (model != null)
                        {
                            model.ClearContent();
                        }
                        // Dropping the control makes SetOtherViewContent(true) build a new one for
                        // the next device.
                        messageViewControl = null;
                    }
                    mainWindow.Cursor = Cursors.Arrow;
                    this.FolderListDetail.Clear();
                    this.UserAppListDetail.Clear();
                    this.SystemAppListDetail.Clear();
                    this.noConnectView.SetNoticeTips(false, LanguageResManager.GetResourceValue("NoConnect_NeedConnect"));
                    this.NoconnectAnimation(false);
                    var MaionWin = MainWindowManager.getInstence().MainWindowObject;
                    if (MaionWin != null)
                    {
                        WindowCollection winc = MaionWin.OwnedWindows;
                        if (winc != null && winc.Count > 0)
                        {
                            // Only dialogs of the listed types are closed; other owned windows
                            // stay open.
                            foreach (object obj in winc)
                            {
                                if (obj is MessageView)
                                {
                                    MessageView mobj = obj as MessageView;
                                    mobj.Close();
                                }
                                if (obj is ProgressView)
                                {
                                    ProgressView mobj = obj as ProgressView;
                                    mobj.Close();
                                }
                                if (obj is SingleBarProgress)
                                {
                                    SingleBarProgress mobj = obj as SingleBarProgress;
                                    mobj.Close();
                                }
                                if (obj is FolderEditWindow)
                                {
                                    FolderEditWindow mobj = obj as FolderEditWindow;
                                    mobj.Close();
                                }
                                if (obj is ProcedureView)
                                {
                                    ProcedureView mobj = obj as ProcedureView;
                                    mobj.Close();
                                }
                                if (obj is BookmarkModifyWindow)
                                {
                                    BookmarkModifyWindow mobj = obj as BookmarkModifyWindow;
                                    mobj.Close();
                                }
                                if (obj is ContactModifyWindow)
                                {
                                    ContactModifyWindow mobj = obj as ContactModifyWindow;
                                    mobj.Close();
                                }
                                if (obj is NoteModifyWindow)
                                {
                                    NoteModifyWindow mobj = obj as NoteModifyWindow;
                                    mobj.Close();
                                }
                                if (obj is CalendarModifyWindow)
                                {
                                    CalendarModifyWindow mobj = obj as CalendarModifyWindow;
                                    mobj.Close();
                                }
                            }
                        }
                    }
                });
            }
        }
        #endregion

        #region 读取注册表

        /// <summary>
        /// 读取注册表中的值
        /// </summary>
        /// <param name="RegisterPath">注册表路径</param>
        /// <param name="KeyName">键名</param>
        /// <returns>值类型</returns>
        private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            // Reads a value under the local machine hive and returns it as a string. A missing
            // key, a missing value, or any failure gives an empty string.
            string strValue = "";
            try
            {
                Register regopera = new Register(RegisterPath, RegDomain.LocalMachine);
                if (regopera.IsSubKeyExist() && regopera.IsRegeditKeyExist(KeyName))
                {
                    object mvalue = regopera.ReadRegeditKey(KeyName);
                    strValue = mvalue != null ? mvalue.ToString() : ""; 
                }
                else
                {
                    strValue = "";
                }
            }
            catch
            {
                strValue = "";
            }
            return strValue;
        }

        /// <summary>
        /// check the dllpath which is used by running.
        /// </summary>
        /// <returns></returns>
        private bool CheckAppleDll()
        {
            // Returns true only when all three libraries are located through the registry, exist
            // on disk and are signed by the name in match. The first failure is logged and returns
            // false.
            string AirTrafficHostDLL = "";
            string iTunesMobileDeviceDLL = "";
            string CoreFoundation = "";
            string match = "Apple Inc.";

            // The install folder is needed to build the path to CoreFoundation.dll. Without it,
            // the check stops at once.
            string in_dir = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
            if (string.IsNullOrEmpty(in_dir))
            {
                LogMessager.WriteInfo("Apple install director is null");
                return false;
            }
            //CoreFoundation
            CoreFoundation = Path.Combine(in_dir, "CoreFoundation.dll");
            if (string.IsNullOrEmpty(CoreFoundation) || !File.Exists(CoreFoundation))
            {
                LogMessager.WriteInfo("coreFoundationPath is not exist");
                return false;
            }
            // A file that exists but has another signer also fails the check.
            if (!CommonTools.GetNameOfSigner(CoreFoundation, match))
            {
                LogMessager.WriteInfo("coreFoundationPath's signer is wrong");
                return false;
            }

            //iTunesmobiledevicedll
            iTunesMobileDeviceDLL = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "iTunesMobileDeviceDLL");
            if (String.IsNullOrEmpty(iTunesMobileDeviceDLL) || !File.Exists(iTunesMobileDeviceDLL))
            {
                LogMessager.WriteInfo("iTunesMobileDllPath is not exist");
                return false;
            }
            if (!CommonTools.GetNameOfSigner(iTunesMobileDeviceDLL, match))
            {
                LogMessager.WriteInfo("iTunesMobileDllPath's signer is wrong");
                return false;
            }

            //AirTrafficHostdll
            AirTrafficHostDLL = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "AirTrafficHostDLL");
            if (string.IsNullOrEmpty(AirTrafficHostDLL) || !File.Exists(AirTrafficHostDLL))
            {
                LogMessager.WriteInfo("airTrafficHostPath is not exist");
                return false;
            }
            if (!CommonTools.GetNameOfSigner(AirTrafficHostDLL, match))
            {
                LogMessager.WriteInfo("airTrafficHostPath's signer is wrong");
                return false;
            }
            return true;
        }

        #endregion

        private void CheckiTunesBackup()
        {
            // Only when GetCigOffset is positive does this keep a copy of the installed DLL in the
            // app-data temp folder. The copy is made when it is missing, has no readable version,
            // or has a lower version than the installed program.
            int cigOffset = GlobalTools.GetCigOffset();

            if (cigOffset > 0)
            {
                string temppath = GlobalTools.GetAppDataTempPath();
                if (!string.IsNullOrEmpty(temppath))
                {
                    string temppahtdll = Path.Combine(temppath, "iTunes.dll");
                    // The source is the DLL in the install folder, and the copy overwrites any
                    // existing file.
                    string iTunespath = Path.Combine(CommonTools.iTunesFolderPath(CommonTools.FolderType.Install), "iTunes.dll");
                    if (File.Exists(temppahtdll))
                    {
                        string itunesversion = GlobalTools.GetiTunesVersion();
                        string tempdllversion = GlobalTools.GetFileVersion(temppahtdll);
                        if (!string.IsNullOrEmpty(tempdllversion))
                        {
                            System.Version mversion = new System.Version(itunesversion);
                            System.Version dllversion = new System.Version(tempdllversion);
                            // An equal or higher copy version leaves the copy unchanged.
                            if (mversion > dllversion)
                            {
                                File.Copy(iTunespath, temppahtdll, true);
                            }
                        }
                        else
                        {
                            File.Copy(iTunespath, temppahtdll, true);
                        }
                    }
                    else
                    {
                        File.Copy(iTunespath, temppahtdll, true);
                    }
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Tells SetHistory which navigation step just happened. UserAppList, SystemAppList and
        /// Special are handled alike, by clearing all history.
        /// </summary>
        private enum OpenFolderStyle
        {
            OpenFolder = 0,
            OpenAppIcon = 1,
            Backward = 2,
            Forward = 3,
            History = 4,
            ShortCut = 5,
            UserAppList = 6,
            SystemAppList = 7,
            Special = 8
        }
    }
}
