/*
 * Code-behind for the main window of a device browser: it hosts the no-connection and
 * device-summary views, switches the folder list between an image view and a detail view, and
 * rebuilds right-click menus from the view model's visibility flags. It also draws its own window
 * chrome, with a shadow that changes on focus, a maximize/restore toggle and dragging from the
 * header. Most handlers read the DataContext as MainWindowViewModel and pass the work to its
 * commands and methods. Closing goes through CloseBtn_Click and then Window_Closing. A Win32 hook
 * handles WM_COPYDATA status strings sent by another process.
 */
using CalrivioPodLib;
using CalrivioPodLib.CMMI;
using CalrivioPodLib.CPod;
using PhoneBrowseUI.Controls;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ToolsHelper.SysLog;
using PhoneBrowseUI.Utilities.NewsManager;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PhoneBrowseUI.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// 没有设备上机时的界面
        /// </summary>
        public PhoneBrowseUI.View.UserControls.NoConnectView _noConView;

        /// <summary>
        /// Set in the constructor to the DeviceInfoView shown in SummaryContentChonrol, in the same
        /// way as _noConView.
        /// </summary>
        public PhoneBrowseUI.View.UserControls.DeviceInfoView _deviceinfoView;

        /// <summary>
        /// 展示方式
        /// </summary>
        private Style imageliststyle;
        /// <summary>
        /// Filled from the window resources "detaillist" and "backupfolderlist". FindResource
        /// throws if a key is missing, so both keys must exist for the window to construct.
        /// </summary>
        private Style detailliststyle;
        private Style backupliststyle;

        /// <summary>
        /// Builds the two hosted views, applies the list styles and selects the image view as the
        /// start layout. The state set here has to agree with the handlers below, because
        /// ViewAsImage_Click and ViewAsDetail_Click assume one list is visible and the other
        /// collapsed.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // The same text goes to the custom title label and to Window.Title, which the taskbar
            // uses.
            var _titleName = CommonTool.SetWindowTitle();
            this.lblTitle.Content = _titleName;
            this.Title = _titleName;

            //设置添加用户控件到ContentControl内
            PhoneBrowseUI.View.UserControls.NoConnectView _noConView = new PhoneBrowseUI.View.UserControls.NoConnectView();
            // The local variable hides the field of the same name, so the assignment to
            // this._noConView below is what keeps the instance reachable from outside.
            NoConnectContentChonrol.Content = _noConView;
            this._noConView = _noConView;

            PhoneBrowseUI.View.UserControls.DeviceInfoView _deviceinfoView = new PhoneBrowseUI.View.UserControls.DeviceInfoView();
            SummaryContentChonrol.Content = _deviceinfoView;
            this._deviceinfoView = _deviceinfoView;


            // Both child stacks start with a height of 0, so they take up no space until something
            // else gives them a height.
            this.FileChildrenStack.Height = 0;
            this.BreakChildrenStack.Height = 0;
            // Checking Imageviewer matches folderlistview being made visible further down, so the
            // toggle and the shown list agree at startup.
            this.Imageviewer.IsChecked = true;

            this.sumarrybutton.IsChecked = true;


            //设置样式字典中的样式
            imageliststyle = (Style)this.FindResource("imagelist");
            detailliststyle = (Style)this.FindResource("detaillist");
            backupliststyle = (Style)this.FindResource("backupfolderlist");
            // Each list gets its own style: the image style for folderlistview, the detail style
            // for folderlistDetailview and the backup style for BackupFolderListView.
            folderlistview.Style = imageliststyle;
            folderlistDetailview.Style = detailliststyle;
            BackupFolderListView.Style = backupliststyle;

            //初始化页面视图
            folderlistview.Visibility = Visibility.Visible;
            // The detail list starts collapsed, so only the image list is shown until
            // ViewAsDetail_Click runs.
            folderlistDetailview.Visibility = Visibility.Collapsed;
            LogMessager.WriteInfo("MainWindow is opened.");
        }

        #region MainWindow event
        /// <summary>
        /// When the window loses focus the shadow blur drops from 17 to 10. ShadowDepth 0 spreads
        /// the shadow evenly around MainPanel with no offset.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            var _bitmapeffect = new DropShadowEffect();
            _bitmapeffect.Color = Colors.Black;
            _bitmapeffect.BlurRadius = 10;
            _bitmapeffect.ShadowDepth = 0;
            this.MainPanel.Effect = _bitmapeffect;
        }

        /// <summary>
        /// Puts back the larger 17-pixel blur while the window has focus, the other half of
        /// Window_Deactivated.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            var _bitmapeffect = new DropShadowEffect();
            _bitmapeffect.Color = Colors.Black;
            _bitmapeffect.BlurRadius = 17;
            _bitmapeffect.ShadowDepth = 0;
            this.MainPanel.Effect = _bitmapeffect;
        }
        /// <summary>
        /// Releases every CIPod held by the manager singleton before closing. Close then raises
        /// Window_Closing, which shuts the application down. menu_Exit_Click takes this same path.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CIPodManager _pCIPodManager = CIPodManager.getInstence();
            _pCIPodManager.DestoryAllCIPod();

            Close();
        }

        /// <summary>
        /// If the DataContext is the main view model, device-change listening is stopped. Then
        /// every process whose lower-cased name is "phonebrowse" or "phonebrowse.vshost" is killed,
        /// so the name check ignores case. Last, the whole application is shut down, not just this
        /// window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindowViewModel mainViewModel = this.DataContext as MainWindowViewModel;
            if (mainViewModel != null)
            {
                Device.StopListeningForDeviceChanges();
            }

            Process[] myprocess = System.Diagnostics.Process.GetProcesses();
            foreach (Process item in myprocess)
            {
                string _tempname = item.ProcessName.ToString().ToLower();
                if (_tempname == "phonebrowse" || _tempname == "phonebrowse.vshost")
                {
                    item.Kill();
                }
            }

            App.Current.Shutdown();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Tag holds the state: "0" means normal and 1 means maximized. ToString lets the
        /// comparison work whether Tag holds the string "0" from markup or the integer set here.
        /// For example, the first click sees "0", maximizes and stores 1; the next click sees "1",
        /// which is not "0", so it restores and stores 0.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MaxBtn.Tag.ToString() == "0")
            {

                MaxBtn.SetResourceReference(FrameworkElement.StyleProperty, "WindowNormal");
                MaxBtn.Tag = 1;
                // Caps the maximized size at the work area, the screen without the taskbar, before
                // maximizing, so the maximized window stays inside that area.
                this.MaxHeight = SystemParameters.WorkArea.Height;
                this.MaxWidth = SystemParameters.WorkArea.Width;
                // When maximized the margin is removed. In normal state the 15-pixel margin set
                // below keeps space around MainPanel, where its drop shadow is drawn.
                this.MainPanel.Margin = new Thickness(0);

                WindowState = System.Windows.WindowState.Maximized;
            }
            else

            {

                MaxBtn.SetResourceReference(FrameworkElement.StyleProperty, "WindowMax");
                MaxBtn.Tag = 0;
                this.MainPanel.Margin = new Thickness(15);
                WindowState = System.Windows.WindowState.Normal;

            }

        }


        /// <summary>
        /// Clicks whose original source is an Image are ignored, so image buttons in the header
        /// neither drag nor toggle the window.
        /// </summary>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var _obj = e.OriginalSource;
            if (_obj is Image == false)
            {
                //如果双击窗口边框，则实现窗口的最大化、还原 
                if (e.ClickCount == 2)
                {
                    // MaxBtn_Click does not use its arguments, so passing null is enough to reuse
                    // the toggle on a double-click.
                    MaxBtn_Click(null, null);
                }
                    //如果鼠标左键拖动，则实现窗口的移动 
                else if (e.ClickCount == 1)
                {
                    // DragMove only works while the left button is down, which holds here because
                    // this handler runs on left-button-down.
                    this.DragMove();
                }
            }
        }
        /// <summary>
        /// Window_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // By Loaded the window has an HWND, so the handle passed to the view model is a real
            // one. The view model must be the DataContext here, because mViewModel is used without
            // a null check. MonitorMethod is called only after WindowIntPtr is set.
            MainWindowViewModel mViewModel = this.DataContext as MainWindowViewModel;
            mViewModel.WindowIntPtr = new WindowInteropHelper(this).Handle;
            mViewModel.MonitorMethod();
        }
        #endregion

        #region MenuItem event

        /// <summary>
        /// A right-click on the menu image closes the popup and sets its width back to 0.
        /// MenuImg_Click gives it a width of 178 again when it reopens.
        /// </summary>
        private void MenuImg_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MenuItmes.IsOpen = false;
            this.MenuItmes.Width = 0;
        }

        private void menu_about_Click(object sender, RoutedEventArgs e)
        {

            // Owner ties the About dialog to this window, and ShowDialog blocks until it closes.
            Windows.AboutWindow aboutWindow = new Windows.AboutWindow();
            aboutWindow.Owner = this;

            aboutWindow.ShowDialog();

        }

        private void menu_home_Click(object sender, RoutedEventArgs e)
        {
            // The URL comes from the language resources, so each UI language can point to its own
            // home page.
            string url = LanguageResManager.GetResourceValue("Product_HomePage_Url");
            CommonTool.OpenWebPage(url);

        }

        private void menu_support_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Product_Guid_Url");
            CommonTool.OpenWebPage(url);

        }



        /// <summary>
        /// Does nothing when the DataContext is not the main view model. Otherwise the manual
        /// update check is left to the view model.
        /// </summary>
        private void menu_update_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel mainviewmodel = this.DataContext as MainWindowViewModel;
            if (mainviewmodel != null)
            {
                mainviewmodel.ManualCheckUpdateInfo();
            }
        }

        private void menu_Email_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel mainviewmodel = this.DataContext as MainWindowViewModel;
            if (mainviewmodel != null)
            {
                Windows.SendEmailWindow _pSendEmailWindow = new Windows.SendEmailWindow();
                IntPtr _parentHandle = new WindowInteropHelper(_pSendEmailWindow).Handle;
                // The email view model gets the email window's handle, the main view model and the
                // email window's DevicePanel. It is set as that window's DataContext before the
                // dialog is shown.
                SendEmailViewModel _pSendEmailViewModel = new SendEmailViewModel(_parentHandle, mainviewmodel, _pSendEmailWindow.DevicePanel);
                _pSendEmailWindow.DataContext = _pSendEmailViewModel;

                _pSendEmailWindow.Owner = this;

                _pSendEmailWindow.ShowDialog();
            }
        }

        private void menu_contactUs_Click(object sender, RoutedEventArgs e)
        {
            // The support dialog gets a new view model each time it opens, so no state carries
            // over from an earlier opening.
            SupportWindowViewModel supportWindowViewModel = new SupportWindowViewModel();
            Windows.SupportWindow supportWindow = new Windows.SupportWindow();
            supportWindow.DataContext = supportWindowViewModel;
            supportWindow.Owner = this;
            supportWindow.ShowDialog();
        }

        private void menu_facebook_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Facebook_Url");
            CommonTool.OpenWebPage(url);
        }

        private void menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            CloseBtn_Click(sender, e);
        }

        /// <summary>
        /// Opens the main menu popup just below MenuImg with a fixed width of 178.
        /// </summary>
        private void MenuImg_Click(object sender, RoutedEventArgs e)
        {
            this.MenuItmes.IsOpen = true;
            this.MenuItmes.PlacementTarget = MenuImg;
            this.MenuItmes.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuItmes.Width = 178;

        }
        #endregion

        #region MenuItem event
        /// <summary>
        /// 切换图片预览的方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewAsImage_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selection before switching, so a selection made in the list being hidden
            // does not stay behind. The view model's listViewer is then pointed at the list now
            // shown.
            this.folderlistview.SelectedItems.Clear();
            this.folderlistview.Visibility = Visibility.Visible;
            this.folderlistDetailview.Visibility = Visibility.Collapsed;

            MainWindowViewModel mainviewmodel = this.DataContext as MainWindowViewModel;
            if (mainviewmodel != null)
            {
                mainviewmodel.listViewer = this.folderlistview;
            }

            // This handler is also wired to a right-click menu item, and then the toolbar toggle
            // is not the sender. Its checked state is set here so it matches the list now visible.
            if (this.Imageviewer.IsChecked == false)
            {
                this.Imageviewer.IsChecked = true;
            }
        }
        /// <summary>
        /// 切换详细预览的方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewAsDetail_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of ViewAsImage_Click: the detail list is shown, the image list is collapsed
            // and listViewer points at folderlistDetailview.
            this.folderlistDetailview.SelectedItems.Clear();
            this.folderlistDetailview.Visibility = Visibility.Visible;
            this.folderlistview.Visibility = Visibility.Collapsed;

            MainWindowViewModel mainviewmodel = this.DataContext as MainWindowViewModel;
            if (mainviewmodel != null)
            {
                mainviewmodel.listViewer = this.folderlistDetailview;
            }


            if (this.Detailviewer.IsChecked == false)
            {
                this.Detailviewer.IsChecked = true;
            }
        }

        /// <summary>
        /// 点击导入按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Importchoice popup below ImportButton at a width of 80.
            this.Importchoice.IsOpen = true;
            Importchoice.PlacementTarget = ImportButton;
            Importchoice.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            Importchoice.Width = 80;
        }

        /// <summary>
        /// 历史记录按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HIstory_Click(object sender, RoutedEventArgs e)
        {
            // The current folder is removed from browseHistory before the popup opens, so the
            // history never lists the folder being viewed. The loop stops at the first match
            // because removing an item changes the collection, and going on with the foreach would
            // throw. At most one matching entry is removed on each click.
            MainWindowViewModel mviewMode = this.DataContext as MainWindowViewModel;
            //移除自身
            foreach (FileDetailViewModel item in mviewMode.browseHistory)
            {
                if (item.FilePath == mviewMode.CurrentFilePath)
                {
                    mviewMode.browseHistory.Remove(item);
                    break;
                }
            }

            // Refresh makes the popup's items show the collection after the removal.
            HistoryContext.Items.Refresh();
            this.HistoryContext.IsOpen = true;
            HistoryContext.PlacementTarget = HIstory;
            HistoryContext.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }
        #endregion

        #region ListViewMenuItem

        /// <summary>
        /// 在历史记录右键菜单里面单击进入文件夹中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the history entry whose FilePath equals the clicked item's
            // HeaderStringFormat, taking the first match. Nothing happens when the history is
            // null, empty or has no match.
            if (sender is MenuItem)
            {
                MenuItem menuItem = sender as MenuItem;
                MainWindowViewModel mViewModel = this.DataContext as MainWindowViewModel;
                FileDetailViewModel fileDetailModel = null;
                if (mViewModel.browseHistory != null && mViewModel.browseHistory.Count > 0)
                {
                    foreach (FileDetailViewModel item in mViewModel.browseHistory)
                    {
                        if (item.FilePath == menuItem.HeaderStringFormat)
                        {
                            fileDetailModel = item;
                            break;
                        }
                    }
                }

                if (fileDetailModel != null)
                {
                    mViewModel.OpenHistoryFolder(fileDetailModel);
                }

            }

        }



        /// <summary>
        /// A double-click opens the selected item only if it is a folder. Other file types, or no
        /// selection, are ignored.
        /// </summary>
        private void listview_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindowViewModel mViewModel = this.DataContext as MainWindowViewModel;
            if (sender is ListView)
            {
                var _value = e.OriginalSource;
                ListView listview = sender as ListView;
                FileDetailViewModel fileDetailViewModel = listview.SelectedItem as FileDetailViewModel;
                if (fileDetailViewModel != null)
                {
                    if (fileDetailViewModel.FileType == TypeOfFile.Folder)
                    {
                        mViewModel.OpenFolder(fileDetailViewModel, fileDetailViewModel.FileSystem);
                    }
                }
            }
        }

        /// <summary>
        /// When the mouse is released over the empty list area, the ScrollViewer is the original
        /// source rather than an item. The selection is then cleared and focus moved to the list.
        /// </summary>
        private void listview_LeftMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ListView)
            {
                if (e.OriginalSource is System.Windows.Controls.ScrollViewer)
                {
                    ListView listview = sender as ListView;
                    listview.SelectedItems.Clear();
                    listview.Focus();
                }
            }
        }


        /// <summary>
        /// A right-press on the empty list area focuses the list without changing the selection.
        /// Clearing the selection is left to listview_RightMouseUp.
        /// </summary>
        private void listview_RightMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ListView)
            {
                ListView listview = sender as ListView;
                if (e.OriginalSource is ScrollViewer)
                {
                    listview.Focus();
                }
            }
        }

        /// <summary>
        /// Builds a new ContextMenu on every right-click, so the items always follow the view
        /// model's current visibility flags. The list is picked by its Name. For each list, a click
        /// on the empty area (ScrollViewer) gives list-level actions, and a click on an item gives
        /// item actions.
        /// </summary>
        private void listview_RightMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ListView)
            {
                MainWindowViewModel mViewModel = this.DataContext as MainWindowViewModel;
                ListView listview = sender as ListView;

                if (listview.Name == "folderlistview" ||
                    listview.Name == "folderlistDetailview")
                {

                    ///重新清空菜单项，并创建

                    listview.ContextMenu = new ContextMenu();

                    // Empty-area menu for the folder lists: Reload, then Import with File and
                    // Folder sub-items, New Folder and Show SMS, each shown only when its flag is
                    // Visible, then a separator and the View As submenu.
                    if (e.OriginalSource is ScrollViewer)
                    {
                        listview.SelectedItems.Clear();

                        ///创建查看方式的菜单项
                        MenuItem viewAsMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_ViewAs") };
                        ///创建以图片形式查看的菜单项
                        MenuItem viewAsImageMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_Image") };
                        // The View As sub-items reuse the toolbar handlers, so choosing from the
                        // menu has the same effect as the toggle buttons.
                        viewAsImageMenuItem.Click += ViewAsImage_Click;
                        ///创建以详细的形式查看的菜单项
                        MenuItem viewAsDetailMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_Detail") };
                        viewAsDetailMenuItem.Click += ViewAsDetail_Click;

                        viewAsMenuItem.Items.Add(viewAsImageMenuItem);
                        viewAsMenuItem.Items.Add(viewAsDetailMenuItem);



                        ///创建刷新菜单项
                        listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.ReloadCommand });

                        ///创建上传菜单项

                        ///创建一个二级菜单  
                        if (mViewModel.ImportBTVisibility == Visibility.Visible)
                        {
                            MenuItem _import = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Import") };
                            _import.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopContentMenu_File"), Command = mViewModel.ImportFilesCommand });
                            _import.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopContentMenu_Folder"), Command = mViewModel.ImportFoldersCommand });
                            listview.ContextMenu.Items.Add(_import);
                        }




                        ///如果没有选中文件并且有NewFolder权限，则显示NewFolder菜单项
                        if (mViewModel.NewFoderBTVisibility == Visibility.Visible)
                        {
                            listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_NewFolder"), Command = mViewModel.NewFolderCommand });
                        }

                        #region 只选中短信文件夹时 显示菜单按钮
                        if (mViewModel.ShowSmsBTVisibility == Visibility.Visible)
                        {
                            // This header is the only one on the folder-list menus that is not
                            // looked up in the language resources, so it stays in English.
                            listview.ContextMenu.Items.Add(new MenuItem { Header = "Show SMS", Command = mViewModel.ShowSmsCommand });
                        }
                        #endregion


                        listview.ContextMenu.Items.Add(new Separator());
                        // The View As submenu is always added last, after the separator.
                        listview.ContextMenu.Items.Add(viewAsMenuItem);
                    }
                    else
                    {
                        ///创建查看方式的菜单项
                        MenuItem viewAsMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_ViewAs") };
                        ///创建以图片形式查看的菜单项
                        MenuItem viewAsImageMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_Image") };
                        // Item menu for the folder lists: Export always appears, Delete and Rename
                        // only when their flags are Visible, and View As again comes last after a
                        // separator.
                        viewAsImageMenuItem.Click += ViewAsImage_Click;
                        ///创建以详细的形式查看的菜单项
                        MenuItem viewAsDetailMenuItem = new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightButtonMenu_Detail") };
                        viewAsDetailMenuItem.Click += ViewAsDetail_Click;

                        viewAsMenuItem.Items.Add(viewAsImageMenuItem);
                        viewAsMenuItem.Items.Add(viewAsDetailMenuItem);

                        ///创建导出和删除菜单项
                        listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Export"), Command = mViewModel.ExportCommand });
                        if (mViewModel.DeleteBTVisibility == Visibility.Visible)
                        {
                            listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Delete"), Command = mViewModel.DeleteCommand });
                        }
                        if (mViewModel.RenameBTVisibility == Visibility.Visible)
                        {
                            listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Rename"), Command = mViewModel.RenameCommand });
                        }


                        listview.ContextMenu.Items.Add(new Separator());
                        listview.ContextMenu.Items.Add(viewAsMenuItem);
                    }


                }
                else if (listview.Name == "UserAppView")
                {
                    ///重新清空菜单项，并创建

                    this.UserAppView.ContextMenu = new ContextMenu();

                    // Both branches add the same single Reload item bound to RefreshAppCommand.
                    // The only difference is that a click on the empty area also clears the
                    // selection.
                    if (e.OriginalSource is ScrollViewer)
                    {
                        listview.SelectedItems.Clear();
                        ///创建刷新菜单项
                        this.UserAppView.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.RefreshAppCommand });

                    }
                    else
                    {
                        ///创建刷新菜单项
                        this.UserAppView.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.RefreshAppCommand });
                    }

                }
                else if (listview.Name == "SystemAppView")
                {
                    ///重新清空菜单项，并创建
                    this.SystemAppView.ContextMenu = new ContextMenu();

                    // Same as the UserAppView case, but for the system app list.
                    if (e.OriginalSource is ScrollViewer)
                    {
                        listview.SelectedItems.Clear();

                        ///创建刷新菜单项
                        this.SystemAppView.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.RefreshAppCommand });

                    }
                    else
                    {
                        ///创建刷新菜单项
                        this.SystemAppView.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.RefreshAppCommand });
                    }
                }
                else if (listview.Name == "BackupFolderListView")
                {
                    listview.ContextMenu = new ContextMenu();
                    // The empty area offers Reload and a Backup command, whose header is a fixed
                    // English string. An item offers Reload and a delete of the backup folder,
                    // both using ReloadBackupFolderCommand for the reload.
                    if (e.OriginalSource is ScrollViewer)
                    {
                        listview.SelectedItems.Clear();

                        ///创建刷新菜单项
                        listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.ReloadBackupFolderCommand });
                        listview.ContextMenu.Items.Add(new Separator());
                        listview.ContextMenu.Items.Add(new MenuItem { Header = "Backup", Command = mViewModel.BackupCommand });
                    }
                    else
                    {
                        listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Reload"), Command = mViewModel.ReloadBackupFolderCommand });
                        listview.ContextMenu.Items.Add(new Separator());
                        listview.ContextMenu.Items.Add(new MenuItem { Header = LanguageResManager.GetResourceValue("MainWindow_RightTopButton_Delete"), Command = mViewModel.DeleteBackupFolderCommand });
                    }
                }
            }

        }


        #endregion

        /// <summary>
        /// Reading the news triggers runs on a worker thread so the first paint is not held up. The
        /// popup is created back on the UI thread through the dispatcher, because WPF windows
        /// belong to the thread that creates them. It only shows on startup when the news file
        /// was downloaded.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            // The view model is read before the thread starts, because DataContext is a dependency
            // property and may only be read on the UI thread.
            MainWindowViewModel mainviewmodel = this.DataContext as MainWindowViewModel;
            Thread lunchingThread = new Thread(() =>
            {
                SingletonInformer _informer = SingletonInformer.CreateInstence();
                _informer.CreateTriggerList();
                // Dispatcher.Invoke is synchronous, so the worker waits for this UI-thread
                // delegate to return before it goes on to the update check.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_informer.StatueEnum == UpdateStatueEnum.Success)
                    {
                        _informer.PopNewsWindow(TriggerOccasion.OnStartup, true);
                    }
                }));
                // The automatic update check follows the start-up news, once per start.
                if (mainviewmodel != null)
                {
                    mainviewmodel.AutoCheckUpdateInfo();
                }


            });
            // The thread is not marked as a background thread, so it is a foreground thread.
            lunchingThread.Start();
        }
        #region 系统相关操作

        /// <summary>
        /// Holds the delegate so that UnRegisterHook can remove the same instance and WndProc can
        /// tell whether a hook was registered.
        /// </summary>
        private HwndSourceHook _hwndSourcehook = null;
        /// <summary>
        /// Needs the window's HwndSource. PresentationSource.FromVisual returns it only once the
        /// window has been shown, and before that the cast gives null and AddHook throws.
        /// </summary>
        public void RegisterHook()
        {
            _hwndSourcehook = new HwndSourceHook(WndProc);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(_hwndSourcehook);
        }

        /// <summary>
        /// 钩子函数处理程序
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 0x004A is the standard Win32 WM_COPYDATA message, used by another process to send a
            // block of data to this window.
            const int WM_COPYDATA = 0x004A;

            switch (msg)
            {
                case WM_COPYDATA:
                    try
                    {
                        MainWindowViewModel _noconViewModel = this.DataContext as MainWindowViewModel;
                        // Copies the sender's COPYDATASTRUCT from lParam into the managed struct.
                        // Because of the LPStr marshaling, lpData arrives as an ANSI string.
                        CopyDataStruct mystruct = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                        if (_hwndSourcehook != null)
                        {
                            var _data = mystruct.lpData;
                            // The status strings are matched exactly and with case. Any other text
                            // falls to default and is ignored.
                            switch (_data)
                            {
                                case "OpenSuccessful":  //打开应用成功后
                                    {
                                        if (_noconViewModel != null)
                                        {
                                            // After a successful launch, the no-connection view
                                            // shows the "wait installing" tip. Only the tip
                                            // changes, and the hook stays in place for later
                                            // status messages.
                                            _noconViewModel.noConnectView.SetNoticeTips(false,
                                                LanguageResManager.GetResourceValue("Noconect_Tips_WaitInstalling"));
                                        }
                                    }
                                    break;
                                case "OpenFailed":  //打开应用失败后
                                case "install_failed": //安装显示失败后
                                    {
                                        if (_noconViewModel != null)
                                        {
                                            _noconViewModel.noConnectView.SetNoticeTips(true, null);
                                        }
                                        // After a failure the notice is shown with no text, and
                                        // the hook is removed, so no more messages reach this
                                        // handler.
                                        UnRegisterHook();
                                    }
                                    break;
                                case "install_success":  //安装显示成功后
                                    {
                                        // On a successful install the hook is removed and the
                                        // window closed. Closing raises Window_Closing, which
                                        // shuts down the application.
                                        UnRegisterHook();
                                        this.Close();
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error while marshaling or updating the view is logged with its stack
                        // trace and message, and the message is left to the default processing.
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }

                    break;
            }
            return hwnd;
        }

        /// <summary>
        /// 移除钩子函数
        /// </summary>
        private void UnRegisterHook()
        {
            //移除钩子
            var w32p = PresentationSource.FromVisual(this) as HwndSource;
            // Removes the same delegate instance stored by RegisterHook. The window's HwndSource
            // has to still exist here.
            w32p.RemoveHook(this._hwndSourcehook);
        }

        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT field for field, in declaration order. dwData is
        /// pointer-sized, cbData is the byte count and lpData is the data pointer, which is
        /// marshaled as a null-terminated ANSI string, so cbData is not read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        #endregion
    }
}
