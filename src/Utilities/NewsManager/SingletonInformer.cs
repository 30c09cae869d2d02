/*
 * Holds one shared news-popup controller. CreateTriggerList downloads the news file from a URL
 * taken from a language resource, parses it for the app's lowercased name and version, and keeps
 * the trigger list and download status. PopNewsWindow looks up the trigger whose Name matches a
 * given occasion. It skips the trigger when the gate flag is off or an INI counter has reached the
 * trigger's Display limit, and otherwise shows a NewsWindow, but only for "page" mode.
 * StartTimeDialog arms a timer that sets the gate flag back to true after _waitDialog seconds, and
 * CreateTriggerList must run before PopNewsWindow can find any trigger.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Text;
using System.Windows.Threading;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Dialog.News;

namespace PhoneBrowseUI.Utilities.NewsManager
{
    public class SingletonInformer
    {
        static SingletonInformer()
        {

        }
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static SingletonInformer CreateInstence()
        {
            if (_instence == null)
            {
               
                _instence = new SingletonInformer();
                return _instence;
            }
            else
                return _instence;
        }
        private static SingletonInformer _instence;
        private SingletonInformer() { }
        private NewsInfor _newsInformation;
        public NewsInfor NewsInformation 
        {
            get {return _newsInformation;}
            set { _newsInformation = value; }
        }
        private List<TriggerDetail> _triggerList;
        public List<TriggerDetail> TriggerList
        {
            get { return _triggerList; }
            set { _triggerList = value; }
        }

        /// <summary>
        /// Stays Failed until CreateTriggerList stores the status of an actual download attempt.
        /// </summary>
        private UpdateStatueEnum _statueEnum = UpdateStatueEnum.Failed;
        public UpdateStatueEnum StatueEnum
        {
            get { return _statueEnum; }
            set { _statueEnum = value; }
        }       

        /// <summary>
        /// is back LoadOn module,if is true,this moudle is back Loadonfinished
        /// </summary>
        private bool _isLoadOnFinished=false;
        public bool IsLoadOnFinished
        {
            get { return _isLoadOnFinished; }
            set { _isLoadOnFinished = value; }
        }

        /// <summary>
        /// Is Dialog is run,if is true ,we can call dialog,or ,is waiting...
        /// </summary>
        private bool _isDialogInformer=true;
        /// <summary>
        /// Gates PopNewsWindow, which shows nothing while this is false. OnTick sets it back to
        /// true, and it starts out true.
        /// </summary>
        public bool IsDialogInformer
        {
            get { return _isDialogInformer; }
            set { _isDialogInformer = value; }
        }
        /// <summary>
        /// the second time of  Dialog is run!!!
        /// </summary>
        private int _waitDialog = 60;

        /// <summary>
        /// get trigger information from server file
        /// </summary>
        public UpdateStatueEnum CreateTriggerList()
        {
            NewsFileManager fileManager = new NewsFileManager();
            ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            string softName = software.ProgramBaseInfo.AppName.ToString().ToLower();
            string serverUrl = PhoneBrowseUI.Utilities.LanguageResManager.GetResourceValue("Software_News_Url");
            string sVersion = software.ProgramBaseInfo.AppVersion;
            // The file is parsed only when the download succeeds. On any other status TriggerList
            // keeps whatever it held before, but the status is still stored below.
            UpdateStatueEnum downLoadStatue = fileManager.DownLoadNewsFiles(serverUrl);
            if (downLoadStatue == UpdateStatueEnum.Success)
            {
                NewsInformation = fileManager.DownLoadXMlAnalyzeContent(softName, sVersion);
                // NewsInformation is overwritten even when parsing yields null. TriggerList is
                // replaced only when a non-null trigger list came back and is otherwise left
                // unchanged.
                if (NewsInformation != null && NewsInformation.TriggerDetailList != null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Analyze AdFile end------it is ok");
                    TriggerList = NewsInformation.TriggerDetailList;
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Analyze AdFile end------it is null");
                }
            }
            StatueEnum = downLoadStatue;
            return downLoadStatue;
        }

        /// <summary>
        /// pop new news !
        /// </summary>
        public void PopNewsWindow(TriggerOccasion triggerOccasion,bool IsShowDialog)
        {
            try
            {
                // This is null when the list is empty, was never loaded, or has no matching
                // trigger, and then nothing is shown.
                TriggerDetail triggerItem = QueryTriggerItem(triggerOccasion);
                //check triggerItem is null
                if (triggerItem != null&&IsDialogInformer&&!CheckNewsIdIsSkip(triggerItem))
                {
                    string newsMode = triggerItem.Mode;
                    if (string.IsNullOrEmpty(newsMode))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("[SingletonInfomer]TriggerDetail Mode Is Null!");
                        return;
                    }
                    WindowLoadMode loadMode;
                    // Mode is matched case-insensitively. "text" and unrecognised modes map to
                    // values rejected just below, so only "page" (WebPage) reaches window
                    // creation.
                    switch (newsMode.ToLower())
                    { 
                        case "text":
                            loadMode = WindowLoadMode.TextContent;
                            break;
                        case "page":
                            loadMode = WindowLoadMode.WebPage;
                            break;
                        default:
                            loadMode = WindowLoadMode.Other;
                            break;
                    }
                    if (loadMode==WindowLoadMode.Other||loadMode==WindowLoadMode.TextContent)
                    {
                         //other and textcontent is not acceptable!!
                        return;
                    }
                    NewsWindow newsWindow = new NewsWindow(triggerItem, loadMode);
                    //check data if seccued
                    if (!newsWindow.DataIsReady)
                    {
                        // When the window reports its data as not ready, it is dropped without
                        // ever being shown.
                        newsWindow = null;
                        return;  
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Ad Window is ok,ready to show");
                    //set the owner
                    MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
                    // With a main window present, the popup is owned by it. Otherwise it is made
                    // Topmost so it still appears above other windows.
                    if (mainWindow != null)
                    {
                        newsWindow.Owner = mainWindow;
                    }
                    else
                    {
                        newsWindow.Topmost = true;
                    }
                    // ShowDialog blocks this call until the popup closes, while Show returns at
                    // once.
                    if (IsShowDialog)
                    {
                        newsWindow.ShowDialog();
                    }
                    else
                    {
                        newsWindow.Show();
                    }
                    
                
                
                }
            }
            catch (Exception ex)
            {
                // Every exception raised in this method, including a failed number conversion in
                // CheckNewsIdIsSkip, is logged at debug level and swallowed, so callers never see
                // a failure.
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// query the item of specified trigger 
        /// </summary>
        private TriggerDetail QueryTriggerItem(TriggerOccasion triggerOccasion)
        {
            TriggerDetail triggerItem=null;
            if (TriggerList != null && TriggerList.Count > 0)
            {
                // The trigger Name is compared with the enum member's ToString text, exactly and
                // case-sensitively, and Find returns the first match.
                triggerItem = TriggerList.Find(t => t.Name == triggerOccasion.ToString());
            }
            return triggerItem;
        }

        /// <summary>
        /// need to open add window or not
        /// if the stored count >= display return true
        /// </summary>
        private bool CheckNewsIdIsSkip(TriggerDetail triggerItem)
        {
            bool IsSkip = false;
            //query ConfigReg.ini

            ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            // Unlike in CreateTriggerList, the name is not lowercased here. It serves as the INI
            // section name, and the trigger's NewsId is the key.
            string softName = software.ProgramBaseInfo.AppName.ToString();
            StringBuilder sBAssosValue = new StringBuilder(300);
            String ConfigFile = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "calriVioConfig\\ConfigReg.ini");
            if (File.Exists(ConfigFile))
            {
                // Reads up to 300 characters into the buffer. A missing key leaves the buffer
                // empty, which falls through to "no skip".
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(softName, triggerItem.NewsId, null, sBAssosValue, 300, ConfigFile);
                if(sBAssosValue!=null&&!string.IsNullOrEmpty(sBAssosValue.ToString())&&!string.IsNullOrEmpty(triggerItem.Display))
                {
                    // For example, a stored count of 3 with Display "3" gives 3 >= 3, so the news
                    // is skipped, while a stored 2 lets it show. A non-numeric value makes
                    // Convert.ToInt32 throw, and PopNewsWindow catches that.
                    int currentValue = Convert.ToInt32(sBAssosValue.ToString());
                    int newsValue = Convert.ToInt32(triggerItem.Display);
                    if (currentValue >= newsValue)
                    {
                        IsSkip = true;
                    }
                    else
                    {
                        IsSkip = false;// can popups
                    }
                }
                else
                {
                    IsSkip =false;
                }
            }
            else
            {
                //no ini,no skip
                IsSkip = false;
            }

            return IsSkip;
 
        }

        public void StartTimeDialog()
        {
            // Each call creates a new timer, and OnTick stops it after its first tick, so each
            // timer fires once after _waitDialog seconds (60 by default).
            DispatcherTimer timerDispatcher = new DispatcherTimer();
            timerDispatcher.Tick += new EventHandler(OnTick);
            timerDispatcher.Interval = TimeSpan.FromSeconds(_waitDialog);
            timerDispatcher.Start();
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on its dispatcher's thread, so the flag is reset on the
        /// thread that started the timer.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            IsDialogInformer = true;
            DispatcherTimer timerDispatcher = sender as DispatcherTimer;
            if (timerDispatcher != null)
            {
               timerDispatcher.Stop();
               timerDispatcher = null;
            }
        }

     
    }
}
