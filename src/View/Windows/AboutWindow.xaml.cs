/*
 * Shows an about dialog. The constructor puts the text from CommonTool.SetWindowTitle into both
 * the header label and the window title. On load, the version and release date are read from the
 * SoftwareInfo singleton. Clicking the email text calls CommonTool.OpenEmailBox, and clicking the
 * home text opens UrlEntity.HomePage through CommonTool.OpenWebPage. Focus changes swap a blur-8
 * or blur-5 drop shadow on MainPanel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.Model.Entity;


namespace PhoneBrowseUI.View.Windows
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            string windowTitle = CommonTool.SetWindowTitle();
            lblTitle.Content = windowTitle;
            this.Title = windowTitle;
            ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
        }

        /// <summary>
        /// 窗口失去焦点的时候修改主窗口的边框样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Unfocused state uses the smaller blur of 5; Window_Activated restores 8, so the
            // border looks weaker when the dialog loses focus.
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
        /// 最小化按钮的逻辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window rather than this dialog. This only works when the caller
            // set Owner before showing it, since Owner is otherwise null.
            this.Owner.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗体拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this handler ensures; it lets the
            // borderless header move the window.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo SoftWareInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            
             //version
            txtVersion.Text = " " + SoftWareInfo.ProgramBaseInfo.AppVersion;
            //release date
            txtReleaseDate.Text = " " + SoftWareInfo.ReleaseTime;
        }
        /// <summary>
        /// 300.打开邮箱，发送邮件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonTool.OpenEmailBox();
        }
        /// <summary>
        /// 301.打开开发商主页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtHome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The home page address comes from a new UrlEntity rather than from SoftwareInfo.
            UrlEntity u = new UrlEntity();
            string url = u.HomePage;
            CommonTool.OpenWebPage(url);
        }

    }
}
