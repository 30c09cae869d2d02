/*
 * Shows a borderless message dialog that sizes itself to its message text and positions itself
 * over the main window. Both constructors set the caption label and the window title from
 * CommonTool.SetWindowTitle. After the content renders, the window hands itself to its
 * MessageViewModel and may ask it to refresh. Whenever the message text block resizes, the window
 * height is recomputed from the surrounding panels. The window is then re-centred, either over the
 * main window or vertically on the work area, depending on the constructor flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Input;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel;


namespace PhoneBrowseUI.View.Dialog
{
    public partial class MessageView : Window
    {
        /// <summary>
        /// When true, the dialog starts centred on screen, and later only its vertical position is
        /// re-centred on the work area instead of over the main window.
        /// </summary>
        private bool _isLoadMainWindow;
        public MessageView()
        {
            _isLoadMainWindow = false;
            InitializeComponent();
            string title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }


        /// <summary>
        /// 是否加载主窗体
        /// </summary>
        /// <param name="NoLoadMainWindow"></param>
        public MessageView(bool NoLoadMainWindow)
        {
            _isLoadMainWindow = NoLoadMainWindow;
            if(_isLoadMainWindow)
            {
                //加载主窗体时弹出窗口有问题
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;


            }
            InitializeComponent();
            string title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }
   

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive window gets a softer shadow (blur 5) than an active one (blur 8), so the
            // two handlers swap the panel's effect as focus changes.
            DropShadowEffect bitmapEffect = new DropShadowEffect();
            bitmapEffect.Color = Colors.Black;
            bitmapEffect.BlurRadius = 5;
            bitmapEffect.ShadowDepth = 0;
            MainPanel.Effect = bitmapEffect;
        }




        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect bitmapEffect = new DropShadowEffect();
            bitmapEffect.Color = Colors.Black;
            bitmapEffect.BlurRadius = 8;
            bitmapEffect.ShadowDepth = 0;
            //给窗体应用特效   
            MainPanel.Effect = bitmapEffect;
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window rather than the dialog itself, so Owner must be set
            // before this button is clicked.
            this.Owner.WindowState = WindowState.Minimized;
        }
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar, so dragging the header panel is how it is moved.
            this.DragMove();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // DataContext must already be a MessageViewModel; otherwise model is null and the next
            // line throws.
            MessageViewModel model = this.DataContext as MessageViewModel;
            // Gives the view model a reference to this window before any refresh runs.
            model.MessageViewObject = this;
            //是否需要刷新数据
            if (model.IsRefreshDate)
            {
                model.RefreshDate();
            }
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Margins of panels whose height is set to zero are adjusted here because the height
            // sum below includes them.
            if (CheckPanel.Height == 0)
            {
                CheckPanel.Margin = new Thickness(8, 0, 5, 0);
            }
            if (wpanelButton.Height == 0)
            {
                wpanelButton.Margin = new Thickness(0, 5, 0, 0);
            }
            // Adds the message's new height to the header, button panel, bottom border and check
            // panel heights, their margins and a fixed 11 pixels.
            this.Height = HeadStackPanel.ActualHeight +
                txtMessage.Margin.Top +
                e.NewSize.Height + tipsPanel.Margin.Top +
                tipsPanel.Margin.Bottom + wpanelButton.ActualHeight + wpanelButton.Margin.Bottom + BottomBorder.ActualHeight + CheckPanel.ActualHeight + 11 + CheckPanel.Margin.Top + wpanelButton.Margin.Top;
            double maxHeight = SystemParameters.WorkArea.Height;
            MainWindow MainWindowObject = MainWindowManager.getInstence().MainWindowObject;
            if (MainWindowObject != null)
            {
                if (!_isLoadMainWindow)
                {
                    // A maximized main window is treated as starting at the screen origin, so only
                    // its size is used; for example, width 1920 and dialog width 400 give Left =
                    // 960 - 200 = 760.
                    if (MainWindowObject.WindowState == WindowState.Maximized)
                    {
                        this.Left = MainWindowObject.ActualWidth / 2 - this.Width / 2;
                        this.Top = MainWindowObject.ActualHeight / 2 - this.Height / 2;
                    }
                    else
                    {
                        this.Left = MainWindowObject.Left + (MainWindowObject.ActualWidth / 2 - this.Width / 2);
                        this.Top = MainWindowObject.Top + (MainWindowObject.ActualHeight / 2 - this.Height / 2);
                    }
                }
                else
                {
                    // With the flag set, only Top changes, centring on the work-area height, and
                    // Left keeps its startup value.
                    this.Top = maxHeight / 2 - this.ActualHeight / 2;
                }
            }
        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Button btn = sender as Button;
            // A button whose MinWidth is zero is collapsed to zero width whenever it resizes, so
            // it takes no space in the button panel.
            if (btn.MinWidth == 0)
            {
                btn.Width = 0;
            }
        }
    }
}
