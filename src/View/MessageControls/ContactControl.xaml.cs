/*
 * Code-behind for a contact list with a detail pane beside it. When the list selection changes,
 * the handler first copies selection state into each row's IsSelected flag, then rebuilds the
 * detail pane from the last selected contact. The header check box selects or clears every row,
 * and that goes through the same selection handler. The detail pane is a stack of label/value text
 * blocks and separator images; every rebuild clears and refills it. A right click builds a fresh
 * context menu. Its commands come from the message view model, reached through the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.View.MessageControls
{
    /// <summary>
    /// ContactControl.xaml 的交互逻辑
    /// </summary>
    public partial class ContactControl : UserControl
    {
        public ContactControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Header check box handler. Selecting or clearing every row raises SelectionChanged, so
        /// the flags and the detail pane update through listview_SelectionChanged rather than here.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            // IsChecked is a bool?, and "== true" is false for both null and false, so an
            // indeterminate or unchecked box clears the selection.
            if (c.IsChecked == true && c.IsChecked!=null )
            {
                listview.SelectAll();
            }
            else
            {
                listview.UnselectAll();
            }
        }

        /// <summary>
        /// Runs two passes so the view-model flags mirror the ListView. Rows in SelectedItems are
        /// set to true, and every other row is set to false. Each flag is written only when it
        /// differs, so unchanged rows get no redundant property writes. Rows that are not
        /// ContactDetailViewModel are skipped by the as-cast.
        /// </summary>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listview.Items != null && listview.Items.Count > 0)
            {
                if (listview.SelectedItems != null && listview.SelectedItems.Count > 0)
                {
                    foreach (object o in listview.SelectedItems)
                    {
                        PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel c = o as PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel;
                        if (c != null && c.IsSelected == false)
                        {
                            c.IsSelected = true;
                        }
                    }
                }
                // With nothing selected, this returns every item, so clearing the selection resets
                // every flag. It returns null only for an empty list, which the outer check
                // already rules out.
                List<object> unselect = GetUnSelectedItem();
                if (unselect != null && unselect.Count > 0)
                {
                    foreach (object o in unselect)
                    {
                        PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel c = o as PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel;
                        if (c != null && c.IsSelected == true)
                        {
                            c.IsSelected = false;
                        }
                    }
                }
            }

            // Any exception while building the pane goes to the debug log with its stack trace and
            // message. It does not leave the event handler. Because the pane is cleared first and
            // filled step by step, it may stay partly built.
            try
            {
                GetLastItemDetail();
            }
            catch (Exception ee)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Set contact selected detail error!---StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message));
            }

        }

        /// <summary>
        /// 当多个选择多个联系人时候，只显示最后选中的联系人信息。
        /// </summary>
        private void GetLastItemDetail()
        {
            // Shows one contact even when several are selected. The DataContext's selectedItem is
            // set to the shown contact, or to null when none is shown. The pane is cleared before
            // anything is added, so no entries from the previous contact remain.
            PhoneBrowseUI.ViewModel.MessageControlVM.ContactViewModel contactvm = this.DataContext as PhoneBrowseUI.ViewModel.MessageControlVM.ContactViewModel;

            detail2Stack.Children.Clear();
            if (listview.SelectedItems != null && listview.SelectedItems.Count > 0)
            {
                // Picks the entry at the end of SelectedItems. For example, with three selected
                // rows, index 2 is shown.
                int lastindex = listview.SelectedItems.Count - 1;

                PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel cs = listview.SelectedItems[lastindex] as PhoneBrowseUI.ViewModel.MessageControlVM.ContactDetailViewModel;
                if (cs != null)
                {
                    contactvm.selectedItem = cs;
                    detailStack.Visibility = Visibility.Visible;
                    noselectImage.Visibility = Visibility.Hidden;
                    nameblock.Text = cs.FullName; 
                    // Hidden, not Collapsed, keeps the company line's layout space. The text is
                    // still assigned in the empty case, so the previous contact's company never
                    // lingers.
                    if (!string.IsNullOrEmpty(cs.Company))
                    {
                        companyblock.Visibility = Visibility.Visible;
                        companyblock.Text = cs.Company;
                    }
                    else
                    {
                        companyblock.Visibility = Visibility.Hidden;
                        companyblock.Text = cs.Company;
                    }
                    // The avatar bytes go through ImageHelper. If the bytes are null or empty, or
                    // the conversion returns null, the packaged default avatar is used. A failure
                    // to load that default is swallowed, and the previous contact's image stays in
                    // place.
                    if (cs.Image != null && cs.Image.Count() > 0)
                    {
                        BitmapSource bmpimage = ImageHelper.GetBitMapSource(cs.Image);

                        if (bmpimage != null)
                        {
                            headerImage.ImageSource = bmpimage;
                        }
                        else
                        {
                            try
                            {
                                headerImage.ImageSource = BitmapFrame.Create(new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/default-avatar2.png")));
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            headerImage.ImageSource = BitmapFrame.Create(new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/default-avatar2.png")));
                        }
                        catch
                        {
                        }
                    }
                    // Sections are added in a fixed order: birthday, notes, phones, emails, URLs,
                    // addresses, dates, IM and related names. Each is followed by a separator. A
                    // list that is non-null but empty still adds its separator.
                    if (cs.Birthdate != null)
                    {
                        // .Date drops the time of day. The format prints, for example, 2001-03-09.
                        SetPanel("Birthday", cs.Birthdate.Value.Date.ToString("yyyy-MM-dd"), detail2Stack);
                        AddLine();
                    }
                    if (!string.IsNullOrEmpty(cs.Notes))
                    {
                        SetPanel("Notes", cs.Notes, detail2Stack);
                        AddLine();
                    }
                    if (cs.PhoneNumberList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.PhoneNumberDetailViewModel ph in cs.PhoneNumberList)
                        {
                            SetPanel(ph.Type, ph.Number, detail2Stack);
                        }
                        AddLine();
                    }
                    if (cs.EmailList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.EmailDetailViewModel ea in cs.EmailList)
                        {
                            SetPanel(ea.Type, ea.Email, detail2Stack);
                        }
                        AddLine();
                    }
                    // URLs are built by hand instead of with SetPanel because the value gets the
                    // "linktext" style and a click handler that opens it. FindResource throws when
                    // the key is missing, and the caller's catch then logs it.
                    if (cs.URLList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.URLDetailViewModel uu in cs.URLList)
                        {
                            TextBlock block1 = new TextBlock()
                            {
                                Text = uu.Type,
                                Margin = new Thickness(0, 8, 0, 0)

                            };
                            block1.Foreground = new SolidColorBrush(Color.FromRgb(1, 99, 160));
                            TextBlock block2 = new TextBlock()
                            {
                                FontSize = 12,
                                Text = uu.URL,
                                Margin = new Thickness(0, 4, 0, 8),
                                TextWrapping = TextWrapping.Wrap,
                                HorizontalAlignment = HorizontalAlignment.Left
                            };
                            block2.Style = this.FindResource("linktext") as Style;
                            // The handler is attached to each new block. The blocks are thrown
                            // away on the next rebuild, when the panel is cleared.
                            block2.MouseLeftButtonDown += new MouseButtonEventHandler(block2_MouseLeftButtonDown);
                            detail2Stack.Children.Add(block1);
                            detail2Stack.Children.Add(block2);
                        }
                        AddLine();
                    }
                    // Each address starts with its type label and adds a line only for each
                    // non-empty part. `last` tracks the final block added, so only that block gets
                    // the 8-unit bottom margin. That closes the entry the same way SetPanel's
                    // value block does.
                    if (cs.StreetAddressList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.StreetDetailViewModel sa in cs.StreetAddressList)
                        {
                            TextBlock block1 = new TextBlock()
                            {
                                Text = sa.Type,
                                Margin = new Thickness(0, 8, 0, 0)
                            };
                            block1.Foreground = new SolidColorBrush(Color.FromRgb(1, 99, 160));
                            detail2Stack.Children.Add(block1);
                            TextBlock last = block1;
                            if (!string.IsNullOrEmpty(sa.Street))
                            {
                                TextBlock block2 = new TextBlock()
                                {
                                    Text = sa.Street,
                                    Margin = new Thickness(0, 4, 0, 0),
                                    FontSize = 12,
                                    TextWrapping = System.Windows.TextWrapping.Wrap
                                };
                                detail2Stack.Children.Add(block2);
                                last = block2;
                            }
                            // City and postal code share one line, joined by a single space. For
                            // example, City "Springfield" and PostalCode "12345" give "Springfield
                            // 12345". With only one of them, that part stands alone, and with
                            // neither, no line is added.
                            string cityans = "";
                            if (!string.IsNullOrEmpty(sa.City))
                            {
                                cityans += sa.City;
                            }
                            if (!string.IsNullOrEmpty(sa.PostalCode))
                            {
                                if (!string.IsNullOrEmpty(cityans))
                                {

                                    cityans += " ";
                                    cityans += sa.PostalCode;
                                }
                                else
                                {
                                    cityans += sa.PostalCode;
                                }
                            }
                            if (!string.IsNullOrEmpty(cityans))
                            {
                                TextBlock block3 = new TextBlock()
                                {
                                    Text = cityans,
                                    Margin = new Thickness(0, 4, 0, 0),
                                    FontSize = 12,
                                    TextWrapping = System.Windows.TextWrapping.Wrap
                                };
                                detail2Stack.Children.Add(block3);
                                last = block3;
                            }
                            if (!string.IsNullOrEmpty(sa.State))
                            {
                                TextBlock block4 = new TextBlock()
                                {
                                    Text = sa.State,
                                    Margin = new Thickness(0, 4, 0, 0),
                                    FontSize = 12,
                                    TextWrapping = System.Windows.TextWrapping.Wrap
                                };
                                detail2Stack.Children.Add(block4);
                                last = block4;
                            }
                            if (!string.IsNullOrEmpty(sa.Country))
                            {
                                TextBlock block5 = new TextBlock()
                                {
                                    Text = sa.Country,
                                    Margin = new Thickness(0, 4, 0, 0),
                                    FontSize = 12,
                                    TextWrapping = System.Windows.TextWrapping.Wrap
                                };
                                detail2Stack.Children.Add(block5);
                                last = block5;
                            }
                            // `last` starts as the label block. When every address part is empty,
                            // the label itself gets the closing margin.
                            if (last != null)
                            {
                                last.Margin = new Thickness(0, 4, 0, 8);
                            }
                            
                        }
                        AddLine();
                    }
                    if (cs.DateList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.DateDetailViewModel dt in cs.DateList)
                        {
                            // Only the calendar date is printed, in yyyy-MM-dd form.
                            SetPanel(dt.Type, dt.Date.Value.ToString("yyyy-MM-dd"), detail2Stack);
                        }
                        AddLine();
                    }
                    if (cs.IMList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.IMDetailViewModel im in cs.IMList)
                        {
                            // IM entries use the service name as the label and the user name as
                            // the value.
                            SetPanel(im.Service, im.User, detail2Stack);
                        }
                        AddLine();
                    }
                    if (cs.RelatedNameList != null)
                    {
                        foreach (PhoneBrowseUI.ViewModel.MessageControlVM.RelatedNameDetailViewModel re in cs.RelatedNameList)
                        {
                            SetPanel(re.Type, re.Name, detail2Stack);
                        }
                        AddLine();
                    }

                }
                else
                {
                    // The last selected row is not a contact view model. Both the placeholder
                    // image and the details are hidden, and nothing is recorded as selected.
                    contactvm.selectedItem = null;
                    noselectImage.Visibility = Visibility.Hidden;
                    detailStack.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Nothing is selected. The placeholder image replaces the detail area.
                contactvm.selectedItem = null;
                noselectImage.Visibility = Visibility.Visible;
                detailStack.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Appends one label/value pair to the given panel. The label is coloured with a top
        /// margin. The value is 12-point, wraps, and has an 8-unit bottom margin, which spaces
        /// consecutive pairs apart.
        /// </summary>
        private void SetPanel(string label, string value,StackPanel panel)
        {
            TextBlock block1 = new TextBlock()
            {
                Text = label,
                Margin = new Thickness(0, 8, 0, 0)
                
            };
            block1.Foreground = new SolidColorBrush(Color.FromRgb(1, 99, 160));
            TextBlock block2 = new TextBlock()
            {
                Text = value,
                Margin = new Thickness(0, 4, 0, 8),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            };
            panel.Children.Add(block1);
            panel.Children.Add(block2);
        }

        /// <summary>
        /// Adds a 242×2 separator image from the packaged resources. Unlike SetPanel, it always
        /// targets detail2Stack.
        /// </summary>
        private void AddLine()
        {
            Image img = new Image()
            {
                Height = 2,
                Width = 242,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/line.png"))
            };
            detail2Stack.Children.Add(img);
        }

        /// <summary>
        /// Click handler for URL value blocks. It passes the block's text to CommonTool.OpenWebPage
        /// and ignores blocks with empty text.
        /// </summary>
        void block2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            if (block != null && !string.IsNullOrEmpty(block.Text))
            {
                CommonTool.OpenWebPage(block.Text);
            }
 
        }

        /// <summary>
        /// Returns the rows missing from SelectedItems, or every row when none is selected. It
        /// returns null only when the list has no items. Each Contains call scans SelectedItems, so
        /// the cost grows with the item count times the selection size.
        /// </summary>
        private List<object> GetUnSelectedItem()//判断还没被选择的元素
        {
            List<object> nonSelectedItems = new List<object>();
            if (listview.Items != null && listview.Items.Count > 0)
            {
                if (listview.SelectedItems != null && listview.SelectedItems.Count > 0)
                {
                    foreach (object item in listview.Items)
                    {
                        if (!listview.SelectedItems.Contains(item))
                            nonSelectedItems.Add(item);
                    }
                    return nonSelectedItems;
                }
                else
                {
                    foreach (object item in listview.Items)
                    {
                        nonSelectedItems.Add(item);
                    }
                    return nonSelectedItems;
                }
            }
            return null;
        }

        /// <summary>
        /// The local `listview` is the sender and hides the field of the same name. The command
        /// source is found by walking from the main window singleton to its view model, then its
        /// OtherViewContent, then that view's DataContext. Any null or failed cast along the way
        /// throws, the catch sets cvm to null, and the existing menu is left as it was.
        /// </summary>
        private void listview_RightMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView)
            {

                System.Windows.Controls.ListView listview = sender as System.Windows.Controls.ListView;

                PhoneBrowseUI.ViewModel.MessageControlVM.MessageControlViewModel cvm = null;
                try
                {
                    MainWindow window = MainWindowManager.getInstence().MainWindowObject;
                    PhoneBrowseUI.ViewModel.MainWindowViewModel mwvm = window.DataContext as PhoneBrowseUI.ViewModel.MainWindowViewModel;
                    PhoneBrowseUI.View.UserControls.MessageViewControl mvc = mwvm.OtherViewContent as PhoneBrowseUI.View.UserControls.MessageViewControl;
                    cvm = mvc.DataContext as PhoneBrowseUI.ViewModel.MessageControlVM.MessageControlViewModel;
                }
                catch
                {
                    cvm = null;
                }
                if (cvm != null)
                {
                    // A new menu replaces the old one on every right-button release, with the
                    // items in a fixed order. Each MenuItem's enabled state follows its command's
                    // CanExecute.
                    listview.ContextMenu = new System.Windows.Controls.ContextMenu();

                    MenuItem reload = new MenuItem() { Header = "Reload", Command = cvm.ReloadCommand };
                    MenuItem delete = new MenuItem() { Header = "Delete", Command = cvm.DeleteCommand };
                    MenuItem add = new MenuItem() { Header = "Add", Command = cvm.AddCommand };
                    MenuItem modify = new MenuItem() { Header = "Modify", Command = cvm.ModifyCommand };
                    MenuItem export = new MenuItem() { Header = "Export", Command = cvm.ExportCommand };
                    MenuItem import = new MenuItem() { Header = "Import", Command = cvm.ImportCommand };
                    listview.ContextMenu.Items.Add(reload);
                    listview.ContextMenu.Items.Add(delete);
                    listview.ContextMenu.Items.Add(add);
                    listview.ContextMenu.Items.Add(modify);
                    listview.ContextMenu.Items.Add(export);
                    listview.ContextMenu.Items.Add(import);
                }


            }
        }

    }
}
