/*
 * Shows an ad's web page over a bordered area sized from the ad. The constructor builds the target
 * address and sizes the border. Once the control has loaded, the Loaded handler places a browser
 * overlay at the border's position and navigates it. Nothing is navigated when the ad has no Url.
 */
using CalrivioPodLib;
using PhoneBrowseUI.Controls.WebBrowseControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace PhoneBrowseUI.View.Dialog.News
{
    /// <summary>
    /// UrlContentUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class UrlContentUserControl : UserControl
    {
        WebBrowser wb;
        WebBrowserOverlay wbo;

        double width;
        double heigth;

        string url = "";

        public UrlContentUserControl(Utilities.NewsManager.AdDetail ad)
        {

            
            this.width = (string.IsNullOrEmpty(ad.Width)) ? 0 : Convert.ToDouble(ad.Width);
            this.heigth = (string.IsNullOrEmpty(ad.Height)) ? 0 : Convert.ToDouble(ad.Height);

            if (!string.IsNullOrEmpty(ad.Url))
            {
                
                string strtemp = ad.Url;
                // The Url is known to be non-empty here, so taking its last character stays in
                // range; a Url ending in "?" gets the app version appended in brackets, so "...?"
                // becomes "...?[version]".
                string strcut = strtemp.Substring(strtemp.Length - 1, 1);
                if (strcut=="?")
                {
                    ToolsHelper.RegisterInfo.SoftwareInfo si = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                    string appVersion = si.ProgramBaseInfo.AppVersion;

                    strtemp += "["+appVersion+"]";
                }

                url = strtemp;
            }
            InitializeComponent();


            this.WebPageBorder.Width = this.width;
            this.WebPageBorder.Height = this.heigth;
            
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(url))
            {
                DrawWebBrowser();
            }
        }

        Point SetLoctionXY()
        {
            // Gives the border's top-left corner in this control's coordinates, read after the
            // control has loaded.
            Point p = this.WebPageBorder.TranslatePoint(new Point(),this);
            return p;
        }
        void DrawWebBrowser() 
        {
            try
            {
                Point p = SetLoctionXY();
                double x = p.X;
                double y = p.Y;

                wbo = new WebBrowserOverlay(WebPageBorder, p.X, p.Y);
                wb = wbo.WebBrowser;
                // The browser is made 100 units wider and taller than the border.
                wb.Width = this.width+100;
                wb.Height = this.heigth+100;
                
                
                wb.Navigate(new Uri(url));
                wbo.Show();
            }
            catch (Exception )
            {

            }
        
        }

        

    

    }
}
