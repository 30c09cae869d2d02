/*
 * Shows the per-item results of a transfer in a modal detail dialog and offers share links. A
 * constructor stores the full result list and, optionally, a playlist result list. A command
 * filters one of these lists, builds a ResultDetailView, refills the shared ResultDetailCollection
 * on a background thread and then shows the dialog with this view model as its data context. Every
 * dialog opened from one instance binds to the same collection, which is cleared before each
 * refill. The share commands open localized URLs in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Transfer.Entity;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ToolsHelper.RegisterInfo;
using CalrivioPodLib.Info;
using PhoneBrowseUI.View.Dialog;

namespace PhoneBrowseUI.ViewModel
{
    public class ResultDetailViewModel : ViewModelBase
    {
        #region private Properties
        private string _message = " Message";

        private List<RsultInfoEntity> _progressList;

        private List<RsultInfoEntity> _playListResult;

        private string _successCount = "0";

        private string _messageContent = "";

        private string _playlistCount = "0";

        private string _failCount = "0";

        private string _skippedCount = "0";

        private string _totalMessageCount = "";

        private string _productName = "";

        private ObservableCollection<RsultInfoEntityViewModel> _resultDetailCollection;

        /// <summary>
        /// Unlike most properties here, setting IsAllSuccess raises no change notification, so a
        /// bound view only sees the value it had when the binding was read.
        /// </summary>
        private bool _isAllSuccess = false;

        private ICommand _successCommand;

        private ICommand _skipsCommand;

        private ICommand _shareToFacebookCommand;

        private ICommand _shareToCNetCommand;

        private ICommand _showPlayListCommand;

        #endregion

        /// <summary>
        /// With this constructor _playListResult stays null, so ShowPlayListDetail does nothing.
        /// </summary>
        public ResultDetailViewModel(List<RsultInfoEntity> progressList)
        {
            this._progressList = progressList;
            // On a new instance the field is still null, so this check always creates the empty
            // collection that UpdateResultDetailCollection later clears and fills.
            if (this.ResultDetailCollection == null)
            {
                this.ResultDetailCollection = new ObservableCollection<RsultInfoEntityViewModel>();
            }
        }
        public ResultDetailViewModel(List<RsultInfoEntity> progressList,List<RsultInfoEntity> playListResultList)
        {
            this._playListResult = playListResultList;
            this._progressList = progressList;
            if (this.ResultDetailCollection == null)
            {
                this.ResultDetailCollection = new ObservableCollection<RsultInfoEntityViewModel>();
            }
        }

        #region Properties

        /// <summary>
        /// The same collection instance is cleared and refilled for each dialog rather than
        /// replaced, so bound views follow it through its Add notifications.
        /// </summary>
        public ObservableCollection<RsultInfoEntityViewModel> ResultDetailCollection
        {
            get { return _resultDetailCollection; }
            set
            {
                _resultDetailCollection = value;
                OnPropertyChanged("ResultDetailCollection");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public bool IsAllSuccess
        {
            get { return _isAllSuccess; }
            set
            {
                _isAllSuccess = value;
            }
        }

        public string SuccessCount
        {
            get
            {
                return _successCount;
            }
            set
            {
                _successCount = value;
                OnPropertyChanged("SuccessCount");
            }
        }
        public string MessageContent
        {
            get
            {
                return _messageContent;
            }
            set
            {
                _messageContent = value;
                OnPropertyChanged("MessageContent");
            }
        }
        public string PlaylistCount
        {
            get
            {
                return _playlistCount;
            }
            set
            {
                _playlistCount = value;
                OnPropertyChanged("PlaylistCount");
            }
        }
        public string FailCount
        {
            get
            {
                return _failCount;
            }
            set
            {
                _failCount = value;
                OnPropertyChanged("FailCount");
            }
        }
        public string SkippedCount
        {
            get
            {
                return _skippedCount;
            }
            set
            {
                _skippedCount = value;
                OnPropertyChanged("SkippedCount");
            }
        }
        public string TotalMessageCount
        {
            get
            {
                return _totalMessageCount;
            }
            set
            {
                _totalMessageCount = value;
                OnPropertyChanged("TotalMessageCount");
            }
        }
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }
        #endregion

        #region Commends

        /// <summary>
        /// Each read builds a fresh RelayCommand that calls ShowTransferSuccessDetailed.
        /// </summary>
        public ICommand SuccessCommand
        {
            get
            {
                return new RelayCommand(param => this.ShowTransferSuccessDetailed());
            }
            set
            {
                _successCommand = value;
            }
        }

        public ICommand SkipsCommand
        {
            get
            {
                return new RelayCommand(param => this.ShowTransferSkipsDetailed());
            }
            set
            {
                _skipsCommand = value;
            }
        }

        public ICommand ShareToFacebookCommand
        {
            get
            {
                return new RelayCommand(param => this.OpenBrowserFacePage());
            }
            set
            {
                _shareToFacebookCommand = value;
            }

        }
        public ICommand ShareToCNetCommand
        {
            get
            {
                return new RelayCommand(param => this.OpenBrowserCNetPage());
            }
            set
            {
                _shareToCNetCommand = value;
            }

        }
        public ICommand ShowPlayListCommand
        {
            get
            {
                return new RelayCommand(param => this.ShowPlayListDetail());
            }
            set
            {
                _showPlayListCommand = value;
            }

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The parameter hides the _progressList field. The collection is cleared at once on the
        /// calling thread, then a background thread builds one row per result and queues each Add,
        /// plus a final count update, on the UI dispatcher. Because these posts run in the order
        /// they were queued, TotalMessageCount is set after every row has been added. For a null or
        /// empty list nothing is queued, and TotalMessageCount keeps its previous text.
        /// </summary>
        public void UpdateResultDetailCollection(List<RsultInfoEntity> _progressList)
        {
            ResultDetailCollection.Clear();

            System.Threading.Thread demothread = new System.Threading.Thread(
   new System.Threading.ThreadStart(delegate()
   {
       if (_progressList != null && _progressList.Count > 0)
            {
                foreach (RsultInfoEntity resultInfo in _progressList)
                {
                    RsultInfoEntityViewModel RsultInfoEntity = new RsultInfoEntityViewModel();
                    RsultInfoEntity.ProgressEventName = resultInfo.ProgressEventName;
                    // ToString gives the enum member's name, such as Success or Ignore.
                    RsultInfoEntity.ResultType = resultInfo.ResultType.ToString();
                    //每一条执行结果提示的语言显示要根据用户所选择的语言进行实时变更。并传入结果提示中动态参数，添加到视图集合中
                    RsultInfoEntity.ResultRemark = resultInfo.ReasonText;
                    // With format arguments, the localized text for ReasonText is used as a format
                    // template: a template containing {0} with the arguments ["Song"] yields the
                    // text with "Song" in place of {0}. Without arguments the localized text is
                    // used as is.
                    if (resultInfo.FormatArgument != null && resultInfo.FormatArgument.Length>0)
                    {
                        RsultInfoEntity.ResultRemark = string.Format(LanguageResManager.GetResourceValue(resultInfo.ReasonText),resultInfo.FormatArgument);
                    }
                    else
                    {
                        RsultInfoEntity.ResultRemark = LanguageResManager.GetResourceValue(resultInfo.ReasonText);
                    }
                    // The bound ObservableCollection must be changed on the dispatcher thread, so
                    // the Add is posted there. The row variable is declared inside the loop, so
                    // each queued Add captures its own row.
                    Application.Current.Dispatcher.BeginInvoke(
                        (Action)(() =>
                        {
                            ResultDetailCollection.Add(RsultInfoEntity);
                        }
                            ), null);
                    }
                  
                   Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // The plural key is used for more than one row and the singular key
                            // otherwise: 5 results give "5 " plus the items text, and 1 result
                            // gives "1 " plus the item text.
                            if (ResultDetailCollection.Count() > 1)
                            {
                                this.TotalMessageCount = ResultDetailCollection.Count().ToString() + " "
                                    + LanguageResManager.GetResourceValue("Messsage_ResultDetail_items");
                            }
                            else
                            {
                                this.TotalMessageCount = ResultDetailCollection.Count().ToString() + " "
                                    + LanguageResManager.GetResourceValue("Messsage_ResultDetail_item");
                            }

                        }
                      ), null);
             } //<--end judge null;

       })  //<--end ThreadStart
            ); //<--Thread 
            demothread.Start();

        }

        private void ShowTransferSuccessDetailed()
        {
            showResultDetail(ResultTypeEnum.Success);
        }

        private void ShowTransferSkipsDetailed()
        {
            showResultDetail(ResultTypeEnum.Ignore);
        }
        /// <summary>
        /// A Success query keeps only successful results. Any other query type, as sent by
        /// SkipsCommand, gathers every result that is not Success, so failed and skipped items
        /// appear together.
        /// </summary>
        private void showResultDetail(ResultTypeEnum QueryType)
        {
                List<RsultInfoEntity> successList= null;
            if (QueryType == ResultTypeEnum.Success)
            {
                successList = this._progressList.FindAll(p => p.ResultType == QueryType);
            }
            else
            {
                //所有非成功的都属于失败状态里
                successList = this._progressList.FindAll(p => p.ResultType != ResultTypeEnum.Success);
            }
            this.OpenResultWindow(QueryType, successList);
        }

        /// <summary>
        /// The app flag is worked out from the filtered list before the view is built and is passed
        /// to the view's constructor.
        /// </summary>
        private void OpenResultWindow(ResultTypeEnum QueryType, List<RsultInfoEntity> progressList)
        {
            bool isExistApp = IsExistApp(progressList);
            ResultDetailView resultDetailview = new ResultDetailView(QueryType, isExistApp);
            OpenResultDetailView(resultDetailview, progressList,isExistApp);
            
        }

        private void OpenResultDetailView(ResultDetailView resultDetailview, List<RsultInfoEntity> progressList,bool isApp)
        {
            this.UpdateResultDetailCollection(progressList);
            // Among the windows owned by the main window, the first ResultView becomes the
            // dialog's owner so the dialog stays tied to it. If none is found, no owner is set.
            WindowCollection ownedWindows = MainWindowManager.getInstence().MainWindowObject.OwnedWindows;
            if (ownedWindows != null && ownedWindows.Count>0)
            {
                foreach (var item in ownedWindows)
                {
                    if (item is ResultView)
                    {
                        resultDetailview.Owner = item as ResultView;
                        break;
                    }	
                }
            }
            // The dialog binds to this same view model, so its rows and total come from the shared
            // ResultDetailCollection and TotalMessageCount.
            resultDetailview.DataContext = this;
           
            // ShowDialog blocks until the dialog closes, but its message loop still runs the Adds
            // posted by the background thread, so rows appear while the dialog is open.
            resultDetailview.ShowDialog();
        }

        /// <summary>
        /// Returns true only when the list has at least one entry and the first entry's ReasonText,
        /// lowercased, contains "app" anywhere. "NoAppFound" becomes "noappfound" and matches,
        /// while "Copied" does not. Later entries are never checked.
        /// </summary>
        private static bool IsExistApp(List<RsultInfoEntity> progressList)
        {
            bool isApp = false;
            if (progressList != null && progressList.Count > 0)
            {
                RsultInfoEntity first = progressList.First();
                if (first.ReasonText.ToLower().Contains("app"))
                {
                    isApp = true;
                }
            }
            return isApp;
        }
        

        /// <summary>
        /// Nothing opens when no playlist results were given. This path uses the view's
        /// parameterless constructor, so no result type or app flag reaches the view's constructor.
        /// </summary>
        private void ShowPlayListDetail()
        {
            if (this._playListResult != null && this._playListResult.Count > 0)
            {
                bool isExistApp = IsExistApp(this._playListResult);
                ResultDetailView resultDetailview = new ResultDetailView();
                OpenResultDetailView(resultDetailview, this._playListResult,isExistApp);
            }
        }
        #endregion
       

        #region 分享功能
        /// <summary>
        /// The URL is read from the language resources, so it follows the current language.
        /// </summary>
        private void OpenBrowserFacePage()
        {
            string URLString = LanguageResManager.GetResourceValue("Facebook_Url");
            OpenBrowser(URLString);
        }

        private void OpenBrowserCNetPage()
        {
            ToolsHelper.RegisterInfo.SoftwareInfo softInstance = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            string URLString = LanguageResManager.GetResourceValue("CNet_Url");
            OpenBrowser(URLString);
        }

        /// <summary>
        /// A null or empty URL is skipped, and any exception raised while opening the page is
        /// caught and dropped, so a failed share never reaches the UI.
        /// </summary>
        private void OpenBrowser(string URLString)
        {
            try
            {
                if (!string.IsNullOrEmpty(URLString))
                {
                    CommonTool.OpenWebPage(URLString);
                }
            }
            catch (Exception)
            {
                
            }
        }
        #endregion
    }

}
