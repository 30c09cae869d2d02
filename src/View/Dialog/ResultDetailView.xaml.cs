/*
 * Dialog window that lists results in a grid with name and status columns. The constructor sizes
 * those columns for the display mode, activation events change the strength of the panel's drop
 * shadow, and dragging the header moves the window. When the content panel changes size, the
 * window height follows it and the window is centered vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PhoneBrowseUI.Utilities;
using System.Windows.Controls.Primitives;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;

namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// ResultDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class ResultDetailView : Window
    {
        #region 初始化
        public ResultDetailView()
        {
            InitializeComponent();
            string title = CommonTool.SetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
        }

        public ResultDetailView(ResultTypeEnum ShowType, bool isLoadApp)
        {
            InitializeComponent();
            string title = CommonTool.SetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;

            // The load-app flag is checked before ShowType, so it wins even for DevSpace. DevSpace
            // gives the name column 252 and the status column 133; every other case keeps status
            // at 195.
            if (isLoadApp)
            {
                this.NameColumn.Width = 120;
                this.StatusColumn.Width = 195;
            }
            else if (ShowType == ResultTypeEnum.DevSpace)
            {
                this.NameColumn.Width = 252;
                this.StatusColumn.Width = 133;
            }
            else
            {
                this.NameColumn.Width = 108;
                this.StatusColumn.Width = 195;
            }
        }
        #endregion

        #region 窗体事件
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A blur of 5 while inactive against 8 while active makes focus visible. Zero depth
            // spreads the shadow evenly on all sides.
            DropShadowEffect shadowEffect = new DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 5;
            shadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = shadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect shadowEffect = new DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 8;
            shadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = shadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height is the content height plus the title and bottom border heights
            // plus 18. For example, 300 + 30 + 40 + 18 = 388.
            this.Height = e.NewSize.Height + lblTitle.ActualHeight + BottomBorder.ActualHeight + 18;
           
            double top = SystemParameters.WorkArea.Height;

            MainWindow main = MainWindowManager.getInstence().MainWindowObject;

            if (main != null)
            {
                // Centers the window in the work area. With a work area of 1040 and a height of
                // 388, Top = 520 - 194 = 326.
                this.Top = top / 2 - this.Height / 2;
            }
        }
        #endregion
    }
}
