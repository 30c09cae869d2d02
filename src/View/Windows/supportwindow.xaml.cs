/*
 * Code-behind for a support window. The constructor puts the title text from CommonTool into both
 * the header label and the window's Title. The header area drags the window, and the close and
 * minimize buttons act on this window and its owner. Activation changes swap the drop shadow on
 * MainPanel so the active state looks stronger.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PhoneBrowseUI.View.Windows
{
    /// <summary>
    /// Interaction logic for SupportWindow.xaml
    /// </summary>
    public partial class SupportWindow : Window
    {
        public SupportWindow()
        {
            InitializeComponent();

            string title = Utilities.CommonTool.SetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            myDropShadowEffect.Color = Colors.Black;
            // A new effect is built on each change, with blur 5 when inactive against 8 when
            // active. Depth 0 keeps the shadow centred evenly on all sides.
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }
        
        #region Private Event

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close(); 
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimizes the owner window, not this one.
            Owner.WindowState = WindowState.Minimized;
        }
        #endregion

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
