/*
 * Lets the user add a note or edit one, with a subject and a body. The constructor takes the
 * shared NoteViewModel and a WindowType, and in Modify mode it prefills both fields from the
 * single selected note. The confirm button requires both fields to be non-empty. It writes the
 * subject and an HTML-converted body into the view model, closes the window, and then raises the
 * insert or modify event on the view model. The remaining handlers only move the window, close it
 * or change its shadow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel.MessageControlVM;

namespace PhoneBrowseUI.View.Windows.MessageModifyWindow
{
    /// <summary>
    /// NoteModifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoteModifyWindow : Window
    {
        private WindowType windowType;

        private NoteViewModel noteViewModel;

        /// <summary>
        /// The type's name becomes the confirm button's caption, and the type also picks which
        /// view-model event fires on confirm.
        /// </summary>
        public NoteModifyWindow(NoteViewModel noteViewModel, WindowType type)
        {
            InitializeComponent();
            this.noteViewModel = noteViewModel;
            clickButton.Content = type.ToString();
            windowType = type;

            string title = CommonTool.SetWindowTitle();
            lblTitle.Content = title;
            Title = title;

            // Prefill happens only when exactly one note is selected; with none or several
            // selected, the fields start empty even in Modify mode.
            if (type == WindowType.Modify && noteViewModel != null && noteViewModel.selectItemList != null && noteViewModel.selectItemList.Count == 1)
            {
                note_header.Text = noteViewModel.selectItemList.First().Subject;
                note_content.Text = noteViewModel.selectItemList.First().Content;
            }
        }

        /// <summary>
        /// An inactive window gets a smaller shadow blur (5) than an active one (8).
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            var dropShadowEffect = new DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 5,
                ShadowDepth = 0
            };
            MainPanel.Effect = dropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            var dropShadowEffect = new DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 8,
                ShadowDepth = 0
            };
            MainPanel.Effect = dropShadowEffect;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickButton_Click(object sender, RoutedEventArgs e)
        {
            // If either field is empty, nothing is written to the view model and the window stays
            // open behind the notice.
            if (!(string.IsNullOrEmpty(note_header.Text) || string.IsNullOrEmpty(note_content.Text)))
            {
                noteViewModel.title = note_header.Text;
                string convertedContent = CovertContent(note_content.Text);
                noteViewModel.content = convertedContent;
                // The window closes before the event fires, so event handlers run after it is
                // gone.
                Close();
                if (windowType == WindowType.Add)
                    noteViewModel.TriggerInsertEvent();
                else
                    noteViewModel.TriggerModifyEvent();
            }
            else
            {
                CommonTool.PopNoticeWindow("The information is incomplete.");
            }
        }

        /// <summary>
        /// Escaping runs first so that the div tags added later are not themselves escaped, and
        /// spaces are replaced last because the inserted tags contain none. For example,
        /// "a\r\n\r\nb" becomes "a&lt;/div&gt;&lt;div&gt;&lt;/div&gt;&lt;div&gt;b". A closing tag
        /// is then appended and the first "&lt;/div&gt;" is removed, giving
        /// "a&lt;div&gt;&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;", and the empty div then becomes
        /// "&lt;div&gt;&lt;br&gt;&lt;/div&gt;".
        /// </summary>
        private string CovertContent(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";
            str = str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            str = str.Replace("\r\n", "</div><div>");
            if (str.Contains("</div><div>"))
            {
                str = str.Insert(str.Count(), "</div>");
                str = str.Remove(str.IndexOf("</div>"), 6);
                str = str.Replace("<div></div>", "<div><br></div>");
            }
            str = str.Replace(" ", "&nbsp;");
            return str;
        }
    }
}
