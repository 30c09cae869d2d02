using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using CalrivioPodLib;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Dialog;
using PhoneBrowseUI.ViewModel;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Helpers the windows share: titles, message windows, sizes, paths and starting other
    /// programs.
    /// </summary>
    public static class CommonTool
    {
        /// <summary>
        /// The title every window shows: the product name.
        /// </summary>
        public static string SetWindowTitle()
        {
            return SoftwareInfo.getInstence().ProductName;
        }

        /// <summary>
        /// Opens the address through the shell; a link the shell cannot open is logged.
        /// </summary>
        public static void OpenWebPage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception error)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message), LogMessager.LogMessageType.ERROR);
                }
            }
        }

        /// <summary>
        /// Opens the support e-mail window of the main window.
        /// </summary>
        public static void OpenEmailBox()
        {
            MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
            MainWindowViewModel mainviewmodel = mainWindow == null ? null : mainWindow.DataContext as MainWindowViewModel;
            if (mainviewmodel != null)
            {
                View.Windows.SendEmailWindow sendEmailWindow = new View.Windows.SendEmailWindow();
                IntPtr handle = new WindowInteropHelper(sendEmailWindow).Handle;
                sendEmailWindow.DataContext = new SendEmailViewModel(handle, mainviewmodel, sendEmailWindow.DevicePanel);
                sendEmailWindow.Owner = mainWindow;
                sendEmailWindow.ShowDialog();
            }
        }

        private static bool? ShowMessage(MessageViewModel viewModel)
        {
            MessageView view = new MessageView();
            Window owner = MainWindowManager.getInstence().MainWindowObject;
            if (owner != null && owner.IsLoaded)
            {
                view.Owner = owner;
            }
            else
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            view.DataContext = viewModel;
            view.ShowDialog();
            return viewModel.DiaResult;
        }

        public static void PopNoticeWindow(string message)
        {
            ShowMessage(new MessageViewModel(message, ButtonType.Ok));
        }

        /// <summary>
        /// True when the user answers OK.
        /// </summary>
        public static bool PopConfirmWindow(string message)
        {
            return ShowMessage(new MessageViewModel(message, ButtonType.OkCancel)) == true;
        }

        /// <summary>
        /// Shows the loading message and runs the handler once it is shown; the handler closes
        /// the window (sender.MessageViewObject) when its work is done.
        /// </summary>
        public static void PopRefreshWindow(MessageViewModel.RefreshEventHandler handler)
        {
            PopWaitingWindow(handler, LanguageResManager.GetResourceValue("MSG_Loading"));
        }

        public static void PopWaitingWindow(MessageViewModel.RefreshEventHandler handler, string message)
        {
            MessageViewModel viewModel = new MessageViewModel(message);
            viewModel.IsRefreshDate = true;
            viewModel.RefreshEvent += handler;
            ShowMessage(viewModel);
        }

        public static string GetFileSizeString(long size, int unit)
        {
            return CommonTools.GetFileSizeString(size, unit);
        }

        /// <summary>
        /// The device's time of last change as "yyyy-MM-dd HH:mm:ss"; text that is no date is
        /// returned as it is.
        /// </summary>
        public static string GetFileLastEditedTime(string lastEdited, IPod ipod)
        {
            DateTime time;
            return DateTime.TryParse(lastEdited, out time) ? time.ToString("yyyy-MM-dd HH:mm:ss") : lastEdited;
        }

        /// <summary>
        /// The program's data folder, &lt;AppData&gt;\calriVio\&lt;exe name&gt;.
        /// </summary>
        public static string GetRoamingCatalogue()
        {
            return CommonTools.GetAPPDATAPath();
        }

        public static string GetProcessStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static void OpenDrverInstall(IntPtr owner, string path, string commandLine)
        {
            Process.Start(new ProcessStartInfo(path, commandLine) { UseShellExecute = true });
        }

        public static void OpenImageViewer(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
