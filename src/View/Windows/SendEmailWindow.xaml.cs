/*
 * Sets the window's title from a shared helper and lets the user drag the window by its header,
 * close it, or minimize its owner. It also swaps the main panel's shadow between a stronger glow
 * while the window is active and a softer one while it is inactive.
 */
using PhoneBrowseUI.Utilities;

using PhoneBrowseUI.View.Dialog.News;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;


namespace PhoneBrowseUI.View.Windows
{
    /// <summary>
    /// SendEmailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SendEmailWindow : Window
    {
        public SendEmailWindow()
        {
            InitializeComponent();
            #region 设置窗体标题
            string title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            Title = title;
            #endregion  
        }
      
        private void Window_Deactivated(object sender, EventArgs e)
        {

            // While inactive the blur radius is 5, against 8 when active, and zero depth keeps the
            // shadow centred as an even glow.
            DropShadowEffect DSE = new DropShadowEffect();
            DSE.Color = Colors.Black;
            DSE.BlurRadius = 5;
            DSE.ShadowDepth = 0;
            MainPanel.Effect = DSE;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect DSE = new DropShadowEffect();
            DSE.Color = Colors.Black;
            DSE.BlurRadius = 8;
            DSE.ShadowDepth = 0;
            MainPanel.Effect = DSE;
        }
        #region 交互代码
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimizes the owning window, not this one, so Owner must be set or this line
            // throws.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window with the mouse while the left button stays down, which is
            // why it runs only from the left-button handler.
            DragMove();
        }
        #endregion




         
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

     
    }
}
