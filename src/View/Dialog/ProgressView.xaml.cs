using System.Windows;

namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// The transfer progress window; its DataContext is a ProgressViewModel.
    /// </summary>
    public partial class ProgressView : Window
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
