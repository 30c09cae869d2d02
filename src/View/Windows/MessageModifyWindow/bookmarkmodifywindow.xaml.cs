/*
 * A dialog for entering a bookmark or folder name, plus a URL for bookmarks, that hands the result
 * to a shared BookmarkViewModel. The constructor's flags pick modify or add mode and bookmark or
 * folder layout, and may pre-fill the text boxes. On confirm, the click handler checks the
 * required fields, writes them into the view model's modifiedTitle and modifiedURL, closes the
 * window, and then raises the view model's modify or insert event. The window's shadow grows while
 * it is active and shrinks while it is inactive.
 */
using PhoneBrowseUI.ViewModel.MessageControlVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PhoneBrowseUI.ViewModel;
using System.Windows.Media.Effects;
using PhoneBrowseUI.Model.Entity;
namespace PhoneBrowseUI.View.Windows.MessageModifyWindow
{
    /// <summary>
    /// BookmarkModifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BookmarkModifyWindow : Window
    {
        /// <summary>
        /// Receives the entered values before its modify or insert event is raised, so the handlers
        /// of that event can read them.
        /// </summary>
        private BookmarkViewModel markModel;
        private bool isFolder;

        /// <summary>
        /// name and url fill the boxes only when isModify is true, and url is skipped for folders;
        /// in add mode the boxes keep whatever the XAML gives them.
        /// </summary>
        public BookmarkModifyWindow(String name, string url, bool isFolder, bool isModify, BookmarkViewModel markModel)
        {
            InitializeComponent();
            string title = Utilities.CommonTool.SetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
            if (isFolder)
            {
                // Hides both the URL label and its text box, so a folder entry carries only a
                // name.
                bookmark_urlname.Visibility = bookmark_url.Visibility = Visibility.Collapsed;
            }
            if (isModify)
            {
                bookmark_name.Text = name;
                if (!isFolder)
                {
                    bookmark_url.Text = url;
                }
            }
            else
            {
                clickButton.Content = "Add";
            }
            this.markModel = markModel;
            this.isModifyWindow = isModify;
            this.isFolder = isFolder;
        }
        /// <summary>
        /// The initializer is always overwritten by the constructor, which sets it from isModify.
        /// </summary>
        private bool isModifyWindow = true;
        /// <summary>
        /// A blur radius of 5 here against 8 in Window_Activated makes the focused window's shadow
        /// visibly stronger.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect dropEffect = new DropShadowEffect();
            dropEffect.Color = Colors.Black;
            dropEffect.BlurRadius = 5;
            dropEffect.ShadowDepth = 0;
            MainPanel.Effect = dropEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dropEffect = new DropShadowEffect();
            dropEffect.Color = Colors.Black;
            dropEffect.BlurRadius = 8;
            dropEffect.ShadowDepth = 0;
            MainPanel.Effect = dropEffect;
        }


        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void clickButton_Click(object sender, RoutedEventArgs e)
        {
            // There are four branches, modify or insert for a bookmark or a folder; each one
            // validates, copies the fields, closes, then raises one event.
            if (isModifyWindow)
            {
                if (!isFolder)
                {
                    // IsNullOrEmpty accepts whitespace, so a name of " " passes; only truly empty
                    // boxes are rejected.
                    if (!(string.IsNullOrEmpty(bookmark_name.Text) || string.IsNullOrEmpty(bookmark_url.Text)))
                    {
                        markModel.modifiedTitle = bookmark_name.Text;
                        markModel.modifiedURL = bookmark_url.Text;
                        // The window closes before the event is raised, so it is already closed
                        // when the view model's handlers run.
                        this.Close();
                        markModel.TriggerModifyEvent();
                    }
                    else
                    {
                        // On failed validation the window stays open with its text intact so the
                        // user can complete it.
                        Utilities.CommonTool.PopNoticeWindow("The information is incomplete.");
                    }

                }
                else
                {
                    if (!string.IsNullOrEmpty(bookmark_name.Text))
                    {
                        markModel.modifiedTitle = bookmark_name.Text;
                        // Clears any URL left on the shared view model from an earlier bookmark
                        // edit, so a folder never carries one.
                        markModel.modifiedURL = "";
                        this.Close();
                        markModel.TriggerModifyEvent();
                    }
                    else
                    {
                        Utilities.CommonTool.PopNoticeWindow("The information is incomplete.");
                    }
                }
            }
            else
            {
                if (!isFolder)
                {
                    if (!(string.IsNullOrEmpty(bookmark_name.Text) || string.IsNullOrEmpty(bookmark_url.Text)))
                    {
                        markModel.modifiedTitle = bookmark_name.Text;
                        markModel.modifiedURL = bookmark_url.Text;
                        this.Close();
                        // Add mode raises the insert event instead of the modify event; the fields
                        // are filled exactly as in modify mode.
                        markModel.TriggerInsertEvent();
                    }
                    else
                    {
                        Utilities.CommonTool.PopNoticeWindow("The information is incomplete.");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(bookmark_name.Text))
                    {
                        markModel.modifiedTitle = bookmark_name.Text;
                        markModel.modifiedURL = "";
                        this.Close();
                        markModel.TriggerInsertEvent();
                    }
                    else
                    {
                        Utilities.CommonTool.PopNoticeWindow("The information is incomplete.");
                    }
                }
            }
        }
    }
}
