/*
 * Presents a device's bookmarks as a tree that fills in as folders are expanded, and lets the user
 * load, delete, rename and insert them, sending each change through Bookmark_Manager. Each public
 * action first calls iCloudOpend, which opens the manager's sync session, asks CheckBookmarksValid
 * and closes it again; a false result clears the lists and shows the iCloud window instead. The
 * work runs on background threads started from the callback of a refresh or waiting window, and
 * each manager request is wrapped in OpenMobileSync and CloseMobileSync. BookMarkList holds a flat
 * model for every bookmark, while TreeViewItemsList holds only the root items. Shared fields such
 * as selectedItem, modifiedTitle, modifiedURL, rootedinfor and Isfolder carry state from the
 * dialog step to the thread that applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalrivioPodLib;
using System.Collections.ObjectModel;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View.Windows;
using PhoneBrowseUI.MessageInformation;
using PhoneBrowseUI.View.Windows.MessageModifyWindow;
using System.Windows;
using PhoneBrowseUI.View.MessageControls;
using System.Windows.Controls;
using PhoneBrowseUI.View;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// Extends ViewModelBase, whose OnPropertyChanged the property setters call so that bound views
    /// see new values.
    /// </summary>
    public class BookmarkViewModel : ViewModelBase
    {
        /// <summary>
        /// The hosting control. FindSelecetedItem reads its BookmarkTree.SelectedItem, and
        /// RefreshUIAfterModify writes its titleBlock and urlBlock. It is public and assigned from
        /// outside; while it is null, no item counts as selected and those UI writes are skipped.
        /// </summary>
        public BookmarkControl bookmarkControl;
        /// <summary>
        /// The item the current action works on. FindSelecetedItem captures it when a delete,
        /// modify or folder insert starts, and the worker thread reads it again later, so the
        /// action applies to the item captured at that moment.
        /// </summary>
        private BookmarkDetailViewModel selectedItem;
        /// <summary>
        /// Created once in the constructor for the pod. Each use opens the mobile sync session,
        /// makes one request and closes the session again, on the exception path as well.
        /// </summary>
        private Bookmark_Manager bookmarkManager;
        public IPod pod;
        /// <summary>
        /// Raw result of the last query: each bookmark key maps to an object that GetContent reads
        /// as a Dictionary&lt;string, object&gt; of fields. Each query replaces it; results are not
        /// merged.
        /// </summary>
        private Dictionary<string, object> AllBookMarkDic;
        /// <summary>
        /// Flat list with one model per bookmark, nested items included. The tree is built from it
        /// through FatherKeys, and HasChild and TreeViewItemExpand search it. It stays null until
        /// GetAllInfor first creates it.
        /// </summary>
        public List<BookmarkDetailViewModel> BookMarkList { get; set; }
        /// <summary>
        /// Keeps the pod and builds the manager for it; the device is not touched until an action
        /// method runs.
        /// </summary>
        public BookmarkViewModel(IPod ipod)
        {
            this.pod = ipod;
            bookmarkManager = new Bookmark_Manager(ipod);
        }

        #region   Properties
        /// <summary>
        /// NoData VisibleStatus
        /// </summary>
        private Visibility _nodataVisibility = Visibility.Hidden;
        /// <summary>
        /// Both visibility flags start Hidden, so neither panel shows before the first check. Every
        /// place in this class that sets them gives the two opposite values, and each setter raises
        /// a change notification.
        /// </summary>
        public Visibility NodataVisibility
        {
            get
            {
                return _nodataVisibility;
            }
            set
            {
                _nodataVisibility = value;
                this.OnPropertyChanged("NodataVisibility");
            }
        }

        /// <summary>
        /// Data VisibleStatus
        /// </summary>
        private Visibility _dataVisibility = Visibility.Hidden;
        /// <summary>
        /// Counterpart of NodataVisibility, always set together with it in this class.
        /// </summary>
        public Visibility DataVisibility
        {
            get
            {
                return _dataVisibility;
            }
            set
            {
                _dataVisibility = value;
                this.OnPropertyChanged("DataVisibility");
            }
        }

        /// <summary>
        /// Title and URL entered for the pending modify or insert. This class gives them only their
        /// empty initial value, so a caller must set them before TriggerModifyEvent or
        /// TriggerInsertEvent runs, because the worker thread reads them. They are not reset
        /// afterwards.
        /// </summary>
        public string modifiedTitle = "";
        public string modifiedURL = "";
        #endregion

        #region   Button Event Methods

        /// <summary>
        /// Load Method for Event
        /// </summary>
        public void LoadMethod()
        {
            //Check iCloud status
            if (iCloudOpend() == false)
            {
                // A failed check shows the iCloud window, which clears both lists and may call
                // LoadMethod again if the user continues.
                PopCloudWindow();
            }
            else
            {
                // The check above ran on the calling thread. This thread only hands the refresh
                // window back to the UI thread through TriggerLoadEvent, so LoadMethod returns
                // without waiting for the load to finish.
                System.Threading.Thread th = new System.Threading.Thread(() =>
                   {
                       TriggerLoadEvent();

                   });
                th.Start();
            }
        }

        /// <summary>
        /// Trigger Load Event
        /// </summary>
        private void TriggerLoadEvent()
        {
            // Moves to the UI thread so PopRefreshWindow runs there. LoadEvent is passed as its
            // callback and receives that window's MessageViewModel as sender.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CommonTool.PopRefreshWindow(LoadEvent);
            }));
        }

        /// <summary>
        /// Load Operation (Query bookmark)
        /// </summary>
        /// <param name="sender"></param>
        private void LoadEvent(object sender)
        {
            // The query and the tree rebuild run on their own thread. Any exception is logged and
            // swallowed, so the close step below is still reached.
            System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    try
                    {
                        Load();        //Query bookmark
                        RefreshUIAfterLoad();    //Refesh UI information
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Load(event) Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }

                    // The sender is cast to the popped window's MessageViewModel. Closing its
                    // MessageViewObject on the UI thread ends the progress display whether loading
                    // succeeded or not.
                    MessageViewModel mvm = sender as MessageViewModel;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mvm.MessageViewObject.Close();
                    }));
                });
            th.Start();
        }

        /// <summary>
        /// Query bookmark
        /// </summary>
        private void Load()
        {
            try
            {
                // Open, query and close form one session. The catch closes it too, so a failed
                // query does not leave the session open.
                bookmarkManager.OpenMobileSync();
                bookmarkManager.QueryAllBookmarks();
                bookmarkManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                bookmarkManager.CloseMobileSync();
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Query Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            // Read whether or not the query succeeded; GetAllInfor treats a null or empty
            // dictionary as having no bookmarks.
            AllBookMarkDic = bookmarkManager.AllBookmarksDic;   

            GetAllInfor();
        }

        /// <summary>
        /// Get information of all bookmark
        /// </summary>
        private void GetAllInfor()
        {
            // An existing list is reused and cleared rather than replaced, so each reload drops
            // every model built before.
            if (BookMarkList == null)
            {
                BookMarkList = new List<BookmarkDetailViewModel>();
            }
            else
            {
                BookMarkList.Clear();
            }
            // With a null or empty dictionary the list ends up empty and the visibility flags are
            // left for RefreshUIAfterLoad to set.
            if (AllBookMarkDic != null && AllBookMarkDic.Count > 0)
            {
                bool viewflag = false;
                foreach (var item in AllBookMarkDic)
                {
                    BookmarkDetailViewModel model = GetContent(item.Key, item.Value);
                    // Switches to the data panel once, at the first entry, rather than for every
                    // item.
                    if (!viewflag)
                    {
                        viewflag = true;
                        NodataVisibility = Visibility.Hidden;
                        DataVisibility = Visibility.Visible;
                    }
                    BookMarkList.Add(model);
                }
            }

        }

        /// <summary>
        /// Builds a model from one dictionary entry. Missing fields leave the model's properties
        /// unassigned, and a value that is not a Dictionary&lt;string, object&gt; yields a model
        /// with only Key set.
        /// </summary>
        private BookmarkDetailViewModel GetContent(string key, object obj)
        {
            BookmarkDetailViewModel bm = new BookmarkDetailViewModel();
            Dictionary<string, object> valuedict = obj as Dictionary<string, object>;
            bm.Key = key;
            if (valuedict != null && valuedict.Count() > 0)
            {
                if (valuedict.ContainsKey("name"))
                {
                    bm.Name = valuedict["name"]!=null?valuedict["name"].ToString():"";
                }
                if (valuedict.ContainsKey("position"))
                {
                    // Position is parsed from its text form, so integer values stored as numbers
                    // or as strings both work. Non-integer text makes int.Parse throw
                    // FormatException, which reaches the caller's catch.
                    bm.Position = valuedict["position"]!=null ? int.Parse(valuedict["position"].ToString()) : 0;
                }
                if (valuedict.ContainsKey("url"))
                {
                    bm.URL = valuedict["url"]!=null?valuedict["url"].ToString():"";
                }
                // An entry counts as a folder when its record entity name contains "Folder".
                // Folders get the folder icon; other entries keep whatever IconPath the model
                // starts with.
                if (valuedict.ContainsKey("com.apple.syncservices.RecordEntityName") && valuedict["com.apple.syncservices.RecordEntityName"].ToString().Contains("Folder"))
                {
                    bm.IsFolder = true;
                    bm.IconPath = "/Resources/Image/MessageModify/bookmark-folder.png";
                }

                // The parent list becomes FatherKeys. With no list or an empty one, FatherKeys
                // stays unassigned, and that is what makes the item a root in RefreshUIAfterLoad.
                // Example: parent ["F1"] gives FatherKeys ["F1"], so the item appears when folder
                // F1 is expanded.
                if (valuedict.ContainsKey("parent") && valuedict["parent"] != null)
                {
                    List<object> parents = valuedict["parent"] as List<object>;
                    if (parents != null && parents.Count() > 0)
                    {
                        bm.FatherKeys = parents.Select(xx => xx.ToString()).ToList();
                    }
                }
            }
            return bm;
        }

        /// <summary>
        /// Refresh UI information after load(Query) bookmark
        /// </summary>
        public void RefreshUIAfterLoad()
        {
            //Add information to UI
            List<BookmarkDetailViewModel> marklist = BookMarkList.Where(e => e.FatherKeys == null).OrderBy(e => e.Position).ToList();
            // Roots are the items without FatherKeys, ordered by Position: for positions 2, 0 and
            // 1 the tree shows them in the order 0, 1, 2. The old roots are cleared on the UI
            // thread before the new ones are added.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TreeViewItemsList.Clear();
            }));
            if (marklist != null && marklist.Count() > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    bool flag = false;
                    foreach (BookmarkDetailViewModel item in marklist)
                    {
                        if (item.IsFolder)
                        {
                            if (HasChild(item))
                            {
                                // A folder that has children gets one empty placeholder child.
                                // TreeViewItemExpand clears Children before adding the real
                                // entries, so the placeholder only stands in until the folder is
                                // opened.
                                item.Children.Add(new BookmarkDetailViewModel());
                            }
                        }
                        // Roots have no displayed parent. RefreshUIAfterDelete reads a null
                        // DispalayFather as a sign to remove the item from TreeViewItemsList
                        // rather than from a folder's Children.
                        item.DispalayFather = null;
                        if (!flag)
                        {
                            flag = true;
                            NodataVisibility = Visibility.Hidden;
                            DataVisibility = Visibility.Visible;
                        }
                        TreeViewItemsList.Add(item);
                    }
                }));
            }

            //Refresh visible information
            if (TreeViewItemsList != null && TreeViewItemsList.Count() > 0)
            {
                // Visibility follows the final tree contents. If every bookmark has a parent,
                // GetAllInfor has already shown the data panel, but the empty root list switches
                // back to the no-data panel here.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Hidden;
                    DataVisibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Visible;
                    DataVisibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// Delete Method for Event
        /// </summary>
        public void DeleteMethod()
        {
            //Check iCloud status
            if (iCloudOpend() == false)
            {
                PopCloudWindow();
            }
            else
            {
                //Find selected item
                FindSelecetedItem();

                // With no tree selection a notice is shown and nothing is deleted.
                if (selectedItem != null)
                {
                    string confirm = LanguageResManager.GetResourceValue("MSG_Deletebookmark_Confirm");
                    // Folders get their own confirmation text, and only a confirmed answer starts
                    // the delete.
                    if (selectedItem.IsFolder)
                    {
                        confirm = LanguageResManager.GetResourceValue("MSG_DeleteFolder_Confirm");
                    }
                    if (CommonTool.PopConfirmWindow(confirm))
                    {
                        TriggerDeleteEvent();
                    }
                }
                else
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                }
            }
        }

        /// <summary>
        /// Trigger Delete Event
        /// </summary>
        private void TriggerDeleteEvent()
        {
            // DeleteEvent is passed as the waiting window's callback and receives that window's
            // view model as sender.
            CommonTool.PopWaitingWindow(DeleteEvent, LanguageResManager.GetResourceValue("MSG_Delete_Wait"));
        }

        /// <summary>
        /// Delete Operation (Delete bookmark)
        /// </summary>
        /// <param name="sender"></param>
        private void DeleteEvent(object sender)
        {
            // Deletion runs off the UI thread. Errors are logged, and the waiting window is still
            // closed afterwards.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                try
                {
                    Delete();     //Delete item
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Delete(event) Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }

                MessageViewModel mvm = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mvm.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Delete Bookmark
        /// </summary>
        private void Delete()
        {
            // Exactly one key is sent: the key of the item captured when the delete was requested.
            // For a folder, the manager receives only the folder's own key.
            List<object> delkeys = new List<object>();
            delkeys.Add(selectedItem.Key);

            // success stays false unless DelBookmarks returns true without throwing. Only then do
            // the local list and the tree change, so a failed delete leaves the display as it was.
            bool success = false;
            try
            {
                bookmarkManager.OpenMobileSync();
                success = bookmarkManager.DelBookmarks(delkeys);
                bookmarkManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                success = false;
                bookmarkManager.CloseMobileSync();
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format(" Delete bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }

            if (success)
            {
                //Remove item from BookMarkList
                if (BookMarkList.Contains(selectedItem))
                {
                    BookMarkList.Remove(selectedItem);
                }

                //Remove item from UI
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The tree update runs on the UI thread because it edits the collections the
                    // tree shows.
                    RefreshUIAfterDelete();
                }));
            }
        }

        /// <summary>
        /// Refresh UI after delete item
        /// </summary>
        private void RefreshUIAfterDelete()
        {
            //Remove item from UI
            if (bookmarkControl != null && bookmarkControl.BookmarkTree.SelectedItem != null)
            {
                // The item leaves the tree only when the tree's current selection is still the
                // same object that was deleted. If the selection moved during the wait, the tree
                // is left as it is.
                BookmarkDetailViewModel bdm = bookmarkControl.BookmarkTree.SelectedItem as BookmarkDetailViewModel;
                if (bdm != null)
                {
                    if (bdm == selectedItem)
                    {
                        // DispalayFather, set when the item was shown, tells which collection
                        // holds it: null means a root in TreeViewItemsList, otherwise the parent's
                        // Children.
                        if (bdm.DispalayFather == null)
                        {
                            if (TreeViewItemsList != null && TreeViewItemsList.Count > 0 && TreeViewItemsList.Contains(bdm))
                            {
                                TreeViewItemsList.Remove(bdm);
                            }
                        }
                        else
                        {
                            if (bdm.DispalayFather.Children != null && bdm.DispalayFather.Children.Count > 0 && bdm.DispalayFather.Children.Contains(bdm))
                            {
                                bdm.DispalayFather.Children.Remove(bdm);
                            }
                        }
                    }
                }
            }

            //Refresh visible information
            if (TreeViewItemsList != null && TreeViewItemsList.Count() > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Hidden;
                    DataVisibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Visible;
                    DataVisibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// Modify Method for Event
        /// </summary>
        public void ModifyMethod()
        {
            //Check iCloud status
            if (iCloudOpend() == false)
            {
                PopCloudWindow();
            }
            else
            {
                //Find selected item
                FindSelecetedItem();

                // The dialog opens filled with the selected item's name, URL and folder flag and
                // is given this view model. ShowDialog is modal, so this method returns only after
                // the dialog closes.
                if (selectedItem != null)
                {
                    //Pop BookmarkModifyWindow
                    BookmarkModifyWindow modifyWin =
                        new BookmarkModifyWindow(selectedItem.Name, selectedItem.URL, selectedItem.IsFolder, true, this);
                    // The main window, when there is one, becomes the dialog's owner, and Topmost
                    // keeps the dialog above other windows.
                    MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
                    if (mw != null)
                    {
                        modifyWin.Owner = mw;
                    }
                    modifyWin.Topmost = true;
                    modifyWin.ShowDialog();
                }
                else
                {
                    CommonTool.PopNoticeWindow("Please select a item.");
                }
            }
        }

        /// <summary>
        /// Trigger Modify Event
        /// </summary>
        public void TriggerModifyEvent()
        {
            // Public entry that applies a pending modify once modifiedTitle and modifiedURL are
            // set; ModifyEvent runs as the waiting window's callback.
            CommonTool.PopWaitingWindow(ModifyEvent, LanguageResManager.GetResourceValue("MSG_Modify_Wait"));
        }

        /// <summary>
        /// Modify Operation (Modify bookmark)
        /// </summary>
        /// <param name="sender"></param>
        private void ModifyEvent(object sender)
        {
            // Does nothing unless selectedItem is set. The device update and the local refresh
            // share one try, so an exception from either is logged.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                if (selectedItem != null)
                {
                    try
                    {
                        Modify(modifiedTitle, modifiedURL, selectedItem.Key, selectedItem.IsFolder);   //Modify bookmark
                        RefreshUIAfterModify(modifiedTitle, modifiedURL);  //Refresh UI 
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Modify(event) Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }

                    MessageViewModel mvm = sender as MessageViewModel;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mvm.MessageViewObject.Close();
                    }));
                }
            });
            th.Start();
        }

        /// <summary>
        /// Modify information of Bookmark
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <param name="key"></param>
        private void Modify(string title, string url, string key, bool folder)
        {
            try
            {
                // The same open, request and close session as the other operations, with the
                // session closed on failure as well.
                bookmarkManager.OpenMobileSync();
                bookmarkManager.ModifyBookmark(title, url, key, folder);
                bookmarkManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                bookmarkManager.CloseMobileSync();
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Modify bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Refresh UI information after modify bookmark information
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        private void RefreshUIAfterModify(string title, string url)
        {
            if (selectedItem != null)
            {
                // The model changes on the UI thread. The URL is replaced only for non-folders, so
                // a folder keeps its URL whatever was entered. titleBlock and urlBlock are updated
                // directly to match.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    selectedItem.Name = title;
                    if (!selectedItem.IsFolder)
                    {
                        selectedItem.URL = url;
                    }
                    if (bookmarkControl != null)
                    {
                        bookmarkControl.titleBlock.Text = title;
                        if (!selectedItem.IsFolder)
                        {
                            bookmarkControl.urlBlock.Text = url;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Insert Method for Event
        /// </summary>
        public void InsertRootMethod(bool folder)
        {
            //Check iCloud status
            if (iCloudOpend() == false)
            {
                PopCloudWindow();
            }
            else
            {
                // Records a top-level insert and its folder flag for InsertEvent. The dialog opens
                // empty and, unlike modify, needs no selection.
                rootedinfor = true;
                Isfolder = folder;
                //Pop BookmarkModifyWindow
                BookmarkModifyWindow modifyWin =
                    new BookmarkModifyWindow("", "", folder, false, this);
                MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
                if (mw != null)
                {
                    modifyWin.Owner = mw;
                }
                modifyWin.Topmost = true;
                modifyWin.ShowDialog();
            }
        }
        /// <summary>
        /// Insert mode shared by the dialog step and InsertEvent. When rootedinfor is true, the
        /// entry is inserted at the top level with no parent; when it is false, the entry goes into
        /// the selected folder. Isfolder says whether the new entry is a folder. Both keep their
        /// last values between inserts.
        /// </summary>
        private bool rootedinfor = true;
        private bool Isfolder = true;
        /// <summary>
        /// Starts an insert into the selected item, which must be a folder; a bookmark selection or
        /// no selection only shows a notice. The mode fields are set before these checks, so a
        /// rejected attempt still leaves rootedinfor false.
        /// </summary>
        public void CommonInsertMethod(bool folder)
        {
            //Check iCloud status
            if (iCloudOpend() == false)
            {
                PopCloudWindow();
            }
            else
            {
                rootedinfor = false;
                Isfolder = folder;
                //Find selected item
                FindSelecetedItem();
                if (selectedItem != null)
                {
                    if (selectedItem.IsFolder)  //selected item is folder
                    {
                        //Pop BookmarkModifyWindow
                        BookmarkModifyWindow modifyWin =
                            new BookmarkModifyWindow("", "", folder, false, this);
                        MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
                        if (mw != null)
                        {
                            modifyWin.Owner = mw;
                        }
                        modifyWin.Topmost = true;
                        modifyWin.ShowDialog();
                    }
                    else
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_NoFolder_Bookmark"));
                    }
                }
                else
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                }
            }
        }

        /// <summary>
        /// Trigger Insert Event
        /// </summary>
        public void TriggerInsertEvent()
        {
            // InsertEvent runs as the waiting window's callback once modifiedTitle and modifiedURL
            // hold the new entry.
            CommonTool.PopWaitingWindow(InsertEvent, LanguageResManager.GetResourceValue("MSG_Insert_Wait"));
        }

        /// <summary>
        /// Insert Operation (Insert bookmark)
        /// </summary>
        /// <param name="sender"></param>
        private void InsertEvent(object sender)
        {
            // A top-level insert passes null parents. A folder insert passes a one-element list
            // with the selected folder's key, for example ["F1"], as the new entry's parents.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                if (rootedinfor)
                {
                    try
                    {
                        Insert(modifiedTitle, modifiedURL, null,Isfolder);   //Insert Bookmark
                        RefreshUIAfterInsert(modifiedTitle, modifiedURL);   //Refresh UI  
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("InsertRoot(event) Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                    MessageViewModel mvm = sender as MessageViewModel;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mvm.MessageViewObject.Close();
                    }));
                }
                else
                {
                    // A folder insert goes ahead only while selectedItem is set.
                    if (selectedItem != null)
                    {
                        List<string> parents = new List<string>();
                        parents.Add(selectedItem.Key);
                        try
                        {
                            Insert(modifiedTitle, modifiedURL, parents,Isfolder);   //Insert Bookmark
                            RefreshUIAfterInsert(modifiedTitle, modifiedURL);   //Refresh UI  
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Insertcommon(event) Bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                        MessageViewModel mvm = sender as MessageViewModel;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            mvm.MessageViewObject.Close();
                        }));
                    }
                }

            });
            th.Start();
        }

        /// <summary>
        /// Insert bookmark
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <param name="parents"></param>
        /// <param name="folder"></param>
        private void Insert(string title, string url, List<string> parents, bool folder)
        {
            try
            {
                // The same session pattern: open, one request, close, with the session closed on
                // failure as well.
                bookmarkManager.OpenMobileSync();
                bookmarkManager.InsertBookmark(title, url, parents, folder);
                bookmarkManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                bookmarkManager.CloseMobileSync();
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Insert bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Refresh UI information after insert bookmark
        /// </summary>
        private void RefreshUIAfterInsert(string title, string url)
        {
            //Refresh data
            try
            {
                // Instead of building the new model locally, the bookmarks are queried again, so
                // the new entry comes back with its stored key and fields.
                bookmarkManager.OpenMobileSync();
                bookmarkManager.QueryAllBookmarks();   //Query bookmark
                bookmarkManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                bookmarkManager.CloseMobileSync();
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("After inserting to query bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }

            AllBookMarkDic = bookmarkManager.AllBookmarksDic;

            // New entries are found by key difference. With keys {A, B} before and {A, B, C}
            // after, only C is turned into a model and added.
            if (AllBookMarkDic != null && AllBookMarkDic.Count > 0)
            {
                //Get all keys before inserting
                List<string> beforeinsertkeys = BookMarkList.Select(x => x.Key).ToList();
                foreach (var item in AllBookMarkDic)
                {
                    Dictionary<string, object> valuedict = item.Value as Dictionary<string, object>;
                    //New bookmark
                    if (beforeinsertkeys == null || (beforeinsertkeys!=null && !beforeinsertkeys.Contains(item.Key)))
                    {
                        //Get new item information
                        BookmarkDetailViewModel infor = GetContent(item.Key, valuedict);
                        //Allocate the new item position in the display list
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            BookMarkList.Add(infor);
                            // A top-level insert adds the model to the roots. A folder insert sets
                            // DispalayFather so a later delete removes the entry from the right
                            // collection.
                            if (rootedinfor)//root folder
                            {
                                TreeViewItemsList.Add(infor);
                            }
                            else         //common folder
                            {
                                if (selectedItem != null && selectedItem.IsFolder && !selectedItem.Children.Contains(infor))
                                {
                                    infor.DispalayFather = selectedItem;
                                    // A collapsed folder is only marked expanded and is not given
                                    // the child. TreeViewItemExpand rebuilds Children from
                                    // BookMarkList, which already holds the new model. An open
                                    // folder gets the model appended at the end, not at its
                                    // Position.
                                    if (!selectedItem.IsExpanded)
                                    {
                                        selectedItem.IsExpanded = true;
                                    }
                                    else
                                    {
                                        selectedItem.Children.Add(infor);
                                    }
                                }
                            }
                        }));
                    }
                }

            }

            //Refresh visible information
            if (TreeViewItemsList != null && TreeViewItemsList.Count() > 0)
            {
                // As after a load, the panels follow whether the tree has any roots.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Hidden;
                    DataVisibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = Visibility.Visible;
                    DataVisibility = Visibility.Hidden;
                }));
            }
        }
        #endregion

        #region   Private Methods

        /// <summary>
        /// Find selected item
        /// </summary>
        private void FindSelecetedItem()
        {
            // Reset first, so a missing control, no selection or a selected object of another type
            // all leave selectedItem null, which callers treat as nothing selected.
            selectedItem = null;
            if (bookmarkControl != null && bookmarkControl.BookmarkTree.SelectedItem != null)
            {
                selectedItem = bookmarkControl.BookmarkTree.SelectedItem as BookmarkDetailViewModel;
            }
        }
        #endregion

        #region   For TreeViewItem

        /// <summary>
        /// Rebuilds a folder's children each time it expands, replacing the placeholder or earlier
        /// entries with the items whose FatherKeys contain the folder's key, ordered by Position.
        /// An item with several parents is listed under each, and its DispalayFather records the
        /// folder it was last shown in.
        /// </summary>
        public void TreeViewItemExpand(TreeViewItem viewItem)
        {
            BookmarkDetailViewModel model = viewItem.DataContext as BookmarkDetailViewModel;
            model.Children.Clear();
            if (model != null && model.IsFolder)
            {
                List<BookmarkDetailViewModel> childlist = BookMarkList.Where(e => e.FatherKeys!=null && e.FatherKeys.Contains(model.Key))
                    .OrderBy(e => e.Position).ToList();
                if (childlist != null && childlist.Count() > 0)
                {
                    foreach (BookmarkDetailViewModel item in childlist)
                    {
                        // Each child is added on the UI thread. Subfolders that have children get
                        // their own placeholder, so they can be expanded in turn.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (item.IsFolder)
                            {
                                if (HasChild(item))
                                {
                                    item.Children.Add(new BookmarkDetailViewModel());
                                }
                            }
                            item.DispalayFather = model;
                            model.Children.Add(item);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Check whether a folder has child items
        /// </summary>
        /// <param name="vmdetail"></param>
        /// <returns></returns>
        private bool HasChild(BookmarkDetailViewModel vmdetail)
        {
            // Linear scan of BookMarkList: a folder has children when any model names its key in
            // FatherKeys. For folder F1 and a bookmark with FatherKeys ["F1"], the result is true.
            // Non-folders, null and an empty list give false.
            if (vmdetail != null && vmdetail.IsFolder && BookMarkList != null && BookMarkList.Count > 0)
            {
                foreach (BookmarkDetailViewModel item in BookMarkList)
                {
                    if (item.FatherKeys != null && item.FatherKeys.Count > 0 && item.FatherKeys.Contains(vmdetail.Key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Top-level items of the tree. This class edits the collection in place rather than
        /// replacing it, so none of these methods raise the setter's notification.
        /// </summary>
        private ObservableCollection<BookmarkDetailViewModel> _treeViewItemsList = new ObservableCollection<BookmarkDetailViewModel>();
        public ObservableCollection<BookmarkDetailViewModel> TreeViewItemsList
        {
            get
            {
                return _treeViewItemsList;
            }
            set
            {
                _treeViewItemsList = value;
                OnPropertyChanged("TreeViewItemsList");
            }
        }
        #endregion

        #region   For iCloud

        /// <summary>
        /// Check iCloud opend or not
        /// </summary>
        /// <returns></returns>
        public bool iCloudOpend()
        {
            // Returns false without touching the device when there is no manager. Otherwise it
            // returns the result of CheckBookmarksValid, obtained in its own open and close
            // session.
            bool result = false;
            if (bookmarkManager == null)
            {
                return result;
            }
            bookmarkManager.OpenMobileSync();
            result = bookmarkManager.CheckBookmarksValid();
            bookmarkManager.CloseMobileSync();
            return result;
        }

        private void PopCloudWindow()
        {
            // Clears the old data and shows the no-data panel before the modal iCloud window
            // opens.
            if (BookMarkList != null && BookMarkList.Count() > 0)
            {
                BookMarkList.Clear();
            }
            if (TreeViewItemsList != null && TreeViewItemsList.Count() > 0)
            {
                TreeViewItemsList.Clear();
            }
            DataVisibility = Visibility.Hidden;
            NodataVisibility = Visibility.Visible;

            iCloudWindow icldwin = new iCloudWindow(iCloudType.Bookmark);
            MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                icldwin.Owner = mw;
            }
            icldwin.ShowDialog();
            // Continuing runs LoadMethod again, which repeats the check, so the window reappears
            // as long as the check fails and the user keeps continuing.
            if (icldwin.IsContinue)
            {
                LoadMethod();
            }
        }
        #endregion
    }
}
