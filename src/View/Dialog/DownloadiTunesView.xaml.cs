/*
 * A modal notice shown when iTunes must be installed or updated, or for the "Phishing" case.
 * Window_Loaded picks a localized message by the name of the DowniTunesType value given to the
 * constructor and fills in the product name. The download button opens a URL read from the
 * language resources. Whenever the message's size changes, the window resizes itself to fit and
 * re-centres vertically, and the frame's shadow gets stronger while the window is active.
 */
using System;
using System.Windows;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.Utilities;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using ToolsHelper.RegisterInfo;


namespace PhoneBrowseUI.View.Dialog
{
    /// <summary>
    /// DownloadiTunesView.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadiTunesView : Window
    {
        /// <summary>
        /// Only set by the second constructor. With the parameterless one it keeps the enum's
        /// default value, and Window_Loaded then shows whichever message matches that value's name,
        /// or none.
        /// </summary>
        private DowniTunesType ResourceKey;

        public DownloadiTunesView()
        {
            InitializeComponent();

            string strTitle = CommonTool.SetWindowTitle();
            lblTitle.Content = strTitle;
            this.Title = strTitle;
        }

        public DownloadiTunesView(DowniTunesType KeyName)
        {
            // Stored before InitializeComponent, so it is already set when the Loaded handler
            // reads it.
            this.ResourceKey = KeyName;

            InitializeComponent();
            string strTitle = CommonTool.SetWindowTitle();
            lblTitle.Content = strTitle;
            this.Title = strTitle;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo inst = SoftwareInfo.getInstence();
            String strProductName = inst.ProductName;

            // Matches on the enum member's name as text. A member whose name is not one of these
            // three strings falls to default and leaves txtTips unchanged.
            switch (ResourceKey.ToString())
            {
                case "NeedUpdate":
                    string strUpdate = LanguageResManager.GetResourceValue("MSG_DowniTunes_NeedUpdate");
                    // Each resource string is a format pattern whose {0} receives the product name
                    // from SoftwareInfo.
                    txtTips.Text = string.Format(strUpdate, strProductName);
                    break;

                case "NoInstall":
                    string strNoInstall = LanguageResManager.GetResourceValue("MSG_DowniTunes_NoInstall");
                    txtTips.Text = string.Format(strNoInstall, strProductName);
                    break;

                case "Phishing":
                    string strPhishing = LanguageResManager.GetResourceValue("MSG_DowniTunes_Phishing");
                    txtTips.Text = string.Format(strPhishing, strProductName);
                    break;

                default:
                    break;
            }
        }

        private void DownloadiTunes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strUrl = LanguageResManager.GetResourceValue("DownLoadiTunes_Url");
                // An empty or missing resource makes the button do nothing. So does a browser that
                // cannot be started.
                if (!string.IsNullOrEmpty(strUrl))
                {
                    CommonTool.OpenWebPage(strUrl);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive window gets a softer shadow (blur 5) than an active one (blur 8). Depth
            // 0 spreads the shadow evenly on all sides.
            DropShadowEffect Effect = new DropShadowEffect();
            Effect.Color = Colors.Black;
            Effect.BlurRadius = 5;
            Effect.ShadowDepth = 0;
            MainPanel.Effect = Effect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect Effect = new DropShadowEffect();
            Effect.Color = Colors.Black;
            Effect.BlurRadius = 8;
            Effect.ShadowDepth = 0;
            MainPanel.Effect = Effect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void txtTips_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //自动调整Window高度，因为Window.Height是固定的不会变
            double TempHeight = 0.0;
            // The height is rebuilt from the new text height plus the fixed parts around it. For
            // example, text 60 high with margins 10 and 10, a button 30 high with bottom margin
            // 10, a header of 40, a bottom border of 2, panel margins of 10 and 10, and the 8 for
            // the shadow give 190.
            TempHeight = e.NewSize.Height + txtTips.Margin.Top + txtTips.Margin.Bottom + btnDownLoad.ActualHeight
                + btnDownLoad.Margin.Bottom + HeadPanel.ActualHeight + BottomBorder.ActualHeight + MainPanel.Margin.Top + MainPanel.Margin.Bottom + 8/* DropShadowEffect.BlurRadius*/;
            this.Height = TempHeight;

            double TempScreenHeight = SystemParameters.WorkArea.Height;
            // Places the window's middle at half the work-area height. For example, a work area
            // 1040 high and a window 190 high give Top = 520 − 95 = 425.
            Top = TempScreenHeight / 2 - this.Height / 2;
        }
    }
}
