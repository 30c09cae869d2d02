/*
 * Loads the contacts of a connected device into a list, lets the user delete, add, edit, export
 * and import them, and writes or reads vCard files. Each action starts in a public ...Method call
 * that first runs the iCloudOpend check. LoadMethod runs that check on a new thread; the other
 * actions run it on the caller's thread. The action then gathers input and opens a waiting or
 * refresh window with a handler. That handler starts a worker thread, which calls Contact_Manager
 * inside an OpenMobileSync/CloseMobileSync pair and closes the window when it finishes. Worker
 * threads change ContactList and the visibility flags only through Dispatcher.Invoke. The fields
 * selectedItems, selectedItem, NeedAddedDic and exportpath carry input from the UI step to the
 * worker, so each must be set before its handler runs.
 */
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Windows;
using PhoneBrowseUI.View.Windows.MessageModifyWindow;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using CalrivioPodLib;
using PhoneBrowseUI.MessageInformation;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using System.IO;
using Microsoft.Win32;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// Turns the nested dictionaries that Contact_Manager returns into ContactDetailViewModel rows
    /// in ContactList, and turns rows back into vCard text. The two Visibility properties switch
    /// between the list and an empty-state panel.
    /// </summary>
    public class ContactViewModel : ViewModelBase
    {
        //Private Variable
        private Contact_Manager contactManager;
        /// <summary>
        /// Device handle given to the constructor. contactManager is built from it, and every
        /// device operation in this class goes through that manager, not through this field.
        /// </summary>
        public IPod pod;
        /// <summary>
        /// Latest result of QueryAllContact, keyed by contact key. Each value should be a
        /// dictionary from record-type keys to sub-dictionaries, which GetContent unpacks. It is
        /// replaced after every load, insert-refresh and modify-refresh.
        /// </summary>
        private Dictionary<string, object> AllContactDic;
        /// <summary>
        /// Snapshot of the rows whose IsSelected was true at the last GetSelectedItems call. Delete
        /// and export use this snapshot, so selection changes made while the worker runs do not
        /// affect them.
        /// </summary>
        public List<ContactDetailViewModel> selectedItems;
        /// <summary>
        /// The one row ModifyMethod works on; it is set from outside this class. Its Key must also
        /// be a key of NeedAddedDic, or ModifyEvent makes no device call.
        /// </summary>
        public ContactDetailViewModel selectedItem;
        /// <summary>
        /// Shared input for InsertEvent, ModifyEvent and ImportEvent. For a modify it must contain
        /// the selected contact's key.
        /// </summary>
        public Dictionary<string, object> NeedAddedDic;//the dic added to target device
        /// <summary>
        /// Path picked in the save dialog. ExportMethod writes it on the UI thread and the export
        /// worker thread reads it.
        /// </summary>
        private string exportpath = "";

        //binding property
        private ObservableCollection<ContactDetailViewModel> _contactList = new ObservableCollection<ContactDetailViewModel>();
        /// <summary>
        /// Rows shown in the view. Because it is a bound ObservableCollection, every Add, Remove,
        /// Clear and index assignment made from a worker thread goes through Dispatcher.Invoke.
        /// </summary>
        public ObservableCollection<ContactDetailViewModel> ContactList
        {
            get { return _contactList; }
            set
            {
                _contactList = value;
                OnPropertyChanged("ContactList");
            }
        }

        /// <summary>
        /// Both flags start Hidden, so neither the list nor the empty-state panel shows until a
        /// load, refresh or cloud notice sets them. Every later assignment sets the two as an
        /// opposite pair.
        /// </summary>
        private Visibility _nodataVisibility = System.Windows.Visibility.Hidden;
        public Visibility NodataVisibility
        {
            get { return _nodataVisibility; }
            set
            {
                _nodataVisibility = value;
                OnPropertyChanged("NodataVisibility");
            }
        }

        private Visibility _dataVisibility = System.Windows.Visibility.Hidden;
        public Visibility DataVisibility
        {
            get { return _dataVisibility; }
            set
            {
                _dataVisibility = value;
                OnPropertyChanged("DataVisibility");
            }
        }

        //Constructor
        public ContactViewModel(IPod pod)
        {
            // Only stores the device and creates the manager; nothing touches the device until one
            // of the ...Method calls.
            this.pod = pod;
            contactManager = new Contact_Manager(pod);
        }

        //interface method load
        public void LoadMethod()
        {
            // The cloud check opens a sync session, so it runs on this background thread and does
            // not block the UI. The notice is a WPF window, so it must be shown through the
            // dispatcher.
            Thread th = new Thread(delegate ()
            {
                //cloud check
                if (!iCloudOpend())
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PopCloudNotice();
                    }));
                    // Skips the load. PopCloudNotice calls LoadMethod again by itself if the user
                    // chooses to continue.
                    return;
                }

                // Reached only when the check passes. The load itself starts from a refresh
                // window, not on this thread.
                TriggerLoadEvent();
            });
            th.Start();
        }

        private void TriggerLoadEvent()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // LoadEvent is handed to the refresh window as its handler. LoadEvent closes that
                // window through the MessageViewModel it receives as sender.
                CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(LoadEvent));
            }));
        }

        /// <summary>
        /// Runs the load on another worker thread so the refresh window stays responsive. It closes
        /// that window whether Load succeeded or threw; exceptions are only logged.
        /// </summary>
        private void LoadEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                try
                {
                    Load();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug("load(event) contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                // sender should be the MessageViewModel of the refresh window opened in
                // TriggerLoadEvent; its MessageViewObject is the window being closed.
                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Queries all contacts in one sync session, then rebuilds ContactList from
        /// contactManager.AllPersionDic. A failed query is logged, but the rebuild still runs with
        /// whatever the manager holds at that point.
        /// </summary>
        private void Load()
        {
            try
            {
                // The query fills contactManager.AllPersionDic. The session closes before rows are
                // built, so the device is not held during UI work.
                contactManager.OpenMobileSync();
                contactManager.QueryAllContact();
                contactManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                // Closing here too means a failed query does not leave the session open.
                contactManager.CloseMobileSync();
                LogMessager.WriteDebug("Query contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }

            //get the useful content into viewmodel
            AllContactDic = contactManager.AllPersionDic;
            // Runs on the worker thread that LoadEvent started; GetInfor marshals its own UI
            // changes.
            GetInfor();
        }

        /// <summary>
        /// Rebuilds ContactList with one row per contact key, in dictionary enumeration order, then
        /// sets the visibility pair from the final count. Example: three contacts clear the list,
        /// add three rows through three separate dispatcher calls, and leave DataVisibility
        /// Visible.
        /// </summary>
        private void GetInfor()
        {
            // A null list can only come from the public setter, and it is replaced. Otherwise the
            // bound collection is cleared in place, so the view keeps the same instance.
            if (ContactList == null)
            {
                ContactList = new ObservableCollection<ContactDetailViewModel>();
            }
            else
            {
                //Mutithreading UI
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ContactList.Clear();
                }));
            }

            // Null or empty data goes straight to the final check, which then shows the
            // empty-state panel.
            if (AllContactDic != null && AllContactDic.Count > 0)
            {
                // The dispatched lambdas capture this flag. It makes the list panel appear as soon
                // as the first row is added, not after the whole loop.
                bool hasshowData = false;
                foreach (var item in AllContactDic)
                {
                    //Mutithreading UI
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // GetContent runs inside the Invoke, one contact per call, so parsing and
                        // BitmapImage creation happen on the UI thread.
                        Dictionary<string, object> dict = item.Value as Dictionary<string, object>;
                        ContactDetailViewModel model = GetContent(item.Key, dict);

                        if (!hasshowData)
                        {
                            hasshowData = true;
                            NodataVisibility = Visibility.Hidden;
                            DataVisibility = Visibility.Visible;
                        }

                        ContactList.Add(model);
                    }));
                }
            }

            // Final state check. It also covers a list that was cleared and then got no rows.
            if (ContactList != null && ContactList.Count > 0)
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
        /// Builds one row from a contact's record dictionary. Each key of dic names a record type
        /// and is matched by case-sensitive substring in a fixed order; the first match wins, so a
        /// key containing several tested substrings goes to the earlier branch. Keys that match
        /// none are ignored. Each value should be a dictionary: flat fields for the base record, or
        /// a map from entry key to entry dictionary for multi-value records.
        /// </summary>
        private ContactDetailViewModel GetContent(string key, object obj)
        {
            ContactDetailViewModel model = new ContactDetailViewModel();
            model.Key = key;

            // A null or empty record set gives a row with only Key set and no avatar.
            Dictionary<string, object> dic = obj as Dictionary<string, object>;
            if (dic != null && dic.Count > 0)
            {
                // The source dictionary is kept on the row as it came in; ModifyEvent passes it to
                // ModifyContact as the old state.
                model.OriginalDic = dic;

                foreach (var item in dic)
                {
                    Dictionary<string, object> subdict = item.Value as Dictionary<string, object>;

                    //basic info: baseinfo
                    if (item.Key.Contains("contacts.Contact"))
                    {
                        // A field is copied only when its key is present. A present but null value
                        // becomes an empty string; an absent key leaves the view model's default.
                        if (subdict.ContainsKey("first name")) { model.FirstName = subdict["first name"] != null ? subdict["first name"].ToString() : ""; }
                        if (subdict.ContainsKey("last name")) { model.LastName = subdict["last name"] != null ? subdict["last name"].ToString() : ""; }
                        if (subdict.ContainsKey("middle name")) { model.MiddleName = subdict["middle name"] != null ? subdict["middle name"].ToString() : ""; }
                        if (subdict.ContainsKey("first name yomi")) { model.FirstNameYomi = subdict["first name yomi"] != null ? subdict["first name yomi"].ToString() : ""; }
                        if (subdict.ContainsKey("last name yomi")) { model.LastNameYomi = subdict["last name yomi"] != null ? subdict["last name yomi"].ToString() : ""; }
                        // The source key title fills Prefix. JobTitle comes from the separate job
                        // title key.
                        if (subdict.ContainsKey("title")) { model.Prefix = subdict["title"] != null ? subdict["title"].ToString() : ""; }
                        if (subdict.ContainsKey("suffix")) { model.Suffix = subdict["suffix"] != null ? subdict["suffix"].ToString() : ""; }
                        if (subdict.ContainsKey("nickname")) { model.NickName = subdict["nickname"] != null ? subdict["nickname"].ToString() : ""; }
                        if (subdict.ContainsKey("notes")) { model.Notes = subdict["notes"] != null ? subdict["notes"].ToString() : ""; }
                        if (subdict.ContainsKey("company name")) { model.Company = subdict["company name"] != null ? subdict["company name"].ToString() : ""; }
                        if (subdict.ContainsKey("department")) { model.Department = subdict["department"] != null ? subdict["department"].ToString() : ""; }
                        if (subdict.ContainsKey("job title")) { model.JobTitle = subdict["job title"] != null ? subdict["job title"].ToString() : ""; }
                        // DateTime.Parse reads the text with the current culture and throws on
                        // text it cannot parse. That exception leaves GetContent.
                        if (subdict.ContainsKey("birthday") && subdict["birthday"] != null) { model.Birthdate = DateTime.Parse(subdict["birthday"].ToString()); }
                        // The default packaged avatar is used when there are no image bytes and
                        // also when ImageHelper cannot build a bitmap from them. If the default
                        // image fails to load, ImageIconSource stays unset.
                        if (subdict.ContainsKey("image") && subdict["image"] != null)
                        {
                            model.Image = subdict["image"] as byte[];
                            BitmapSource source = ImageHelper.GetBitMapSource(model.Image);
                            if (source != null)
                            {
                                model.ImageIconSource = source;
                            }
                            else
                            {
                                try
                                {
                                    model.ImageIconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/MessageModify/default-avatar3.png"));
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            try
                            {
                                model.ImageIconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/MessageModify/default-avatar3.png"));
                            }
                            catch { }
                        }
                    }
                    //phones: phones
                    else if (item.Key.Contains("com.apple.contacts.Phone Number"))
                    {
                        // Entries with a label count as user-labelled and are tested first, so an
                        // entry holding both label and type uses the label. Entries with neither,
                        // or with no value key, are dropped.
                        List<PhoneNumberDetailViewModel> list = new List<PhoneNumberDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("value"))
                            {
                                PhoneNumberDetailViewModel phone = new PhoneNumberDetailViewModel();
                                phone.Key = subitem.Key;
                                phone.Number = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                phone.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                // This one label string is replaced by the readable text other
                                // fax. It still came through the label branch, so it stays marked
                                // custom and exports as IT-other fax.
                                if (phone.Type == "_$!<OtherFAX>!$_")
                                {
                                    phone.Type = "other fax";
                                }
                                // Every entry from the label branch is marked custom. Export turns
                                // that into an IT- prefixed TYPE unless the label is one of the
                                // fixed phone names.
                                phone.IsComstomLabel = true;
                                list.Add(phone);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("value"))
                            {
                                PhoneNumberDetailViewModel phone = new PhoneNumberDetailViewModel();
                                phone.Key = subitem.Key;
                                phone.Number = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                phone.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                // Entries from type are built-in kinds. Export writes their type
                                // unchanged, apart from the fixed phone mappings.
                                phone.IsComstomLabel = false;
                                list.Add(phone);
                            }
                        }
                        // An empty list is stored as null, and the export checks treat null as no
                        // entries.
                        model.PhoneNumberList = list.Count() > 0 ? list : null;
                    }
                    //email: mails
                    else if (item.Key.Contains("Email Address"))
                    {
                        List<EmailDetailViewModel> list = new List<EmailDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            // Emails follow the same label-before-type rule as phone numbers, with
                            // no label translation.
                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("value"))
                            {
                                EmailDetailViewModel email = new EmailDetailViewModel();
                                email.Key = subitem.Key;
                                email.Email = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                email.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                email.IsComstomLabel = true;
                                list.Add(email);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("value"))
                            {
                                EmailDetailViewModel email = new EmailDetailViewModel();
                                email.Key = subitem.Key;
                                email.Email = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                email.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                email.IsComstomLabel = false;
                                list.Add(email);
                            }
                        }
                        model.EmailList = list.Count() > 0 ? list : null;
                    }
                    //address: addresses
                    else if (item.Key.Contains("Street Address"))
                    {
                        // An address needs only label or type. Each part is copied when present;
                        // missing parts keep their defaults.
                        List<StreetDetailViewModel> list = new List<StreetDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            if (subsubdict.ContainsKey("label"))
                            {
                                StreetDetailViewModel street = new StreetDetailViewModel();
                                street.Key = subitem.Key;
                                if (subsubdict.ContainsKey("street")) { street.Street = subsubdict["street"] != null ? subsubdict["street"].ToString() : ""; }
                                if (subsubdict.ContainsKey("country")) { street.Country = subsubdict["country"] != null ? subsubdict["country"].ToString() : ""; }
                                if (subsubdict.ContainsKey("city")) { street.City = subsubdict["city"] != null ? subsubdict["city"].ToString() : ""; }
                                if (subsubdict.ContainsKey("postal code")) { street.PostalCode = subsubdict["postal code"] != null ? subsubdict["postal code"].ToString() : ""; }
                                if (subsubdict.ContainsKey("state")) { street.State = subsubdict["state"] != null ? subsubdict["state"].ToString() : ""; }
                                // The label becomes the type for custom addresses; the built-in
                                // branch below reads type instead.
                                street.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                street.IsComstomLabel = true;
                                list.Add(street);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type"))
                            {
                                StreetDetailViewModel street = new StreetDetailViewModel();
                                street.Key = subitem.Key;
                                if (subsubdict.ContainsKey("street")) { street.Street = subsubdict["street"] != null ? subsubdict["street"].ToString() : ""; }
                                if (subsubdict.ContainsKey("country")) { street.Country = subsubdict["country"] != null ? subsubdict["country"].ToString() : ""; }
                                if (subsubdict.ContainsKey("city")) { street.City = subsubdict["city"] != null ? subsubdict["city"].ToString() : ""; }
                                if (subsubdict.ContainsKey("postal code")) { street.PostalCode = subsubdict["postal code"] != null ? subsubdict["postal code"].ToString() : ""; }
                                if (subsubdict.ContainsKey("state")) { street.State = subsubdict["state"] != null ? subsubdict["state"].ToString() : ""; }
                                street.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                street.IsComstomLabel = false;
                                list.Add(street);
                            }
                        }
                        model.StreetAddressList = list.Count() > 0 ? list : null;
                    }
                    //url: urls
                    else if (item.Key.Contains("URL"))
                    {
                        // URL entries follow the label-before-type rule and require a value key.
                        List<URLDetailViewModel> list = new List<URLDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("value"))
                            {
                                URLDetailViewModel url = new URLDetailViewModel();
                                url.Key = subitem.Key;
                                url.URL = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                url.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                url.IsComstomLabel = true;
                                list.Add(url);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("value"))
                            {
                                URLDetailViewModel url = new URLDetailViewModel();
                                url.Key = subitem.Key;
                                url.URL = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                url.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                url.IsComstomLabel = false;
                                list.Add(url);
                            }
                        }
                        model.URLList = list.Count() > 0 ? list : null;
                    }
                    //date: dates
                    else if (item.Key.Contains("Date"))
                    {
                        // Date entries also require a non-null value, because it is parsed with
                        // DateTime.Parse. Entries whose value is null are skipped rather than
                        // parsed.
                        List<DateDetailViewModel> list = new List<DateDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("value") && subsubdict["value"] != null)
                            {
                                DateDetailViewModel date = new DateDetailViewModel();
                                date.Key = subitem.Key;
                                // The value is parsed from its string form with the current
                                // culture.
                                date.Date = DateTime.Parse(subsubdict["value"].ToString());
                                date.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                date.IsComstomLabel = true;
                                list.Add(date);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("value") && subsubdict["value"] != null)
                            {
                                DateDetailViewModel date = new DateDetailViewModel();
                                date.Key = subitem.Key;
                                date.Date = DateTime.Parse(subsubdict["value"].ToString());
                                date.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                date.IsComstomLabel = false;
                                list.Add(date);
                            }
                        }
                        model.DateList = list.Count() > 0 ? list : null;
                    }
                    //im: ims
                    else if (item.Key.Contains("IM"))
                    {
                        // IM entries need user instead of value. This branch comes after the URL,
                        // address and date tests, so it gets only keys those did not claim.
                        List<IMDetailViewModel> list = new List<IMDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("user"))
                            {
                                IMDetailViewModel im = new IMDetailViewModel();
                                im.Key = subitem.Key;
                                // Service is optional in both branches; when absent it keeps the
                                // view model's default.
                                if (subsubdict.ContainsKey("service")) { im.Service = subsubdict["service"] != null ? subsubdict["service"].ToString() : ""; }
                                im.User = subsubdict["user"] != null ? subsubdict["user"].ToString() : "";
                                im.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                im.IsComstomLabel = true;
                                list.Add(im);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("user"))
                            {
                                IMDetailViewModel im = new IMDetailViewModel();
                                im.Key = subitem.Key;
                                im.User = subsubdict["user"] != null ? subsubdict["user"].ToString() : "";
                                im.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                if (subsubdict.ContainsKey("service")) { im.Service = subsubdict["service"] != null ? subsubdict["service"].ToString() : ""; }
                                im.IsComstomLabel = false;
                                list.Add(im);
                            }
                        }
                        model.IMList = list.Count() > 0 ? list : null;
                    }
                    //relatedname: relatednames
                    else if (item.Key.Contains("Related Name"))
                    {
                        List<RelatedNameDetailViewModel> list = new List<RelatedNameDetailViewModel>();
                        foreach (var subitem in subdict)
                        {
                            Dictionary<string, object> subsubdict = subitem.Value as Dictionary<string, object>;

                            // Related names use value as the name and follow the same
                            // label-before-type rule.
                            if (subsubdict.ContainsKey("label") && subsubdict.ContainsKey("value"))
                            {
                                RelatedNameDetailViewModel relatedName = new RelatedNameDetailViewModel();
                                relatedName.Key = subitem.Key;
                                relatedName.Name = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                relatedName.Type = subsubdict["label"] != null ? subsubdict["label"].ToString() : "";
                                relatedName.IsComstomLabel = true;
                                list.Add(relatedName);
                            }
                            //condition 2
                            else if (subsubdict.ContainsKey("type") && subsubdict.ContainsKey("value"))
                            {
                                RelatedNameDetailViewModel relatedName = new RelatedNameDetailViewModel();
                                relatedName.Key = subitem.Key;
                                relatedName.Name = subsubdict["value"] != null ? subsubdict["value"].ToString() : "";
                                relatedName.Type = subsubdict["type"] != null ? subsubdict["type"].ToString() : "";
                                relatedName.IsComstomLabel = false;
                                list.Add(relatedName);
                            }
                        }
                        model.RelatedNameList = list.Count() > 0 ? list : null;
                    }
                }
            }
            return model;
        }


        //interface method delete -----------------------------------------------------
        public void DeleteMethod()
        {
            //cloud check
            if (!iCloudOpend())
            {
                // PopCloudNotice shows a modal window on the calling thread, so DeleteMethod must
                // be called from the UI thread.
                PopCloudNotice();
                return;
            }
            // Takes the selection snapshot that DeleteEvent uses later.
            GetSelectedItems();
            if (selectedItems != null && selectedItems.Count > 0)
            {
                // Nothing is deleted unless the user confirms. Declining leaves selectedItems set
                // but unused.
                if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_Confirm")))
                {
                    TriggerDeleteEvent();
                }
            }
            else
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
            }
        }

        private void TriggerDeleteEvent()
        {
            // DeleteEvent is handed to the waiting window, and DeleteEvent closes that window when
            // it is done.
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(DeleteEvent),LanguageResManager.GetResourceValue("MSG_Delete_Wait"));
        }

        private void DeleteEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                // Checks the snapshot again because this runs later, on a worker thread.
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    // Only the keys are sent to the device, collected as List<object> because that
                    // is what Delete accepts.
                    List<object> removeIDlist = selectedItems.Select<ContactDetailViewModel, object>(n => n.Key).ToList();

                    try
                    {
                        // Rows are removed locally from selectedItems without re-querying the
                        // device, and only when Delete reports success.
                        if (Delete(removeIDlist))
                        {
                            RefreshUIAfterDelete();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteDebug("delete(event) contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                    }
                }

                // sender should be the waiting window's MessageViewModel. The window is closed
                // whether the delete succeeded, failed or was skipped.
                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Returns what DelContract reports, or false when any step throws. The session is closed
        /// on both paths.
        /// </summary>
        private bool Delete(List<object> IDlist)
        {
            bool result = false;
            try
            {
                contactManager.OpenMobileSync();
                result = contactManager.DelContract(IDlist);
                contactManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                result = false;
                contactManager.CloseMobileSync();
                LogMessager.WriteDebug("Delete contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Removes the deleted rows from ContactList one dispatcher call at a time, then sets the
        /// visibility pair from what remains. Example: deleting 2 of 5 rows leaves 3 and keeps the
        /// list visible; deleting all 5 shows the empty-state panel.
        /// </summary>
        private void RefreshUIAfterDelete()
        {
            //local viewmodel
            if (selectedItems != null && selectedItems.Count > 0)
            {
                foreach (var item in selectedItems)
                {
                    //Mutithreading UI
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // The Contains check skips rows that are no longer in the list, for
                        // example after a reload replaced its contents.
                        if (ContactList.Contains(item))
                        {
                            ContactList.Remove(item);
                        }
                    }));
                }
            }

            if (ContactList != null && ContactList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    NodataVisibility = Visibility.Hidden;
                    DataVisibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    NodataVisibility = Visibility.Visible;
                    DataVisibility = Visibility.Hidden;
                }));
            }
        }

        //interface method insert---------------------------------------------------
        public void Insert(Dictionary<string, object> addContactDic)
        {
            // Inserts a contact dictionary in one sync session. Failures are only logged, so the
            // caller gets no success signal. Import makes the same manager calls itself.
            try
            {
                contactManager.OpenMobileSync();
                contactManager.InsertContact(addContactDic);
                contactManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                contactManager.CloseMobileSync();
                LogMessager.WriteDebug("Insert contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the editor modally for a new contact. This method inserts nothing itself; in this
        /// class the insert runs through TriggerInsertEvent, which reads NeedAddedDic.
        /// </summary>
        public void InsertMethod()
        {
            //cloud check
            if (!iCloudOpend())
            {
                PopCloudNotice();
                return;
            }

            ContactModifyWindow Modifywindow = new ContactModifyWindow(this);
            MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                Modifywindow.Owner = mainWindow;
            }
            // Owner ties the dialog to the main window when there is one. Topmost keeps it above
            // other windows, and ShowDialog blocks until it closes.
            Modifywindow.Topmost = true;
            Modifywindow.ShowDialog();
        }


        /// <summary>
        /// Starts InsertEvent under a waiting window. NeedAddedDic must already hold the contact to
        /// add.
        /// </summary>
        public void TriggerInsertEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(InsertEvent), LanguageResManager.GetResourceValue("MSG_Insert_Wait"));
        }

        /// <summary>
        /// Inserts NeedAddedDic and then refreshes from the device on a worker thread, then closes
        /// the waiting window.
        /// </summary>
        private void InsertEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                try
                {
                    Insert(NeedAddedDic);
                    // Runs even if Insert logged a failure, because Insert does not rethrow; the
                    // list then shows what the device actually returns.
                    RefreshUIAfterInsert();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug("insert(event) contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Queries the device again and appends rows only for keys not already in ContactList;
        /// existing rows are neither updated nor removed. Example: with keys A and B shown and the
        /// device now returning A, B and C, only C is built and added.
        /// </summary>
        private void RefreshUIAfterInsert()
        {
            try
            {
                // Same session pattern as Load: a failure is logged and the existing AllPersionDic
                // content is used.
                contactManager.OpenMobileSync();
                contactManager.QueryAllContact();
                contactManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                contactManager.CloseMobileSync();
                LogMessager.WriteDebug("After inserting to query contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }

            AllContactDic = contactManager.AllPersionDic;
            if (AllContactDic != null && AllContactDic.Count > 0)
            {
                // The list of shown keys is read from the bound collection on this worker thread,
                // before any new row is added.
                List<string> idList = ContactList.Select(x => x.Key).ToList();
                if (idList == null)
                {
                    idList = new List<string>();
                }

                foreach (var item in AllContactDic)
                {
                    if (idList != null && idList.Contains(item.Key))
                    {
                        continue;
                    }

                    Dictionary<string, object> dict = item.Value as Dictionary<string, object>;

                    // Each new row is built and added on the UI thread. The first addition shows
                    // the list panel if it was hidden.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ContactDetailViewModel model = GetContent(item.Key, dict);

                        if (DataVisibility == Visibility.Hidden)
                        {
                            NodataVisibility = Visibility.Hidden;
                            DataVisibility = Visibility.Visible;
                        }

                        ContactList.Add(model);
                    }));
                }
            }

            // The final pair covers the case where nothing was shown and nothing was added.
            if (ContactList != null && ContactList.Count > 0)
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

        //interface method modify-----------------------------------------------------
        public void ModifyMethod()
        {
            //cloud check
            if (!iCloudOpend())
            {
                PopCloudNotice();
                return;
            }

            // Modify works on the single selectedItem, not on the multi-row IsSelected snapshot.
            if (selectedItem == null)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
            }
            else
            {
                // This overload receives the selected row as well as this view model.
                ContactModifyWindow Modifywindow = new ContactModifyWindow(this, selectedItem);
                MainWindow mainWindow = MainWindowManager.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    Modifywindow.Owner = mainWindow;
                }
                Modifywindow.Topmost = true;
                Modifywindow.ShowDialog();
            }
        }

        /// <summary>
        /// ModifyEvent reads selectedItem and NeedAddedDic, so both must be set before this is
        /// called.
        /// </summary>
        public void TriggerModifyEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ModifyEvent), LanguageResManager.GetResourceValue("MSG_Modify_Wait"));
        }

        private void ModifyEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                // The change is applied only when NeedAddedDic contains the selected contact's
                // key. Otherwise the waiting window just closes and the device is not called.
                if (selectedItem != null && NeedAddedDic != null && NeedAddedDic.ContainsKey(selectedItem.Key))
                {
                    try
                    {
                        // The new state goes first and the row's OriginalDic second, as the old
                        // state. The refresh runs even if Modify logged an error.
                        Modify(NeedAddedDic, selectedItem.OriginalDic);
                        RefreshUIAfterModify();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteDebug("modify(event) contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                    }
                }

                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Opens a sync session, passes the new and old dictionaries to ModifyContact, and closes
        /// the session on success and on failure. Errors are only logged.
        /// </summary>
        private void Modify(Dictionary<string, object> newcontactDic, Dictionary<string, object> oldcontactDic)
        {
            try
            {
                contactManager.OpenMobileSync();
                contactManager.ModifyContact(newcontactDic, oldcontactDic);
                contactManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                contactManager.CloseMobileSync();
                LogMessager.WriteDebug("After inserting to query contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Queries all contacts again and replaces only the selected row with a freshly built one
        /// at the same index. It then marks that row selected again so the selection survives the
        /// replacement.
        /// </summary>
        private void RefreshUIAfterModify()
        {
            if (selectedItem != null)
            {
                try
                {
                    contactManager.OpenMobileSync();
                    contactManager.QueryAllContact();
                    contactManager.CloseMobileSync();
                }
                catch (Exception ex)
                {
                    contactManager.CloseMobileSync();
                    LogMessager.WriteDebug("After modifying to query contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                // Other contacts in the fresh result are ignored here; only the matching key is
                // rebuilt.
                AllContactDic = contactManager.AllPersionDic;
                if (AllContactDic != null && AllContactDic.Count > 0)
                {
                    foreach (var item in AllContactDic)
                    {
                        if (selectedItem.Key == item.Key)
                        {
                            Dictionary<string, object> dict = item.Value as Dictionary<string, object>;
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ContactDetailViewModel model = GetContent(item.Key, dict);

                                // Finds the index of the row with the same key. First requires
                                // that row to still be in ContactList.
                                int i = ContactList.Where(d => d.Key == item.Key).Select(d => ContactList.IndexOf(d)).First();
                                // Index assignment raises a Replace change, so the row keeps its
                                // place in the list.
                                ContactList[i] = model;
                                ContactList[i].IsSelected = true;
                            }));
                            // Keys in the dictionary are unique, so the loop stops after its one
                            // match.
                            break;
                        }
                    }
                }
            }
        }

        //interface method export-----------------------------------------------------
        public void ExportMethod()
        {
            //cloud check
            if (!iCloudOpend())
            {
                PopCloudNotice();
                return;
            }

            // Export uses the IsSelected snapshot, so several rows can be written to one file.
            GetSelectedItems();
            if (selectedItems == null || selectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
            }
            else
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Vcf File(*.vcf)|*.vcf";
                // The suggested name is Contact( followed by today's date as year-month-day and a
                // closing parenthesis. The filter supplies the .vcf extension.
                saveFileDialog.FileName = "Contact(" + DateTime.Now.ToString("yyyy-MM-dd") + ")";

                // ShowDialog returns a nullable bool. Cancel returns false, and nothing is
                // exported or stored.
                if (saveFileDialog.ShowDialog() == true)
                {
                    exportpath = saveFileDialog.FileName;
                    TriggerExportEvent();
                }
            }
        }

        private void TriggerExportEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ExportEvent), LanguageResManager.GetResourceValue("MSG_Export_Wait"));
        }

        /// <summary>
        /// Writes the file on a worker thread from the selectedItems snapshot and exportpath, then
        /// closes the waiting window.
        /// </summary>
        private void ExportEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                try
                {
                    // Export logs its own write errors. This catch sees only exceptions raised
                    // while building the text.
                    Export(selectedItems, exportpath);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug("Export contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Writes the vCard file for selectedItems to the given path. Then, when path and dic are
        /// both non-empty, it also writes dic with PListReadWrite.writeBinary to that same path.
        /// exportpath is not read here.
        /// </summary>
        private void ExportToCsv(string path, Dictionary<string, object> dic)
        {
            Export(selectedItems, path);

            if (path != null && !string.IsNullOrEmpty(path) && dic != null && dic.Count > 0)
            {
                PListReadWrite.writeBinary(dic, path);
            }
        }

        /// <summary>
        /// Builds one vCard 3.0 block per row, in list order, and writes them all to path in one
        /// call. Nothing is written when the list or the path is null or empty. A write failure is
        /// logged, not thrown.
        /// </summary>
        private void Export(List<ContactDetailViewModel> modelList, string path)
        {
            if (modelList != null && modelList.Count > 0 && path != null && !string.IsNullOrEmpty(path))
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (ContactDetailViewModel model in modelList)
                {
                    //base
                    stringBuilder.AppendLine("BEGIN:VCARD");
                    stringBuilder.AppendLine("VERSION:3.0");
                    stringBuilder.AppendLine("FN;CHARSET=utf-8:" + model.FullName);
                    // Components are written in the vCard order last, first, middle. ContactHelper
                    // reads N in this same order for a round trip to keep the names.
                    stringBuilder.AppendLine("N;CHARSET=utf-8:" + model.LastName + ";" + model.FirstName + ";" + model.MiddleName);

                    // Birthdate is nullable. Only its date part is written, as year-month-day.
                    if (model.Birthdate != null)
                    {
                        stringBuilder.AppendLine("BDAY:" + model.Birthdate.Value.ToString("yyyy-MM-dd"));
                    }

                    if (!string.IsNullOrEmpty(model.Notes))
                    {
                        stringBuilder.AppendLine("NOTE;CHARSET=utf-8:" + model.Notes);
                    }

                    // Department is written only together with a company; a row with a department
                    // but no company gets no ORG line.
                    if (!string.IsNullOrEmpty(model.Company))
                    {
                        stringBuilder.AppendLine("ORG;CHARSET=utf-8:" + model.Company + ";" + model.Department);
                    }

                    if (!string.IsNullOrEmpty(model.JobTitle))
                    {
                        stringBuilder.AppendLine("TITLE;CHARSET=utf-8:" + model.JobTitle);
                    }

                    if (model.PhoneNumberList != null && model.PhoneNumberList.Count > 0)
                    {
                        foreach (PhoneNumberDetailViewModel phone in model.PhoneNumberList)
                        {
                            // Well-known phone types map to vCard TYPE values, compared in lower
                            // case. Other custom labels get an IT- prefix, and other built-in
                            // types pass through unchanged. The fixed mappings are tested first,
                            // so a custom label spelled mobile still becomes cell. Example: Mobile
                            // gives TEL;TYPE=cell:number, home fax gives TEL;TYPE=home;fax:number,
                            // and a custom label Gym gives TEL;TYPE=IT-Gym:number.
                            string type = phone.Type;
                            if (phone.Type.ToLower() == "mobile")
                            {
                                type = "cell";
                            }
                            else if (phone.Type.ToLower() == "home fax")
                            {
                                type = "home;fax";
                            }
                            else if (phone.Type.ToLower() == "work fax")
                            {
                                type = "work;fax";
                            }
                            else if (phone.Type.ToLower() == "main")
                            {
                                type = "pref";
                            }
                            else if (phone.Type.ToLower() == "iphone")
                            {
                                type = "IT-iphone";
                            }
                            else if (phone.IsComstomLabel)
                            {
                                type = "IT-" + phone.Type;
                            }
                            stringBuilder.AppendLine("TEL;TYPE=" + type + ":" + phone.Number);
                        }
                    }

                    if (model.EmailList != null && model.EmailList.Count > 0)
                    {
                        foreach (EmailDetailViewModel email in model.EmailList)
                        {
                            string type = email.Type;
                            // Emails, URLs, addresses, IMs, related names and dates have no fixed
                            // mappings. Custom labels get the IT- prefix and built-in types are
                            // written unchanged.
                            if (email.IsComstomLabel)
                            {
                                type = "IT-" + email.Type;
                            }
                            stringBuilder.AppendLine("EMAIL;TYPE=" + type + ":" + email.Email);
                        }
                    }

                    if (model.URLList != null && model.URLList.Count > 0)
                    {
                        foreach (URLDetailViewModel url in model.URLList)
                        {
                            string type = url.Type;
                            if (url.IsComstomLabel)
                            {
                                type = "IT-" + url.Type;
                            }
                            stringBuilder.AppendLine("URL;TYPE=" + type + ":" + url.URL);
                        }
                    }

                    if (model.StreetAddressList != null && model.StreetAddressList.Count > 0)
                    {
                        foreach (StreetDetailViewModel street in model.StreetAddressList)
                        {
                            string type = street.Type;
                            if (street.IsComstomLabel)
                            {
                                type = "IT-" + street.Type;
                            }
                            // ADR components follow the vCard order, with post office box and
                            // extended address left empty, then street, city, state, postal code
                            // and country. Example: built-in type home, street Main St and city
                            // Springfield, all other parts empty, gives ADR;TYPE=home:;;Main
                            // St;Springfield;;;
                            stringBuilder.AppendLine("ADR;TYPE=" + type + ":;;" + street.Street + ";" + street.City + ";" + street.State + ";" + street.PostalCode + ";" + street.Country);
                        }
                    }

                    if (model.IMList != null && model.IMList.Count > 0)
                    {
                        foreach (IMDetailViewModel im in model.IMList)
                        {
                            string type = im.Type;
                            if (im.IsComstomLabel)
                            {
                                type = "IT-" + im.Type;
                            }
                            // The IM service is written as an extra parameter after TYPE and the
                            // user name as the value. Example: built-in type work, service svc and
                            // user u1 give X-IM;TYPE=work;svc:u1.
                            stringBuilder.AppendLine("X-IM;TYPE=" + type + ";" + im.Service + ":" + im.User);
                        }
                    }

                    if (model.RelatedNameList != null && model.RelatedNameList.Count > 0)
                    {
                        foreach (RelatedNameDetailViewModel relatedName in model.RelatedNameList)
                        {
                            string type = relatedName.Type;
                            if (relatedName.IsComstomLabel)
                            {
                                type = "IT-" + relatedName.Type;
                            }
                            stringBuilder.AppendLine("X-RELATION;TYPE=" + type + ":" + relatedName.Name);
                        }
                    }

                    if (model.DateList != null && model.DateList.Count > 0)
                    {
                        foreach (DateDetailViewModel date in model.DateList)
                        {
                            // Entries without a date value are skipped; the others are written as
                            // year-month-day.
                            if (date.Date != null)
                            {
                                string type = date.Type;
                                if (date.IsComstomLabel)
                                {
                                    type = "IT-" + date.Type;
                                }
                                stringBuilder.AppendLine("X-DATE;TYPE=" + type + ":" + date.Date.Value.ToString("yyyy-MM-dd"));
                            }
                        }
                    }

                    stringBuilder.AppendLine("END:VCARD");
                }

                try
                {
                    // UTF8Encoding(false) writes no byte-order mark. Any existing file at path is
                    // overwritten.
                    File.WriteAllText(path, stringBuilder.ToString(), new UTF8Encoding(false));
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug("Export contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }
            }
        }

        public void ImportMethod()
        {
            //cloud check
            if (!iCloudOpend())
            {
                PopCloudNotice();
                return;
            }
            
            // Cleared first, so a cancelled dialog or an unreadable file cannot leave data from an
            // earlier insert or modify to be imported.
            NeedAddedDic = null;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "VCF File(*.vcf)|*.vcf";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                // ContactHelper parses the chosen file into rows and then converts them into the
                // dictionary that Import passes to InsertContact. A failure in either step is
                // logged and treated as an invalid file.
                ContactHelper helper = new ContactHelper(openFileDialog.FileName);
                List<ContactDetailViewModel> viewmodelList = null;
                try
                {
                    viewmodelList = helper.Read();
                }
                catch (Exception ex)
                {
                    viewmodelList = null;
                    LogMessager.WriteDebug("Read import contact file error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                // An empty parse and a parse error both end in the same invalid-file notice.
                if (viewmodelList != null && viewmodelList.Count > 0)
                {
                    Dictionary<string, object> dic = null;
                    try
                    {
                        dic = helper.BuildTopDic(viewmodelList);
                    }
                    catch (Exception ex)
                    {
                        dic = null;
                        LogMessager.WriteDebug("Build import contact Dic file error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                    }
                    if (dic != null && dic.Count > 0)
                    {
                        // The built dictionary is stored before the waiting window starts
                        // ImportEvent, which reads it from this field.
                        NeedAddedDic = dic;
                        TriggerImportEvent();
                    }
                    else
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_File_Invalid"));
                    }
                }
                else
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_File_Invalid"));
                }
            }
        }

        private void TriggerImportEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ImportEvent), LanguageResManager.GetResourceValue("MSG_Import_Wait"));
        }

        /// <summary>
        /// Runs the import on a worker thread and always closes the waiting window afterwards;
        /// Import already logs its own device errors.
        /// </summary>
        private void ImportEvent(object sender)
        {
            Thread th = new Thread(delegate ()
            {
                try
                {
                    Import(NeedAddedDic);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug("Import contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                MessageViewModel model = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    model.MessageViewObject.Close();
                }));
            });
            th.Start();
        }

        /// <summary>
        /// Inserts the whole imported dictionary in one sync session, then appends any new keys
        /// through RefreshUIAfterInsert. The refresh still runs if the insert was logged as failed,
        /// so the list matches what the device returns.
        /// </summary>
        private void Import(Dictionary<string, object> dic)
        {
            if (dic != null && dic.Count > 0)
            {
                try
                {
                    contactManager.OpenMobileSync();
                    contactManager.InsertContact(dic);
                    contactManager.CloseMobileSync();
                }
                catch (Exception ex)
                {
                    contactManager.CloseMobileSync();
                    LogMessager.WriteDebug("Import(insert) contact error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                }

                RefreshUIAfterInsert();
            }
        }

        //private method to get all selected contact
        private void GetSelectedItems()
        {
            // Snapshot of the rows checked right now; later checkbox changes do not alter this
            // list.
            selectedItems = ContactList.Where(c => c.IsSelected).ToList();
        }

        /// <summary>
        /// Gate for every user action. With no manager it returns false and makes no device call.
        /// Otherwise it opens a session, returns the answer of CheckContactValid and closes the
        /// session.
        /// </summary>
        public bool iCloudOpend()
        {
            bool result = false;
            if (contactManager == null)
            {
                return result;
            }
            contactManager.OpenMobileSync();
            result = contactManager.CheckContactValid();
            contactManager.CloseMobileSync();

            return result;
        }

        /// <summary>
        /// Clears the list and shows the empty-state panel first, so no old contacts stay visible,
        /// then blocks on a modal contact-type iCloudWindow. It creates a window, so it must run on
        /// the UI thread.
        /// </summary>
        private void PopCloudNotice()
        {
            if (ContactList != null && ContactList.Count() > 0)
            {
                ContactList.Clear();
            }

            DataVisibility = Visibility.Hidden;
            NodataVisibility = Visibility.Visible;

            iCloudWindow icloudwindow = new iCloudWindow(iCloudType.Contact);
            MainWindow mw = MainWindowManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                icloudwindow.Owner = mw;
            }
            icloudwindow.ShowDialog();

            // Continuing restarts LoadMethod, which runs the cloud check again and shows this
            // notice again if the check still fails.
            if (icloudwindow.IsContinue)
            {
                LoadMethod();
            }
        }
    }
}
