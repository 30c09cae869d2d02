/*
 * Calendar list view with a detail pane. Each selection change first copies the ListView's
 * selection into the IsSelected flag of every CalendarDetailViewModel. It then fills the pane from
 * the most recently selected entry and stores that entry as selectedItem on the CalendarViewModel
 * in DataContext, where the modify window later reads it. Alarm offsets are turned into readable
 * text, and unknown offsets hide their row. A right-button release rebuilds the list's context
 * menu from the message view model reached through the main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using PhoneBrowseUI.Utilities;
using System.Windows.Input;
using PhoneBrowseUI.View.UserControls;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using PhoneBrowseUI.ViewModel;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.View.MessageControls
{
    /// <summary>
    /// CalendarControl.xaml 的交互逻辑
    /// </summary>
    public partial class CalendarControl : UserControl
    {
        #region 数据类型

        /// <summary>
        /// An alarm value equal to this code is treated as "no alarm" and skips all alarm text
        /// lookup for that slot.
        /// </summary>
        private const long NoAlarmCode = 1;

        #endregion

        #region 构造函数和析构函数

        public CalendarControl()
        {
            InitializeComponent();
        }

        #endregion

        #region 框架函数

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox scolorChk = sender as CheckBox;
            // IsChecked is a nullable bool, so an indeterminate (null) state falls into
            // UnselectAll, the same as unchecked.
            if (scolorChk.IsChecked == true)
            {
                this.listview.SelectAll();
            }
            else
            {
                this.listview.UnselectAll();
            }
        }

        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock url = sender as TextBlock;
            // Clicks on an empty link block are ignored; otherwise the block's own text is passed
            // on as the address to open.
            if (url != null && !string.IsNullOrEmpty(url.Text))
            {
                CommonTool.OpenWebPage(url.Text);
            }
        }

        /// <summary>
        /// 右键框选产生sender事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region 处理右键框选

            // Keeps each view model's IsSelected in step with the ListView, so selections made by
            // dragging or right-click are reflected too. Flags are only written when they differ
            // from the current value.
            if (this.listview.Items != null && this.listview.Items.Count > 0)
            {
                if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
                {
                    foreach (object entry in this.listview.SelectedItems)
                    {
                        CalendarDetailViewModel selectedItem = entry as CalendarDetailViewModel;
                        if (selectedItem != null)
                        {
                            if (!selectedItem.IsSelected)
                            {
                                selectedItem.IsSelected = true;
                            }
                        }
                    }
                }
                // With nothing selected this returns every item, so all flags are cleared. It
                // returns null only when the list is empty, which the outer check already rules
                // out.
                List<object> unselectedItems = GetUnSelectedItem();
                if (unselectedItems != null && unselectedItems.Count > 0)
                {
                    foreach (object entry in unselectedItems)
                    {
                        CalendarDetailViewModel selectedItem = entry as CalendarDetailViewModel;
                        if (selectedItem != null)
                        {
                            if (selectedItem.IsSelected)
                            {
                                selectedItem.IsSelected = false;
                            }
                        }
                    }
                }
            }

            #endregion

            // Any exception while filling the detail pane is logged with its stack trace and not
            // rethrown, so a bad entry does not break selection.
            try
            {
                SetDetail();
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("Set calendar selected detail error!---StackTrace:{0}---Message:{1}",
                    ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// With several entries selected, the detail pane shows the last one in SelectedItems. An
        /// entry that is not a CalendarDetailViewModel clears selectedItem and hides both the
        /// detail pane and the placeholder image. An empty selection shows the placeholder instead.
        /// </summary>
        private void SetDetail()
        {
            CalendarViewModel viewModel = this.DataContext as CalendarViewModel;

            if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
            {
                int index = this.listview.SelectedItems.Count - 1;
                CalendarDetailViewModel item = listview.SelectedItems[index] as CalendarDetailViewModel;

                if (item != null)
                {
                    viewModel.selectedItem = item;
                    detailStack.Visibility = Visibility.Visible;
                    noselectImage.Visibility = Visibility.Collapsed;
                    this.titleBlock.Text = item.Summary;
                    // Each optional field (location, repeat rule, URL, notes) hides its row when
                    // empty, so the pane only lists what the event has.
                    if (!string.IsNullOrEmpty(item.Location))
                    {
                        locationBlock.Visibility = Visibility.Visible;
                        locationBlock.Text = item.Location;
                    }
                    else
                    {
                        locationBlock.Visibility = Visibility.Collapsed;
                    }

                    this.fromtimeBlock.Text = "from " + item.StartTimeToString;
                    this.totimeBlock.Text = "to " + item.EndTimeToString;
                    // For all-day events the start line is prefixed, e.g. "from 09:00" becomes
                    // "All day from 09:00".
                    if (item.Allday)
                    {
                        this.fromtimeBlock.Text = fromtimeBlock.Text.Insert(0, "All day ");
                    }

                    if (!string.IsNullOrEmpty(item.Frequency))
                    {
                        repeatsBlock.Visibility = Visibility.Visible;
                        repeatsBlock.Text = "repeats " + item.Frequency;
                    }
                    else
                    {
                        repeatsBlock.Visibility = Visibility.Collapsed;
                    }

                    // When both slots hold alarms, the larger value goes first, whatever the slot
                    // order. For example, Alarm1 = -3600 and Alarm2 = -300 show "5 minutes before"
                    // in the first row and "1 hour before" in the second.
                    if (item.Alarm1 != NoAlarmCode && item.Alarm2 != NoAlarmCode)
                    {
                        long firstAlarm = item.Alarm1;
                        long firstAlarmRemind = item.Alarm2;

                        if (item.Alarm2 > item.Alarm1)
                        {
                            firstAlarm = item.Alarm2;
                            firstAlarmRemind = item.Alarm1;
                        }

                        string first = GetAlarmStr(firstAlarm);
                        string firstRemind = GetAlarmStr(firstAlarmRemind);

                        if (!string.IsNullOrEmpty(first))
                        {
                            alarm1Border.Visibility = Visibility.Visible;
                            alert1Block.Text = first;
                            if (!string.IsNullOrEmpty(firstRemind))
                            {
                                alarm2Border.Visibility = Visibility.Visible;
                                alert2Block.Text = firstRemind;
                            }
                            else
                            {
                                alarm2Border.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            // If the first value has no text, the second row is hidden and the
                            // reminder moves up into the first row, so a lone readable alarm
                            // always appears in alarm1Border.
                            alarm2Border.Visibility = Visibility.Collapsed;
                            if (!string.IsNullOrEmpty(firstRemind))
                            {
                                alarm1Border.Visibility = Visibility.Visible;
                                alert1Block.Text = firstRemind;
                            }
                            else
                            {
                                alarm1Border.Visibility = Visibility.Collapsed;
                            }
                        }

                    }
                    else if (item.Alarm1 != NoAlarmCode)
                    {
                        // With a single alarm, from either slot, the text always goes in the first
                        // row and the second row stays hidden.
                        alarm2Border.Visibility = Visibility.Collapsed;
                        string alarm = GetAlarmStr(item.Alarm1);
                        if (!string.IsNullOrEmpty(alarm))
                        {
                            alarm1Border.Visibility = Visibility.Visible;
                            alert1Block.Text = alarm;
                        }
                        else
                        {
                            alarm1Border.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (item.Alarm2 != NoAlarmCode)
                    {
                        alarm2Border.Visibility = Visibility.Collapsed;
                        string alarm = GetAlarmStr(item.Alarm2);
                        if (!string.IsNullOrEmpty(alarm))
                        {
                            alarm1Border.Visibility = Visibility.Visible;
                            alert1Block.Text = alarm;
                        }
                        else
                        {
                            alarm1Border.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // Both slots hold the no-alarm code, so neither alarm row is shown.
                        alarm1Border.Visibility = Visibility.Collapsed;
                        alarm2Border.Visibility = Visibility.Collapsed;
                    }

                    if (!string.IsNullOrEmpty(item.Url))
                    {
                        urlBorder.Visibility = Visibility.Visible;

                        urlBlock.Text = item.Url;
                    }
                    else
                    {
                        urlBorder.Visibility = Visibility.Collapsed;
                    }

                    if (!string.IsNullOrEmpty(item.Describle))
                    {
                        notesBorder.Visibility = Visibility.Visible;

                        notesBlock.Text = item.Describle;
                    }
                    else
                    {
                        notesBorder.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    viewModel.selectedItem = null;
                    detailStack.Visibility = Visibility.Collapsed;
                    noselectImage.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                viewModel.selectedItem = null;
                noselectImage.Visibility = Visibility.Visible;

                detailStack.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Maps an alarm offset to display text by exact match. Negative values fall before the
        /// event and positive ones after it, as the texts show; for example, -3600 gives "1 hour
        /// before". No rounding is done, so -3000 matches nothing.
        /// </summary>
        private string GetAlarmStr(long alarm)
        {
            if (alarm == 0)
            {
                return "At time of event";
            }
            else if (alarm == -300)
            {
                return "5 minutes before";
            }
            else if (alarm == -900)
            {
                return "15 minutes before";
            }
            else if (alarm == -1800)
            {
                return "30 minutes before";
            }
            else if (alarm == -3600)
            {
                return "1 hour before";
            }
            else if (alarm == -7200)
            {
                return "2 hours before";
            }
            else if (alarm == -86400)
            {
                return "1 day before";
            }
            else if (alarm == -172800)
            {
                return "2 days before";
            }
            else if (alarm == -604800)
            {
                return "1 week before";
            }
            else if (alarm == -54000)
            {
                return "1 day before (9:00)";
            }
            else if (alarm == -140400)
            {
                return "2 day before (9:00)";
            }
            else if (alarm == -572400)
            {
                return "1 week before";
            }
            else if (alarm == 32400)
            {
                return "On day of event (9:00)";
            }
            else
            {
                // An unrecognised offset yields an empty string, which SetDetail takes as a signal
                // to hide that alarm row.
                return "";
            }
        }

        /// <summary>
        /// Collects the list items that are not in SelectedItems. Each Contains call scans the
        /// whole selection, so cost grows with items times selected items.
        /// </summary>
        private List<object> GetUnSelectedItem()
        {
            List<object> unselectItems = new List<object>();
            if (this.listview.Items != null && this.listview.Items.Count > 0)
            {
                if (this.listview.SelectedItems != null && this.listview.SelectedItems.Count > 0)
                {
                    foreach (object item in this.listview.Items)
                    {
                        if (!this.listview.SelectedItems.Contains(item))
                        {
                            unselectItems.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (object item in this.listview.Items)
                    {
                        unselectItems.Add(item);
                    }
                }

                return unselectItems;
            }

            // Reached only when the list has no items; callers must check for null as well as for
            // an empty list.
            return null;
        }

        /// <summary>
        /// The context menu is rebuilt on every right-button release, so its commands always come
        /// from the message view model current at that moment.
        /// </summary>
        private void listview_RightMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView)
            {
                ListView listview = sender as ListView;

                MessageControlViewModel vm = null;
                // Any null or wrong type along the path from the main window to the message view
                // model ends in the catch. In that case the list's existing context menu is left
                // unchanged.
                try
                {
                    MainWindow main = MainWindowManager.getInstence().MainWindowObject;
                    MainWindowViewModel vmModel = (MainWindowViewModel)main.DataContext;
                    MessageViewControl message = vmModel.OtherViewContent as MessageViewControl;
                    vm = message.DataContext as MessageControlViewModel;
                }
                catch { vm = null; }

                if (vm != null)
                {
                    // Each item binds to a command on the message view model, so whether Reload,
                    // Delete and Modify are enabled and what they do depends on that model.
                    listview.ContextMenu = new ContextMenu();
                    listview.ContextMenu.Items.Add(new MenuItem() { Header = "Reload", Command = vm.ReloadCommand});
                    listview.ContextMenu.Items.Add(new MenuItem() { Header = "Delete", Command = vm.DeleteCommand });
                    listview.ContextMenu.Items.Add(new MenuItem() { Header = "Modify", Command = vm.ModifyCommand });
                }
            }
        }
        #endregion
    }
}
