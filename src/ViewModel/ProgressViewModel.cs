/*
 * Backs the transfer progress window for imports and exports between a PC and a connected device.
 * Each constructor subscribes to the AbstractProgress events, starts a one-second timer that
 * counts elapsed seconds, picks the source and target images for the operation, and then starts
 * the transfer. Detail events turn percentages into bar widths and labels, message events fill the
 * two status texts, and each finished file asks the main window to refresh. On overall completion
 * the bars are filled, open message dialogs are closed and handlers detached. A DispatcherTimer
 * then closes the window and shows a modal ResultView. CloseProgressWindow lets the user confirm a
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Dialog;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Parsers;
using PhoneBrowseUI.Utilities;
using CalrivioPodLib.CPod;
using System.Windows.Threading;
using CalrivioPodLib.IPodDevice.FileSystems;
using System.Threading;

namespace PhoneBrowseUI.ViewModel
{
    class ProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Counts elapsed seconds. Without a SynchronizingObject its Elapsed event is raised on a
        /// thread-pool thread, so ElapsedTime is updated from outside the UI thread.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();
        private AbstractProgress Progress;
        private string _identify="";
        private OperatingType _operate;
        /// <summary>
        /// Delays closing the window after completion; it is separate from the elapsed-time timer
        /// above.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Collects the formatted completion messages, one for each completion event that carries
        /// parameters.
        /// </summary>
        private List<string> TransMessageList = new List<string>();
        private MainWindowViewModel mainWindowViewModel;
        private List<string> _pathList = new List<string>();
        public ProgressView ProgressViewObject;
        /// <summary>
        /// Holds the cancel confirmation dialog while it is shown, so that a completion arriving in
        /// the meantime can close it.
        /// </summary>
        private MessageView MV;
        #region Property
        public ICommand CloseCommand
        {
            // Each read returns a new RelayCommand that opens the cancel confirmation through
            // CloseProgressWindow.
            get { return new RelayCommand((o) => { CloseProgressWindow(); }); }
            set { this._closeCommand = value; }
        }
        #region Backup property

        /// <summary>
        /// Pixel width of a full bar. Progress percentages are scaled against it, for example 25%
        /// of 360 gives 90.
        /// </summary>
        private double _programWidth = 360;
        public double ProgramWidth
        {
            get { return _programWidth; }
            set { _programWidth = value; }
        }

        private string _progressMessage = "";
        public string ProgressMessage
        {
            get { return _progressMessage; }
            set 
            {
                if (_progressMessage == value)
                {
                    return;
                }
                _progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        private string _progressTotalMessage = "";
        public string ProgressTotalMessage
        {
            get { return _progressTotalMessage; }
            set
            {
                if (_progressTotalMessage == value)
                {
                    return;
                }
                _progressTotalMessage = value;
                OnPropertyChanged("ProgressTotalMessage");
            }
        }

        private string _elapsedTime = "";
        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set 
            {
                if (_elapsedTime == value)
                {
                    return;
                }
                _elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
            }
        }


        /// <summary>
        /// Shows the analyzing resource text until the first detail event supplies a remaining
        /// time.
        /// </summary>
        private string _remainTime = LanguageResManager.GetResourceValue("Message_ProgressVM_Analyzing");
        public string RemainTime
        {
            get { return _remainTime; }
            set
            {
                if (_remainTime == value)
                {
                    return;
                }
                _remainTime = value;
                OnPropertyChanged("RemainTime");
            }
        }

        /// <summary>
        /// Holds a bar width in pixels, not a percentage; TotalProrgess below works the same way.
        /// </summary>
        private double _currentProrgess;
        public double CurrentProrgess
        {
            get { return _currentProrgess; }
            set 
            {
                if (_currentProrgess == value)
                {
                    return;
                }
                _currentProrgess = value;
                OnPropertyChanged("CurrentProrgess");
            }
        }
        
        private double _totalProrgess;
        public double TotalProrgess
        {
            get { return _totalProrgess; }
            set 
            {
                if (_totalProrgess == value)
                {
                    return;
                }
                _totalProrgess = value;
                OnPropertyChanged("TotalProrgess");
            }
        }

        /// <summary>
        /// FromImagePath and ToImagePath raise PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        private string _fromImagePath = "";
        public string FromImagePath
        {
            get { return _fromImagePath; }
            set
            {
                _fromImagePath = value;
                OnPropertyChanged("FromImagePath");
            }
        }

        private string _toImagePath = "";
        public string ToImagePath
        {
            get { return _toImagePath; }
            set
            {
                _toImagePath = value;
                OnPropertyChanged("ToImagePath");
            }
        }

        private ICommand _closeCommand;

        /// <summary>
        /// Seconds the finished window stays open before it closes, 2 by default; the value is read
        /// when the close timer is armed.
        /// </summary>
        private uint _closeWindowTimer = 2;
        public uint CloseWindowTimer
        {
            get { return _closeWindowTimer; }
            set { _closeWindowTimer = value; }
        }

        /// <summary>
        /// Rounded percentage text shown beside the current file's bar. It starts at 0% and is
        /// capped at 100%.
        /// </summary>
        private string _currProgressValues = "0%";
        public string CurrProgressValues
        {
            get { return _currProgressValues; }
            set 
            { 
                _currProgressValues = value;
                OnPropertyChanged("CurrProgressValues");
            }
        }

        private string _totalProgressValues = "0%";
        public string TotalProgressValues
        {
            get { return _totalProgressValues; }
            set 
            { 
                _totalProgressValues = value;
                OnPropertyChanged("TotalProgressValues");
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Standard Constructor
        /// </summary>
        /// <param name="progress">Transfer Progress Object</param>
        public ProgressViewModel(string Identify, AbstractProgress progress, ProgressView progressViewObject,MainWindowViewModel mainWindowViewModel, OperatingType operate, List<string> filepathlist)
        {
            this.Progress = progress;
            this.mainWindowViewModel = mainWindowViewModel;
            _identify= Identify;
            this._operate = operate;
            _pathList = filepathlist;
            ProgressViewObject = progressViewObject;
            // Starts the elapsed label at zero seconds, before the first timer tick.
            ElapsedTime = Helpers.GetProgressTimeString(0);

            // Event handlers and the elapsed timer are set up only for a non-null progress.
            if (progress != null)
            {
                RegistMethod();
                //to create timer
                timer.Elapsed += new System.Timers.ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000; //to compute elapsed time
                timer.Enabled = true;
            }
            // Images are chosen before startProgress so they are in place when the transfer
            // begins.
            SetFromImgAndToImg();
            progress.startProgress();
        }
        
        /// <summary>
        /// Constructor without a file path list
        /// </summary>
        /// <param name="progress">Transfer Progress Object</param>
        /// <param name="operate">The  Operation Type</param>
        public ProgressViewModel(string Identify, AbstractProgress progress, ProgressView progressViewObject, MainWindowViewModel mainWindowViewModel, OperatingType operate)
        {
            // Same steps as the first constructor, except that the path list keeps its empty
            // initial value.
            this.Progress = progress;
            this.mainWindowViewModel = mainWindowViewModel;
            _identify = Identify;
            this._operate = operate;
            ProgressViewObject = progressViewObject;
            ElapsedTime = Helpers.GetProgressTimeString(0);

            if (progress != null)
            {
                RegistMethod();
                //to create timer
                timer.Elapsed += new System.Timers.ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000; //to compute elapsed time
                timer.Enabled = true;
            }
            SetFromImgAndToImg();
            progress.startProgress();
        }
        #endregion
        
        #region Private Method
        /// <summary>
        /// to compute Elapsed Time
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        long elapsedTime = 0;
        private void TimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // One is added per tick because the interval is 1000 ms, so elapsedTime counts
            // seconds; for example, after 75 ticks the label is built from 75.
            elapsedTime++;
            ElapsedTime = Helpers.GetProgressTimeString(elapsedTime);
        }

        /// <summary>
        /// To Register Progress Command
        /// </summary>
        private void RegistMethod()
        {
            // All handlers are attached here, before startProgress, which both constructors call
            // last.
            this.Progress.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(this.OnProgressDetailEvent); ;
            this.Progress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(this.OnProgressMessageEvent);
            this.Progress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            this.Progress.SingelProgessCompleteEvent += new AbstractProgress.SingleProgressCompleteHandle(SingelProgessCompleteEvent);
            this.Progress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(this.OnProgressCompleteEvent);
        }

        private void SingelProgessCompleteEvent(string filepath)
        {
            // Called once per finished file with that file's path, so the main window can refresh
            // without waiting for the whole transfer.
            this.mainWindowViewModel.RefreshAfterImport(filepath);
        }

        private void OnProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            // Remaining time is kept at 1 or more. For example, TotalTime 30 and TakeTime 35 give
            // -5, which is shown as 1, so the label never reads zero or negative before
            // completion.
            long remainTime = TotalTime - TakeTime;
            if (remainTime <= 0)
                remainTime = 1;
            RemainTime = Helpers.GetProgressTimeString(remainTime);
            // Scales the percentage to pixels: 50 with ProgramWidth 360 gives 180. A negative
            // value is clamped to 0 on the next line, while values over 100 are not capped for the
            // width.
            CurrentProrgess = singleProgressValue * ProgramWidth / 100;
            CurrentProrgess = (CurrentProrgess<0)?0:CurrentProrgess;
            // Convert.ToInt32 rounds half to even, so 49.5 shows 50%, and 120.4 becomes 120 and is
            // then shown as 100%.
            int singelProgress = Convert.ToInt32(singleProgressValue) > 100 ? 100 : Convert.ToInt32(singleProgressValue);
            CurrProgressValues = singelProgress.ToString()+"%";
            TotalProrgess = totalProgressValue * ProgramWidth / 100;
            TotalProrgess = (TotalProrgess < 0) ? 0 : TotalProrgess;
            int totalProgress = Convert.ToInt32(totalProgressValue) > 100 ? 100 : Convert.ToInt32(totalProgressValue);
            TotalProgressValues = totalProgress.ToString()+"%";
        }

        private void OnProgressMessageEvent(string messID, params object[] parms)
        {
            // A call with no extra arguments passes an empty array, so only an explicit null skips
            // string.Format and uses the resource text as it is; the total message handler below
            // follows the same rule.
            ProgressMessage = (null != parms) ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
        }

        private void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            ProgressTotalMessage = (null != parms) ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
        }

        private object[] completeParms;
        private void OnProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            completeParms = parms;
            // Only a completion that carries parameters adds a formatted message to
            // TransMessageList.
            if (null != parms)
            {
                String transMessage = String.Format(LanguageResManager.GetResourceValue(messID), parms);
                TransMessageList.Add(transMessage);
            }
            // Forces both bars and both labels to full, whatever the last detail event reported.
            RemainTime = Helpers.GetProgressTimeString(0);
            CurrentProrgess = ProgramWidth;
            TotalProrgess = ProgramWidth;
            CurrProgressValues = "100%";
            TotalProgressValues = "100%";
            // Runs synchronously on the UI thread and closes only the first MessageView found
            // among the main window's owned windows.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                WindowCollection windows = MainWindowManager.getInstence().MainWindowObject.OwnedWindows;
                if (windows!=null&&windows.Count>0)
                {
                    MessageView messageView;
                    foreach (var item in windows)
                    {
                        if (item is MessageView)
                        {
                            messageView = item as MessageView;
                            messageView.Close();
                            break;
                        }
                    }
                }
            }));
            // Stops the elapsed-time count; the label keeps its last value.
            timer.Close();
         
            // Removing a newly created delegate for the same instance and method detaches the one
            // added in RegistMethod, because delegates compare by target and method.
            this.Progress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(this.OnProgressDetailEvent); ;
            this.Progress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(this.OnProgressMessageEvent);
            this.Progress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            this.Progress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(this.OnProgressCompleteEvent);
            // Closes the cancel confirmation opened by CloseProgressWindow if it is still showing;
            // Topmost is cleared before the close.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if(null!=MV)
                    {
                        MV.Topmost = false;
                        MV.Close();
                    }
                }));
            // After CloseWindowTimer seconds OnTick closes this window and shows the result
            // dialog.
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(CloseWindowTimer);
            _timer.Start();
            GC.Collect();
        }

        private void SetFromImgAndToImg()
        {
            // The device is looked up by the serial stored in _identify. When none is found, both
            // images show the iTunes picture. When one is found but the operation is neither
            // Export nor Import, both paths keep their empty initial values.
            CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this._identify);
            if (null != ipod)
            {
                // Export shows the device as the source and the PC as the target; Import is the
                // reverse.
                if (this._operate == OperatingType.Export)
                {
                    this.FromImagePath = GetConnectDeviceImagePath(ipod);
                    this.ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
                else
                    if (this._operate == OperatingType.Import)
                    {
                        this.FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                        this.ToImagePath = GetConnectDeviceImagePath(ipod);
                    }
            }
            else
            {
                this.FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                this.ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
            }
        }

        private string GetConnectDeviceImagePath(CalrivioPodLib.IPod ipod)
        {
            // iPad, both iPhone types and iPod each map to an image; any other device type returns
            // an empty path.
            if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.IDEVICE_IPAD)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipad");
            }
            else
                if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.IDEVICE_IPHONE || ipod.DeviceInfo.DeviceType == DeviceTypeEnum.IDEVICE_IPHONE4) 
                {
                    return LanguageResManager.GetResourceValue("Image_Progress_iphone");
                }
                else
                    if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.IDEVICE_IPOD)
                    {
                        return LanguageResManager.GetResourceValue("Image_Progress_ipod");
                    }
            return "";
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Stopped before anything else so that this armed timer closes the window and opens
            // the result dialog only once.
            _timer.Stop();
            // Close the progress window
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (null != ProgressViewObject)
                {
                    try
                    {
                        ProgressViewObject.Close();
                    }
                    catch { }
                }
                // ShowDialog blocks inside Dispatcher.Invoke until the user closes the result
                // window, which is owned by the main window.
                ResultView progressWindow = new ResultView();
                ResultViewModel viewModel = new ResultViewModel();
                progressWindow.DataContext = viewModel;
                progressWindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                progressWindow.ShowDialog();
            }));
        }

        public void CloseProgressWindow()
        {
            // Any exception from the dialog or the cancellation comes back through
            // Dispatcher.Invoke and is swallowed below, leaving the window as it is.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The whole confirmation runs synchronously on the UI thread. MV is set while
                    // the dialog is open so a completion can close it.
                    MV = new MessageView();
                    string message = LanguageResManager.GetResourceValue("ProgressView_CancelProgress");
                    MessageViewModel viewModel = new MessageViewModel(message, ButtonType.YesNO);
                    MV.DataContext = viewModel;
                    MV.Topmost = true;
                    MV.ShowDialog();
                    // DiaResult is read after the modal dialog returns; null counts as No.
                    bool? result = viewModel.DiaResult;
                    // Cleared so that a later completion does not try to close a dialog that has
                    // already shut.
                    MV = null;
                    if (result ?? false)
                    {
                        // Cancellation is requested before the ending message, the one-second
                        // pause and the close.
                        Progress.SyncCancel();
                         // show end message
                        this.ProgressTotalMessage = LanguageResManager.GetResourceValue("ProgressView_EndingProgress");
                        // wait for 1000 mill seconds
                        Thread.Sleep(1000);
                        //closed occurr in progress is ending
                        if (null != ProgressViewObject)
                        {
                            try
                            {
                                ProgressViewObject.Close();
                                // Set to null so that OnTick does not try to close this view
                                // again.
                                ProgressViewObject = null;
                            }
                            catch { }
                        }
                        string notice = LanguageResManager.GetResourceValue("ProgressView_Ending_Wait");
                        // Shows the ending-wait resource text as a notice once the progress window
                        // has been closed.
                        CommonTool.PopNoticeWindow(notice);
                    }
                }));
            }
            catch (Exception)
            {
                //do nothing
            }
        }
        #endregion
    }
}
