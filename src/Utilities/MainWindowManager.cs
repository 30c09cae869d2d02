/*
 * Keeps one shared MainWindowManager that holds a reference to the main window and a flag, so any
 * code can reach both through getInstence().
 */
using System.Windows.Controls;
using PhoneBrowseUI.View;

namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// 管理主界面单位对象
    /// </summary>
    public class MainWindowManager
    {
        private static MainWindowManager _instence = null;
        private MainWindow _mainWindowObject = null;
        private bool _isComputWebBrowserLocation = false;
        public static MainWindowManager getInstence()
        {
            // Created on the first call; every later call returns that same instance.
            if (_instence == null)
            {
                _instence = new MainWindowManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        public MainWindow MainWindowObject
        {
            get { return _mainWindowObject; }
            set { _mainWindowObject = value; }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads or changes it.
        /// </summary>
        public bool IsComputWebBrowserLocation
        {
            get { return _isComputWebBrowserLocation; }
            set { _isComputWebBrowserLocation = value; }
        }
    }
}
