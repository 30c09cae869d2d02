using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using PhoneBrowseUI.ViewModel;
using System.Collections.ObjectModel;

namespace PhoneBrowseUI.AttachBehavior.ListItem
{
    /// <summary>
    /// Attach Behavior
    /// 自动复选框作用。    
    /// </summary>
    public class ListSelectedBehavior
    {
        /// <summary>
        /// 基础类绑定。
        /// </summary> 
        public static readonly DependencyProperty IsSelectAllProperty = DependencyProperty.RegisterAttached(
            "IsSelectAll",
            typeof(bool),
            typeof(ListSelectedBehavior),
            new FrameworkPropertyMetadata(PropertyChanged));

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are attached only when the property becomes true on a ListView; other
            // elements and false values are ignored.
            if ((bool)e.NewValue == true && d is ListView)
            {
                ListView listView = d as ListView;

                if (listView != null)
                {
                    // Clicks from check boxes inside the list, including a header select-all box,
                    // bubble up to this one handler.
                    listView.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(OnListCheckBoxClick)); // item checkbox click evnet
                    listView.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent)); // key Down event
                    listView.AddHandler(Keyboard.KeyUpEvent, new KeyEventHandler(HandleKeyUpEvent)); // key up event
                    // Selection made by mouse or keyboard is mirrored back into each item's
                    // IsChecked.
                    listView.SelectionChanged += new SelectionChangedEventHandler(listView_SelectionChanged); // List View Selected Event
                }
            }
        }

        /// <summary>
        /// CheckBox Click Event.
        /// All CheckBox Click : if the check then select All Items CheckBox to check, otherwick unchecked.
        /// Item CheckBox Click : if the check then listview Items to Select , otherwick remove select items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnListCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is CheckBox)
            {
                CheckBox allCheckBoxs = e.OriginalSource as CheckBox;
                ListView listView = sender as ListView;

                // A check box is treated as select-all when its Name contains "all" in any case,
                // so item check boxes must not use such a name.
                if (allCheckBoxs.Name.ToLower().Contains("all")) // All CheckBox Click Select Action 
                {
                    if (listView.ItemsSource is ObservableCollection<FileDetailViewModel>)
                    {
                        // IsChecked.Value requires a two-state select-all box; a null state would
                        // throw here.
                        bool ischeck = allCheckBoxs.IsChecked.Value;
                        AllSelectListItem(listView, ischeck);
                    }
                }
                else // only single Item CheckBox .
                {
                    // All handling depends on ItemsSource being an ObservableCollection of
                    // FileDetailViewModel; any other source leaves checks and selection unsynced.
                    if (listView.ItemsSource is ObservableCollection<FileDetailViewModel>)
                    {
                        // Selection is rebuilt from every item's IsChecked rather than from the
                        // clicked box alone, so it always matches all checks after a click.
                        foreach (FileDetailViewModel fileInfo in listView.Items)
                        {
                            if (fileInfo.IsChecked)
                            {
                                listView.SelectedItems.Add(fileInfo);
                            }
                            else
                            {
                                listView.SelectedItems.Remove(fileInfo);
                            }
                        }
                    }
                }
            }
        }// method over.
       
        /// <summary>
        /// CheckBox Click to Select All Items
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="ischeck"></param>
        private static void AllSelectListItem(ListView listView, bool ischeck)
        {
            if (listView.ItemsSource is ObservableCollection<FileDetailViewModel>)
            {
                ObservableCollection<FileDetailViewModel> listViewItems = listView.ItemsSource as ObservableCollection<FileDetailViewModel>;

                // An empty or missing collection leaves selection untouched.
                if (listViewItems != null && listViewItems.Count > 0)
                {
                    if (ischeck)
                    {
                        foreach (FileDetailViewModel allViewItem in listViewItems)
                        {
                            // IsChecked is set before adding, and the resulting SelectionChanged
                            // sets it true again, so the two stay consistent.
                            allViewItem.IsChecked = true;
                            listView.SelectedItems.Add(allViewItem);
                        }
                    }
                    else
                    {
                        foreach (FileDetailViewModel fileInfo in listViewItems)
                        {
                            fileInfo.IsChecked = false;
                            listView.SelectedItems.Remove(fileInfo);
                        }
                    }
                }
            }
        }// method over.

        /// <summary>
        /// ListView Select Event.
        /// Syncs the item check boxes with the selected items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lvfileinfo = sender as ListView;
           
            if (e.AddedItems != null && lvfileinfo.ItemsSource is ObservableCollection<FileDetailViewModel>) // Seleted Add Items to CheckBox
            {
                // Each added item is cast to FileDetailViewModel, so only such items may appear in
                // the list.
                foreach (FileDetailViewModel tempFile in e.AddedItems)
                {
                    tempFile.IsChecked = true;
                }
            }
          
            if (e.RemovedItems != null && lvfileinfo.ItemsSource is ObservableCollection<FileDetailViewModel>) // Remove Items to CheckBox .
            {
                foreach (FileDetailViewModel tempFile in e.RemovedItems)
                {
                    tempFile.IsChecked = false;                  
                }
            }
        }// over.

        /// <summary>
        /// Shared by every attached ListView; "ctrl" means Ctrl was held at a key down and Ctrl+A
        /// has not yet completed.
        /// </summary>
        private static string keyDownCtrlA = ""; // ctrl+A all Checked

        /// <summary>
        /// Hanle Key Down Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {           
            // Keyboard.Modifiers reads the current state, so any key pressed while Ctrl is held
            // sets the flag.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                keyDownCtrlA = "ctrl";
            }
            else
            {
                keyDownCtrlA = "";
            }
        }// method over.

        /// <summary>
        /// Handle Key Up Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleKeyUpEvent(object sender, KeyEventArgs e)
        {
            // Select-all fires on release of A, not on press, and then clears the flag so the next
            // Ctrl+A needs Ctrl again.
            if ((keyDownCtrlA == "ctrl") && (e.Key == Key.A))
            {
                ListView listview = sender as ListView;
                AllSelectListItem(listview, true);
                keyDownCtrlA = "";
            }
        }// method over.
       
        /// <summary>
        /// Set attachd property.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetIsSelectAll(UIElement element, bool value)
        {
            element.SetValue(IsSelectAllProperty, value);
        }

        /// <summary>
        /// Get attachd property.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool GetIsSelectAll(UIElement element)
        {
            return (bool)element.GetValue(IsSelectAllProperty);
        }
    }
}
