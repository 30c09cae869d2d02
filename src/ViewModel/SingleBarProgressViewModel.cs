/*
 * Runs one device backup behind a progress dialog. The constructor only stores its collaborators
 * and hooks the view's ContentRendered event, so the backup starts once the dialog's content has
 * rendered. StartBackUp then runs DeviceBackUp.StartBackUp on a background thread and marshals
 * each reported percentage onto the UI thread to widen the bar. When the backup reports success,
 * it calls RefreshAfterNewBackup with the target path from that worker thread. Last, it closes the
 * dialog on the UI thread whether the backup succeeded, returned false or threw.
 */
using System;
using System.Threading;
using System.Windows;
using CalrivioPodLib;
using CalrivioPodLib.Transfer.Method;
using PhoneBrowseUI.BackUp.BackUpRestore;
using PhoneBrowseUI.View.Dialog;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// Runs a new backup of the device when SingleBarProgress is shown: the device's backup service
    /// writes it into the backup location, the bar follows its progress, then the main window lists
    /// the new backup and the dialog closes.
    /// </summary>
    public class SingleBarProgressViewModel : ViewModelBase
    {
        private readonly string _serialnumber;
        private readonly IPod _ipod;
        private readonly DeviceBackUp _backup;
        private readonly SingleBarProgress _view;
        private readonly MainWindowViewModel _mainVM;

        public SingleBarProgressViewModel(string serialnumber, IPod ipod, DeviceBackUp backup, SingleBarProgress view, MainWindowViewModel mainVM)
        {
            _serialnumber = serialnumber;
            _ipod = ipod;
            _backup = backup;
            _view = view;
            _mainVM = mainVM;
            _view.ContentRendered += (s, e) => StartBackUp();
        }

        private void StartBackUp()
        {
            string target = HelperClass.CreateInfoPlistOutPutPath(_serialnumber);
            Thread thread = new Thread(() =>
            {
                bool done = false;
                try
                {
                    done = _backup.StartBackUp(target, percent => Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The bar's width is the parent's current width times percent over 100:
                        // with a 400-pixel-wide parent, 25 percent gives 100 pixels.
                        _view.progressbar.Width = ((FrameworkElement)_view.progressbar.Parent).ActualWidth * percent / 100;
                    })));
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                if (done)
                {
                    _mainVM.RefreshAfterNewBackup(target);
                }
                Application.Current.Dispatcher.Invoke(new Action(() => _view.Close()));
            });
            // A background thread does not keep the process alive if the application exits while
            // the backup is still running.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
