/*
 * Hosts one of five category panels (contacts, SMS, notes, bookmarks, calendar) as the single
 * bindable MessageContent, and sends every toolbar action to the view model of the panel that is
 * showing. SetContent is the only way to switch panels. It first sets CurrentType and the button
 * visibility flags, then builds the panel's control and view model, or reuses the ones it has
 * cached. A cached view model is kept only while it still points at the same device object, and
 * for SMS also the same data path; otherwise it is replaced and reloaded. The command methods read
 * CurrentType to choose a target, and ClearContent drops the cache so the next switch starts
 * fresh.
 */
using System.Windows.Input;
using System.Management;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using IPhoneConnector;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View;
using System.Windows.Controls.Primitives;
using PhoneBrowseUI.View.MessageControls;
using CalrivioPodLib;
using System.Xml.Serialization;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
	/// <summary>
	/// Keeps at most one control per category, plus the device handle and SMS path that all of them
	/// are built from. Each command method looks up the cached control for CurrentType and casts
	/// its DataContext to the matching view model. If the control has not been built, or its
	/// DataContext is of another type, the command does nothing.
	/// </summary>
	public class MessageControlViewModel : ViewModelBase
	{
        #region iProperties

        /// <summary>
        /// Only SetContent assigns this. Every command method switches on it, so a command for a
        /// category that method has no case for does nothing.
        /// </summary>
        public MessageType CurrentType { get; private set; }

        #endregion
        /// <summary>
        /// Passed to each per-category view model constructor. SetContent compares each cached view
        /// model's pod with this field by reference, so assigning a different device object here
        /// makes the next SetContent for every category build a new view model and reload it.
        /// </summary>
        public CalrivioPodLib.IPod ipod;
        /// <summary>
        /// These cached controls stay null until SetContent first shows their category, and
        /// ClearContent resets them to null. The command methods check for null before using them.
        /// </summary>
        private ContactControl contactControl;
        private SMSControl smsControl;
        private CalendarControl calendarControl;
        private BookmarkControl bookmarkControl;
        private NoteControl noteControl;
		/// <summary>
		/// Passed to SMSViewModel when it is built. A cached SMS view model is reused only if its
		/// datapath is non-null, non-empty and equal to this value, so this must be set before
		/// SetContent(MessageType.SMS) is called.
		/// </summary>
		public string smsdatapath= "";

        #region Properties

        #region MessageContent

        /// <summary>
        /// Holds whichever cached control SetContent last chose to display.
        /// </summary>
        private object _essageContent;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same control is
        /// assigned again, so a bound host refreshes whenever SetContent runs.
        /// </summary>
        public object MessageContent
        {
            get
            {
                return this._essageContent;
            }
            set
            {
                this._essageContent = value;
                this.OnPropertyChanged("MessageContent");
            }
        }

        #endregion

        #region ReloadBTVisibility

        /// <summary>
        /// These six visibility fields are always written together by SetFunctionBtVisibility, so
        /// their values always match the current CurrentType.
        /// </summary>
        private Visibility _reloadBTVisibility;
        /// <summary>
        /// Like the other five visibility properties, each set raises its own change notification
        /// so bound toolbar buttons update.
        /// </summary>
        public Visibility ReloadBTVisibility
        {
            get
            {
                return this._reloadBTVisibility;
            }
            set
            {
                this._reloadBTVisibility = value;
                this.OnPropertyChanged("ReloadBTVisibility");
            }
        }

        #endregion

        #region DeleteBTVisibility

        private Visibility _deleteBTVisibility;
        public Visibility DeleteBTVisibility
        {
            get
            {
                return this._deleteBTVisibility;
            }
            set
            {
                this._deleteBTVisibility = value;
                this.OnPropertyChanged("DeleteBTVisibility");
            }
        }

        #endregion

        #region InsertBTVisibility

        private Visibility _insertBTVisibility;
        public Visibility InsertBTVisibility
        {
            get
            {
                return this._insertBTVisibility;
            }
            set
            {
                this._insertBTVisibility = value;
                this.OnPropertyChanged("InsertBTVisibility");
            }
        }

        #endregion

        #region ModifyBTVisibility

        private Visibility _modifyBTVisibility;
        public Visibility ModifyBTVisibility
        {
            get
            {
                return this._modifyBTVisibility;
            }
            set
            {
                this._modifyBTVisibility = value;
                this.OnPropertyChanged("ModifyBTVisibility");
            }
        }

        #endregion

        #region ExportBTVisibility

        private Visibility _exportBTVisibility;
        public Visibility ExportBTVisibility
        {
            get
            {
                return this._exportBTVisibility;
            }
            set
            {
                this._exportBTVisibility = value;
                this.OnPropertyChanged("ExportBTVisibility");
            }
        }

        #endregion

        #region ImportBTVisibility

        private Visibility _importBTVisibility;
        public Visibility ImportBTVisibility
        {
            get
            {
                return this._importBTVisibility;
            }
            set
            {
                this._importBTVisibility = value;
                this.OnPropertyChanged("ImportBTVisibility");
            }
        }

        #endregion

        #region ReloadCommand

        /// <summary>
        /// The getter below builds its command on its own and does not read this field.
        /// </summary>
        private ICommand _reloadCommand;

        /// <summary>
        /// Each read returns a new RelayCommand that ignores its parameter and calls ReloadMethod.
        /// ReloadMethod is the only command method with a case for all five categories.
        /// </summary>
        public ICommand ReloadCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.ReloadMethod();
                    });
            }
            set
            {
                this._reloadCommand = value;
                this.OnPropertyChanged("ReloadCommand");
            }
        }

        #endregion

        #region DeleteCommand

        private ICommand _deleteCommand;

        /// <summary>
        /// The getter returns a new RelayCommand on every read that calls DeleteMethod.
        /// DeleteMethod has no SMS case, so this command does nothing while the SMS panel is
        /// showing.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.DeleteMethod();
                    });
            }
            set
            {
                this._deleteCommand = value;
                this.OnPropertyChanged("DeleteCommand");
            }
        }

        #endregion

        #region AddCommand

        private ICommand _addCommand;

        /// <summary>
        /// The getter returns a new RelayCommand on every read that calls AddMethod. AddMethod
        /// inserts directly for contacts and notes, but for bookmarks it only opens a context menu.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.AddMethod();
                    });
            }
            set
            {
                this._addCommand = value;
                this.OnPropertyChanged("AddCommand");
            }
        }

        #endregion

        #region ModifyCommand

        private ICommand _modifyCommand;

        /// <summary>
        /// The getter returns a new RelayCommand on every read that calls ModifyMethod.
        /// ModifyMethod covers every category except SMS.
        /// </summary>
        public ICommand ModifyCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.ModifyMethod();
                    });
            }
            set
            {
                this._modifyCommand = value;
                this.OnPropertyChanged("ModifyCommand");
            }
        }

        #endregion

        #region ExportCommand

        private ICommand _exportCommand;

        /// <summary>
        /// The getter returns a new RelayCommand on every read that calls ExportMethod.
        /// ExportMethod covers every category except bookmarks.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.ExportMethod();
                    });
            }
            set
            {
                this._exportCommand = value;
                this.OnPropertyChanged("ExportCommand");
            }
        }

        #endregion

        #region ImportCommand

        private ICommand _importCommand;

        /// <summary>
        /// The getter returns a new RelayCommand on every read that calls ImportMethod.
        /// ImportMethod has cases only for contacts and notes.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.ImportMethod();
                    });
            }
            set
            {
                this._importCommand = value;
                this.OnPropertyChanged("ImportCommand");
            }
        }

        #endregion

        #region AddRootFolderCommand

        private ICommand _addRootFolderCommand;

        /// <summary>
        /// Calls AddRootBookmark(true, true): root selects InsertRootMethod, and true is passed on
        /// as its folder argument.
        /// </summary>
        public ICommand AddRootFolderCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.AddRootBookmark(true, true);
                    });
            }
            set
            {
                this._addRootFolderCommand = value;
                this.OnPropertyChanged("AddRootFolderCommand");
            }
        }

        #endregion

        #region AddRootBookmarkCommand

        private ICommand _addRootBookmarkCommand;

        /// <summary>
        /// Calls AddRootBookmark(true, false), so InsertRootMethod runs with folder set to false.
        /// </summary>
        public ICommand AddRootBookmarkCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.AddRootBookmark(true, false);
                    });
            }
            set
            {
                this._addRootBookmarkCommand = value;
                this.OnPropertyChanged("AddRootBookmarkCommand");
            }
        }

        #endregion

        #region AddCommonFolderCommand

        private ICommand _addCommonFolderCommand;

        /// <summary>
        /// Calls AddRootBookmark(false, true), so CommonInsertMethod runs with folder set to true.
        /// </summary>
        public ICommand AddCommonFolderCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.AddRootBookmark(false, true);
                    });
            }
            set
            {
                this._addCommonFolderCommand = value;
                this.OnPropertyChanged("AddCommonFolderCommand");
            }
        }

        #endregion

        #region AddCommonBookmarkCommand

        private ICommand _addCommonBookmarkCommand;

        /// <summary>
        /// Calls AddRootBookmark(false, false), so CommonInsertMethod runs with folder set to
        /// false.
        /// </summary>
        public ICommand AddCommonBookmarkCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        this.AddRootBookmark(false, false);
                    });
            }
            set
            {
                this._addCommonBookmarkCommand = value;
                this.OnPropertyChanged("AddCommonBookmarkCommand");
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Starts on the contact panel. Because SetContent builds that control and calls LoadMethod
        /// right away, constructing this object already loads contacts from the given device.
        /// </summary>
        public MessageControlViewModel(CalrivioPodLib.IPod ipod)
        {
            this.ipod = ipod;
            this.SetContent(MessageType.Contact);
        }
		
		/// <summary>
		/// The path is stored before SetContent runs because the SMS branch passes smsdatapath into
		/// the new SMSViewModel. Starts on the SMS panel and loads it at once.
		/// </summary>
		public MessageControlViewModel(CalrivioPodLib.IPod ipod,string smspath)
        {
            this.ipod = ipod;
			smsdatapath= smspath;
            this.SetContent(MessageType.SMS);
        }

        #region AddRootBookmark

        /// <summary>
        /// Does not look at CurrentType, only at whether a bookmark control has been built. So once
        /// the bookmark panel has been shown, these four commands still reach its view model after
        /// switching to another panel, until ClearContent runs. root chooses between the two insert
        /// methods, and folder is passed on unchanged.
        /// </summary>
        private void AddRootBookmark(bool root, bool folder)
        {
            if (this.bookmarkControl != null)
            {
                BookmarkViewModel vm = this.bookmarkControl.DataContext as BookmarkViewModel;
                if (vm != null)
                {
                    //InsertMethod
                    if (root)
                    {
                        vm.InsertRootMethod(folder);
                    }
                    else
                    {
                        vm.CommonInsertMethod(folder);
                    }
                }
            }
        }

        #endregion

        #region ReloadMethod

        /// <summary>
        /// Every case follows the same pattern: null-check the cached control, cast its DataContext
        /// with as, then call LoadMethod. A category that has never been shown therefore reloads
        /// nothing.
        /// </summary>
        private void ReloadMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.SMS:
                    if (this.smsControl != null)
                    {
                        SMSViewModel vm = this.smsControl.DataContext as SMSViewModel;
                        if (vm != null)
                        {
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Bookmark:
                    if (this.bookmarkControl != null)
                    {
                        BookmarkViewModel vm = this.bookmarkControl.DataContext as BookmarkViewModel;
                        if (vm != null)
                        {
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Calendar:
                    if (this.calendarControl != null)
                    {
                        CalendarViewModel vm = this.calendarControl.DataContext as CalendarViewModel;
                        if (vm != null)
                        {
                            vm.LoadMethod();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region AddMethod

        /// <summary>
        /// Handles only contacts, notes and bookmarks, so adding while SMS or calendar is showing
        /// does nothing.
        /// </summary>
        private void AddMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.InsertMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.InsertMethod();
                        }
                    }
                    break;
                case MessageType.Bookmark:
                    if (this.bookmarkControl != null)
                    {
                        // Bookmarks are not inserted directly here. Instead, the add button's
                        // context menu is opened on the view owned by the main window's view
                        // model, and the choice made there reaches the Add*FolderCommand or
                        // Add*BookmarkCommand paths.
                        var mainWindow = MainWindowManager.getInstence().MainWindowObject;
                        if (mainWindow != null)
                        {
                            var vm = mainWindow.DataContext as MainWindowViewModel;
                            if (vm != null && vm.messageViewControl != null) 
                            { 
                                // The placement target and placement are set before IsOpen, so the
                                // menu opens directly below the add button.
                                vm.messageViewControl.addButton.ContextMenu.PlacementTarget = vm.messageViewControl.addButton;
                                vm.messageViewControl.addButton.ContextMenu.Placement = PlacementMode.Bottom;
                                vm.messageViewControl.addButton.ContextMenu.IsOpen = true;
                                // Returning here has the same effect as breaking out of the
                                // switch. If the main window or its message view is missing,
                                // nothing opens.
                                return;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region DeleteMethod

        /// <summary>
        /// Handles contacts, notes, bookmarks and calendar. SMS has no case, which matches
        /// SetFunctionBtVisibility collapsing the delete button for SMS.
        /// </summary>
        private void DeleteMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.DeleteMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.DeleteMethod();
                        }
                    }
                    break;
                case MessageType.Bookmark:
                    if (this.bookmarkControl != null)
                    {
                        BookmarkViewModel vm = this.bookmarkControl.DataContext as BookmarkViewModel;
                        if (vm != null)
                        {
                            vm.DeleteMethod();
                        }
                    }
                    break;
                case MessageType.Calendar:
                    if (this.calendarControl != null)
                    {
                        CalendarViewModel vm = this.calendarControl.DataContext as CalendarViewModel;
                        if (vm != null)
                        {
                            vm.DeleteMethod();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region ModifyMethod

        /// <summary>
        /// Handles contacts, notes, bookmarks and calendar. With SMS showing, or any other type,
        /// nothing happens.
        /// </summary>
        private void ModifyMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.ModifyMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.ModifyMethod();
                        }
                    }
                    break;
                case MessageType.Bookmark:
                    if (this.bookmarkControl != null)
                    {
                        BookmarkViewModel vm = this.bookmarkControl.DataContext as BookmarkViewModel;
                        if (vm != null)
                        {
                            vm.ModifyMethod();
                        }
                    }
                    break;
                case MessageType.Calendar:
                    if (this.calendarControl != null)
                    {
                        CalendarViewModel vm = this.calendarControl.DataContext as CalendarViewModel;
                        if (vm != null)
                        {
                            vm.ModifyMethod();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region ExportMethod

        /// <summary>
        /// Handles contacts, SMS, notes and calendar. Bookmarks have no case, which matches their
        /// export button being collapsed.
        /// </summary>
        private void ExportMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.ExportMethod();
                        }
                    }
                    break;
                case MessageType.SMS:
                    if (this.smsControl != null)
                    {
                        SMSViewModel vm = this.smsControl.DataContext as SMSViewModel;
                        if (vm != null)
                        {
                            vm.ExportMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.ExportMethod();
                        }
                    }
                    break;
                case MessageType.Calendar:
                    if (this.calendarControl != null)
                    {
                        CalendarViewModel vm = this.calendarControl.DataContext as CalendarViewModel;
                        if (vm != null)
                        {
                            vm.ExportMethod();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region ImportMethod

        /// <summary>
        /// Handles only contacts and notes. Those are the two categories whose import button
        /// SetFunctionBtVisibility shows.
        /// </summary>
        private void ImportMethod()
        {
            switch (this.CurrentType)
            {
                case MessageType.Contact:
                    if (this.contactControl != null)
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        if (vm != null)
                        {
                            vm.ImportMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl != null)
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null)
                        {
                            vm.ImportMethod();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region SetContent

        /// <summary>
        /// CurrentType and the button flags are updated before any control is built or loaded, so
        /// the toolbar already reflects the new category during LoadMethod. Each case either builds
        /// the control on first use, or reuses it. On reuse, the cached view model is kept without
        /// reloading when its pod is the same object as ipod; otherwise a new view model is
        /// attached to the existing control and loaded. Example: after ipod is set to a different
        /// device object, SetContent(MessageType.Note) finds vm.pod != ipod, creates a new
        /// NoteViewModel and calls LoadMethod.
        /// </summary>
        public void SetContent(MessageType messType)
        {
            this.CurrentType = messType;
            //Button Visibility
            SetFunctionBtVisibility(messType);

            switch (messType)
            {
                case MessageType.Contact:
                    if (this.contactControl == null)
                    {
                        // On first build, DataContext is set before the control becomes
                        // MessageContent, and LoadMethod runs last, after the control is
                        // displayed.
                        ContactViewModel vm = new ContactViewModel(this.ipod);
                        this.contactControl = new ContactControl();
                        this.contactControl.DataContext = vm;
                        this.MessageContent = this.contactControl;
                        vm.LoadMethod();
                    }
                    else
                    {
                        ContactViewModel vm = this.contactControl.DataContext as ContactViewModel;
                        // The pod check compares references. An existing view model with a null
                        // pod is always replaced.
                        if (vm != null && vm.pod != null && vm.pod == this.ipod)
                        {
                            this.MessageContent = this.contactControl;
                        }
                        else
                        {
                            vm = new ContactViewModel(this.ipod);
                            this.contactControl.DataContext = vm;
                            this.MessageContent = this.contactControl;
                            vm.LoadMethod();
                        }
                    }

                    break;
                case MessageType.SMS:
                    if (this.smsControl == null)
                    {
                        this.smsControl = new SMSControl();
                        SMSViewModel vm = new SMSViewModel(this.ipod,this.smsdatapath);
                        this.smsControl.DataContext = vm;
                        this.MessageContent = this.smsControl;
                        vm.LoadMethod();
                    }
                    else
                    {
                        SMSViewModel vm = this.smsControl.DataContext as SMSViewModel;
                        if (vm != null && vm.pod != null && vm.pod == this.ipod)
                        {
							// SMS also needs the data path to match. Example: if smsdatapath
							// changed from one path to another, the cached view model's datapath
							// no longer equals it, so a new SMSViewModel is built with the new
							// path and reloaded. If smsdatapath is null or empty, the view model
							// is rebuilt on every call.
							if(!string.IsNullOrEmpty(vm.datapath)&&vm.datapath==this.smsdatapath){
								this.MessageContent = this.smsControl;
							}else{
								vm = new SMSViewModel(this.ipod,this.smsdatapath);
								this.smsControl.DataContext = vm;
								this.MessageContent = this.smsControl;
								vm.LoadMethod();
							}
                        }
                        else
                        {
                            vm = new SMSViewModel(this.ipod,this.smsdatapath);
                            this.smsControl.DataContext = vm;
                            this.MessageContent = this.smsControl;
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Note:
                    if (this.noteControl == null)
                    {
                        NoteViewModel vm = new NoteViewModel(this.ipod);
                        this.noteControl = new NoteControl();
                        this.noteControl.DataContext = vm;
                        this.MessageContent = this.noteControl;
                        vm.LoadMethod();
                    }
                    else
                    {
                        NoteViewModel vm = this.noteControl.DataContext as NoteViewModel;
                        if (vm != null && vm.pod != null && vm.pod == this.ipod)
                        {
                            this.MessageContent = this.noteControl;
                        }
                        else
                        {
                            vm = new NoteViewModel(this.ipod);
                            this.noteControl.DataContext = vm;
                            this.MessageContent = this.noteControl;
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Bookmark:
                    if (this.bookmarkControl == null)
                    {
                        BookmarkViewModel vm = new BookmarkViewModel(this.ipod);
                        this.bookmarkControl = new BookmarkControl();
                        this.bookmarkControl.DataContext = vm;
                        // The bookmark view model is given a reference back to its control. The
                        // rebuild branch repeats this assignment, so a replacement view model also
                        // holds the control.
                        vm.bookmarkControl = this.bookmarkControl;
                        this.MessageContent = this.bookmarkControl;
                        vm.LoadMethod();
                    }
                    else
                    {
                        BookmarkViewModel vm = this.bookmarkControl.DataContext as BookmarkViewModel;
                        if (vm != null && vm.pod != null && vm.pod == this.ipod)
                        {
                            this.MessageContent = this.bookmarkControl;
                        }
                        else
                        {
                            vm = new BookmarkViewModel(this.ipod);
                            this.bookmarkControl.DataContext = vm;
                            vm.bookmarkControl = this.bookmarkControl;
                            this.MessageContent = this.bookmarkControl;
                            vm.LoadMethod();
                        }
                    }
                    break;
                case MessageType.Calendar:
                    if (this.calendarControl == null)
                    {
                        CalendarViewModel vm = new CalendarViewModel(this.ipod);
                        this.calendarControl = new CalendarControl();
                        this.calendarControl.DataContext = vm;
                        this.MessageContent = this.calendarControl;
                        vm.LoadMethod();
                    }
                    else
                    {
                        CalendarViewModel vm = this.calendarControl.DataContext as CalendarViewModel;
                        if (vm != null && vm.pod != null && vm.pod == this.ipod)
                        {
                            this.MessageContent = this.calendarControl;
                        }
                        else
                        {
                            vm = new CalendarViewModel(this.ipod);
                            this.calendarControl.DataContext = vm;
                            this.MessageContent = this.calendarControl;
                            vm.LoadMethod();
                        }
                    }
                    break;
                // For an unhandled type, CurrentType and the button flags still change, but
                // MessageContent keeps the previously shown control.
                default:
                    break;
            }
        }

        #endregion

        #region SetFunctionBtVisibility

        /// <summary>
        /// Maps each category to its toolbar buttons, and Reload is visible in every case,
        /// including the default. Example: SMS shows only Reload and Export. Bookmarks show
        /// everything except Export and Import.
        /// </summary>
        private void SetFunctionBtVisibility(MessageType type)
        {
            switch (type)
            {
                case MessageType.Contact:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Visible;
                    this.InsertBTVisibility = Visibility.Visible;
                    this.ModifyBTVisibility = Visibility.Visible;
                    this.ExportBTVisibility = Visibility.Visible;
                    this.ImportBTVisibility = Visibility.Visible;
                    break;
                case MessageType.SMS:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Collapsed;
                    this.InsertBTVisibility = Visibility.Collapsed;
                    this.ModifyBTVisibility = Visibility.Collapsed;
                    this.ExportBTVisibility = Visibility.Visible;
                    this.ImportBTVisibility = Visibility.Collapsed;
                    break;
                case MessageType.Note:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Visible;
                    this.InsertBTVisibility = Visibility.Collapsed;
                    this.ModifyBTVisibility = Visibility.Collapsed;
                    this.ExportBTVisibility = Visibility.Visible;
                    this.ImportBTVisibility = Visibility.Visible;
                    break;
                case MessageType.Bookmark:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Visible;
                    this.InsertBTVisibility = Visibility.Visible;
                    this.ModifyBTVisibility = Visibility.Visible;
                    this.ExportBTVisibility = Visibility.Collapsed;
                    this.ImportBTVisibility = Visibility.Collapsed;
                    break;
                case MessageType.Calendar:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Visible;
                    this.InsertBTVisibility = Visibility.Collapsed;
                    this.ModifyBTVisibility = Visibility.Visible;
                    this.ExportBTVisibility = Visibility.Visible;
                    this.ImportBTVisibility = Visibility.Collapsed;
                    break;
                // Any other type shows only Reload. ReloadMethod has no case for such a type, so
                // pressing it does nothing.
                default:
                    this.ReloadBTVisibility = Visibility.Visible;
                    this.DeleteBTVisibility = Visibility.Collapsed;
                    this.InsertBTVisibility = Visibility.Collapsed;
                    this.ModifyBTVisibility = Visibility.Collapsed;
                    this.ExportBTVisibility = Visibility.Collapsed;
                    this.ImportBTVisibility = Visibility.Collapsed;
                    break;
            }
        }

        #endregion

        #region ClearContent

        /// <summary>
        /// Only the cache references are cleared. MessageContent and CurrentType stay as they are,
        /// so the shown control remains on screen until the next SetContent, which then builds a
        /// new control and view model and loads them.
        /// </summary>
        public void ClearContent()
        {
            this.calendarControl = null;
            this.bookmarkControl = null;
            this.contactControl = null;
            this.noteControl = null;
            this.smsControl = null;
        }

        #endregion

        /// <summary>
        /// Reads the cached SMS control into a local variable and changes no state.
        /// </summary>
        public void Reloasddd()
        {
           var aa= this.smsControl;
        }

        #endregion
    }
}
