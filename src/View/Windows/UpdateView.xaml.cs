/*
 * Code-behind for a borderless update window. In automatic mode the window resizes to fit its
 * content panel, re-centres itself vertically and starts the view model's sliding update text on
 * load. The bool constructor with true gives manual mode, which fixes the main panel height and
 * skips both steps. Activation and deactivation swap the panel's drop-shadow blur.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Media;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.Windows
{
    /// <summary>
    /// UpdateView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateView : Window
    {
        /// <summary>
        /// Stays false for the parameterless constructor, which therefore gives the automatic
        /// behaviour.
        /// </summary>
        private bool _isManualUpdate = false;
        public UpdateView()
        {
            InitializeComponent();

            String title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        public UpdateView(Boolean IsManualUpdate)
        {
            InitializeComponent();

            // Manual mode uses a fixed panel height instead of the size-driven height set in
            // updateContentPanel_SizeChanged.
            this.MainPanel.Height = 115;
            _isManualUpdate = IsManualUpdate;

            String title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive window gets a softer shadow (blur 5) than an active one (blur 8); a new
            // effect object is assigned each time.
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            myDropShadowEffect.Color = System.Windows.Media.Colors.Black;

            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            myDropShadowEffect.Color = System.Windows.Media.Colors.Black;

            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this handler guarantees, and lets
            // the chromeless window be moved by its header.
            this.DragMove();
        }

        private void updateContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!_isManualUpdate)
            {
                // Height is the new content height plus its margins, the fixed parts' heights and
                // 10. For example, content 200, margins 10+10 and other parts totalling 150 give
                // 380.
                this.Height = TopImageCanvas.ActualHeight + e.NewSize.Height + updateContentPanel.Margin.Top + updateContentPanel.Margin.Bottom + buttonPanel.ActualHeight + BottomBorder.ActualHeight + HeadPanel.ActualHeight + 10;

                double availableHeight = SystemParameters.WorkArea.Height;
                // Sets Top to half the work-area height minus half the window height.
                this.Top = availableHeight / 2 - this.Height / 2;
            }
        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Button btn = sender as Button;
            // A button with MinWidth 0 is forced to zero width, so only buttons given a MinWidth
            // keep a visible size.
            if (btn.MinWidth == 0)
            {
                btn.Width = 0;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isManualUpdate)
            {
                // If DataContext is not an UpdateViewModel, the sliding text is not started.
                UpdateViewModel vm = this.DataContext as UpdateViewModel;
                if (vm != null)
                {
                    vm.SlideUpdateInfoText();
                }
            }
        }
    }
}
