/*
 * Shows a news popup for one TriggerInfo. The second constructor stores the trigger, reads its
 * wait and display values, picks the LanguageMode that matches the UI culture (falling back to
 * default), sizes the header area, and hosts either a WebPageControl or an InformationControl in
 * it. Closing the window raises a per-news view counter in an INI file, capped at display, then
 * clears the dialog flag on SingletonInfomer and reactivates the main window.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PhoneBrowseUI.Model;
using PhoneBrowseUI.Utilities;
using ToolsHelper.RegisterInfo;
using System.Threading;
using ToolsHelper;
using ToolsHelper.Tool;
using System.Windows.Threading;

namespace PhoneBrowseUI.View.Information
{
    /// <summary>
    /// InformationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InformationWindow : Window
    {
        public InformationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示窗口时间
        /// </summary>
        private int wait = 0;

        /// <summary>
        /// 生命周期
        /// </summary>
        private int display = 0;

        private double width = 0d;

        private double heigth = 0d;

        private string newsId = "";

        /// <summary>
        /// 需要计时器的两个参数
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Ticks left before OnTick enables the close button; it counts down through 0 and ends at
        /// -1.
        /// </summary>
        private int timerval;

        /// <summary>
        /// Read as a field, not passed as a parameter, by ComputeFrameWindowSize and
        /// Window_Closing.
        /// </summary>
        private TriggerInfo triggeritem = null;

        public InformationWindow(TriggerInfo TriggerItem, WindowLoadMode windowloadmode)
        {
            InitializeComponent();
            LoadWindowDateMode(TriggerItem, windowloadmode);
        }

        #region 加载窗体信息

        private void LoadWindowDateMode(TriggerInfo TriggerItem,WindowLoadMode loadmode)
        {
            // Must be assigned before InitLoadNeedInfo runs, because ComputeFrameWindowSize reads
            // triggeritem rather than its argument.
            triggeritem = TriggerItem;
            InitLoadNeedInfo(TriggerItem,loadmode);

        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void InitLoadNeedInfo(TriggerInfo TriggerItem,WindowLoadMode loadmode)
        {
            
            GetWindowDurationAndSkip(TriggerItem);

            SetWindowDuration();

            // A null result, from an empty culture name, no ModeItem, or neither a matching nor a
            // default language, leaves the header without content.
            LanguageMode _langmodeNews = ComputeFrameWindowSize();
            if (_langmodeNews != null)
            {
                LoadXMLModeContent(_langmodeNews,loadmode);
            }

            if (timer != null)  //加载完毕就启动计时器
                timer.Start();
        }

        /// <summary>
        /// 获取窗口显示周期时间
        /// </summary>
        /// <param name="TriggerItem"></param>
        /// <returns></returns>
        private void GetWindowDurationAndSkip(TriggerInfo TriggerItem)
        {
            newsId = TriggerItem.NewsId;
            // Empty strings give 0; non-numeric text throws FormatException from Convert.ToInt32.
            wait = !string.IsNullOrEmpty(TriggerItem.Wait) ? Convert.ToInt32(TriggerItem.Wait) : 0;
            display = !string.IsNullOrEmpty(TriggerItem.Display) ? Convert.ToInt32(TriggerItem.Display) : 0;
            
        }

        /// <summary>
        /// 计算窗体大小
        /// </summary>
        /// <returns></returns>
        private LanguageMode ComputeFrameWindowSize()
        {
            LanguageMode _langmodeNews = null;

            // Culture names such as en-US or en-GB all map to default; zh-CN is looked up as zh-cn
            // and falls back to default when absent. The invariant culture has an empty name, so
            // no mode is chosen.
            string langName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            if (!string.IsNullOrEmpty(langName) && triggeritem.ModeItem != null)
            {
                // Reads display again from the same trigger, so it gets the same value
                // GetWindowDurationAndSkip set.
                display = !string.IsNullOrEmpty(triggeritem.Display) ? Convert.ToInt32(triggeritem.Display) : 0;
                //获取当前语言显示模块
                if (langName.ToLower().Contains("en-"))
                {
                    //英语特殊处理
                    langName = "default";
                }
                _langmodeNews = triggeritem.ModeItem.QueryLanguageModeItem(langName.ToLower());
                if (_langmodeNews == null)
                {
                    //找不到对应的语言模块就采用默认的
                    _langmodeNews = triggeritem.ModeItem.QueryLanguageModeItem("default");
                }
                if (_langmodeNews != null)
                {
                    this.lblTitle.Content = _langmodeNews.Head;
                    this.HeaderControl.Width = _langmodeNews.Width;
                    this.HeaderControl.Height = _langmodeNews.Heigth;
                    // Adds ContentPanel's margins to the width and height fields. With margins of
                    // 10 on every side, width goes from 0 to 20 and heigth from 0 to 25, because
                    // the extra 5 is added to height only.
                    width = width + this.ContentPanel.Margin.Left + this.ContentPanel.Margin.Right;
                    heigth = heigth + this.ContentPanel.Margin.Top + this.ContentPanel.Margin.Bottom + 5;
                }
            }
            return _langmodeNews;
        }

        /// <summary>
        /// 设置显示周期时间
        /// </summary>
        private void SetWindowDuration()
        {
                CloseBtn.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// 计时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTick(object sender, EventArgs e)
        {
            // With timerval 3, the first three ticks see 3, 2 and 1 and count down; the fourth
            // sees 0, stops and drops the timer, enables CloseBtn, and leaves timerval at -1.
            if (timerval == 0)
            {
                timer.Stop();
                timer = null;
                CloseBtn.IsEnabled = true;
            }
            timerval--;
        }

        /// <summary>
        /// 加载内容部分，根据模式加载
        /// </summary>
        private void LoadXMLModeContent(LanguageMode langmode,WindowLoadMode loadmode)
        {
            switch (loadmode)
            {
                case WindowLoadMode.WebPage://网页页面加载模式
                    WebPageControl _web = new WebPageControl(langmode);
                    this.HeaderControl.Content = _web;
                    break;
                case WindowLoadMode.TextContent://文本页面加载模式
                    InformationControl _textdata = new InformationControl(langmode);
                    // Text mode also removes the border thickness; Other and unknown modes leave
                    // HeaderControl without content.
                    this.BorderControl.BorderThickness = new Thickness(0);
                    this.HeaderControl.Content = _textdata;
                    break;
                case WindowLoadMode.Other:
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// 窗体加载时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region Opyshadow

        //窗体失去焦点事件，去掉阴影
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Deactivated uses a 5-pixel blur and Activated an 8-pixel one; both replace
            // MainPanel.Effect with a new black shadow at zero depth.
            System.Windows.Media.Effects.DropShadowEffect shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 5;
            shadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = shadowEffect;
        }

        //窗体获得焦点事件，添加阴影
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 8;
            shadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = shadowEffect;
        }
        #endregion

        //关闭按钮
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //窗体鼠标左键拖动方法调用
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        //窗口关闭时保存信息到注册表
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //计数保存到配置文件
            SoftwareInfo procInfo = SoftwareInfo.getInstence();
            string appname = procInfo.ProgramBaseInfo.AppName.ToString();
            StringBuilder pingcount = new StringBuilder(300);
            StringBuilder newpingcount = new StringBuilder();
            // The counter lives in the roaming ConfigReg.ini, in a section named after the app,
            // under a key equal to the news id.
            string id = triggeritem.NewsId;
            //获取用户配置文件路径
            string filename = System.IO.Path.Combine(CommonTool.GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
            // Without the INI file nothing is counted, and the file is not created here.
            if (System.IO.File.Exists(filename))
            {
                Win32API.GetPrivateProfileString(appname, id, null, pingcount, 300, filename);
                if (pingcount != null && !string.IsNullOrEmpty(pingcount.ToString()))
                {
                    // Increments only while the count is below display: with display 3, a stored 2
                    // becomes 3 and a stored 3 stays 3. Non-numeric text throws FormatException.
                    int pingint = Convert.ToInt32(pingcount.ToString());
                    if (pingint < display)
                    {
                        newpingcount.Append(pingint + 1);
                        Win32API.WritePrivateProfileString(appname, id, newpingcount.ToString(), filename);
                    }
                }
                else
                {
                    // No value was read, so this is the first close for this news id and 1 is
                    // written.
                    newpingcount.Append(1);
                    Win32API.WritePrivateProfileString(appname, id, newpingcount.ToString(), filename);
                }
            }

            // Runs whether or not counting happened: it clears IsDialogInformer and calls
            // StartTimeDialog before the main window is brought forward.
            SingletonInfomer Instence = SingletonInfomer.CreateInstence();
            Instence.IsDialogInformer = false;
            Instence.StartTimeDialog();
            MainWindow _mainwindow = MainWindowManager.getInstence().MainWindowObject;
            if (_mainwindow != null)
            {
                _mainwindow.Activate();
            }
        }
    }
}
