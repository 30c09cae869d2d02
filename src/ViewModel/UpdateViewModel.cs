/*
 * Drives the software update dialog: it fetches update information through AutoUpdate, decides
 * whether a newer, mandatory or skipped version applies, and sets the bound tips text, button
 * values and detail list. AutoGetSoftwareUpdateInfo creates the UpdateView on the dispatcher, runs
 * the query on the calling thread, and shows a modal dialog only when a new version is found,
 * shutting the application down afterwards for a mandatory one. ManualGetSoftwareUpdateInfo runs
 * the query on a background thread against an already assigned updateFrm. It then chains three
 * storyboards that fade the loading text, grow the panel and slide the content in. The query
 * methods share state through result, linkwebhttp, NewVersion and IsMustUpdate. The commands open
 * the download page, close the window, or save the version to skip.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// This file defind class and property for Update view
    /// and Two way data binding
    /// </summary>
    public class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Written by QueryServerUpdateInfo, either from GetUpdateInfo's out parameter or as Failed
        /// on an exception, and read right after by QuerySoftWareUpate, so the query must run
        /// before the status is checked.
        /// </summary>
        private PhoneBrowseUI.Utilities.UpdateStatueEnum result;
        /// <summary>
        /// When find new version, show new version information alert form
        /// </summary>
        public PhoneBrowseUI.View.Windows.UpdateView updateFrm;

        /// <summary>
        /// Set true only in the mandatory branch of QuerySoftWareUpate and reset by
        /// ClearResidualDate; the automatic path checks it after the dialog closes to decide on
        /// shutdown.
        /// </summary>
        public bool IsMustUpdate = false;
        /// <summary>
        /// Download address taken from the update information; when it is empty, LinkUpdateNowPage
        /// falls back to the localized download URL.
        /// </summary>
        private String linkwebhttp = "";
        /// <summary>
        /// Target panel height chosen in ExpansionAnimation_Completed: 360 when there are detail
        /// entries, 230 otherwise.
        /// </summary>
        private double NewWindowHeight;
        private double tipsHeight;
        #region  Datacontext property
        /// <summary>
        /// The tips panel starts collapsed; both check paths collapse the loading panel and make
        /// this one visible once results are in.
        /// </summary>
        private Visibility _updateTipsVisPanel = Visibility.Collapsed;
        private Visibility _updateLoadVisPanel;
        public Visibility UpdateTipsVisPanel
        {
            get { return _updateTipsVisPanel; }
            set { _updateTipsVisPanel = value; OnPropertyChanged("UpdateTipsVisPanel"); }
        }
        /// <summary>
        /// Loading update information pad
        /// </summary>
        public Visibility UpdateLoadVisPanel
        {
            get { return _updateLoadVisPanel; }
            set { _updateLoadVisPanel = value; OnPropertyChanged("UpdateLoadVisPanel"); }
        }

        private TextBlock _txtTips;
        /// <summary>
        /// Tips Info.
        /// </summary>
        public TextBlock TxtTips
        {
            get { return _txtTips; }
            set { _txtTips = value; }
        }

        /// <summary>
        /// Created once and exposed without a setter, so bindings keep the same instance; entries
        /// are only added through dispatcher BeginInvoke calls in QuerySoftWareUpate.
        /// </summary>
        private ObservableCollection<UpdateDetailViewModel> _upgradeDetailViewList
            = new ObservableCollection<UpdateDetailViewModel>();
        /// <summary>
        /// Get Server XML file data
        /// </summary>
        public ObservableCollection<UpdateDetailViewModel> UpgradeDetailViewList
        {
            get { return _upgradeDetailViewList; }
        }

        /// <summary>
        /// Display a tips message.
        /// </summary>
        private String _initialTips;
        public String InitialTips
        {
            get { return _initialTips; }
            set { _initialTips = value; OnPropertyChanged("InitialTips"); }
        }


        /// <summary>
        /// Maximize "Update Now" Button.
        /// </summary>
        private double _updateNowBtnVisibility;
        /// <summary>
        /// The three button values are only ever set to 0, 75 or 100, and ShowAllButton,
        /// ErrorShowButton and the QuerySoftWareUpate branches choose each combination.
        /// </summary>
        public double UpdateNowBtnVisibility
        {
            get { return _updateNowBtnVisibility; }
            set { _updateNowBtnVisibility = value; OnPropertyChanged("UpdateNowBtnVisibility"); }
        }

        /// <summary>
        /// Maximize "Skip this version" Button.
        /// </summary>
        private double _updateSkipBtnVisibility;
        public double UpdateSkipBtnVisibility
        {
            get { return _updateSkipBtnVisibility; }
            set { _updateSkipBtnVisibility = value; OnPropertyChanged("UpdateSkipBtnVisibility"); }
        }

        /// <summary>
        /// Maximize "Remind Me Latest" Button.
        /// </summary>
        private double _updateRemindBtnVisibility;
        public double UpdateRemindBtnVisibility
        {
            get { return _updateRemindBtnVisibility; }
            set { _updateRemindBtnVisibility = value; OnPropertyChanged("UpdateRemindBtnVisibility"); }
        }

        /// <summary>
        /// 01.UpgradeinitialTips  02.UpgradeListView
        /// </summary>
        private Visibility _upgradeinitialTips;
        public Visibility UpgradeinitialTips
        {
            get { return _upgradeinitialTips; }
            set { _upgradeinitialTips = value; OnPropertyChanged("UpgradeinitialTips"); }
        }
        private Visibility _upgradeListView;
        public Visibility UpgradeListView
        {
            get { return _upgradeListView; }
            set { _upgradeListView = value; OnPropertyChanged("UpgradeListView"); }
        }

        /// <summary>
        /// Get current version and release date from local file
        /// </summary>
        private String _currversion;
        public String Currversion
        {
            get { return _currversion; }
            set { _currversion = value; OnPropertyChanged("Currversion"); }
        }

        private String _currReleaseDate;
        public String CurrReleaseDate
        {
            get { return _currReleaseDate; }
            set { _currReleaseDate = value; OnPropertyChanged("CurrReleaseDate"); }
        }

        private String _newVersion;
        /// <summary>
        /// Has no change notification; it is set from the server version before CheckSkipUpdate,
        /// which acts only when it is non-empty, and SkipUpdate saves it as the version to skip.
        /// </summary>
        public String NewVersion
        {
            get { return _newVersion; }
            set { _newVersion = value; }
        }
        
        /// <summary>
        /// Update Icon
        /// </summary>
        public string UpdateImagePath
        {
            get
            {
                return _updateImagePath;
            }
            set
            {
                _updateImagePath = value;
                OnPropertyChanged("UpdateImagePath");
            }
        }
        private string _updateImagePath;

        public double TipsHeight
        {
            get
            {
                return tipsHeight;
            }
            set
            {
                tipsHeight = value;
                OnPropertyChanged("TipsHeight");
            }
        }
        #endregion

        #region ICommand Binding
        /// <summary>
        /// Each read creates a new RelayCommand that calls LinkUpdateNowPage; the other command
        /// properties follow the same pattern.
        /// </summary>
        public ICommand UpdateNowCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => this.LinkUpdateNowPage()
                    );
            }
            set
            {
                _updateNowCommand = value;
            }
        }

        public ICommand RemindCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => this.RemindAndCloseWindow()
                    );
            }
            set
            {
                _remindCommand = value;
            }
        }

        public ICommand SkipCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => this.SkipUpdate()
                    );
            }
            set
            {
                _skipCommand = value;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => this.CloseUpdateWindow()
                    );
            }
            set
            {
                _closeCommand = value;
            }
        }
        private ICommand _updateNowCommand;
        private ICommand _remindCommand;
        private ICommand _skipCommand;
        private ICommand _closeCommand;
        #endregion

        #region Method body
        /// <summary>
        /// Only sets the initial "checking" text and the icon; the window itself is created later
        /// by AutoGetSoftwareUpdateInfo.
        /// </summary>
        public UpdateViewModel()
        {
            this.InitialTips = Utilities.LanguageResManager.GetResourceValue("UpdateView_Checking");
            UpdateImagePath = "/Resources/Image/Window/Update/update_img.png";
        }
        /// <summary>
        /// Clear Residual data
        /// </summary>
        private void ClearResidualDate()
        {
            // Currversion must be reloaded before QuerySoftWareUpate, because that method parses
            // it to compare with the server version.
            IsMustUpdate = false;
            ClearUpdateInfo();
            GetCurrSoftWareInfo();
        }
        /// <summary>
        /// When program Start begins ,
        /// Auto Call this function to check
        /// whether or not need to update.
        /// </summary>
        public void AutoGetSoftwareUpdateInfo(MainWindowViewModel MainVm)
        {
            try
            {
                // Invoke is synchronous, so updateFrm exists and has this view model as
                // DataContext before the query below runs on the caller's thread.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    updateFrm = new View.Windows.UpdateView();
                    if (Utilities.MainWindowManager.getInstence().MainWindowObject != null)
                    {
                        View.MainWindow mainform = Utilities.MainWindowManager.getInstence().MainWindowObject;
                        // An owner is assigned only when the main window is active.
                        if (mainform.IsActive)
                        {
                            //If not setting,then the new window error position in the upper right corner
                            updateFrm.Owner = mainform;
                        }
                    }
                    updateFrm.DataContext = this;
                }));

                ClearResidualDate();
                // Runs on the calling thread, not the dispatcher; it returns true for a mandatory
                // update or a different, non-skipped version.
                bool hasNewSoftWare = QuerySoftWareUpate(true);
                if (hasNewSoftWare)  //Has update
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        UpdateLoadVisPanel = Visibility.Collapsed;
                        UpdateTipsVisPanel = Visibility.Visible;
                        // The automatic path sets the final width of 490 directly instead of
                        // animating it as the manual path does.
                        updateFrm.MainPanel.Width = 490;
                        TxtTips = updateFrm.txtTips;
                        if (UpgradeDetailViewList != null && UpgradeDetailViewList.Count > 0)
                        {
                            TxtTips.Height = 0;  //If XML file has content,hide initial tips.
                        }
                        // ShowDialog blocks inside the dispatcher call until a command closes the
                        // window, and only then is the mandatory-update shutdown checked.
                        updateFrm.ShowDialog();
                        //If is must update,close main window and shutdown process.
                        if (IsMustUpdate)
                        {
                            View.MainWindow mainwindow = Utilities.MainWindowManager.getInstence().MainWindowObject;
                            if (null != mainwindow)
                            {
                                MainWindowViewModel mainvwmode = mainwindow.DataContext as MainWindowViewModel;
                                // Before shutting down, the main view model is returned to its
                                // no-connection view.
                                mainvwmode.ReturnToNoConnectView();
                                App.Current.Shutdown();
                            }
                        }
                    }));
                }
            }
            catch (Exception exce)
            {
                // Any exception from window creation, the query or the dialog is logged here and
                // not rethrown.
                ToolsHelper.SysLog.LogMessager.Write(
                    string.Format("StackTrace:{0}---Message:{1}", exce.StackTrace, exce.Message),
                    ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

        }

        /// <summary>
        /// Click main window's button
        /// Call this function to check 
        /// whether or not need to update.
        /// </summary>
        public void ManualGetSoftwareUpdateInfo()
        {
            ClearResidualDate();
            // The query, the one-second wait and the UI update run on a new thread, so the button
            // handler returns immediately.
            Thread SearchUpdBtnClickThread = new Thread(new ThreadStart(() =>
              {
                  try
                  {
                      QuerySoftWareUpate(false);
                      Thread.Sleep(1000);
                      App.Current.Dispatcher.Invoke(new Action(() =>
                          {
                              // The automatic path assigns TxtTips from its own window, so the
                              // manual path takes it from the window it was given.
                              TxtTips = updateFrm.txtTips;
                              // The detail list is filled by a BeginInvoke queued from
                              // QuerySoftWareUpate, so this count only reflects it once that
                              // queued add has run.
                              if (UpgradeDetailViewList != null && UpgradeDetailViewList.Count > 0)
                              {
                                  TxtTips.Height = 0;  //If XML file has content,hide initial tips.
                              }
                              ExpansionAnimation();
                          }));
                  }
                  catch (Exception exce)
                  {
                      ToolsHelper.SysLog.LogMessager.Write(
                          string.Format("StackTrace:{0}---Message:{1}", exce.StackTrace, exce.Message),
                          ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                  }

              }));
            SearchUpdBtnClickThread.Start();
        }

        /// <summary>
        /// Check whether or not need to perfrom a animation
        /// </summary>
        private void ExpansionAnimation()
        {
            // Names are registered only for the Begin call, which resolves the target, and are
            // unregistered straight after so that a later run can register the same name again
            // without a duplicate-name error.
            if (updateFrm != null && updateFrm.TxtLoadUpdate != null)
            {
                updateFrm.TxtLoadUpdate.RegisterName("txtLoadTips", updateFrm.TxtLoadUpdate);
                // The first stage fades the loading text's opacity from 1 to 0 over 0.7 seconds,
                // and its Completed handler starts the second stage.
                DoubleAnimation txtloadvisibility = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.7)));
                Storyboard.SetTargetName(txtloadvisibility, "txtLoadTips");
                Storyboard.SetTargetProperty(txtloadvisibility, new PropertyPath(Border.OpacityProperty));

                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(txtloadvisibility);
                storyboard.Completed += ExpansionAnimation_Completed;
                storyboard.Begin(updateFrm.TxtLoadUpdate, HandoffBehavior.SnapshotAndReplace, true);
                updateFrm.TxtLoadUpdate.UnregisterName("txtLoadTips");
            }
        }

        /// <summary>
        /// The second stage swaps the panels and then animates the main panel in one storyboard
        /// from its current size to width 490 and the chosen height over 0.2 seconds; its
        /// completion starts the third stage.
        /// </summary>
        void ExpansionAnimation_Completed(object sender, EventArgs e)
        {
            UpdateLoadVisPanel = Visibility.Collapsed;
            UpdateTipsVisPanel = Visibility.Visible;
            updateFrm.MainPanel.RegisterName("updatewindow", updateFrm.MainPanel);

            #region Maximize Width
            DoubleAnimation windowWidthAnimation = new DoubleAnimation(updateFrm.MainPanel.ActualWidth, 490,
                new Duration(TimeSpan.FromSeconds(0.2)));//Expansion Animation
            Storyboard.SetTargetName(windowWidthAnimation, "updatewindow");
            Storyboard.SetTargetProperty(windowWidthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            #endregion

            #region Maximize Height
            // The target height depends only on whether detail entries exist.
            if (UpgradeDetailViewList != null && UpgradeDetailViewList.Count > 0)
            {
                NewWindowHeight = 360;
            }
            else
            {
                NewWindowHeight = 230;
            }

            DoubleAnimation windowHeightAnimation = new DoubleAnimation(updateFrm.MainPanel.ActualHeight, NewWindowHeight,
                new Duration(TimeSpan.FromSeconds(0.2)));//Expansion Animation
            Storyboard.SetTargetName(windowHeightAnimation, "updatewindow");
            Storyboard.SetTargetProperty(windowHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            #endregion

            #region Maximize Height And Width
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(windowHeightAnimation);
            storyboard.Children.Add(windowWidthAnimation);
            storyboard.Completed += storyboard_Completed;
            storyboard.Begin(updateFrm.MainPanel, true);
            updateFrm.MainPanel.UnregisterName("updatewindow");
            #endregion
        }

        void storyboard_Completed(object sender, EventArgs e)
        {
            SlideUpdateInfoText();
        }

        /// <summary>
        /// The third stage animates the content panel's margin from its current value to 0,4,0,4
        /// over 0.4 seconds.
        /// </summary>
        public void SlideUpdateInfoText()
        {
            updateFrm.updateContentPanel.RegisterName("updatepanel", updateFrm.updateContentPanel);

            var margin = new Thickness(0, 4, 0, 4);

            ThicknessAnimation thicknessAnim = new ThicknessAnimation(updateFrm.updateContentPanel.Margin, margin,
                new Duration(TimeSpan.FromSeconds(0.4)));//Expansion Animation

            Storyboard.SetTargetName(thicknessAnim, "updatepanel");
            Storyboard.SetTargetProperty(thicknessAnim, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard sb = new Storyboard();
            sb.Children.Add(thicknessAnim);
            sb.Begin(updateFrm.updateContentPanel, true);
            updateFrm.updateContentPanel.UnregisterName("updatepanel"); ;
        }

        /// <summary>
        /// On any exception the failure is logged and Currversion and CurrReleaseDate keep their
        /// previous values.
        /// </summary>
        private void GetCurrSoftWareInfo()
        {
            try
            {
                ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                Currversion = software.ProgramBaseInfo.AppVersion;
                CurrReleaseDate = software.ReleaseTime;
            }
            catch (Exception exce)
            {
                ToolsHelper.SysLog.LogMessager.Write(
                    string.Format("StackTrace:{0}---Message:{1}", exce.StackTrace, exce.Message),
                    ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }//GetCurrSoftWareInfo

        /// <summary>
        /// Query Server to Obtain XML file Info.
        /// When the current client is lower than the server version, 
        /// will pop up this alert form to remind the user.
        /// </summary>
        /// <param name="IsAutoUpdate">
        /// IsAutoUpdate = True is AutoQuery
        /// else, is manual query
        /// </param>
        private bool QuerySoftWareUpate(bool IsAutoUpdate)
        {
            bool hasNewSoftWare = false;
            ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            Model.Entity.UpdateInfo updateItem = QueryServerUpdateInfo();
            if (result == Utilities.UpdateStatueEnum.Success)       //Get the specific data
            {
                if (updateItem != null)  //XML file has content
                {
                    // A mandatory release other than the installed one skips the skip-version
                    // check, and the user can only choose "Update Now" at full size.
                    Version installedVersion;
                    // TryParse means an unparsable installed version still counts as different.
                    // When a mandatory version equals the installed one, the code falls through to
                    // the normal path, which then treats it as current.
                    if (updateItem.MustUpdate && !(Version.TryParse(Currversion, out installedVersion)
                        && installedVersion == updateItem.AppVersion))
                    {
                        linkwebhttp = updateItem.UpdateURI;
                        CheckMustUpdate(updateItem);
                        // The bound collection is changed on the UI thread, and the Count check
                        // keeps repeated queries from adding a second entry.
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (UpgradeDetailViewList.Count == 0)
                            {
                                var model = new UpdateDetailViewModel(updateItem);
                                model.ProductName = software.ProductName;
                                UpgradeDetailViewList.Add(model);
                            }
                        }));
                        UpdateNowBtnVisibility = 100;
                        UpdateSkipBtnVisibility = 0;
                        UpdateRemindBtnVisibility = 0;
                        IsMustUpdate = true;

                        hasNewSoftWare = true;
                        // The CleanMaxVersion key is written only if the ini file already exists
                        // under the roaming folder; the file is never created here.
                        string RegPath = System.IO.Path.Combine
                            (Utilities.CommonTool.GetRoamingCatalogue(), @"calriVioConfig\ConfigReg.ini");
                        if (System.IO.File.Exists(RegPath))
                        {
                            string appname = software.ProgramBaseInfo.AppName.ToString();
                            ToolsHelper.Tool.Win32API.WritePrivateProfileString(appname, "CleanMaxVersion",
                                updateItem.AppVersion.ToString(), RegPath);
                        }
                        // Returning here bypasses CheckSkipUpdate, so a saved skip version cannot
                        // suppress a mandatory update.
                        return hasNewSoftWare;
                    }

                    // Must be set before CheckSkipUpdate, which does nothing while NewVersion is
                    // empty.
                    NewVersion = updateItem.AppVersion.ToString();
                    bool CanUpdNext = CheckSkipUpdate(IsAutoUpdate, updateItem);
                    if (!CanUpdNext) { return false; }

                    linkwebhttp = updateItem.UpdateURI;
                    CheckMustUpdate(updateItem);

                    // The Version constructor throws on an unparsable Currversion; both callers
                    // catch and log that exception.
                    Version CurrentVersion = new Version(Currversion);

                    // Same version means already current: all buttons are hidden and no detail
                    // entry is added, and false is returned, so the automatic path opens no
                    // dialog.
                    if (CurrentVersion == updateItem.AppVersion)
                    {
                        UpdateNowBtnVisibility = 0;
                        UpdateSkipBtnVisibility = 0;
                        UpdateRemindBtnVisibility = 0;
                        SetTheLatestTips();
                    }
                    else
                    {
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (UpgradeDetailViewList.Count == 0)
                            {
                                var model = new UpdateDetailViewModel(updateItem);
                                model.ProductName = software.ProductName;
                                UpgradeDetailViewList.Add(model);
                            }
                        }));
                    }

                    // Only inequality is tested, so any server version different from the
                    // installed one counts as new.
                    hasNewSoftWare = CurrentVersion != updateItem.AppVersion;
                }
                else    //XML file is empty
                {
                    // Successful status with no update information is treated the same as already
                    // being current.
                    UpdateNowBtnVisibility = 0;
                    UpdateSkipBtnVisibility = 0;
                    UpdateRemindBtnVisibility = 0;
                    SetTheLatestTips();
                }
            }
            else if (result == Utilities.UpdateStatueEnum.NoNetwork)
            {
                // The five error statuses all produce the same localized message and button
                // layout; any other status leaves the "checking" text and returns false.
                ErrorShowButton();
                InitialTips = GetUpdateErrorMessage();
            }
            else if (result == Utilities.UpdateStatueEnum.ServerRespondError)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == Utilities.UpdateStatueEnum.Failed)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == Utilities.UpdateStatueEnum.BadRequest)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == Utilities.UpdateStatueEnum.NetworkNotAllowAccess)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            return hasNewSoftWare;
        }

        /// <summary>
        /// Display request error message.
        /// </summary>
        private string GetUpdateErrorMessage()
        {
            // Returns an empty string when the error resource is missing, so InitialTips becomes
            // empty.
            string tempvalue = Utilities.LanguageResManager.GetResourceValue("Message_Update_Error");
            if (!string.IsNullOrEmpty(tempvalue))
            {
                ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                return string.Format(tempvalue, software.ProductName);
            }
            return "";
        }

        /// <summary>
        /// When current version is lastest release, display tips.
        /// </summary>
        private void SetTheLatestTips()
        {
            ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            InitialTips = string.Format(Utilities.LanguageResManager.GetResourceValue("Message_Update_IsCurrent"),
                software.ProductName);
        }

        /// <summary>
        /// Check user click "Skip this version" is valid to display the message board.
        /// </summary>
        private bool CheckSkipUpdate(bool IsAutoUpdate, Model.Entity.UpdateInfo updateItem)
        {
            bool canUpdNext = true;
            if (!string.IsNullOrEmpty(NewVersion))
            {
                if (IsAutoUpdate)
                {
                    bool IsSaveUpdate = Properties.Settings.Default.UpdateSkip;
                    if (IsSaveUpdate)
                    {
                        string SaveNewVersion = Properties.Settings.Default.SkipVersion;
                        if (!string.IsNullOrEmpty(SaveNewVersion))
                        {
                            // A malformed saved version makes the Version constructor throw, and
                            // the callers' catch blocks log it.
                            Version saveversion = new Version(SaveNewVersion);
                            if (saveversion != updateItem.AppVersion)
                            {
                                ShowAllButton();
                            }
                            else
                            {
                                canUpdNext = false;
                            }
                        }
                        else
                        {
                            ShowAllButton();
                        }
                    }
                    else
                    {
                        ShowAllButton();
                    }
                }
                else
                {
                    UpdateNowBtnVisibility = 75;
                    UpdateSkipBtnVisibility = 0;
                    UpdateRemindBtnVisibility = 0;
                }
            }
            return canUpdNext;
        }

        /// <summary>
        /// Check XML file information and return result string.
        /// </summary>
        private Model.Entity.UpdateInfo QueryServerUpdateInfo()
        {
            // On any exception the result becomes Failed and null is returned; on success both
            // values come from GetUpdateInfo.
            Model.Entity.UpdateInfo updateItem = null;
            try
            {
                Utilities.AutoUpdate auto = Utilities.AutoUpdate.getInstence();
                ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();

                string xmlurl = Utilities.LanguageResManager.GetResourceValue("Product_UpdateXML_Url");
                auto.GetUpdateInfo(ref updateItem, out result, xmlurl);
            }
            catch (Exception)
            {
                result = Utilities.UpdateStatueEnum.Failed;
            }
            return updateItem;
        }

        /// <summary>
        /// Clear all the properties value
        /// </summary>
        private void ClearUpdateInfo()
        {
            // Resets the tips, link and detail list, but leaves NewVersion and the button values
            // as they were until the next query sets them.
            this.InitialTips = Utilities.LanguageResManager.GetResourceValue("UpdateView_Checking");
            linkwebhttp = "";
            if (UpgradeDetailViewList != null && UpgradeDetailViewList.Count > 0)
            {
                UpgradeDetailViewList.Clear();
            }
        }

        /// <summary>
        /// Chick whether current version is must update.
        /// Display the reason in the message board.
        /// </summary>
        private void CheckMustUpdate(Model.Entity.UpdateInfo updateItem)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            // The mandatory flag chooses between the two reason messages, each formatted with the
            // product name.
            if (updateItem.MustUpdate)
            {
                this.InitialTips = string.Format(Utilities.LanguageResManager.GetResourceValue("Message_Update_Reason1"), software.ProductName);
            }
            else
            {
                this.InitialTips = string.Format(Utilities.LanguageResManager.GetResourceValue("Message_Update_Reason2"), software.ProductName);
            }
        }

        /// <summary>
        /// Display Remind Button
        /// </summary>
        private void ShowRemindButton()
        {
            UpdateNowBtnVisibility = 0;
            UpdateSkipBtnVisibility = 0;
            UpdateRemindBtnVisibility = 100;
        }

        /// <summary>
        /// Retry Show some button
        /// </summary>
        private void ErrorShowButton()
        {
            // Error layout: only Update Now at 75, the other two buttons at 0.
            UpdateNowBtnVisibility = 75;
            UpdateSkipBtnVisibility = 0;
            UpdateRemindBtnVisibility = 0;
        }

        /// <summary>
        /// Display all button，that is "Update Now","Remind Me Later" and "Skip this Version" .
        /// </summary>
        private void ShowAllButton()
        {
            UpdateNowBtnVisibility = 75;
            UpdateSkipBtnVisibility = 100;
            UpdateRemindBtnVisibility = 100;
        }

        /// <summary>
        /// If url is null,use default url.
        /// </summary>
        private void LinkUpdateNowPage()
        {
            // Any exception while resolving or opening the page is swallowed and the window stays
            // open. The fallback URL is stored in linkwebhttp and kept until ClearUpdateInfo
            // clears it.
            try
            {
                if (string.IsNullOrEmpty(linkwebhttp))
                {
                    linkwebhttp = Utilities.LanguageResManager.GetResourceValue("Product_Download_Url");
                }
                Uri updateUri;
                // Only absolute http or https addresses are opened in the browser; anything
                // else just closes the window.
                if (Uri.TryCreate(linkwebhttp, UriKind.Absolute, out updateUri)
                    && (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
                {
                    Utilities.CommonTool.OpenWebPage(linkwebhttp);
                }
                RemindAndCloseWindow();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Close update form.
        /// </summary>
        private void RemindAndCloseWindow()
        {
            if (updateFrm != null)
            {

                // Closing the window returns control from ShowDialog in the automatic path.
                updateFrm.Close();
            }
        }

        /// <summary>
        /// Save setting in the user.config file.
        /// If next version is less or equal to this new version ,user will not receive automatically any notic.
        /// </summary>
        private void SkipUpdate()
        {
            // Persists the flag and version in user settings; only an automatic check with exactly
            // this version is then suppressed by CheckSkipUpdate.
            Properties.Settings.Default.UpdateSkip = true;
            Properties.Settings.Default.SkipVersion = NewVersion;
            Properties.Settings.Default.Save();
            RemindAndCloseWindow();
        }

        /// <summary>
        /// Close update form.
        /// </summary>
        private void CloseUpdateWindow()
        {
            if (updateFrm != null)
            {
                updateFrm.Close();
            }
        }
        #endregion

    }

}
