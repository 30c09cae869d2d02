/*
 * Code-behind for a progress dialog whose title text comes from CommonTool.SetWindowTitle. It
 * draws its own drop shadow around MainPanel, which is softer while the window is active. The user
 * can drag it by its header, and the close button does not close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// Interaction logic for SingleBarProgress.xaml
    /// </summary>
    public partial class SingleBarProgress : Window
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public SingleBarProgress()
        {
            InitializeComponent();
            //绑定标题等
            //初始化版本 

            string version = CommonTool.SetWindowTitle();


            // The same text fills the in-window title label and the window's own Title.
            lblTitle.Content = version;

            this.Title = version;
        }

        /// <summary>
        /// 窗口失去焦点时阴影失效
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive window gets a tighter shadow (blur 5) than an active one (blur 8); depth
            // 0 keeps it centred as a glow.
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 5;
            effect.ShadowDepth = 0;
            this.MainPanel.Effect = effect;
        }

        /// <summary>
        /// 显示阴影
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 8;
            effect.ShadowDepth = 0;
            this.MainPanel.Effect = effect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only shows a waiting notice, so the user cannot dismiss the dialog from this button.
            CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("SingleBar_Waiting"));
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window, not this dialog; Owner must be set before this runs or
            // it throws.
            Owner.WindowState = System.Windows.WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
