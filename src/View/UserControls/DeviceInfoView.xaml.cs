using System.Windows.Controls;

namespace PhoneBrowseUI.View.UserControls
{
    /// <summary>
    /// The device summary; its DataContext is a DeviceInfoViewModel.
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        public DeviceInfoView()
        {
            InitializeComponent();
        }
    }
}
