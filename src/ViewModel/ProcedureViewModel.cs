/*
 * Drives a small progress dialog for a file-system procedure on a device, or for deleting local
 * folders. The first three constructors store the operation details, subscribe to the procedure's
 * events and then start it. Message events update the bound Message text. The completion event
 * asks the main window view model to refresh for a delete, new folder or rename, then arms a
 * DispatcherTimer whose tick closes the dialog on the application dispatcher. The fourth
 * constructor uses no procedure: it deletes the given directories on a worker thread and then arms
 * the same timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using CalrivioPodLib.Transfer.MediaOperate;
using PhoneBrowseUI.View.Dialog;
using PhoneBrowseUI.Utilities;
using System.IO;
using System.Threading;
using System.Windows;

namespace PhoneBrowseUI.ViewModel
{
    public class ProcedureViewModel : ViewModelBase
    {
        #region Field
        /// <summary>
        /// Shared by both completion paths; its Tick handler closes the view, and its interval is
        /// taken from RefreshTimer each time it is armed.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private ProcedureView _procedureView;
        /// <summary>
        /// Device serial number passed to the first three constructors; it is only stored here.
        /// </summary>
        private string _identify = "";
        /// <summary>
        /// Old path, new path and new name are read only on completion, to refresh the main window
        /// after a rename or a new folder.
        /// </summary>
        private string _olderpath = "";
        private string _newpath = "";
        private string _newname = "";
        private MainWindowViewModel _mainWindow;
        private AbstractProcedure _procedure;
        private OperatingType _operation;
        /// <summary>
        /// Paths handed to the main window after a procedure delete, or the directories removed by
        /// the folder-delete constructor.
        /// </summary>
        private List<string> _pathlist;
        #endregion
        #region Property

        private string _message = "";
        public string Message
        {
            get { return _message; }
            set 
            {
                // An equal value raises no PropertyChanged, so setting the same text again causes
                // no UI update.
                if (_message == value)
                {
                    return;
                }
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Seconds between completion and the view closing, 1 by default; it is read when the timer
        /// is armed, so a later change does not affect a timer already running.
        /// </summary>
        private uint _refreshTimer = 1;
        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set { _refreshTimer = value; }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Common Constructor
        /// </summary>
        /// <param name="procedure">the Abstract Procedure Object</param>
        /// <param name="procedureview">the Procedure view</param>
        /// <param name="type">operation Type</param>
        public ProcedureViewModel(string serialnumber,AbstractProcedure procedure,ProcedureView procedureview,MainWindowViewModel mainVM,OperatingType type,List<string> pathlist)
        {
            _identify = serialnumber;
            _procedure = procedure;
            _procedureView = procedureview;
            _mainWindow = mainVM;
            this._operation = type;
            _pathlist = pathlist;
            this._operation = type;
            // Handlers are attached before StartProcedure so that messages or completion raised
            // right after the start are not lost.
            RegistMethod();
            this._procedure.StartProcedure();
        }

        /// <summary>
        /// Common Constructor
        /// </summary>
        /// <param name="procedure">the Abstract Procedure Object</param>
        /// <param name="procedureview">the Procedure view</param>
        /// <param name="type">operation Type</param>
        public ProcedureViewModel(string serialnumber, AbstractProcedure procedure, ProcedureView procedureview, MainWindowViewModel mainVM, OperatingType type, string olderpath, string newpath, string name)
        {
            _identify = serialnumber;
            _procedure = procedure;
            _procedureView = procedureview;
            _mainWindow = mainVM;
            this._operation = type;
            _olderpath = olderpath;
            _newpath = newpath;
            _newname = name;
            RegistMethod();
            this._procedure.StartProcedure();
        }

        public ProcedureViewModel(string serialnumber, AbstractProcedure procedure, ProcedureView procedureview, MainWindowViewModel mainVM, OperatingType type, string newpath, string name)
        {
            _identify = serialnumber;
            _procedure = procedure;
            _procedureView = procedureview;
            _mainWindow = mainVM;
            this._operation = type;
            _newpath = newpath;
            _newname = name;
            RegistMethod();
            this._procedure.StartProcedure();
        }

        /// <summary>
        /// Folder-delete path: no AbstractProcedure is involved and the deletion starts at once
        /// from the constructor.
        /// </summary>
        public ProcedureViewModel(ProcedureView procedureview, MainWindowViewModel mainVM, List<string> pathlist)
        {
            _procedureView = procedureview;
            _mainWindow = mainVM;
            _pathlist = pathlist;
            BegainDelete();
        }

        private void BegainDelete()
        {
            // The deletion runs on a new thread so recursive deletes do not block the UI thread;
            // Message is therefore set from this worker thread.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                this.Message = "Deleting...";
                foreach (var item in _pathlist)
                {
                    // Paths that are not existing directories are skipped silently.
                    // Directory.Delete with recursive set to true removes all contents. A folder that
                    // cannot be deleted is skipped and the rest of the list continues.
                    if (Directory.Exists(item))
                    {
                        try
                        {
                            Directory.Delete(item,true);
                            // Each folder that was actually deleted is reported to the main window
                            // with its own call.
                            _mainWindow.RefreshAfterDeleteBackupFolder(item);
                        }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                    }
                }
                // Armed once the whole list has been processed, in the same way as the procedure
                // completion handler.
                _timer.Tick += new EventHandler(OnTick);
                _timer.Interval = TimeSpan.FromSeconds(RefreshTimer);
                _timer.Start();
                GC.Collect();
            }));
            thread.Start();
        }
        #endregion

        private void RegistMethod()
        {
            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(_procedure_ProcedureMessageEvent);
            _procedure.SingleCompeleteEvent += new AbstractProcedure.SingleCompeleteHandler(_procedure_SingleCompeleteEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(_procedure_ProcedureCompeleteEvent);
        }

        private void _procedure_SingleCompeleteEvent(string messID, params object[] parms)
        {
        }

        private void _procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            // Handlers are detached first so that a later event from the same procedure does not
            // refresh the main window a second time.
            _procedure.ProcedureCompeleteEvent -= _procedure_ProcedureCompeleteEvent;
            _procedure.ProcedureCompeleteEvent -= _procedure_SingleCompeleteEvent;
            _procedure.ProcedureMessageEvent -= _procedure_ProcedureMessageEvent;
            // Only Delete, NewFolder and Rename trigger a refresh; any other operation goes
            // straight to arming the close timer.
            if (_operation == OperatingType.Delete)
            {
                _mainWindow.RefreshAfterDeleted(_pathlist);
            }
            else
                if (_operation == OperatingType.NewFolder)
                {
                    _mainWindow.RefreshAfterNewFolder(_newpath,_newname);
                }
                else
                    if (_operation == OperatingType.Rename)
                    {
                        _mainWindow.RefreshAfterRename(_olderpath,_newpath,_newname);
                    }
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(RefreshTimer);
            _timer.Start();
            GC.Collect();
        }

        private void _procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            // messID is looked up as a language resource key. A call with no extra arguments
            // passes an empty array, so only an explicit null skips string.Format and shows the
            // resource text as it is.
            Message = (null != parms) ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
        }

        private void OnProcedureErrorEvent(string messID, params object[] parms)
        {
        }

        private void OnTick(object sender, EventArgs e)
        {
            // The close is posted to the application dispatcher, and the timer is stopped there so
            // it does not tick again; any exception thrown by Close is ignored.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _timer.Stop();
                if (null != _procedureView)
                {
                    try
                    {
                        _procedureView.Close();
                    }
                    catch { }
                }
            }));
        }
    }
}
