/*
 * Loads the SMS chats of a connected device through SMS_Manager, turns them into chat and message
 * view models for display, and exports selected chats to a CSV file. Loading is a chain:
 * LoadMethod starts a thread that opens a refresh window on the UI thread with LoadEvent as its
 * handler. LoadEvent then runs Load and GetInfor on a worker thread and closes that window.
 * Because this work runs off the UI thread, every change to bound collections and visibility flags
 * goes through Application.Current.Dispatcher. Export follows a similar chain: ExportMethod stores
 * the selected chats in selectItemList and the chosen path in loacalpath, and ExportEvent's worker
 * thread reads both.
 */
using PhoneBrowseUI.MessageInformation;
using PhoneBrowseUI.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    public class SMSViewModel : ViewModelBase
    {
        /// <summary>
        /// The device handle, passed to SMS_Manager in the constructor; smsManager.GetChat fills
        /// smsManager.Chatlist, which GetInfor reads.
        /// </summary>
        public CalrivioPodLib.IPod pod;
        public SMS_Manager smsManager;

        /// <summary>
        /// The collection starts non-null, so the null branches in LoadEvent and GetInfor only run
        /// if a caller assigns null through the setter, and then the new collection is created on
        /// the worker thread.
        /// </summary>
        private ObservableCollection<ChatDetailViewModel> _chatList = new ObservableCollection<ChatDetailViewModel>();
        public ObservableCollection<ChatDetailViewModel> ChatList
        {
            get { return _chatList; }
            set
            {
                _chatList = value;
                base.OnPropertyChanged("ChatList");
            }
        }

        /// <summary>
        /// Filled by SetSelectChatMessage with the same MessageDetailViewModel instances held in
        /// the chosen chat's MessageList.
        /// </summary>
        private ObservableCollection<MessageDetailViewModel> _selectedChatSmsList = new ObservableCollection<MessageDetailViewModel>();
        public ObservableCollection<MessageDetailViewModel> SelectedChatSmsList
        {
            get { return _selectedChatSmsList; }
            set
            {
                _selectedChatSmsList = value;
                base.OnPropertyChanged("SelectedChatSmsList");
            }
        }

        /// <summary>
        /// Both panels start Hidden, so neither shows until GetInfor finishes; after that GetInfor
        /// always leaves exactly one of the two Visible.
        /// </summary>
        private Visibility _nodataVisibility = Visibility.Hidden;
        public Visibility NodataVisibility
        {
            get { return _nodataVisibility; }
            set
            {
                _nodataVisibility = value;
                base.OnPropertyChanged("NodataVisibility");
            }
        }

        private Visibility _dataVisibility = Visibility.Hidden;
        public Visibility DataVisibility
        {
            get { return _dataVisibility; }
            set
            {
                _dataVisibility = value;
                base.OnPropertyChanged("DataVisibility");
            }
        }

        /// <summary>
        /// Export path set by ExportMethod on the UI thread and read later by the ExportEvent
        /// worker thread; set to "" when the existing file cannot be removed.
        /// </summary>
        private string loacalpath = "";

        public string datapath = "";

        public SMSViewModel(CalrivioPodLib.IPod ipod, string datapath)
        {
            pod = ipod;
            this.datapath = datapath;
            smsManager = new SMS_Manager(pod, this.datapath);
        }

        /// <summary>
        /// Loac data method
        /// </summary>
        public void LoadMethod()
        {
            // Returns at once; the thread's only job is to get onto the dispatcher and open the
            // refresh window.
            Thread thread = new Thread(delegate()
            {
                TriggerLoadEvent();
            });
            thread.Start();
        }

        /// <summary>
        /// Trigger event used to start loading data
        /// </summary>
        private void TriggerLoadEvent()
        {
            // Dispatcher.Invoke is synchronous, so the spawned thread waits until the refresh
            // window has been popped.
            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(LoadEvent));
            });
        }

        /// <summary>
        /// Event used to start loading data
        /// </summary>
        /// <param name="sender"></param>
        private void LoadEvent(object sender)
        {
            // A second worker thread does the real loading, so the UI thread stays free while the
            // refresh window is shown.
            Thread thread = new Thread(delegate()
            {
                if (this.ChatList == null)
                    this.ChatList = new ObservableCollection<ChatDetailViewModel>();
                else
                {
                    // GetInfor clears ChatList again before filling it, so stale chats are gone
                    // even if this path is skipped.
                    Application.Current.Dispatcher.Invoke((Action)delegate()
                    {
                        this.ChatList.Clear();
                    });
                }

                // Load failures are only logged, so the window close below still runs and the
                // refresh window does not stay open.
                try
                {
                    Load();
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Load(event) sms error!---StackTrace:{0}---Message:{1}",
                          e.StackTrace, e.Message));
                }

                // The sender is expected to be the MessageViewModel of the popped window; its view
                // object must be closed on the UI thread.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Load infor from ios device
        /// </summary>
        private void Load()
        {
            try
            {
                smsManager.GetChat();
            }
            catch (Exception e)
            {
                // Setting Chatlist to null makes GetInfor take the empty path and show the no-data
                // panel rather than partial data.
                smsManager.Chatlist = null;
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Query sms error!---StackTrace:{0}---Message:{1}",
                      e.StackTrace, e.Message));
            }

            // Runs even after a failed query, so the panels are always updated.
            GetInfor();
        }

        /// <summary>
        /// Get information to display
        /// </summary>
        private void GetInfor()
        {
            if (this.ChatList == null)
                this.ChatList = new ObservableCollection<ChatDetailViewModel>();
            else
            {
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    this.ChatList.Clear();
                });
            }

            // Each SMSChatModel becomes one ChatDetailViewModel, and each of its MessageModel
            // entries becomes one MessageDetailViewModel.
            if (smsManager.Chatlist != null && smsManager.Chatlist.Count > 0)
            {
                bool hasshowData = false;

                foreach (BackUp.DeviceSMS.SMSChatModel item in smsManager.Chatlist)
                {
                    ChatDetailViewModel chatmodel = new ChatDetailViewModel();

                    chatmodel.ChatName = item.ChatIdentifier;

                    // A chat with no messages keeps MessageList null, so Title shows "(0)" and
                    // both Export and TreeViewItemExpand skip it.
                    if (item.MsgModelList != null && item.MsgModelList.Count > 0)
                    {
                        chatmodel.MessageList = new List<MessageDetailViewModel>();
                        foreach (BackUp.DeviceSMS.MessageModel message in item.MsgModelList)
                        {
                            MessageDetailViewModel messagemodel = new MessageDetailViewModel();

                            messagemodel.Content = message.MsgText;
                            messagemodel.IsRead = message.IsRead;
                            messagemodel.IsSend = message.IsSent;
                            messagemodel.CreatTime = message.MsgDateText;
                            messagemodel.RowID = message.RowId;
                            // The chat identifier is copied onto every message, so each CSV row
                            // carries its own chat in the PhoneNumber column.
                            messagemodel.PhoneNumber = item.ChatIdentifier;

                            chatmodel.MessageList.Add(messagemodel);
                        }
                    }

                    // Chats are added one at a time on the UI thread, so the list fills in
                    // progressively. hasshowData switches the panels on the first chat only, and
                    // because Invoke is synchronous these closures run in loop order.
                    Application.Current.Dispatcher.Invoke((Action)delegate()
                    {
                        if (!hasshowData)
                        {
                            hasshowData = true;
                            this.NodataVisibility = Visibility.Hidden;
                            this.DataVisibility = Visibility.Visible;
                        }

                        this.ChatList.Add(chatmodel);
                    });
                }
            }

            // Final decision on the panels. For example, if Chatlist was set to null after a
            // failed query, ChatList stays empty and the no-data panel is shown.
            if (ChatList != null && ChatList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    this.NodataVisibility = Visibility.Hidden;
                    this.DataVisibility = Visibility.Visible;
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    this.NodataVisibility = Visibility.Visible;
                    this.DataVisibility = Visibility.Hidden;
                });
            }
        }

        /// <summary>
        /// Rebuilds the children of an expanded tree item from the ChatDetailViewModel in its Tag;
        /// items without such a Tag or without messages are left unchanged.
        /// </summary>
        public void TreeViewItemExpand(TreeViewItem viewItem)
        {
            ChatDetailViewModel chatmodel = viewItem.Tag as ChatDetailViewModel;

            if (chatmodel != null && chatmodel.MessageList != null && chatmodel.MessageList.Count() > 0)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    viewItem.Items.Clear();
                });

                foreach (var item in chatmodel.MessageList)
                {
                    TreeViewItem treeitem = new TreeViewItem();
                    // Header text is the time, a direction marker and the content. With CreatTime
                    // "t", IsSend true and Content "hi", the header is "t---send---\nhi\n".
                    StringBuilder sb = new StringBuilder();
                    sb.Append(item.CreatTime);
                    if (item.IsSend)
                        sb.Append("---send---\n");
                    else
                        sb.Append("---receive---\n");
                    sb.Append(item.Content);
                    sb.Append("\n");

                    treeitem.Header = sb.ToString();

                    Application.Current.Dispatcher.Invoke((Action)delegate()
                    {
                        viewItem.Items.Add(treeitem);
                    });
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because it shows the save dialog. The selection is captured first,
        /// so nothing is asked for when no chat is ticked.
        /// </summary>
        public void ExportMethod()
        {
            GetSelectedItems();
            if (selectItemList == null || selectItemList.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // The default file name embeds today's date in yyyy-MM-dd form.
            dlg.FileName = "Sms(" + DateTime.Now.ToString("yyyy-MM-dd") + ")";

            dlg.Filter = "Csv File(*.csv)|*.csv";

            // ShowDialog returns a nullable bool, and only an explicit true (the user confirmed)
            // continues.
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string filepath = dlg.FileName;
                // The export only starts once any existing file at that path has been removed;
                // otherwise a failure notice is shown and nothing is written.
                if (WritePrepare(filepath))
                {
                    loacalpath = filepath;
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
        /// Trigger event used to start exporting file
        /// </summary>
        private void TriggerExportEvent()
        {
            // Unlike TriggerLoadEvent, this is called directly from the UI thread, so no extra
            // thread or dispatcher hop is needed.
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ExportEvent), LanguageResManager.GetResourceValue("MSG_Export_Wait"));
        }

        /// <summary>
        /// Event used to start exporting file
        /// </summary>
        /// <param name="sender"></param>
        private void ExportEvent(object sender)
        {
            // Writing happens on a worker thread. Exceptions are logged, and the waiting window is
            // closed in every case.
            Thread thread = new Thread(delegate()
            {
                try
                {
                    Export(loacalpath);
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Export sms error!---StackTrace:{0}---Message:{1}",
                          e.StackTrace, e.Message));
                }

                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    messageviewmodel.MessageViewObject.Close();
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Start exporting files
        /// </summary>
        /// <param name="path"></param>
        private void Export(string path)
        {
            // Writes a header line, then one line per message of each selected chat in list order;
            // selected chats without messages add no rows. The writer overwrites, and
            // Encoding.UTF8 makes StreamWriter emit a byte order mark.
            if (selectItemList != null && !string.IsNullOrEmpty(path))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(TableTitlesString());
                    foreach (var item in selectItemList)
                    {
                        if (item.MessageList != null && item.MessageList.Count > 0)
                        {
                            foreach (var eachsms in item.MessageList)
                            {
                                sw.WriteLine(EachNoteInfo(eachsms));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove an existing file before writing
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool WritePrepare(string filePath)
        {
            // Returns true when the path is free or was freed, and false only when File.Delete
            // throws.
            if (!System.IO.File.Exists(filePath))
                return true;

            try
            {
                System.IO.File.Delete(filePath);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Header line of the csv file
        /// </summary>
        /// <returns></returns>
        private string TableTitlesString()
        {
            // Column order here must match the field order built in EachNoteInfo.
            string[] titles = new string[] { "PhoneNumber", "DateCreated", "Content", "Type", "State" };
            return string.Join(",", titles);
        }

        /// <summary>
        /// One csv line for a message
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string EachNoteInfo(MessageDetailViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            // A null message produces an empty string, which Export writes as a blank line.
            if (info == null)
                return sb.ToString();

            // Line breaks in the content are encoded first, then commas in every field. For
            // example, content "a,b\nc" becomes "a,b&r;n&c" and then "a&c;a&b&r;n&c". Empty fields
            // still get their separating comma, so each row keeps five columns.
            string content = CovertContent(info.Content);
            string[] fields = new string[] { info.PhoneNumber, info.CreatTime, content, info.Type, info.State };
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    sb.Append(",");
                if (!string.IsNullOrEmpty(fields[i]))
                    sb.Append(CovertSpecialChar(fields[i]));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replace commas so they do not break the csv columns
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string CovertSpecialChar(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Every comma is replaced by the token, so field text cannot add extra CSV columns.
            return str.Replace(",", "&c;a&");
        }

        /// <summary>
        /// Replace line breaks so a message stays on one line
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string CovertContent(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            // "\r\n" is replaced before "\n", so a Windows line break becomes one token rather
            // than a leftover "\r" followed by a token.
            return str.Replace("\r\n", "&r;n&").Replace("\n", "&r;n&");
        }

        /// <summary>
        /// A snapshot taken by GetSelectedItems. ToList copies the list of references, so later
        /// selection changes in ChatList do not change what a running export writes.
        /// </summary>
        public List<ChatDetailViewModel> selectItemList;

        private void GetSelectedItems()
        {
            // Only chats whose IsSelected is true are taken, in ChatList order.
            selectItemList = ChatList.Where(n => n.IsSelected == true).ToList();
        }

        /// <summary>
        /// Always clears the detail list first; it is refilled only when the given chat is selected
        /// and has messages, so deselecting a chat leaves the list empty.
        /// </summary>
        public void SetSelectChatMessage(ChatDetailViewModel chatmodel)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate()
             {
                 this.SelectedChatSmsList.Clear();
             });

            if (chatmodel != null && chatmodel.IsSelected && ChatList != null && ChatList.Count() > 0)
                if (chatmodel.MessageList != null && chatmodel.MessageList.Count > 0)
                {
                    foreach (var item in chatmodel.MessageList)
                    {
                        // Each message is added in its own synchronous dispatcher call, preserving
                        // MessageList order.
                        Application.Current.Dispatcher.Invoke((Action)delegate()
                        {
                            this.SelectedChatSmsList.Add(item);
                        });
                    }
                }
        }
    }

    /// <summary>
    /// One conversation. IsSelected drives both export and the detail list, and MessageList is a
    /// plain field with no change notification.
    /// </summary>
    public class ChatDetailViewModel : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                base.OnPropertyChanged("IsSelected");
            }
        }
        private string _chatName = "";
        public string ChatName
        {
            get { return _chatName; }
            set
            {
                _chatName = value;
                base.OnPropertyChanged("ChatName");
            }
        }
        private string _chatOwner = "";
        public string ChatOwner
        {
            get { return _chatOwner; }
            set
            {
                _chatOwner = value;
                base.OnPropertyChanged("ChatOwner");
            }
        }
        /// <summary>
        /// Computed on every read, for example ChatName "x" with three messages gives "x (3)", and
        /// a null MessageList gives "x (0)".
        /// </summary>
        public string Title
        {
            get
            {
                int num = 0;
                if (MessageList != null && MessageList.Count > 0)
                {
                    num = MessageList.Count;
                }

                return ChatName + " (" + num + ")";
            }
        }
        public List<MessageDetailViewModel> MessageList;

        public ChatDetailViewModel()
        {

        }
    }

    /// <summary>
    /// One message. Type and State are derived from IsSend and IsRead and are written as the last
    /// two CSV columns.
    /// </summary>
    public class MessageDetailViewModel : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
                base.OnPropertyChanged("RowID");
            }
        }
        private bool _isSend;
        public bool IsSend
        {
            get { return _isSend; }
            set
            {
                _isSend = value;
                base.OnPropertyChanged("IsSend");
            }
        }
        private bool _isRead;
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                base.OnPropertyChanged("IsRead");
            }
        }
        private string _content = "";
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                base.OnPropertyChanged("Content");
            }
        }
        private string _phoneNumber = "";
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                base.OnPropertyChanged("PhoneNumber");
            }
        }
        private string _creatTime = "";
        public string CreatTime
        {
            get { return _creatTime; }
            set
            {
                _creatTime = value;
                base.OnPropertyChanged("CreatTime");
            }
        }
        /// <summary>
        /// Sent messages align right and received messages align left, derived from _isSend on each
        /// read.
        /// </summary>
        public HorizontalAlignment Haligment
        {
            get
            {
                if (_isSend)
                    return HorizontalAlignment.Right;
                else
                    return HorizontalAlignment.Left;
            }
        }
        public string Type
        {
            get
            {
                if (_isSend)
                    return "Send";
                else
                    return "Receive";
            }
        }
        public string State
        {
            get
            {
                if (_isRead)
                    return "Read";
                else
                    return "Unread";
            }
        }

        public MessageDetailViewModel()
        {

        }
    }
}
