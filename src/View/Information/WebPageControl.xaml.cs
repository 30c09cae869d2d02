/*
 * Hosts a web page inside the news popup through a WebBrowserOverlay built on WebPageBorder at the
 * border's offset. The LanguageMode constructor records the size and the link, appending the app
 * version to links that end in a question mark. On Loaded, a non-empty link sets a flag on
 * MainWindowManager, and DrawWebBrowser then places and navigates the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PhoneBrowseUI.Model;
using PhoneBrowseUI.Controls.WebBrowseControl;
using ToolsHelper.RegisterInfo;
using ToolsHelper;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.Information
{
    /// <summary>
    /// webpagecontrol.xaml 的交互逻辑
    /// </summary>
    public partial class WebPageControl : UserControl
    {
        public WebPageControl()
        {
            InitializeComponent();
        }

        private WebBrowser wb = null;

        private string _pageurl = "";
        WebBrowserOverlay wbo = null;

        private double _width, _heigth;

        /// <summary>
        /// Size and link are stored before InitializeComponent, while the border is sized after it,
        /// because WebPageBorder exists only once the XAML is loaded. A link ending in ? with
        /// AppVersion v becomes link?[v].
        /// </summary>
        public WebPageControl(LanguageMode langmode)
        {
            
            this._width = langmode.Width;
            this._heigth = langmode.Heigth;
            if (!string.IsNullOrEmpty(langmode.LinkUrl))
            {
                string url = langmode.LinkUrl;
                string end_char = url.Substring(url.Length-1, 1);
                if (end_char == "?")
                {
                    SoftwareInfo info = SoftwareInfo.getInstence();
                    string version = info.ProgramBaseInfo.AppVersion;
                    url = url + "[" + version + "]";
                }
                this._pageurl = url;
            }
            InitializeComponent();
            this.WebPageBorder.Width = _width;
            this.WebPageBorder.Height = _heigth;
        }

        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_pageurl))
            {
                MainWindowManager.getInstence().IsComputWebBrowserLocation = true;
                DrawWebBrowser();
            }
        }

        #region 取页面坐标
        /// <summary>
        /// 获取设置Webbrowse覆盖层的坐标
        /// </summary>
        /// <returns></returns>
        private Point SetLoctionXY()
        {
            // Top-left corner of WebPageBorder in this control's coordinates; a border laid out 10
            // to the right and 20 down gives (10,20).
            Point p = this.WebPageBorder.TranslatePoint(new Point(0, 0), this);
            return p;
        }

        #endregion

        #region Webbrowse部分
        /// <summary>
        /// 绘制网页
        /// </summary>
        public void DrawWebBrowser()
        {

            try
            {
                Point loction = SetLoctionXY();
                double x = loction.X;
                double y = loction.Y;
                wbo = new WebBrowserOverlay(WebPageBorder, x, y);
                wb = wbo.WebBrowser;
                // The browser is 100 larger than the mode size in each direction, so 400x300
                // becomes 500x400. A relative or malformed link makes new Uri throw; that
                // exception, like any other here, is caught, and no browser is shown.
                wb.Width = _width+100;
                wb.Height = _heigth+100;
                wb.Navigate(new Uri(_pageurl));
                wbo.Show();
            }
            catch (Exception e)
            {
            }

        }
        #endregion

    }
}
