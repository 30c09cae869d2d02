/*
 * Code-behind for the folder-name dialog: it sets the title from a shared helper, lets the header
 * drag the window, and strengthens the panel's drop shadow while the window is active. On load it
 * focuses the name box; pressing Return passes the trimmed name to the FolderEditViewModel in
 * DataContext and calls its CheckValuesOrCloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.View.Dialog;

namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// FolderEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FolderEditWindow : Window
    {
        public FolderEditWindow()
        {
            InitializeComponent();
            // One title string feeds both the header label and the window's Title.
            string winTitle = CommonTool.SetWindowTitle();
            this.lblTitle.Content = winTitle;
            this.Title = winTitle;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A new effect replaces the old one each time: blur 5 when inactive versus 8 when
            // active, with zero depth centring the shadow.
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;
            this.MainPanel.Effect = myDropShadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtName.Focus();
            // Selecting a prefilled name lets typing overwrite it; an empty box only gets focus.
            if (!string.IsNullOrEmpty(this.txtName.Text))
            {
                this.txtName.Select(0, this.txtName.Text.Length);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FolderEditViewModel vm = this.DataContext as FolderEditViewModel;
                if (vm != null)
                {
                    // Trimming means a name of only spaces reaches the view model as empty.
                    vm.TxtContent = this.txtName.Text.Trim();
                    vm.CheckValuesOrCloseWindow();
                    // Marking the key handled stops Return from going further; without a
                    // FolderEditViewModel as DataContext, Return passes on untouched.
                    e.Handled = true;
                }
            }
        }
    }
}
