/*
 * Edit window for one calendar event. The constructor copies the summary, location, URL and notes
 * of the view model's selectedItem into text boxes. Saving requires a non-empty summary, writes
 * the edited texts into the view model's modify fields, closes the window, and then asks the view
 * model to raise its modify event. It uses the same title bar and active/inactive shadow handling
 * as the other dialogs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.Windows.MessageModifyWindow
{
    /// <summary>
    /// CalendarModifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CalendarModifyWindow : Window
    {
        #region 数据类型

        /// <summary>
        /// The view model shared with the calendar list. It is read for initial values and written
        /// on save.
        /// </summary>
        private CalendarViewModel calenarViewModel;

        #endregion

        #region 构造函数和析构函数

        public CalendarModifyWindow(CalendarViewModel calenarViewModel)
        {
            InitializeComponent();
            //设置窗体标题
            string winTitle = CommonTool.SetWindowTitle();
            lblTitle.Content = winTitle;
            this.Title = winTitle;
            this.calenarViewModel = calenarViewModel;
            //设置值
            if (calenarViewModel != null && calenarViewModel.selectedItem != null)
            {
                // With no view model or no selected item, the boxes stay empty.
                CalendarDetailViewModel selectedItem = calenarViewModel.selectedItem;
                calendar_summary.Text = selectedItem.Summary;
                calendar_loacation.Text = selectedItem.Location;
                calendar_url.Text = selectedItem.Url;
                calendar_descrip.Text = selectedItem.Describle;
            }
        }

        #endregion

        /// <summary>
        /// Lighter shadow (blur 5) while unfocused and a stronger one (blur 8) when activated.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = System.Windows.Media.Colors.Black; //颜色radius
            effect.BlurRadius = 5;//发散度 阴影效果大,
            effect.ShadowDepth = 0;//箭头方向 落下的程度
            this.MainPanel.Effect = effect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = System.Windows.Media.Colors.Black; //颜色radius
            effect.BlurRadius = 8;//发散度 阴影效果大,
            effect.ShadowDepth = 0;//箭头方向 落下的程度
            this.MainPanel.Effect = effect;
        }

        #region 框架函数

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region 非框架函数

        private void clickButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty summary blocks saving and shows a notice; the other fields may be empty.
            if (!string.IsNullOrEmpty(calendar_summary.Text))
            {
                calenarViewModel.modifySummary = calendar_summary.Text;

                // Empty fields are stored as an empty string, so each modify field is set on every
                // save and no value from an earlier edit carries over.
                if (!string.IsNullOrEmpty(calendar_loacation.Text))
                {
                    calenarViewModel.modifyLocation = calendar_loacation.Text;
                }
                else
                {
                    calenarViewModel.modifyLocation = "";
                }

                if (!string.IsNullOrEmpty(calendar_url.Text))
                {
                    calenarViewModel.modifyURL = calendar_url.Text;
                }
                else
                {
                    calenarViewModel.modifyURL = "";
                }
                
                if (!string.IsNullOrEmpty(calendar_descrip.Text))
                {
                    calenarViewModel.modifyDescrib = calendar_descrip.Text;
                }
                else
                {
                    calenarViewModel.modifyDescrib = "";
                }

                // The window closes before the modify event fires, so handlers of that event run
                // with this dialog already gone.
                this.Close();
                calenarViewModel.TriggerModifyEvent();
            }
            else
            {
                CommonTool.PopNoticeWindow("The title can't be null.");
            }
        }

        #endregion
    }
}
