/*
 * A result window that hosts an embedded web browser overlay, offers links that open pages
 * externally, and resizes itself to its content. On load it places a WebBrowserOverlay over the
 * likeBrowsers element in screen coordinates. This uses the owner window's position, so Owner must
 * be set before the window loads. The close button disposes the browser, adjusts the process
 * working-set limits and forces a collection. Closing starts a background thread that may show the
 * news window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.Controls.WebBrowseControl;
using PhoneBrowseUI.Model.Entity;
using System.Windows.Media.Effects;
using System.Threading;
using System.Diagnostics;

namespace PhoneBrowseUI.View
{
    /// <summary>
    /// ResultView.xaml 的交互逻辑
    /// </summary>
    public partial class ResultView : Window
    {
        /// <summary>
        /// Supplies the link addresses that the two text-click handlers pass to OpentBrowser.
        /// </summary>
        private UrlEntity urlEntity = new UrlEntity();

        public ResultView()
        {
            InitializeComponent();

            #region init title
            string title = Utilities.CommonTool.SetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
            #endregion
        }

        #region resultview
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect dropEffect = new DropShadowEffect();
            dropEffect.Color = Colors.Black;
            dropEffect.BlurRadius = 5;
            dropEffect.ShadowDepth = 0;
            ResultPanel.Effect = dropEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dropEffect = new DropShadowEffect();
            dropEffect.Color = Colors.Black;
            dropEffect.BlurRadius = 8;
            dropEffect.ShadowDepth = 0;
            ResultPanel.Effect = dropEffect;
        }
        #endregion

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Disposes the overlay's browser first, then lowers both working-set limits by one and
        /// runs a full collection before closing.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            
            if (wb != null) wb.Dispose();
            Process p = Process.GetCurrentProcess();
            try
            {
                p.MaxWorkingSet = p.MaxWorkingSet - 1;
                p.MinWorkingSet = p.MinWorkingSet - 1;
            }
            catch (Exception ex)
            {
                // If either limit change throws, both limits are set to fixed values instead.
                p.MaxWorkingSet = (IntPtr)0x159000;
                p.MinWorkingSet = (IntPtr)0x32000;
            }
            GC.Collect();
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is not pressed; the exception is ignored so
            // such a click simply does nothing.
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {

            }
        }

        private void txtFacePage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpentBrowser(urlEntity.FaceBookPage);
        }

        private void txtCNetPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpentBrowser(urlEntity.CNetPage);
        }

        /// <summary>
        /// 打开浏览器
        /// </summary>
        /// <param name="URLString"></param>
        private void OpentBrowser(string URLString)
        {
            // A null or empty URL does nothing, and any exception from opening the page is
            // ignored.
            try
            {
                if (!string.IsNullOrEmpty((URLString)))
                {
                    CommonTool.OpenWebPage(URLString);
                }
            }
            catch (Exception)
            {
            }
        }
        private WebBrowserOverlay wbo;
        /// <summary>
        /// Kept so the close button can dispose the browser created by the overlay.
        /// </summary>
        private WebBrowser wb;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Point p = SetLoctionXY();
                // The screen position is this window's Left, plus likeBrowsers' offset inside it,
                // plus Owner.Left. For example, 100 + 20 + 300 = 420.
                double left = this.Left + p.X + Owner.Left;
                double top = this.Top + p.Y + Owner.Top;
                wbo = new WebBrowserOverlay(likeBrowsers, left, top);
                wb = wbo.WebBrowser;
                wb.Width = 500;
                wb.Height = 40;
                ToolsHelper.RegisterInfo.SoftwareInfo softInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                string AppVersion = softInfo.ProgramBaseInfo.AppVersion.ToString();
                string url = "";
                // For any other app name url stays empty, new Uri throws, and the catch skips
                // Navigate and Show, so no overlay is displayed.
                if (softInfo.ProgramBaseInfo.AppName == ToolsHelper.RegisterInfo.AppNameEnum.PhoneBrowseBasic)
                {
                    // The resource string is a format pattern whose {0} receives the application
                    // version.
                    url = string.Format(LanguageResManager.GetResourceValue("Product_Like_Url"), AppVersion);
                }
                wb.Navigate(new Uri(url));
                wbo.Show();

            }
            catch { }

        }
        private Point SetLoctionXY()
        {
            // Maps likeBrowsers' top-left corner into this window's coordinates.
            Point p1 = likeBrowsers.TranslatePoint(new Point(0, 0), this);
            return p1;
        }

        private void Panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height is the panel's new height plus the heights and margins of the
            // surrounding elements, plus 18 extra units.
            this.Height = e.NewSize.Height + this.MessagePromptPanel.Margin.Top + likeBorder.ActualHeight + likeBorder.Margin.Top + txtTitle.ActualHeight + txtTitle.Margin.Top + shareGrid.ActualHeight + shareGrid.Margin.Top + shareGrid.Margin.Bottom + lblTitle.ActualHeight + BottomBorder.ActualHeight + 18;
            double screenHight = SystemParameters.WorkArea.Height;
            // The main window is only null-checked; the window is recentered only when it exists.
            MainWindow mainWindowora = MainWindowManager.getInstence().MainWindowObject;  //得到主窗体 
            if (mainWindowora != null)
            {
                // Centers vertically in the work area. For example, a work area of 1040 and a
                // height of 400 give a Top of 320.
                this.Top = screenHight / 2 - this.Height / 2;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The news singleton is fetched on a worker thread, while the status check and popup
            // are marshalled to the UI dispatcher. The popup appears only when the news has not
            // yet been shown on finish and its status is Success.
            Thread th = new Thread(() =>
            {
                var newsfeed = Utilities.NewsManager.SingletonInformer.CreateInstence();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!(newsfeed.IsLoadOnFinished) && newsfeed.StatueEnum == UpdateStatueEnum.Success)
                    {
                        newsfeed.PopNewsWindow(TriggerOccasion.OnFinished, true);
                    }
                }));
            });
            // The thread is not joined, so closing is not delayed by the news lookup.
            th.Start();
        }
    }
}
