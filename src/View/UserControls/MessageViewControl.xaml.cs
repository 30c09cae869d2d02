/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PhoneBrowseUI.View.UserControls
{
    /// <summary>
    /// MessageViewControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessageViewControl : UserControl
    {
        public MessageViewControl()
        {
            InitializeComponent();
        }
    }
}
