/*
 * Holds the news-prompt state shared across the application: trigger definitions downloaded from a
 * server and a flag that allows or blocks showing prompts. CreateTriggerList must run first,
 * because it fills TriggerList from the downloaded XML. ControlWindowLoadMode then looks up the
 * trigger for a given occasion and opens an InformationWindow for it, unless the user's INI file
 * marks that news item as skipped. StartTimeDialog sets IsDialogInformer back to true after a
 * fixed delay. CreateInstence hands out one lazily created shared object, but the public
 * constructor still lets callers build separate instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PhoneBrowseUI.Model;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using System.Security.Principal;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Information;
using System.Windows.Threading;

namespace PhoneBrowseUI.Utilities
{
    /// <transform>
    ///<from>
    /// <tablename>SoftwareInfomer</tablename>
    ///</from>      
    ///<to>
    /// <classname>SingletonInfomer</classname>
    ///</to>
    public class SingletonInfomer
    {
        /// <summary>
        /// The shared object returned by CreateInstence; it stays null until the first call.
        /// </summary>
        private  static SingletonInfomer _instence;

       private SoftwareInfomer _softwareInfomer;

        public SoftwareInfomer SoftwareInfomer
        {
            get { return _softwareInfomer; }
            set { _softwareInfomer = value; }
        }

       private List<TriggerInfo> _triggerList;

        public List<TriggerInfo> TriggerList
        {
            get { return _triggerList; }
            set { _triggerList = value; }
        }

        /// <summary>
        /// Delay in seconds that StartTimeDialog waits before it allows prompts again.
        /// </summary>
        private int _waitDialog = 60;

        /// <summary>
        /// Starts as true, so prompts may be shown at once; ControlWindowLoadMode does nothing
        /// while it is false.
        /// </summary>
        private bool _isDialogInformer = true;

        public bool IsDialogInformer
        {
            get { return _isDialogInformer; }
            set { _isDialogInformer = value; }
        }

        public SingletonInfomer()
        { }


       private UpdateStatueEnum _statueEnum;

        public UpdateStatueEnum StatueEnum
        {
            get { return _statueEnum; }
            set { _statueEnum = value; }
        }

       private bool _isLoadOnFinished;

        public bool IsLoadOnFinished
        {
            get { return _isLoadOnFinished; }
            set { _isLoadOnFinished = value; }
        }
       

        /// <summary>
        /// 获取一个新闻提示实例对象。
        /// </summary>
        public static SingletonInfomer CreateInstence()
        {
            // The null check is not locked, so the lazy creation assumes calls come from a single
            // thread.
            if (_instence == null)
            {
                _instence = new SingletonInfomer();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        private void CheckPromptXML()
        { }

       
        /// <summary>
        /// 从服务器下载生成触发器所承载的信息。
        /// </summary>
        public UpdateStatueEnum CreateTriggerList()
        { 
            AntoPrompt antoPrompt = new AntoPrompt();

            SoftwareInfo softwareInfomer = SoftwareInfo.getInstence();//获取软件实例
            string soft_appName = softwareInfomer.ProgramBaseInfo.AppName.ToString().ToLower();//获取软件名称
            string soft_srcUrl = LanguageResManager.GetResourceValue("Software_Infomer_Url");
            string soft_currVersion = softwareInfomer.ProgramBaseInfo.AppVersion;//获取当前软件版本号

            // The XML is parsed only when the download reports Success; on any other status the
            // previous SoftwareInfomer and TriggerList stay as they were.
            UpdateStatueEnum resultStatus = antoPrompt.DownLoadNewsFiles(soft_srcUrl);//从IIS下载相应的文件

            if (resultStatus == UpdateStatueEnum.Success)
            { 
               this.SoftwareInfomer = antoPrompt.DownLoadXMlAnalyzeContent(soft_appName, soft_currVersion);//解析获取的XML文件
                // A null parse result leaves TriggerList at its earlier value, while StatueEnum
                // below still records Success.
                if (this.SoftwareInfomer != null)
                {
                    this.TriggerList = this.SoftwareInfomer.TriggerList;
                }
            }
            // Records the download status, not the parse result, so callers can check later
            // whether the fetch worked.
            this.StatueEnum = resultStatus;
            return resultStatus;
        }
        /// <summary>
        /// 检测跳过对话框
        /// </summary>
        /// <param name="NewsId">新闻Id</param>
        private bool CheckNewsIdIsSkip(string NewsId,TriggerInfo triggerItem)
        {
            bool isSkipWindow = false;
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            // The INI section is the application name as given, while CreateTriggerList lowercases
            // it for the XML lookup.
            string soft_appName = softInfo.ProgramBaseInfo.AppName.ToString();//获取软件名称 

            StringBuilder value = new StringBuilder(300);

            // 检查配置文件是否存在
            // 使用程序镜像库的默认文件夹放置配置文件。
            string userPath = System.IO.Path.Combine(CommonTool.GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
            
            if (System.IO.File.Exists(userPath) == true)
            {
                // 自动加载参数。
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(soft_appName, NewsId, null, value, 300, userPath);
                
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    // The window is skipped only when the stored value equals the trigger's
                    // Display string exactly; an empty or different value lets the prompt show.
                    if (value.ToString() == triggerItem.Display)
                    {
                        isSkipWindow = true;
                    }
                    else
                    {
                        isSkipWindow = false;
                    }
                }
                else
                {
                    isSkipWindow = false;
                }
              
            }
            return isSkipWindow;
        }
       
        /// <summary>
        /// 控制窗口触发类型
        /// </summary>
        /// <param name="triggerOccasion">根据条件确定窗口是否显示</param>
        public void ControlWindowLoadMode(TriggerOccasion triggerOccasion,bool IsShowDialog)
        {
            TriggerInfo triggerItem = this.QueryTriggerItem(triggerOccasion);
            // The trigger is looked up first, but nothing happens unless prompts are currently
            // allowed and a trigger exists for this occasion.
            if (triggerItem != null && this.IsDialogInformer)//解析从服务器获取的文件
            { 
                if(CheckNewsIdIsSkip(triggerItem.NewsId,triggerItem))
                {
                    return;
                }
                string triggerModeType = triggerItem.ModeItem.ModeName;
                if (string.IsNullOrEmpty(triggerModeType))
                {
                    LogMessager.WriteInfo("[SingletonInfomer]Trigger ModeName Is Null!");
                    return;
                }
                WindowLoadMode loadMode;
                // Matching ignores case, so "Text" or "PAGE" also work; any other mode name ends
                // the method silently, without logging.
                switch (triggerModeType.ToLower())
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
                if (loadMode == WindowLoadMode.Other)
                {
                    return;
                }
                InformationWindow informationWindow = new InformationWindow(triggerItem, loadMode);
                MainWindow parentWindow = MainWindowManager.getInstence().MainWindowObject;
                // Without a main window to own the prompt, Topmost keeps it from opening behind
                // other windows.
                if (parentWindow != null)
                {
                    informationWindow.Owner = parentWindow;
                }
                else
                {
                    informationWindow.Topmost = true;
                }
              
                if (IsShowDialog)
                {
                    // ShowDialog blocks the caller until the prompt closes; Show returns at once.
                    informationWindow.ShowDialog();
                }
                else
                {
                    informationWindow.Show();
                }
            }
        }

        /// <summary>
        /// 根据触发器名称查找要触发的项目
        /// </summary>
        /// <param name="triggerOccasion">触发器名称枚举</param>
        /// <returns>触发器项</returns>
        public TriggerInfo QueryTriggerItem(TriggerOccasion triggerOccasion)
        {
            TriggerInfo triggerItem = null;
            if (this.CheckTriggerListIsNull())
            { 
                // Triggers are matched by the enum member's name, case-sensitively, and the first
                // match wins; for example, OnConnected finds the entry whose TriggerName is
                // "OnConnected".
                triggerItem = this.TriggerList.Find(t => t.TriggerName == triggerOccasion.ToString());
            }
            return triggerItem;
        }

        /// <summary>
        /// 检测触发器是否为空
        /// </summary>
        private bool CheckTriggerListIsNull()
        { 
            // Returns true only when the list exists and holds at least one entry, which lets
            // QueryTriggerItem search it safely.
            if (this.TriggerList != null && this.TriggerList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 开启一个定时器为重复提示做出间卷
        /// </summary>
        public void StartTimeDialog()
        {
            // Each call creates a separate timer, and OnTick stops it after its first tick, so the
            // delay fires once per call.
            DispatcherTimer time = new DispatcherTimer();
            time.Tick += new EventHandler(OnTick);
            time.Interval = TimeSpan.FromSeconds(_waitDialog);
            time.Start();
        }

        /// <summary>
        /// 执行 等待执行方法 开起软件出现交互提示
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // Allows prompts again; this runs on the dispatcher thread that created the timer.
            this.IsDialogInformer = true;
            
            DispatcherTimer time = sender as DispatcherTimer;
            if (time != null)
            {
                time.Stop();
                time = null;
            }
        }
    }
}
