/*
 * Shows a list of notes beside an editor. Changing the list selection copies the selection into
 * each NoteDetailViewModel's IsSelected flag and loads the last selected note into the date, title
 * and content fields, or resets them to a blank new note. The fields modifyState and
 * beforemodifyContent, set during selection, later let the confirm button choose between modify
 * and insert after the text is converted to div-based markup. Resizing the grid redraws a
 * ruled-paper background, and releasing the right mouse button builds a context menu from the main
 * window's message view model.
 */
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View.UserControls;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace PhoneBrowseUI.View.MessageControls
{
    /// <summary>
    /// NoteControl.xaml 的交互逻辑
    /// </summary>
    public partial class NoteControl : UserControl
    {
        public NoteControl()
        {
            InitializeComponent();
            // Shows today's date as yyyy-MM-dd until a note is selected.
            time2.Text = DateTime.Now.Date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Both are replaced on every SetBackgoud call; the SetLine overloads draw into boder, so
        /// it must be assigned before they run.
        /// </summary>
        private VisualBrush brush;
        private Canvas boder;

        /// <summary>
        /// True only while a note loaded from the selection is shown; confirgbt_Click then modifies
        /// that note instead of inserting a new one.
        /// </summary>
        private bool modifyState = false;
        /// <summary>
        /// Content as it was loaded, so confirm can refuse a modify in which nothing changed; empty
        /// in new-note state.
        /// </summary>
        private string beforemodifyContent = "";

        /// <summary>
        /// Selecting or clearing everything raises SelectionChanged, which then updates the
        /// per-item IsSelected flags.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox box = sender as CheckBox;
            if (box.IsChecked == true)
            {
                listview.SelectAll();
            }
            else
            {
                listview.UnselectAll();
            }
        }

        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps IsSelected in step with the list both ways: selected rows become true and all
            // others false, assigning only when the value differs.
            if (this.listview.Items != null && this.listview.Items.Count > 0)
            {
                if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
                {
                    foreach (object obj in this.listview.SelectedItems)
                    {
                        NoteDetailViewModel vm = obj as NoteDetailViewModel;
                        if (vm != null && !vm.IsSelected)
                        {
                            vm.IsSelected = true;
                        }
                    }
                }
                // Null only when the list is empty, which the outer check already rules out here.
                List<object> unselectlist = GetUnSelectedItem();
                if (unselectlist != null && unselectlist.Count > 0)
                {
                    foreach (object obj in unselectlist)
                    {
                        NoteDetailViewModel vm = obj as NoteDetailViewModel;
                        if (vm != null && vm.IsSelected)
                        {
                            vm.IsSelected = false;
                        }
                    }
                }
            }

            NoteViewModel v = this.DataContext as NoteViewModel;
            if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
            {
                // The most recent entry in SelectedItems drives the editor; with three rows
                // selected, index is 2.
                int index = this.listview.SelectedItems.Count - 1;
                NoteDetailViewModel vm1 = this.listview.SelectedItems[index] as NoteDetailViewModel;
                if (vm1 != null)
                {
                    v.selectitem = vm1;

                    modifyState = true;
                    time1.Text = vm1.DateInfo;
                    time2.Text = vm1.ModifiedDate;
                    titleBlock.Text = vm1.Subject;
                    // When the new content differs from what is shown, setting Text raises
                    // contentBox_TextChanged, which replaces the Subject just shown with a title
                    // taken from the content.
                    contentBox.Text = vm1.Content;
                    beforemodifyContent = vm1.Content;
                }
                else
                {
                    // A selected item that is not a NoteDetailViewModel leaves the editor in the
                    // same new-note state as having no selection.
                    v.selectitem = null;


                    modifyState = false;
                    time1.Text = "Today";
                    time2.Text = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                    titleBlock.Text = "New Note";
                    contentBox.Text = "New Note";
                    beforemodifyContent = "";
                }
            }
            else
            {
                v.selectitem = null;

                modifyState = false;
                time1.Text = "Today";
                time2.Text = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
                titleBlock.Text = "New Note";
                contentBox.Text = "New Note";
                beforemodifyContent = "";
            }

        }

        private void contentBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputed on every edit, so the title always follows the first non-blank line.
            titleBlock.Text = GetTitle(contentBox.Text);
        }

        /// <summary>
        /// Returns the items not in SelectedItems, every item when nothing is selected, and null
        /// when the list is empty.
        /// </summary>
        private List<object> GetUnSelectedItem()
        {
            List<object> objlist = new List<object>();
            if (this.listview.Items != null && this.listview.Items.Count > 0)
            {
                if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
                {
                    foreach (object obj in this.listview.Items)
                    {
                        if (!this.listview.SelectedItems.Contains(obj))
                        {
                            objlist.Add(obj);
                        }
                    }
                    return objlist;
                }
                else
                {
                    foreach (object obj in this.listview.Items)
                    {
                        objlist.Add(obj);
                    }
                    return objlist;
                }
            }
            return null;
        }

        private void Border_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Runs on every size change, so the background always matches the grid's current
            // ActualWidth and ActualHeight.
            Grid stack = (Grid)sender;
            if (stack != null)
            {
                SetBackgoud(stack);
            }
        }

        /// <summary>
        /// Draws two horizontal lines at y 4 and 6, two vertical margin lines at x 15 and 17, then
        /// rules every 15 units from y 56 while below height minus 40. For height 200 the limit is
        /// 160, giving seven rules at 56, 71, 86, 101, 116, 131 and 146.
        /// </summary>
        private void SetBackgoud(Grid stack)
        {
            stack.Background = null;
            // A fresh brush and canvas are built each time, sized to the grid at the moment of the
            // call.
            brush = new VisualBrush();
            boder = new Canvas()
            {
                Width = stack.ActualWidth,
                Height = stack.ActualHeight,
                Background = System.Windows.Media.Brushes.Transparent
            };
            SetLine(0, 4, boder.Width, 4,
                new SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 70, 0)));

            SetLine(0, 6, boder.Width, 6, new SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 70, 0)));

            SetLine(15, 0, 15, boder.Height,
                new SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 70, 0)));
            SetLine(17, 0, 17, boder.Height,
                new SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 70, 0)));
            double boderheight = boder.Height - 40;
            for (double y = 56; y < boderheight; y += 15)
            {
                SetLine(0, y, boder.Width, y);
            }
            brush.Visual = boder;
            stack.Background = brush;
            GC.Collect();
        }

        /// <summary>
        /// Same colour and 0.1 thickness as the overload below; only the brush argument differs.
        /// </summary>
        private void SetLine(double x1, double y1, double x2, double y2)
        {
            System.Windows.Shapes.Line line = new System.Windows.Shapes.Line()
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 70, 0)),
                StrokeThickness = 0.1,
            };
            boder.Children.Add(line);
        }
        private void SetLine(double x1, double y1, double x2, double y2, SolidColorBrush brush)
        {
            System.Windows.Shapes.Line line = new System.Windows.Shapes.Line()
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                Stroke = brush,
                StrokeThickness = 0.1,
            };
            boder.Children.Add(line);
        }

        /// <summary>
        /// Each right-button release replaces the list's context menu with four fresh items bound
        /// to commands of the message view model.
        /// </summary>
        private void listview_RightMouseUp(object sender, MouseButtonEventArgs e)
        {

            if (sender is ListView)
            {
                ListView view = sender as ListView;
                MessageControlViewModel v3 = null;
                // The view model is reached through the singleton main window, its
                // OtherViewContent and that view's DataContext; any failure along this chain is
                // caught, and the menu is then left untouched.
                try
                {
                    MainWindow win = MainWindowManager.getInstence().MainWindowObject;
                    MainWindowViewModel vm = win.DataContext as MainWindowViewModel;
                    MessageViewControl view1 = vm.OtherViewContent as MessageViewControl;
                    v3 = view1.DataContext as MessageControlViewModel;
                }
                catch
                {
                    v3 = null;
                }
                if (v3 != null)
                {
                    view.ContextMenu = new ContextMenu();
                    view.ContextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Reload",
                        Command = v3.ReloadCommand,
                    });
                    view.ContextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Delete",
                        Command = v3.DeleteCommand,
                    });
                    view.ContextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Export",
                        Command = v3.ExportCommand,
                    });
                    view.ContextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Import",
                        Command = v3.ImportCommand,
                    });
                }
            }

        }

        /// <summary>
        /// Checks in order: cloud access must be open, otherwise the cloud window is shown; content
        /// must not be empty; and in modify mode it must differ from beforemodifyContent.
        /// </summary>
        private void confirgbt_Click(object sender, RoutedEventArgs e)
        {
            NoteViewModel vm = this.DataContext as NoteViewModel;
            if (vm != null)
            {
                    if (vm.iCloudOpend())
                    {
                        if (!string.IsNullOrEmpty(contentBox.Text))
                        {
                            // In new-note state the placeholder "New Note" content passes this
                            // check and is inserted as it stands.
                            if (modifyState && contentBox.Text == beforemodifyContent)
                            {
                                CommonTool.PopNoticeWindow("It seems that the content has not been modified.");
                            }
                            else
                            {
                                string contentvalue = CovertContent(contentBox.Text);
                                // title and content are set on the view model before the trigger
                                // so the raised event can read them.
                                vm.title = titleBlock.Text;
                                vm.content = contentvalue;
                                if (modifyState)
                                {
                                    vm.TriggerModifyEvent();
                                }
                                else
                                {
                                    vm.TriggerInsertEvent();
                                }
                            }
                        }
                        else
                        {
                            CommonTool.PopNoticeWindow("The content can't be null.");
                        }
                    }
                    else
                    {
                        vm.PopCloudWindow();
                    }
            }
        }

        /// <summary>
        /// Escapes &amp;, &lt; and &gt; before adding tags so the tags stay unescaped; &amp; goes
        /// first so the new entities are not escaped again.
        /// </summary>
        private string CovertContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                // Only CRLF breaks become divs; a bare newline stays in the text.
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // Closing the last line and dropping the first "</div>" leaves line one bare
                    // and wraps the rest, e.g. "a\r\n\r\nb" becomes "a</div><div></div><div>b",
                    // then "a<div></div><div>b</div>", then "a<div><br></div><div>b</div>".
                    str = str.Insert(str.Count(), "</div>");
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                // Done last because none of the inserted tags contain spaces.
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            return "";
        }

        /// <summary>
        /// Returns the first line holding non-whitespace, trimmed, skipping blank lines by
        /// recursion. For "\r\n  \r\n Hi \r\nx" the leading break is dropped, the blank "  " line
        /// is skipped, and " Hi " yields "Hi".
        /// </summary>
        private string GetTitle(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            else
            {
                int index = str.IndexOf("\r\n");
                if (index < 0)
                {
                    // With no CRLF left, the whole remainder is one line, so text split only by
                    // bare newlines is returned entire.
                    return str.Trim();
                }
                else if (index == 0)
                {
                    return GetTitle(str.Substring(2));
                }
                else
                {
                    string newstr = str.Substring(0, index);
                    if (string.IsNullOrEmpty(newstr.Trim()))
                    {
                        return GetTitle(str.Substring(index + 2));
                    }
                    return newstr.Trim();
                }
            }
        }

    }
}
