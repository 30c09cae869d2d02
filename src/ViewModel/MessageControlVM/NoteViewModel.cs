/*
 * Reads notes from the device through Note_Manager, shows them in NoteList, and lets the user add,
 * edit, delete, export them to CSV and import them from CSV. Each public command first calls
 * iCloudOpend and shows the cloud prompt when it returns false; otherwise it opens a wait or
 * refresh window through CommonTool, and that window's callback starts a worker thread. Every
 * device call sits between OpenMobileSync and CloseMobileSync, and every change to NoteList or the
 * visibility properties made from a worker goes through the dispatcher. The fields selectItemList,
 * selectitem, title, content, loacalpath and improtinfolist carry input from a UI-thread command
 * to its worker, so they must be set before the matching Trigger method runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Win32;

using CalrivioPodLib;

using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Windows;
using PhoneBrowseUI.View.Windows.MessageModifyWindow;
using PhoneBrowseUI.ViewModel;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.MessageInformation;

using SysLog = ToolsHelper.SysLog;


namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// View model for the notes page; the view binds NoteList for the rows, and the two visibility
    /// properties decide whether the grid or the empty message is shown.
    /// </summary>
    public class NoteViewModel: ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// Created once in the constructor from the pod; every read and write of notes in this
        /// class goes through it, and AllNotesDic is read from it after each QueryAllNotes.
        /// </summary>
        private Note_Manager notesManager;
        /// <summary>
        /// Kept for the device time zone offset that GetContent adds to note dates.
        /// </summary>
        public IPod pod;

        /// <summary>
        /// Starts as an empty collection, so the null branch in GetInfor is reached only if
        /// NoteList is later set to null.
        /// </summary>
        private ObservableCollection<NoteDetailViewModel> _noteList = new ObservableCollection<NoteDetailViewModel>();

        /// <summary>
        /// Last result of QueryAllNotes, keyed by note ID. Each value is read as a dictionary of
        /// field name to value, with the keys subject, content, contentType, author, dateCreated
        /// and dateModified.
        /// </summary>
        private Dictionary<string, object> AllNotesDic;

        /// <summary>
        /// Filled by ImportMethod on the UI thread and read by the ImportEvent worker; the same
        /// list is cleared and reused on each import.
        /// </summary>
        private List<LibNotesInfor> improtinfolist;

        /// <summary>
        /// Both visibilities start hidden, so neither the grid nor the empty message shows until a
        /// load or refresh sets them.
        /// </summary>
        private Visibility _nodataVisibility = Visibility.Hidden;
        private Visibility _dataVisibility = Visibility.Hidden;
        #endregion


        #region properties
        public ObservableCollection<NoteDetailViewModel> NoteList
        {
            get { return _noteList; }
            // Replacing the collection raises the change notification so bindings pick up the new
            // instance; Clear and Add on the existing one are reported by ObservableCollection
            // itself.
            set { _noteList = value; base.OnPropertyChanged("NoteList"); }
        }
        public Visibility NodataVisibility
        {
            get { return _nodataVisibility; }
            set { _nodataVisibility = value; base.OnPropertyChanged("NodataVisibility"); }
        }
        public Visibility DataVisibility
        {
            get { return _dataVisibility; }
            set { _dataVisibility = value; base.OnPropertyChanged("DataVisibility"); }
        }
        #endregion


        #region constructer
        public NoteViewModel(IPod ipod)
        {
            pod = ipod;

            notesManager = new Note_Manager(ipod);
        }
        #endregion


        #region delegate event handle methods

        /// <summary>
        /// Command ----------- ViewLoad
        /// </summary>
        public void LoadMethod()
        {
            // The check runs a whole sync session on the calling thread. When it fails,
            // PopCloudWindow clears the list and can call LoadMethod again if the user continues.
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            // This thread does no device work; it only dispatches back to the UI to show the
            // refresh window. The query runs on the thread started in LoadEvent.
            Thread thread = new Thread(new ThreadStart(TriggerLoadEvent));
            thread.Start();
        }
        private void TriggerLoadEvent()
        {
            // PopRefreshWindow gets LoadEvent as its callback, and the sender it passes is
            // expected to be the MessageViewModel of that window.
            App.Current.Dispatcher.Invoke(new Action(() => { CommonTool.PopRefreshWindow(LoadEvent); }));
        }
        private void LoadEvent(Object sender)
        {
            // Load runs off the UI thread. The refresh window is closed after Load whether it
            // succeeded or threw, because the catch only logs.
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Load();
                }
                catch(Exception excp)
                {
                    SysLog.LogMessager.WriteDebug(string.Format("Load(event) notes error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                // The cast yields null when the sender is not a MessageViewModel.
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }


        /// <summary>
        /// Even when the query throws, the session is closed and GetInfor still runs, showing
        /// whatever notesManager.AllNotesDic holds at that point.
        /// </summary>
        private void Load()
        {
            try
            {
                notesManager.OpenMobileSync();

                notesManager.QueryAllNotes();

                notesManager.CloseMobileSync();
            }
            catch(Exception excp)
            {
                notesManager.CloseMobileSync();
                SysLog.LogMessager.WriteDebug(string.Format("Query note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
            }

            AllNotesDic = notesManager.AllNotesDic;

            GetInfor();
        }


        /// <summary>
        /// 获取数据显示在DataGrid中
        /// </summary>
        private void GetInfor()
        {
            // Runs on the worker thread, so the Clear goes through the dispatcher; only the null
            // case assigns directly.
            if (NoteList == null)
            {
                NoteList = new ObservableCollection<NoteDetailViewModel>();
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() => { NoteList.Clear(); }));
            }

            if (AllNotesDic != null && AllNotesDic.Count > 0)
            {
                // Captured by the dispatched lambdas and touched only on the UI thread, so the
                // grid becomes visible when the first row is added and the flag skips the switch
                // for the rest.
                bool hasshowData = false;


                foreach (var item in AllNotesDic)
                {
                    // A value that is not a dictionary gives null here, and GetContent then
                    // returns a row with only Key set.
                    Dictionary<string, object> item_dic = item.Value as Dictionary<string, object>;

                    // The row is built on the worker thread; only the Add is sent to the UI
                    // thread, one Invoke per note.
                    NoteDetailViewModel infor = GetContent(item.Key, item_dic);

                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!hasshowData)
                        {
                            hasshowData = true;
                            NodataVisibility = System.Windows.Visibility.Hidden;
                            DataVisibility = System.Windows.Visibility.Visible;
                        }
                        NoteList.Add(infor);
                    }));
                }
            }

            // This final check covers the empty case: with no rows the empty message is shown and
            // the grid hidden.
            if (NoteList != null && NoteList.Count > 0)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Hidden;
                    DataVisibility = System.Windows.Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Visible;
                    DataVisibility = System.Windows.Visibility.Hidden;
                }));
            }
        }


        /// <summary>
        /// A missing key leaves the property at its default, and a null value becomes "". Dates are
        /// shifted by the device's TimeZoneOffsetFromUTC in seconds, e.g. a dateCreated at 10:00
        /// with an offset of 3600 is shown as 11:00.
        /// </summary>
        private NoteDetailViewModel GetContent(string id, object obj)
        {
            NoteDetailViewModel dst = new NoteDetailViewModel();

            dst.Key = id;

            Dictionary<string, object> detailinfo = obj as Dictionary<string, object>;
            if (detailinfo != null && detailinfo.Count > 0)
            {
                if (detailinfo.ContainsKey("subject"))
                {
                    dst.Subject = detailinfo["subject"] != null?detailinfo["subject"].ToString():"";
                }

                if (detailinfo.ContainsKey("content"))
                {
                    // Content is turned from its stored markup into plain text by ModifyContent
                    // before it is shown.
                    dst.Content = detailinfo["content"] != null ? ModifyContent(detailinfo["content"].ToString()) : "";
                }

                if (detailinfo.ContainsKey("contentType"))
                {
                    dst.ContentType = detailinfo["contentType"] != null ? detailinfo["contentType"].ToString() : "";
                }

                if (detailinfo.ContainsKey("author"))
                {
                    dst.Author = detailinfo["author"] != null ? detailinfo["author"].ToString() : "";
                }

                if (detailinfo.ContainsKey("dateCreated"))
                {
                    // "as DateTime?" gives null for a value that is not a DateTime, so such a
                    // value ends in the else branch with an empty date.
                    DateTime? date = detailinfo["dateCreated"] == null?null:detailinfo["dateCreated"] as DateTime?;
                    if (date != null)
                    {
                        try
                        {
                            // The offset is read again for each note; any exception while reading
                            // it or adding it leaves this date empty instead of losing the row.
                            long timezoneoffset = pod.DeviceInfo.TimeZoneOffsetFromUTC;

                            dst.CreatedDate = date.Value.AddSeconds(timezoneoffset).ToString();
                        }
                        catch(Exception excp)
                        {
                            dst.CreatedDate = "";

                            SysLog.LogMessager.WriteDebug(string.Format("Parse utctime error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                        }
                    }
                    else
                    {
                        dst.CreatedDate = "";
                    }
                }

                if (detailinfo.ContainsKey("dateModified"))
                {
                    DateTime? date = detailinfo["dateModified"] == null ? null : detailinfo["dateModified"] as DateTime?;
                    if (date != null)
                    {
                        try
                        {
                            long timezoneoffset = pod.DeviceInfo.TimeZoneOffsetFromUTC;

                            // ModifyDateTime keeps the shifted DateTime next to the ModifiedDate
                            // string; both are cleared together on failure or on a missing date.
                            dst.ModifyDateTime = date.Value.AddSeconds(timezoneoffset);
                            dst.ModifiedDate = dst.ModifyDateTime.ToString();
                        }
                        catch (Exception excp)
                        {
                            dst.ModifiedDate = "";
                            dst.ModifyDateTime = null;

                            SysLog.LogMessager.WriteDebug(string.Format("Parse utctime error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                        }
                    }
                    else
                    {
                        dst.ModifiedDate = "";
                        dst.ModifyDateTime = null;
                    }
                }
            }

            return dst;
        }

        /// <summary>
        /// Each "&lt;div&gt;" becomes a line break, closing tags and "&lt;br&gt;" are dropped, then
        /// entities are decoded.
        /// "&lt;div&gt;a&amp;nbsp;b&lt;/div&gt;&lt;div&gt;&lt;br&gt;&lt;/div&gt;" gives "\r\na
        /// b\r\n". Because "&amp;amp;" is decoded last, "&amp;amp;lt;" becomes "&amp;lt;" and not
        /// "&lt;".
        /// </summary>
        private string ModifyContent(string content)
        {
            string modifycontent = content;
            modifycontent = modifycontent.Replace("<div>", "\r\n");
            modifycontent = modifycontent.Replace("</div>", "");
            modifycontent = modifycontent.Replace("<br>", "");
            modifycontent = modifycontent.Replace("&nbsp;", " ");
            modifycontent = modifycontent.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
            return modifycontent;
        }


        /// <summary>
        /// Command ----------- DeleteEvent
        /// </summary>
        public void DeleteMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            // The selection is a snapshot of the rows flagged IsSelected at the moment of the
            // click.
            GetSelectedItems();

            if (selectItemList == null || selectItemList.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));

                return;
            }

            // Nothing is sent to the device unless the user confirms.
            if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_Confirm")))
            {
                TriggerDeleteEvent();
            }
        }
        private void TriggerDeleteEvent()
        {
            // The wait window calls DeleteEvent and passes itself as the sender that the worker
            // closes at the end.
            CommonTool.PopWaitingWindow(DeleteEvent, LanguageResManager.GetResourceValue("MSG_Delete_Wait"));
        }
        /// <summary>
        /// The selected keys are taken as objects because DelNotes takes a List&lt;object&gt;. The
        /// UI rows are removed after the call only when it returned success.
        /// </summary>
        private void DeleteEvent(Object sender)
        {
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                if (selectItemList != null && selectItemList.Count > 0)
                {
                    List<object> idlist = selectItemList.Select(n => (object)n.Key).ToList();

                    try
                    {
                        // The rows are removed only when DelNotes reported success; on false or an
                        // exception they stay in the list.
                        if (Delete(idlist))
                        {
                            RefreshUIAfterDelete();
                        }
                    }
                    catch (Exception excp)
                    {
                        SysLog.LogMessager.WriteDebug(string.Format("delete(event) notes error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                    }
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }




        /// <summary>
        /// Returns false when any step throws; the session is closed on both paths.
        /// </summary>
        private bool Delete(List<object> IDlist)
        {
            bool isdelsucc = false;
            try
            {
                notesManager.OpenMobileSync();

                isdelsucc = notesManager.DelNotes(IDlist);

                notesManager.CloseMobileSync();
            }
            catch (Exception excp)
            {
                isdelsucc = false;
                notesManager.CloseMobileSync();
                SysLog.LogMessager.WriteDebug(string.Format("Delete note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
            }

            return isdelsucc;
        }
        /// <summary>
        /// Removes the same row objects that were selected, one dispatcher call per row; the
        /// Contains check skips a row that is no longer in the list.
        /// </summary>
        private void RefreshUIAfterDelete()
        {
            if (selectItemList != null && selectItemList.Count > 0)
            {
                foreach (var item in selectItemList)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (NoteList.Contains(item))
                        {
                            NoteList.Remove(item);
                        }
                    }));
                }
            }

            // Once the last row is gone the empty message replaces the grid.
            if (NoteList != null && NoteList.Count > 0)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Hidden;
                    DataVisibility = System.Windows.Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Visible;
                    DataVisibility = System.Windows.Visibility.Hidden;
                }));
            }
        }


        /// <summary>
        /// Command ----------- ModifyEvent
        /// </summary>
        public void ModifyMethod()
        {
            // Exactly one row must be selected: none shows the no-selection notice, two or more
            // show the one-only notice.
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            GetSelectedItems();

            if (selectItemList == null || selectItemList.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));

                return;
            }

            if (selectItemList.Count > 1)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_Modify_JustOne"));

                return;
            }

            // The modal dialog receives this view model. ModifyEvent later reads selectitem, title
            // and content, so these must be set before TriggerModifyEvent is called.
            NoteModifyWindow modifynote = new NoteModifyWindow(this, WindowType.Modify);
            MainWindow mainwindow = MainWindowManager.getInstence().MainWindowObject;
            if (mainwindow != null)
            {
                modifynote.Owner = mainwindow;
            }
            // Owner and Topmost keep the dialog above the main window while it is modal.
            modifynote.Topmost = true;
            modifynote.ShowDialog();
        }
        /// <summary>
        /// Public so that the edit dialog can start the save.
        /// </summary>
        public void TriggerModifyEvent()
        {
            CommonTool.PopWaitingWindow(ModifyEvent, LanguageResManager.GetResourceValue("MSG_Modify_Wait"));
        }
        private void ModifyEvent(Object sender)
        {
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                // With no selectitem nothing is sent, but the wait window is still closed.
                if (selectitem != null)
                {
                    LibNotesInfor info = new LibNotesInfor();
                    info.Subject = title;
                    info.Content = content;
                    // CreatedDate is the shifted display string built by GetContent, not the raw
                    // device value.
                    info.CreateDate = selectitem.CreatedDate;
                    info.Author = selectitem.Author;
                    info.ID = selectitem.Key;

                    try
                    {
                        // Modify catches and logs its own errors, so the refresh below runs even
                        // when the change was not saved.
                        Modify(info);

                        RefreshUIAfterModify();
                    }
                    catch (Exception excp)
                    {
                        SysLog.LogMessager.WriteDebug(string.Format("modify(event) notes error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                    }
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }


        private void Modify(LibNotesInfor info)
        {
            try
            {
                notesManager.OpenMobileSync();

                notesManager.ModifyNotes(info);

                notesManager.CloseMobileSync();
            }
            catch (Exception excp)
            {
                notesManager.CloseMobileSync();
                SysLog.LogMessager.WriteDebug(string.Format("Modify note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
            }
        }
        /// <summary>
        /// Set by the commands and the edit dialog on the UI thread and read by the worker threads;
        /// title and content start empty.
        /// </summary>
        public List<NoteDetailViewModel> selectItemList;
        public NoteDetailViewModel selectitem;
        public string title = "";
        public string content = "";
        /// <summary>
        /// Queries all notes again. If the edited key still exists, that note replaces its row;
        /// otherwise the first queried key not already listed is taken as the edited note. Example:
        /// rows A and B, B edited, query returns A and C: B is not found, C is the first unlisted
        /// key, so row B is replaced by C and selected.
        /// </summary>
        private void RefreshUIAfterModify()
        {
            if (selectitem != null)
            {
                try
                {
                    notesManager.OpenMobileSync();

                    notesManager.QueryAllNotes();

                    notesManager.CloseMobileSync();
                }
                catch (Exception excp)
                {
                    notesManager.CloseMobileSync();
                    SysLog.LogMessager.WriteDebug(string.Format("After modifying to qurey note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                AllNotesDic = notesManager.AllNotesDic;

                if (AllNotesDic != null && AllNotesDic.Count > 0)
                {
                    var temkvp = AllNotesDic.Where(d => d.Key == selectitem.Key);

                    string theid = "";

                    if (temkvp != null && temkvp.Count() > 0)
                    {
                        theid = selectitem.Key;
                    }
                    else
                    {
                        // The comparison uses the keys currently shown, which still include the
                        // old key of the edited note.
                        var newdataidlist = NoteList.Select(d => d.Key).ToList();

                        if (newdataidlist != null && newdataidlist.Count > 0)
                        {
                            foreach (var key in AllNotesDic.Keys)
                            {
                                if (!newdataidlist.Contains(key))
                                {
                                    theid = key;
                                    break;
                                }
                            }
                        }
                    }

                    // When no key is found, the list is left as it is.
                    if (!string.IsNullOrEmpty(theid))
                    {
                        Dictionary<string, object> item_dic = AllNotesDic[theid] as Dictionary<string, object>;

                        NoteDetailViewModel noteinfor = GetContent(theid, item_dic);

                        // A deferred query; it is evaluated on the UI thread when Count and First
                        // run inside the dispatched action.
                        var needreplaceindex = NoteList.Where(d => d.Key == selectitem.Key).Select(d => NoteList.IndexOf(d));

                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (needreplaceindex != null && needreplaceindex.Count() > 0)
                            {
                                var index = needreplaceindex.First();
                                // The row is replaced by index rather than changed in place, so
                                // selectitem no longer refers to an object in the list.
                                NoteList[index] = noteinfor;

                                // Only the replaced row stays selected; every other row is
                                // cleared.
                                for (int i = 0; i < NoteList.Count; i++)
                                {
                                    if (i == index)
                                    {
                                        NoteList[i].IsSelected = true;
                                    }
                                    else
                                    {
                                        NoteList[i].IsSelected = false;
                                    }
                                }
                            }
                        }));
                    }
                }
            }
        }


        /// <summary>
        /// Command ----------- InsertEvent
        /// </summary>
        public void InsertMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            // Same dialog as ModifyMethod, in add mode; it needs no selection, and InsertEvent
            // reads title and content.
            NoteModifyWindow modifynote = new NoteModifyWindow(this, WindowType.Add);
            MainWindow mainwindow = MainWindowManager.getInstence().MainWindowObject;
            if (mainwindow != null)
            {
                modifynote.Owner = mainwindow;
            }
            modifynote.Topmost = true;
            modifynote.ShowDialog();
        }
        public void TriggerInsertEvent()
        {
            CommonTool.PopWaitingWindow(InsertEvent, LanguageResManager.GetResourceValue("MSG_Insert_Wait"));
        }
        private void InsertEvent(Object sender)
        {
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // New notes always get the fixed author "calriVio".
                    Insert(title, content, "calriVio");

                    // Insert catches and logs its own errors, so the refresh runs even when
                    // nothing was added.
                    RefreshUIAfterInsert();
                }
                catch (Exception excp)
                {
                    SysLog.LogMessager.WriteDebug(string.Format("insert(event) notes error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }
        /// <summary>
        /// Shared by insert and import. It clears every selection, then appends each queried note
        /// whose key is not listed yet and marks it selected, so new notes appear at the end
        /// highlighted. Rows already shown are not updated, and rows no longer on the device are
        /// not removed.
        /// </summary>
        private void RefreshUIAfterInsert()
        {
            try
            {
                notesManager.OpenMobileSync();

                notesManager.QueryAllNotes();

                notesManager.CloseMobileSync();
            }
            catch (Exception excp)
            {
                notesManager.CloseMobileSync();
                SysLog.LogMessager.WriteDebug(string.Format("After inserting to query note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
            }

            AllNotesDic = notesManager.AllNotesDic;

            if (AllNotesDic != null && AllNotesDic.Count > 0)
            {
                // Each selection is cleared in its own dispatcher call.
                foreach (var infofo in NoteList)
                {
                    App.Current.Dispatcher.Invoke(new Action(() => { infofo.IsSelected = false; }));
                }

                // Keys are taken before anything is added, so a note is matched only against the
                // rows that existed before the query.
                var olddataidlist = NoteList.Select(x => x.Key).ToList();
                foreach (var item in AllNotesDic)
                {
                    Dictionary<string, object> item_dic = item.Value as Dictionary<string, object>;

                    if (olddataidlist == null || (olddataidlist != null && !olddataidlist.Contains(item.Key)))//排除已经存在的
                    {
                        // The row is built on the worker thread and added on the UI thread, one
                        // Invoke per new note.
                        NoteDetailViewModel infor = GetContent(item.Key, item_dic);

                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (DataVisibility == System.Windows.Visibility.Hidden)
                            {
                                NodataVisibility = System.Windows.Visibility.Hidden;
                                DataVisibility = System.Windows.Visibility.Visible;
                            }
                            NoteList.Add(infor);
                            infor.IsSelected = true;
                        }));
                    }
                }
            }

            // Applies the final state even when the query returned nothing.
            if (NoteList != null && NoteList.Count > 0)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Hidden;
                    DataVisibility = System.Windows.Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NodataVisibility = System.Windows.Visibility.Visible;
                    DataVisibility = System.Windows.Visibility.Hidden;
                }));
            }
        }


        /// <summary>
        /// Errors are logged and the session is closed; the caller is not told whether the insert
        /// succeeded.
        /// </summary>
        private void Insert(string title, string content, string author)
        {
            try
            {
                notesManager.OpenMobileSync();

                notesManager.InsertNotes(title, content, author);

                notesManager.CloseMobileSync();
            }
            catch (Exception excp)
            {
                notesManager.CloseMobileSync();
                SysLog.LogMessager.WriteDebug(string.Format("Insert note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
            }
        }


        /// <summary>
        /// Command ----------- ExportEvent
        /// </summary>
        public void ExportMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            // Only the selected rows are exported.
            GetSelectedItems();

            if (selectItemList == null || selectItemList.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));

                return;
            }

            //显示保存文件的对话框
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "Csv File(*.csv)|*.csv"; // Filter files by extension

            // The suggested name includes today's date as yyyy-MM-dd, and the filter adds the .csv
            // extension.
            dlg.FileName = "Notes(" + DateTime.Now.ToString("yyyy-MM-dd") + ")";

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true && result != null)
            {
                string path = dlg.FileName;

                // An existing file at the chosen path is deleted first; if that fails the export
                // stops here with a notice.
                if (WritePrepare(path))
                {
                    // Stored for the ExportEvent worker, which reads it after the wait window
                    // opens.
                    loacalpath = path;

                    TriggerExportEvent();
                }
                else
                {
                    loacalpath = "";
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_Export_Failed"));
                }
            }
        }
        /// <summary>
        /// Shared by export and import; set just before the matching Trigger method runs.
        /// </summary>
        string loacalpath = "";
        private void TriggerExportEvent()
        {
            CommonTool.PopWaitingWindow(ExportEvent, LanguageResManager.GetResourceValue("MSG_Export_Wait"));
        }
        private void ExportEvent(Object sender)
        {
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Export(loacalpath);
                }
                catch(Exception excp)
                {
                    SysLog.LogMessager.WriteDebug(string.Format("Export note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }
        /// <summary>
        /// Writes the header line, then one line per selected row, as UTF-8, replacing any existing
        /// file. A null selection or an empty path writes nothing.
        /// </summary>
        private void Export(string path)
        {
            if (selectItemList != null && !string.IsNullOrEmpty(path))
            {
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
                {
                    sw.WriteLine(TableTitlesString());

                    foreach (var item in selectItemList)
                    {
                        sw.WriteLine(EachNoteInfo(item));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the file did not exist or was deleted, and false only when the delete
        /// threw.
        /// </summary>
        private bool WritePrepare(string filePath)
        {
            // Create the file, or overwrite if the file exists. 
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds "Subject,Content,DateCreated,DateModified,ContentType,Author" by appending each
        /// name with a comma and removing the last comma. ImportMethod compares a file's first line
        /// with this string, so the order must match EachNoteInfo and ParseStreamLine.
        /// </summary>
        private string TableTitlesString()
        {
            StringBuilder sb = new StringBuilder();
            List<string> titles = new List<string>();

            titles.Add("Subject");
            titles.Add("Content");
            titles.Add("DateCreated");
            titles.Add("DateModified");
            titles.Add("ContentType");
            titles.Add("Author");

            foreach (var item in titles)
            {
                sb.Append(item);
                sb.Append(",");
            }
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        /// <summary>
        /// Always writes six fields with five commas, even when fields are empty, so
        /// ParseStreamLine finds exactly six parts. A null info gives an empty line, which import
        /// skips because it splits into one part.
        /// </summary>
        private string EachNoteInfo(NoteDetailViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Subject))
                {
                    sb.Append(CovertSpecialChar(info.Subject));
                }
                sb.Append(",");

                // Content is turned back into the markup form the device stores before its commas
                // are escaped.
                var tem1 = CovertContent(info.Content);
                if (!string.IsNullOrEmpty(tem1))
                {
                    sb.Append(CovertSpecialChar(tem1));
                }
                sb.Append(",");

                if (!string.IsNullOrEmpty(info.CreatedDate))
                {
                    sb.Append(CovertSpecialChar(info.CreatedDate));
                }
                sb.Append(",");



                if (!string.IsNullOrEmpty(info.ModifiedDate))
                {
                    sb.Append(CovertSpecialChar(info.ModifiedDate));
                }
                sb.Append(",");


                if (!string.IsNullOrEmpty(info.ContentType))
                {
                    sb.Append(CovertSpecialChar(info.ContentType));
                }
                sb.Append(",");


                if (!string.IsNullOrEmpty(info.Author))
                {
                    sb.Append(CovertSpecialChar(info.Author));
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// Replaces each comma with the marker "&amp;c;a&amp;" so that the field does not split on
        /// import; CovertBackSpecialChar undoes it. "a,b" becomes "a&amp;c;a&amp;b". Null and empty
        /// strings are returned unchanged.
        /// </summary>
        private string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string tem = str.Replace(",", "&c;a&");

                return tem;
            }
            else
            {
                return str;
            }
        }
        /// <summary>
        /// Converts display text back into markup for export. "&amp;" is escaped before "&lt;" and
        /// "&gt;" so the new entities are not escaped twice. Every line break becomes
        /// "&lt;/div&gt;&lt;div&gt;"; a closing tag is then added at the end and the first
        /// "&lt;/div&gt;" removed. "\r\na" becomes "&lt;div&gt;a&lt;/div&gt;", and "a\r\n\r\nb"
        /// becomes "a&lt;div&gt;&lt;br&gt;&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;".
        /// </summary>
        private string CovertContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // Count() is the character count here, so the tag is inserted at the end of
                    // the string.
                    str = str.Insert(str.Count(), "</div>");

                    str = str.Remove(str.IndexOf("</div>"), 6);

                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                // Only runs after the line breaks are converted, so the spaces inside tags are
                // already gone. Every space in the text becomes "&nbsp;", which ModifyContent
                // turns back into a space.
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// Command ----------- ImportEvent
        /// </summary>
        public void ImportMethod()
        {
            // Reads the whole file on the UI thread. A missing or wrong header shows the
            // read-failed notice. Rows are sent only when at least one line parses; a correct
            // header followed by no valid line does nothing.
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "CSV File(*.csv)|*.csv"; // Filter files by extension            

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true && result != null)
            {
                // Open document
                string filename = dlg.FileName;

                using (StreamReader sr = new StreamReader(filename, Encoding.UTF8))
                {
                    string streamline = sr.ReadLine();
                    // Exact comparison, so a header with extra spaces or another column order is
                    // rejected.
                    if (!string.IsNullOrEmpty(streamline) && streamline.Equals(TableTitlesString()))
                    {
                        if (improtinfolist == null)
                        {
                            improtinfolist = new List<LibNotesInfor>();
                        }
                        else
                        {
                            improtinfolist.Clear();
                        }

                        streamline = sr.ReadLine();

                        while (streamline != null)
                        {
                            // Lines that do not split into six fields give null and are skipped.
                            LibNotesInfor info = ParseStreamLine(streamline);
                            if (info != null)
                            {
                                improtinfolist.Add(info);
                            }

                            streamline = sr.ReadLine();
                        }

                        if (improtinfolist != null && improtinfolist.Count > 0)
                        {
                            // The path is only recorded; Import works from improtinfolist.
                            loacalpath = filename;

                            TriggerImportEvent();
                        }
                    }
                    else
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_ReadFile_Failed"));
                    }
                }
            }
        }
        private void TriggerImportEvent()
        {
            CommonTool.PopWaitingWindow(ImportEvent, LanguageResManager.GetResourceValue("MSG_Import_Wait"));
        }
        private void ImportEvent(Object sender)
        {
            Thread workThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Import catches device errors itself; this catch logs anything thrown from
                    // the refresh.
                    Import(improtinfolist);
                }
                catch (Exception excp)
                {
                    SysLog.LogMessager.WriteDebug(string.Format("import(event) notes error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;

                App.Current.Dispatcher.Invoke(new Action(() => { messageviewmodel.MessageViewObject.Close(); }));

            }));

            workThread.Start();
        }
        /// <summary>
        /// Sends every parsed row in one InsertNotes call, then appends the new keys through
        /// RefreshUIAfterInsert. The refresh runs even when the insert threw, because that error is
        /// caught and logged.
        /// </summary>
        private void Import(List<LibNotesInfor> libnoteslist)
        {
            if (libnoteslist != null && libnoteslist.Count > 0)
            {
                try
                {
                    notesManager.OpenMobileSync();

                    notesManager.InsertNotes(libnoteslist);

                    notesManager.CloseMobileSync();
                }
                catch (Exception excp)
                {
                    notesManager.CloseMobileSync();
                    SysLog.LogMessager.WriteDebug(string.Format("Import(inserting) note error!---StackTrace:{0}---Message:{1}", excp.StackTrace, excp.Message));
                }

                RefreshUIAfterInsert();
            }
        }
        /// <summary>
        /// Splits on every comma and requires exactly six parts. Lines written by Export keep
        /// commas inside fields as markers, so they split cleanly, e.g. "S,C,,,T,A" gives empty
        /// dates. Content stays in the markup form written by CovertContent.
        /// </summary>
        private LibNotesInfor ParseStreamLine(string str)
        {
            string[] tem1 = str.Split(',');

            if (tem1.Count() == 6)
            {
                return new LibNotesInfor()
                {
                    Subject = CovertBackSpecialChar(tem1[0]),
                    Content = CovertBackSpecialChar(tem1[1]),
                    CreateDate = CovertBackSpecialChar(tem1[2]),
                    ModifiedDate = CovertBackSpecialChar(tem1[3]),
                    ContentType = CovertBackSpecialChar(tem1[4]),
                    Author = CovertBackSpecialChar(tem1[5])
                };
            }
            return null;
        }
        private string CovertBackSpecialChar(string str)
        {
            // The Contains check only avoids an unneeded Replace; strings without the marker are
            // returned as they are.
            if (!string.IsNullOrEmpty(str) && str.Contains("&c;a&"))
            {
                string tem = str.Replace("&c;a&", ",");

                return tem;
            }
            else
            {
                return str;
            }
        }
        #endregion


        #region Private or Common method
        private void GetSelectedItems()
        {
            // Selection changes made after this call do not affect the stored list.
            selectItemList = NoteList.Where(n => n.IsSelected).ToList();
        }
        public bool iCloudOpend()
        {
            // Returns false without touching the device when there is no manager; otherwise the
            // answer comes from CheckNotesValid inside its own sync session.
            bool iscloudopen = false;

            if (notesManager == null)
            {
                return iscloudopen;
            }

            notesManager.OpenMobileSync();

            iscloudopen = notesManager.CheckNotesValid();

            notesManager.CloseMobileSync();

            return iscloudopen;
        }


        /// <summary>
        /// Clears the list and shows the empty message before the modal cloud window opens. When
        /// the user chooses to continue, LoadMethod runs its check again and can bring this window
        /// back.
        /// </summary>
        public void PopCloudWindow()
        {
            if (NoteList != null && NoteList.Count() > 0)
            {
                NoteList.Clear();
            }
            DataVisibility = Visibility.Hidden;
            NodataVisibility = Visibility.Visible;

            iCloudWindow cloud = new iCloudWindow(iCloudType.Note);
            MainWindow mainwindow = MainWindowManager.getInstence().MainWindowObject;
            if (mainwindow != null)
            {
                cloud.Owner = mainwindow;
            }
            cloud.ShowDialog();

            if (cloud.IsContinue)
            {
                LoadMethod();
            }
        }
        #endregion
    }
}
