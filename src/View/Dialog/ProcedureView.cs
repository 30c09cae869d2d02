/*
 * Dialog window with its own title bar. It shows the shared window title and strengthens its drop
 * shadow while active. Its header drags the window, and whenever the tips panel changes size it
 * resizes itself to fit and recenters over the main window. The minimize button acts on the Owner
 * window, so an Owner has to be assigned before that button is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PhoneBrowseUI.Utilities;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// ProcedureView.xaml 的交互逻辑
    /// </summary>
    public partial class ProcedureView : Window
    {
        public ProcedureView()
        {
            InitializeComponent();

            //设置窗体标题
            string winTitle = CommonTool.SetWindowTitle();
            lblTitle.Content = winTitle;
            this.Title = winTitle;
        }

        /// <summary>
        /// When focus leaves, the shadow on MainPanel gets a blur of 5, against 8 in
        /// Window_Activated, so the focused dialog looks more raised. A new effect object is built
        /// on each event instead of editing the current one.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = System.Windows.Media.Colors.Black; //颜色radius
            effect.BlurRadius = 5;//发散度 阴影效果大,
            effect.ShadowDepth = 0;//箭头方向 落下的程度
            this.MainPanel.Effect = effect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = System.Windows.Media.Colors.Black; //颜色radius
            effect.BlurRadius = 8;//发散度 阴影效果大,
            effect.ShadowDepth = 0;//箭头方向 落下的程度
            this.MainPanel.Effect = effect;
        }

        #region 框架函数

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owning window, not this dialog; this needs Owner to be set.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region 非框架函数

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void tipsPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {     
            // Height is the sum of everything stacked vertically plus an 18 pixel allowance. For
            // example, header 30, new panel height 100, margins 10 and 10, and bottom border 40
            // give 30+100+20+40+18 = 208.
            this.Height = this.HeadStackPanel.ActualHeight + e.NewSize.Height + 
                this.tipsPanel.Margin.Top + this.tipsPanel.Margin.Bottom 
                + this.BottomBorder.ActualHeight + 18;      
            
            MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
            // With no registered main window, the height still changes but the position stays
            // where it was.
            if (mainWindow != null)
            {
                // Centers on the main window: main Left 100 and width 800 with this width 400 give
                // 100 + (400 − 200) = 300, and Top is found the same way from the heights.
                this.Left = mainWindow.Left + (mainWindow.ActualWidth / 2 - this.Width / 2);
                this.Top = mainWindow.Top + (mainWindow.ActualHeight / 2 - this.Height / 2);
            }       
        }
        #endregion
    }
}
