/*
 * A startup splash that logs the application's name, version and release time, fades its border in
 * over 0.5 s, and starts a 3-second timer. When the timer fires, it fades the border out over 0.5
 * s. When that fade finishes, it builds and shows the main window with its view model and closes
 * itself. The main window therefore appears about 3.5 s after load.
 */
using PhoneBrowseUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using PhoneBrowseUI.Utilities;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.View
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow : Window
    {
        DispatcherTimer _timer = new DispatcherTimer();

        public SplashWindow()
        {
            SoftwareInfo inst = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            // The logger is initialized before the first WriteInfo so the opening message can be
            // recorded.
            LogMessager.Init();
            LogMessager.WriteInfo(string.Format("{0}( version: {1}, releasetime:{2} ) is opened.",
                inst.ProgramBaseInfo.AppName, inst.ProgramBaseInfo.AppVersion, inst.ReleaseTime));
            InitializeComponent();
            LogMessager.WriteInfo("SplashWindow is opened.");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DoubleAnimation TransDoubleAnimtion = new DoubleAnimation(0.0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
            SplashBorder.BeginAnimation(Border.OpacityProperty, TransDoubleAnimtion);

            _timer.Tick += OnTick;
            // The 3 seconds count from load, so they include the 0.5 s fade-in.
            _timer.Interval = TimeSpan.FromSeconds(3.0);
            _timer.Start();
        }

        void OpacityAnimation_Completed(object sender, EventArgs e)
        {
            var mainWindow  = new MainWindow();
            MainWindowViewModel viewModel = new MainWindowViewModel(mainWindow);
            
            // The new window is registered with MainWindowManager before it is shown.
            MainWindowManager.getInstence().MainWindowObject = mainWindow;
            mainWindow.DataContext = viewModel;
            mainWindow.Show();
            // The splash closes only after the main window is shown, so a window stays open
            // throughout; under WPF's default shutdown mode, closing the last window ends the
            // application.
            this.Close();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // The timer is stopped first so the fade-out and the main-window creation happen just
            // once.
            _timer.Stop();

            DoubleAnimation TransDoubleAnimtion = new DoubleAnimation(1, 0.0, new Duration(TimeSpan.FromSeconds(0.5)));
            TransDoubleAnimtion.Completed += new EventHandler(OpacityAnimation_Completed);

            SplashBorder.BeginAnimation(Border.OpacityProperty, TransDoubleAnimtion);
        }
    }
}
