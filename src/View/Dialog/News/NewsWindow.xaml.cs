/*
 * Shows a popup whose title and content come from a trigger record. The constructor stores the
 * load mode and parses the trigger's numbers. It then picks the ad entry that matches the current
 * UI culture, or else the one marked "default", and uses it to set the title. In web-page mode it
 * also hosts a UrlContentUserControl and raises DataIsReady. On closing, a per-app, per-news
 * counter in an INI file under the app data folder is raised by one up to the display limit, and
 * the main window is brought forward.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PhoneBrowseUI.Utilities;
using System.Windows.Interop;
using System.Windows.Threading;
using PhoneBrowseUI.Utilities.NewsManager;
using ToolsHelper.Tool;
using System.IO;
using System.Threading;






namespace PhoneBrowseUI.View.Dialog.News
{
    /// <summary>
    /// NewsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewsWindow : Window
    {
        /// <summary>
        /// Parsed from TriggerDetail.Wait in LoadWindowDateMode; it stays 0 when that string is
        /// null or empty.
        /// </summary>
        int wait;                       //n秒后弹窗
        /// <summary>
        /// Upper bound checked in Window_Closing: a stored count is only raised while it is below
        /// this value. With 0, an existing count is never raised, but a missing one is still
        /// written as 1.
        /// </summary>
        int display;                    //最多显示次数

        bool _dataIsReady = false;
        /// <summary>
        /// Becomes true only when web-page mode builds its content control; it stays false for
        /// other modes, a null trigger or no matching ad entry.
        /// </summary>
        public bool DataIsReady
        {
            get
            {
                return _dataIsReady;
            }
            private set
            {
                _dataIsReady = value;
            }
        }

        string newsId = "";

        /// <summary>
        /// Kept from the constructor so that Window_Closing can use its NewsId as the INI key.
        /// </summary>
        TriggerDetail triggerDetail;
        /// <summary>
        /// The constructor sets this before LoadWindowDateMode runs, because LoadXMLModeContent
        /// switches on it while parsing.
        /// </summary>
        WindowLoadMode mode = WindowLoadMode.Other;
        DispatcherTimer timer;
        int timerval;


        /// <param name="TriggerItem">触发项</param>
        /// <param name="windowloadmode">窗体模式</param>
        public NewsWindow(TriggerDetail TriggerItem, WindowLoadMode windowloadmode)
        {

            InitializeComponent();
            CommonTool.SetWindowTitle();
            //设置当前窗体的模式
            this.mode = windowloadmode;
            //读取数据
            LoadWindowDateMode(TriggerItem);

        }

        /// <summary>
        /// 对于不同的窗体模式加载不同的数据到窗体中来
        /// </summary>
        private void LoadWindowDateMode(TriggerDetail TriggerItem)
        {

            // A null trigger leaves every field at its default, so no content is loaded and
            // DataIsReady stays false.
            if (TriggerItem!=null)
            {
                triggerDetail = TriggerItem;
                newsId = !string.IsNullOrEmpty(TriggerItem.NewsId)?TriggerItem.NewsId:"";
                // Convert.ToInt32 parses the text, so "3" gives 3; a null or empty value gives 0
                // without parsing.
                wait = !string.IsNullOrEmpty(TriggerItem.Wait) ? Convert.ToInt32(TriggerItem.Wait):0;
                display = !string.IsNullOrEmpty(TriggerItem.Display) ? Convert.ToInt32(TriggerItem.Display):0;
                //解析ad数据
                ParseADdata(TriggerItem);
                
            }
        }

        private void ParseADdata(TriggerDetail triggeritem)
        {
            if ((triggeritem!=null) &&(triggeritem.AdDetailList!=null))
            {

                if (triggeritem.AdDetailList.Count()>0)
                {
                

                //读取数据，
                //1.首先读取本地语言

                //取出首选，没有则用默认
                   AdDetail adDetail;
                   // A name such as "en-US" is lowered to "en-us" and matched against each entry's
                   // lowered Language. The invariant culture has an empty name and goes straight
                   // to the default lookup.
                   string currentCulture = Thread.CurrentThread.CurrentUICulture.Name;
                   currentCulture=currentCulture.ToLower();
                   if (!string.IsNullOrEmpty(currentCulture))
                   {
                       adDetail = triggeritem.AdDetailList.Find(t => t.Language.ToLower() == currentCulture);
                   }
                   else
                   {
                       adDetail = null;
                   }

                   if (adDetail==null)
                   {
                      // Fallback entry whose Language is "default" in any casing. If this is also
                      // missing, the window keeps its XAML title and gets no content.
                      adDetail=triggeritem.AdDetailList.Find(t => t.Language.ToLower() == "default");
                   }

                   if (adDetail!=null)
                   {
                       lblTitle.Content = adDetail.Head;
                       this.Title = adDetail.Head;
                       // Reached only with a found entry, so the ad's title is already shown
                       // whatever the mode.
                       LoadXMLModeContent(mode, adDetail);
                   }
                    
                }
            }

            
        }

        private void LoadXMLModeContent(WindowLoadMode loadmode, AdDetail ad)
        {

            // Only WebPage loads content; TextContent and any other mode leave HeaderControl as
            // the XAML defines it.
            switch (loadmode)
            {
                case WindowLoadMode.WebPage:
                    
                    //加载网页
                    UrlContentUserControl ur = new UrlContentUserControl(ad);
                    DataIsReady =true;
                    this.HeaderControl.Content = ur;
                    break;
                case WindowLoadMode.TextContent:

                    break;
                default:
                    break;

            }


        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo softwareInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            // Used as the INI section, so counters from different app names stay apart under the
            // same NewsId key.
            string appName = softwareInfo.ProgramBaseInfo.AppName.ToString();
            StringBuilder str = new StringBuilder(300);
            StringBuilder len = new StringBuilder();

            string contxtid = triggerDetail.NewsId;
            string path = System.IO.Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "calriVioConfig\\ConfigReg.ini");
            if (!File.Exists(path))
            {
                try
                {
                    string m_ConfigPath = System.IO.Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "calriVioConfig");
                    if (!Directory.Exists(m_ConfigPath))
                    {
                        Directory.CreateDirectory(m_ConfigPath);
                    }

                    // File.Create returns an open stream, and disposing it releases the handle
                    // before the profile calls below. Any failure here is swallowed, and the
                    // File.Exists check that follows then skips the counter update.
                    File.Create(path).Dispose();

                }
                catch (Exception)
                {
                }
            }
            if (File.Exists(path))
            {
                //读取
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(appName, contxtid, null, str, 300, path);

                if (str != null && !string.IsNullOrEmpty(str.ToString()))
                {
                    int m = Convert.ToInt32(str.ToString());
                    // With display 3, a stored "2" becomes "3", while a stored "3" stays
                    // unchanged, so the count never passes the limit.
                    if (m < display)
                    {
                        len.Append(m + 1);
                        ToolsHelper.Tool.Win32API.WritePrivateProfileString(appName, contxtid, len.ToString(), path);
                    }
                }
                else
                {
                    // First close for this news id: the counter starts at 1.
                    len.Append(1);
                    ToolsHelper.Tool.Win32API.WritePrivateProfileString(appName, contxtid, len.ToString(), path);
                }
            }

            // Returns focus to the main window after the popup goes away.
            MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.Activate();
            }
        }

        #region 窗体事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //启动计时器
            SingletonInformer.CreateInstence().IsDialogInformer = false;
            SingletonInformer.CreateInstence().StartTimeDialog();
        }

        /// <summary>
        /// 窗口失去焦点的时候修改主窗口的边框样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Unfocused state uses a blur of 5, against 8 in Window_Activated. A depth of 0
            // spreads the shadow evenly around MainPanel.
            System.Windows.Media.Effects.DropShadowEffect dropShadow = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 5;
            dropShadow.ShadowDepth = 0;
            this.MainPanel.Effect = dropShadow;
        }
        /// <summary>
        /// 窗口获得焦点的时候修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadow = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 8;
            dropShadow.ShadowDepth = 0;
            this.MainPanel.Effect = dropShadow;
        }

        /// <summary>
        /// 关闭按钮的逻辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 窗体拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this MouseLeftButtonDown handler
            // ensures.
            this.DragMove();
        }

        #endregion
    }

}
