/*
 * Code-behind for a WPF control that shows a bookmark tree beside a detail panel. Expanding a node
 * hands the expanded item to the bookmark view model. Each right-click rebuilds the tree's context
 * menu, using commands from the message view model of the main window. Selection changes switch
 * the panel between a placeholder image and the item's title and URL, and clicking the URL text
 * opens it.
 */
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.View.MessageControls
{
    /// <summary>
    /// BookmarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class BookmarkControl : UserControl
    {
        public BookmarkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expanded is a routed event that bubbles up from nested items, so OriginalSource, not
        /// sender, is the item that actually expanded. Errors from the view model are logged and
        /// swallowed, so the UI event does not fail.
        /// </summary>
        private void BookmarkTree_Expanded(object sender, RoutedEventArgs e)
        {
            var c = this.DataContext as BookmarkViewModel;
            if (c != null)
            {
                var treeItem = e.OriginalSource as TreeViewItem;
                try
                {
                    c.TreeViewItemExpand(treeItem);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug(string.Format("Expand bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
            }
        }

        private void BookmarkTree_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selecting the item under the cursor first makes the SelectedItem check below reflect
            // the clicked node rather than an earlier selection.
            TreeViewItem treeItem = this.GetTemplatedAncestor<TreeViewItem>(e.OriginalSource as FrameworkElement);
            if (treeItem != null)
            {
                treeItem.IsSelected = true;
            }
            // The menu commands live on the main window's message view model. If any link in that
            // chain is missing, the method returns before touching the menu, so the previous menu
            // stays as it was.
            MainWindow window = MainWindowManager.getInstence().MainWindowObject;
            if (window == null)
            {
                return;
            }
            var main = window.DataContext as PhoneBrowseUI.ViewModel.MainWindowViewModel;
            if (main == null)
            {
                return;
            }
            if (main.messageViewControl == null)
            {
                return;
            }
            var model = main.messageViewControl.DataContext as MessageControlViewModel;
            if (model == null)
            {
                return;
            }
            // The existing menu is reused and cleared so that items do not pile up over repeated
            // right-clicks.
            if (BookmarkTree.ContextMenu == null)
            {
                BookmarkTree.ContextMenu = new ContextMenu();
            }
            else
            {
                BookmarkTree.ContextMenu.Items.Clear();
            }

            // Reload is always offered, even when nothing is selected.
            MenuItem ReloadMenu = new MenuItem()
            {
                Header = "Reload",
                Command = model.ReloadCommand
            };
            BookmarkTree.ContextMenu.Items.Add(ReloadMenu);

            // Modify and Delete appear only when a node is selected. The commands are expected to
            // act on the current selection, which was set above.
            if (BookmarkTree.SelectedItem != null)
            {
                //选中项的菜单内容
                var vmItem = BookmarkTree.SelectedItem as BookmarkDetailViewModel;

                MenuItem ModifyMenu = new MenuItem()
                {
                    Header = "Modify",
                    Command = model.ModifyCommand
                };
                BookmarkTree.ContextMenu.Items.Add(ModifyMenu);

                MenuItem DeleteMenu = new MenuItem()
                {
                    Header = "Delete",
                    Command = model.DeleteCommand
                };
                BookmarkTree.ContextMenu.Items.Add(DeleteMenu);

                // Only folders get an "Add" submenu, with Folder and Bookmark entries beneath it.
                if (vmItem.IsFolder)
                {
                    MenuItem AddChildMenu = new MenuItem()
                    {
                        Header = "Add"
                    };

                    MenuItem AddFolderMenu = new MenuItem()
                    {
                        Header = "Folder",
                        Command = model.AddCommonFolderCommand
                    };
                    AddChildMenu.Items.Add(AddFolderMenu);
                    
                    MenuItem AddURLMenu = new MenuItem()
                    {
                        Header = "Bookmark",
                        Command = model.AddCommonBookmarkCommand
                    };
                    AddChildMenu.Items.Add(AddURLMenu);

                    BookmarkTree.ContextMenu.Items.Add(AddChildMenu);
                }
            }
        }

        /// <summary>
        /// Walks the TemplatedParent chain, not the visual tree. It returns the element itself if
        /// it is a T, or the first T up the chain, or null when the chain ends. For example, if a
        /// TextBlock's TemplatedParent is a TreeViewItem, the first call gets null for ret,
        /// recurses with that TreeViewItem, and returns it.
        /// </summary>
        private T GetTemplatedAncestor<T>(FrameworkElement element) where T : FrameworkElement
        {
            var ret = element is T ? element as T : null;
            if (ret == null)
            {
                var p = element.TemplatedParent as FrameworkElement;
                if (p != null)
                {
                    return GetTemplatedAncestor<T>(p);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// A folder hides the URL border but leaves urlBlock's old text in place. Clearing the
        /// selection toggles only the detail stack and placeholder image, so titleBorder keeps its
        /// last visibility.
        /// </summary>
        private void BookmarkTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = BookmarkTree.SelectedItem as BookmarkDetailViewModel;
            if (item != null)
            {
                detailstack.Visibility = System.Windows.Visibility.Visible;
                noselectImage.Visibility = System.Windows.Visibility.Hidden;
                titleBorder.Visibility = System.Windows.Visibility.Visible;
                if (item.IsFolder)
                {
                    urlBorder.Visibility = System.Windows.Visibility.Hidden;
                    titleBlock.Text = item.Name;
                }
                else
                {
                    urlBorder.Visibility = System.Windows.Visibility.Visible;
                    titleBlock.Text = item.Name;
                    urlBlock.Text = item.URL;
                }
            }
            else
            {
                detailstack.Visibility = System.Windows.Visibility.Hidden;
                noselectImage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// A null sender or empty text is ignored; otherwise the displayed text is passed to
        /// CommonTool.OpenWebPage.
        /// </summary>
        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock TargetText = sender as TextBlock;
            if (TargetText != null && !String.IsNullOrEmpty(TargetText.Text))
            {
                CommonTool.OpenWebPage(TargetText.Text);
            }
        }
    }
}
