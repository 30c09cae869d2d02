/*
 * Code-behind for a control that shows either a loading tip text or an install tip with a
 * hyperlink. Callers pick which one through SetNoticeTips. A hyperlink click finds the main window
 * through MainWindowManager and asks its MainWindowViewModel to open the no-drivers message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.UserControls
{
    /// <summary>
    /// NoConnectView.xaml 的交互逻辑
    /// </summary>
    public partial class NoConnectView : UserControl
    {
        public NoConnectView()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
            // If the main window is not registered yet, or its DataContext is not a
            // MainWindowViewModel, the click does nothing.
            if (mw != null)
            {
                MainWindowViewModel vm = mw.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    vm.OpenNoDriversMessage();
                }
            }
        }

        public void SetNoticeTips(bool showHyperlink, string tips)
        {
            // Invoke runs the change on the UI thread, so background threads may call this; the
            // caller blocks until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if(showHyperlink)
                {
                    NoConnectloadingTips.Visibility = Visibility.Collapsed;
                    needInstallTips.Visibility = Visibility.Visible;
                }
                else
                {
                    NoConnectloadingTips.Visibility = Visibility.Visible;
                    needInstallTips.Visibility = Visibility.Collapsed;
                    // A null or empty tips string keeps the previously shown text.
                    if(!string.IsNullOrEmpty(tips))
                    {
                        NoConnectloadingTips.Text = tips;
                    }
                }
            }));
        }
    }
}
