using System.Windows;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI
{
    /// <summary>
    /// The program: loads the language and template resources, picks the language, then shows
    /// the splash window, which opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LanguageResManager.GetCultureSetting();
        }
    }
}
