/*
 * Keeps the chat list's selection and the view models in step. When the list selection changes,
 * each ChatDetailViewModel's IsSelected flag is set to match whether its row is selected, and
 * GetUnSelectedItem supplies the rows whose flag must be cleared. The SMSViewModel in the
 * DataContext is then handed the last entry of SelectedItems. The detail list or the placeholder
 * image is shown depending on whether anything is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using PhoneBrowseUI.ViewModel;

namespace PhoneBrowseUI.View.MessageControls
{
	/// <summary>
	/// Interaction logic for SMSControl.xaml
	/// </summary>
	public partial class SMSControl : UserControl
	{
		public SMSControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs on every selection change, and a flag is only written when it differs from the
		/// row's state. When the list has no items the flag sync is skipped, but the detail pane
		/// update below still runs.
		/// </summary>
		private  void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (this.listview.Items != null&&this.listview.Items.Count>0)
            {
                if (this.listview.SelectedItems !=null&&this.listview.SelectedItems.Count>0)
                {
                    foreach (var item in this.listview.SelectedItems)
                    {
                        ChatDetailViewModel chatDetailVM = item as ChatDetailViewModel;
                        if (chatDetailVM!=null&&!chatDetailVM.IsSelected)
                        {
                            chatDetailVM.IsSelected = true;
                        }
                    }
                }

                // Rows that left the selection have to be cleared here, because the loop above
                // only ever sets flags to true.
                List<object> unselectedItems = GetUnSelectedItem();
                if (unselectedItems!=null&&unselectedItems.Count>0)
                {
                    foreach (var item in unselectedItems)
                    {
                        ChatDetailViewModel chatDetailVM = item as ChatDetailViewModel;
                        if (chatDetailVM!=null&&chatDetailVM.IsSelected)
                        {
                            chatDetailVM.IsSelected = false;
                        }
                    }
                }
            }
            SMSViewModel smsVM = this.DataContext as SMSViewModel;
            if (smsVM != null)
            {
                if (this.listview.SelectedItems!=null&&this.listview.SelectedItems.Count>0)
                {
                    this.detaillistview.Visibility = Visibility.Visible;
                    this.noselectImage.Visibility = Visibility.Hidden;
                    // The final element of SelectedItems drives the detail pane; with three rows
                    // selected this is index 2. A row that is not a ChatDetailViewModel yields
                    // null here, and that null is passed on.
                    ChatDetailViewModel selectedchatDetailVM = this.listview.SelectedItems[this.listview.SelectedItems.Count-1] as ChatDetailViewModel;
                    smsVM.SetSelectChatMessage(selectedchatDetailVM);
                }
                else
                {
                    smsVM.SetSelectChatMessage(null);
                    this.detaillistview.Visibility = Visibility.Hidden;
                    this.noselectImage.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 获取没有选中的可视化list
        /// </summary>
        /// <returns></returns>
        private List<object> GetUnSelectedItem()
        {
            // Gives every item not in SelectedItems, or every item when nothing is selected. It
            // returns null rather than an empty list when the list has no items, so callers must
            // check for null.
            List<object> unselectedItemList = new List<object>();
            if (this.listview.Items!=null&&this.listview.Items.Count>0)
            {
                if (this.listview.SelectedItems!=null&&this.listview.SelectedItems.Count>0)
                {
                    foreach (var item in this.listview.Items)
                    {
                        if (!this.listview.SelectedItems.Contains(item))
                        {
                            unselectedItemList.Add(item);
                        }
                    }
                    return unselectedItemList;
                }
                else
                {
                    foreach (var item in this.listview.Items)
                    {
                        unselectedItemList.Add(item);
                    }
                    return unselectedItemList;
                }
            }
            return null;
        }
    }
}
