/*
 * Shows and edits the calendar events of a connected device. A Calendar_Manager reads the events,
 * each raw event dictionary becomes a CalendarDetailViewModel row, and the user can delete, edit,
 * insert the record built by GetEventDic, or export the selected rows to CSV. Each public action
 * first checks the device with iCloudOpend. It then shows a refresh or waiting window whose
 * callback starts a worker thread. That thread wraps every device call in OpenMobileSync and
 * CloseMobileSync and closes the window through the dispatcher at the end. Shared fields such as
 * selectedItems, selectedItem, loacalpath, needaddDic and the modify* strings carry data from the
 * UI step to the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.MessageInformation;
using System.IO;
using Microsoft.Win32;
using ToolsHelper.SysLog;
using PhoneBrowseUI.View;
using PhoneBrowseUI.View.Windows;
using PhoneBrowseUI.View.Windows.MessageModifyWindow;
using System.Collections.ObjectModel;


namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// Holds the list state bound by the calendar view and the commands that change it;
    /// CalenderList and the two visibility flags raise change notifications through
    /// OnPropertyChanged from ViewModelBase.
    /// </summary>
    public class CalendarViewModel:ViewModelBase
    {
        /// <summary>
        /// Created once in the constructor for the given pod and used for every device call; each
        /// use opens mobile sync, runs one operation and closes it again, also on the catch paths.
        /// </summary>
        private Calendar_Manager calendarManager;
        /// <summary>
        /// Export target chosen in ExportMethod and read later by the export worker thread; it is
        /// set to empty when the chosen file could not be replaced.
        /// </summary>
        private string loacalpath = "";
        /// <summary>
        /// Also read by GetContent for the device's offset from UTC.
        /// </summary>
        public CalrivioPodLib.IPod pod;
        #region Model

        /// <summary>
        /// Edited values for the selected event; ModifyEvent passes them to Modify in the order
        /// summary, description, URL, location when its worker runs, so they must be set before
        /// TriggerModifyEvent is called.
        /// </summary>
        public string modifySummary = "";
        public string modifyLocation = "";
        public string modifyURL = "";
        public string modifyDescrib = "";
        //all calendars query from iOS device.
        private Dictionary<string, object> AllCalenderDic;
        /// <summary>
        /// Starts as an empty collection rather than null, so GetInfor normally takes the Clear
        /// path instead of creating a new one.
        /// </summary>
        private ObservableCollection<CalendarDetailViewModel> _calenderList = new ObservableCollection<CalendarDetailViewModel> { };
        public ObservableCollection<CalendarDetailViewModel> CalenderList
        {
            get { return _calenderList; }
            set
            {
                // Replacing the whole collection raises CalenderList so bindings move to the new
                // instance; single adds and removes are announced by the collection itself.
                _calenderList = value;
                OnPropertyChanged("CalenderList");
            }
        }
        /// <summary>
        /// NodataVisibility and DataVisibility are always set as a pair with opposite values; both
        /// start Hidden, so neither panel shows until a load, a delete or the cloud prompt decides.
        /// </summary>
        private Visibility _nodataVisibility = Visibility.Hidden;
        public Visibility NodataVisibility
        {
            get
            {
                return _nodataVisibility;
            }
            set
            {
                _nodataVisibility = value;
                OnPropertyChanged("NodataVisibility");
            }
        }
        private Visibility _dataVisibility = Visibility.Hidden;
        public Visibility DataVisibility
        {
            get { return _dataVisibility; }
            set
            {
                _dataVisibility = value;
                OnPropertyChanged("DataVisibility");
            }
        }
        /// <summary>
        /// Single row read by ModifyMethod and the modify worker; GetSelectedItems does not assign
        /// it, so it is used as it stands.
        /// </summary>
        public CalendarDetailViewModel selectedItem;
        /// <summary>
        /// Snapshot of the rows whose IsSelected is true, taken by GetSelectedItems when delete or
        /// export starts; the worker threads use this snapshot, not the live list.
        /// </summary>
        public List<CalendarDetailViewModel> selectedItems;
        #endregion

        #region Method
        /// <summary>
        /// Records handed to InsertCalendars by the insert worker; InsertMethod fills it from
        /// GetEventDic just before the waiting window is shown.
        /// </summary>
        public Dictionary<string, object> needaddDic;
        public CalendarViewModel(CalrivioPodLib.IPod pod)
        {
            this.pod = pod;
            this.calendarManager = new Calendar_Manager(pod);
        }

        /// <summary>
        /// Entry point for loading. The device check runs on the caller's thread, and a thread is
        /// started only when it passes. That thread goes back to the dispatcher to show the refresh
        /// window, whose callback is LoadEvent. When the check fails, PopCloudWindow clears the
        /// list and may call LoadMethod again.
        /// </summary>
        public void LoadMethod()
        {
            if (iCloudOpend())
            {
                System.Threading.Thread loadThread = new System.Threading.Thread(() => { TriggerLoadEvent(); });
                loadThread.Start();
            }
            else
            {
                PopCloudWindow();
            }
        }
        /// <summary>
        /// Showing the window has to happen on the UI thread, so the thread started by LoadMethod
        /// goes through the dispatcher.
        /// </summary>
        private void TriggerLoadEvent()
        {
            Application.Current.Dispatcher.Invoke(
              new Action(() =>
              {
                  CommonTool.PopRefreshWindow(new MessageViewModel.RefreshEventHandler(LoadEvent));
              })
            );
        }
        /// <summary>
        /// Callback of the refresh window, with that window's MessageViewModel as sender. Load runs
        /// on a new thread, and the window is then closed on the UI thread whether Load returned
        /// normally or threw.
        /// </summary>
        private void LoadEvent(object sender)
        {
            Thread loadThread = new Thread(() =>
            {
                try
                {
                    Load();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug(String.Format("Load(event) calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      messageviewmodel.MessageViewObject.Close();
                  })
                );
            });
            loadThread.Start();
        }
        /// <summary>
        /// Query failures are logged and control still falls through to GetInfor, which then works
        /// on whatever AllCalendarsDic holds at that point.
        /// </summary>
        private void Load()
        {
            try
            {
                // CloseMobileSync appears on both the success path and the catch path, so the sync
                // session is ended either way.
                calendarManager.OpenMobileSync();

                calendarManager.QueryAllCalendars();
                calendarManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                calendarManager.CloseMobileSync();
                LogMessager.WriteDebug(String.Format("Query calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            AllCalenderDic = calendarManager.AllCalendarsDic;
            GetInfor();
        }
        /// <summary>
        /// Rebuilds CalenderList from AllCalenderDic on the worker thread. Every collection change
        /// and visibility change is sent to the dispatcher because the collection is bound to the
        /// view.
        /// </summary>
        private void GetInfor()
        {
            if (CalenderList == null)
                CalenderList = new ObservableCollection<CalendarDetailViewModel>();
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { CalenderList.Clear(); }));
            }
            if (AllCalenderDic != null && AllCalenderDic.Count > 0)
            {
                foreach (var item in AllCalenderDic)
                {
                    // Per-calendar flag: the first event added for each calendar switches the
                    // panels to the data view, so the list appears while later events are still
                    // being added.
                    bool hasshowData = false;
                    var value = item.Value as Dictionary<string, object>;
                    string key = "com.apple.calendars.Event";
                    if (value.ContainsKey(key))
                    {
                        var obj = value[key] as Dictionary<string, object>;
                        if (obj != null && obj.Count > 0)
                        {
                            foreach (var calenderitem in obj)
                            {
                                // Each event is converted off the UI thread and only the Add goes
                                // through the dispatcher; Invoke waits for completion, so rows
                                // arrive in the order the dictionaries enumerate.
                                CalendarDetailViewModel contactinfor = GetContent(calenderitem.Key.ToString(), calenderitem.Value);
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (!hasshowData)
                                    {
                                        hasshowData = true;
                                        NodataVisibility = Visibility.Hidden;
                                        DataVisibility = Visibility.Visible;
                                    };
                                    CalenderList.Add(contactinfor);
                                }));
                            }
                        }
                    }
                }
            }
            // Final check also covers calendars that had no events: an empty result shows the
            // no-data panel.
            if (CalenderList != null && CalenderList.Count > 0)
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
        /// Maps one raw event dictionary to a row. id is the event key and is also matched against
        /// the owner lists of alarm and recurrence records. A missing key leaves the
        /// CalendarDetailViewModel default, and a null text value becomes an empty string.
        /// </summary>
        private CalendarDetailViewModel GetContent(string id, object obj)
        {
            CalendarDetailViewModel calendardetail = new CalendarDetailViewModel();
            calendardetail.Key = id;
            var v = obj as Dictionary<string, object>;
            if (v != null && v.Count > 0)
            {
                if (v.ContainsKey("description"))
                {
                    calendardetail.Describle = v["description"] != null ? v["description"].ToString() : "";
                }
                if (v.ContainsKey("all day"))
                {
                    // The value is read: true or 1 marks the event as all-day; false, 0 or null
                    // leave it timed.
                    calendardetail.Allday = Convert.ToBoolean(v["all day"]);
                }
                if (v.ContainsKey("start date"))
                {
                    var startDate = v["start date"];
                    if (startDate != null)
                    {
                        // The device offset is added as seconds to the stored time. For example,
                        // an offset of 28800 and a stored start of 02:00 give 10:00; a negative
                        // offset moves the time earlier.
                        long gmttimespan = this.pod.DeviceInfo.TimeZoneOffsetFromUTC;
                        DateTime dstartate = Convert.ToDateTime(startDate);
                        DateTime dtim = dstartate.AddSeconds(gmttimespan);
                        calendardetail.StartTime = dtim;
                    }
                    else
                    {
                        calendardetail.StartTime = null;
                    }

                }
                // The end date gets the same offset rule as the start date, and a null value
                // clears EndTime.
                if (v.ContainsKey("end date"))
                {
                    var endDate = v["end date"];
                    if (endDate != null)
                    {
                        long gmttimespan = this.pod.DeviceInfo.TimeZoneOffsetFromUTC;
                        DateTime dtim = Convert.ToDateTime(endDate).AddSeconds(gmttimespan); ;
                        calendardetail.EndTime = dtim;
                    }
                    else
                        calendardetail.EndTime = null;

                }
                if (v.ContainsKey("summary"))
                {
                    calendardetail.Summary = v["summary"] != null ? v["summary"].ToString() : "";
                }
                if (v.ContainsKey("location"))
                {
                    calendardetail.Location = v["location"] != null ? v["location"].ToString() : "";
                }
                if (v.ContainsKey("url"))
                {
                    calendardetail.Url = v["url"] != null ? v["url"].ToString() : "";
                }
                // Collects at most two alarms for this event into Alarm1 and Alarm2, following the
                // enumeration order of the alarm records.
                if (v.ContainsKey("com.apple.calendars.DisplayAlarm") && v["com.apple.calendars.DisplayAlarm"] != null)
                {
                    var alarmVal = v["com.apple.calendars.DisplayAlarm"] as Dictionary<string, object>;
                    if (alarmVal != null && alarmVal.Count > 0)
                    {
                        // k counts the alarms already taken for this event and picks the target
                        // slot; the check at the top of the outer loop stops it once two are
                        // found.
                        int k = 0;
                        var alarmitemVal = new Dictionary<string, object>();
                        foreach (var item in alarmVal)
                        {
                            if (k >= 2)
                            {
                                break;
                            }
                            alarmitemVal = item.Value as Dictionary<string, object>;
                            if (alarmitemVal != null && alarmitemVal.ContainsKey("owner") && alarmitemVal["owner"] != null)
                            {
                                var owner = alarmitemVal["owner"] as List<Object>;
                                if (owner != null && owner.Count > 0)
                                {
                                    foreach (var subitem in owner)
                                    {
                                        // Example: record A has another owner id, record B has
                                        // owner id with triggerduration -1800, and record C has
                                        // owner id with -86400. The result is Alarm1 = -1800 and
                                        // Alarm2 = -86400, and later records are not examined. A
                                        // matching record without triggerduration is passed over
                                        // without using a slot.
                                        if (subitem.ToString() == id)
                                        {

                                            if (!alarmitemVal.ContainsKey("triggerduration") || alarmitemVal["triggerduration"] == null)
                                                break;

                                            // triggerduration is parsed from its text form, so
                                            // only an integer value gets through long.Parse.
                                            if (k == 0)
                                                calendardetail.Alarm1 = long.Parse(alarmitemVal["triggerduration"].ToString());
                                            else if (k == 1)
                                                calendardetail.Alarm2 = long.Parse(alarmitemVal["triggerduration"].ToString());
                                            k++;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                // Takes the first recurrence record whose owner list contains this event and that
                // has a frequency; isAlreadly stops the outer loop after that record.
                if (v.ContainsKey("com.apple.calendars.Recurrence") && v["com.apple.calendars.Recurrence"] != null)
                {
                    var repeatVal = v["com.apple.calendars.Recurrence"] as Dictionary<string, object>;
                    if (repeatVal != null && repeatVal.Count > 0)
                    {
                        bool isAlreadly = false;
                        var repeatitemVal = new Dictionary<string, object>();
                        foreach (var item in repeatVal)
                        {
                            if (isAlreadly)
                            {
                                break;
                            }
                            repeatitemVal = item.Value as Dictionary<string, object>;
                            if (repeatitemVal != null && repeatitemVal.ContainsKey("owner") && repeatitemVal["owner"] != null)
                            {
                                var owner = repeatitemVal["owner"] as List<Object>;
                                if (owner != null && owner.Count > 0)
                                {
                                    foreach (var subitem in owner)
                                    {
                                        if (subitem.ToString() == id)
                                        {

                                            if (!repeatitemVal.ContainsKey("frequency") || repeatitemVal["frequency"] == null)
                                                break;

                                            calendardetail.Frequency = repeatitemVal["frequency"].ToString();
                                            // A weekly recurrence whose interval reads as the text
                                            // "2" is shown as "every 2 weeks"; any other interval
                                            // keeps the raw frequency text.
                                            if (calendardetail.Frequency == "weekly" && repeatitemVal.ContainsKey("interval") && repeatitemVal["interval"].ToString() == "2")
                                            {
                                                calendardetail.Frequency = "every 2 weeks";
                                            }
                                            isAlreadly = true;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            return calendardetail;
        }
        /// <summary>
        /// Checks the device, snapshots the selection and asks for confirmation before any device
        /// call; an empty selection shows a notice and stops.
        /// </summary>
        public void DeleteMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }
            GetSelectedItems();
            if (selectedItems == null || selectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_Confirm")))
            {
                TriggerDeleteEvent();
            }
        }
        private void TriggerDeleteEvent()
        {
            // The waiting window calls DeleteEvent with its own view model as sender.
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(DeleteEvent), LanguageResManager.GetResourceValue("MSG_Delete_Wait"));
        }
        /// <summary>
        /// Runs the device delete on a worker thread; the waiting window is closed on the UI thread
        /// afterwards in every case, including an empty selection or an exception.
        /// </summary>
        private void DeleteEvent(object sender)
        {
            Thread deleteThread = new Thread(() =>
            {
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    try
                    {
                        // Only the event keys go to the device; the row objects stay in
                        // selectedItems for the local removal afterwards.
                        List<object> list = selectedItems.Select(n => (object)n.Key).ToList();
                        // Rows are removed locally only when the device call succeeded.
                        if (Delete(list))
                        {
                            RefreshUIAfterDelete();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteDebug(String.Format("delete(event) calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }

                }
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      messageviewmodel.MessageViewObject.Close();
                  })
                );
            });
            deleteThread.Start();
        }
        /// <summary>
        /// Returns the result of DelCalendars, or false when the open, delete or close step throws.
        /// </summary>
        private bool Delete(List<object> IDlist)
        {
            bool flag = false;
            try
            {
                calendarManager.OpenMobileSync();
                flag = calendarManager.DelCalendars(IDlist);
                calendarManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                flag = false;
                // Close is repeated here so the sync session is ended even when opening or
                // deleting throws.
                calendarManager.CloseMobileSync();
                LogMessager.WriteDebug(String.Format("Delete calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            return flag;
        }

        /// <summary>
        /// Removes each deleted row from CalenderList through its own dispatcher call, then sets
        /// the panels from the remaining count, so an empty list shows the no-data panel.
        /// </summary>
        private void RefreshUIAfterDelete()
        {
            if (selectedItems != null && selectedItems.Count > 0)
            {
                foreach (CalendarDetailViewModel item in selectedItems)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (CalenderList.Contains(item))
                        {
                            CalenderList.Remove(item);
                        }
                    }));
                }
            }
            if (CalenderList != null && CalenderList.Count > 0)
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
        /// Unlike delete and export, this checks selectedItem rather than the selectedItems
        /// snapshot it has just refreshed. The edit window receives this view model and is shown
        /// modally, owned by the main window when one exists, so the method returns only after that
        /// window closes.
        /// </summary>
        public void ModifyMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }
            GetSelectedItems();
            if (selectedItem == null)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            CalendarModifyWindow calendarWin = new CalendarModifyWindow(this);
            MainWindow mainwinObject = MainWindowManager.getInstence().MainWindowObject;
            if (mainwinObject != null)
                calendarWin.Owner = mainwinObject;
            calendarWin.Topmost = true;//all the time in top
            calendarWin.ShowDialog();
        }
        /// <summary>
        /// Public so the edit window can start the change; the worker reads the modify* fields at
        /// the moment it runs.
        /// </summary>
        public void TriggerModifyEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ModifyEvent), LanguageResManager.GetResourceValue("MSG_Modify_Wait"));
        }
        /// <summary>
        /// Runs the change and the row refresh on a worker thread, then closes the waiting window
        /// on the UI thread in every case.
        /// </summary>
        private void ModifyEvent(object sender)
        {
            Thread modifyThread = new Thread(() =>
            {
                if (selectedItem != null)
                {
                    try
                    {
                        // Modify logs and swallows its own exceptions, so RefreshUIAfterModify
                        // runs whether or not the change reached the device.
                        Modify(modifySummary, modifyDescrib, modifyURL, modifyLocation, selectedItem.Key);
                        RefreshUIAfterModify();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteDebug(String.Format("modify(event) calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }

                }
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      messageviewmodel.MessageViewObject.Close();
                  })
                );
            });
            modifyThread.Start();

        }
        private void Modify(string title, string description, string url, string location, string key)
        {
            try
            {
                calendarManager.OpenMobileSync();
                calendarManager.ModifyCalendar(title, description, url, location, key);
                calendarManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                calendarManager.CloseMobileSync();
                LogMessager.WriteDebug(String.Format("Modify calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Queries the device again and replaces only the edited row, keeping its position and
        /// selection, instead of rebuilding the whole list.
        /// </summary>
        private void RefreshUIAfterModify()
        {
            if (selectedItem != null)
            {
                try
                {
                    calendarManager.OpenMobileSync();
                    calendarManager.QueryAllCalendars();
                    calendarManager.CloseMobileSync();
                }
                catch (Exception ex)
                {
                    calendarManager.CloseMobileSync();
                    LogMessager.WriteDebug(String.Format("After modifying to qurey calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                // Read even after a failed query, so the row is rebuilt from whatever data the
                // manager then holds.
                AllCalenderDic = calendarManager.AllCalendarsDic;
                if (AllCalenderDic != null && AllCalenderDic.Count > 0)
                {
                    foreach (var item in AllCalenderDic)
                    {

                        var value = item.Value as Dictionary<string, object>;
                        string key = "com.apple.calendars.Event";
                        if (value.ContainsKey(key))
                        {
                            var obj = value[key] as Dictionary<string, object>;
                            if (obj != null && obj.Count > 0)
                            {
                                foreach (var eventitem in obj)
                                {
                                    if (selectedItem.Key == eventitem.Key)
                                    {
                                        var obja = eventitem.Value as Dictionary<string, object>;
                                        CalendarDetailViewModel contactinfor = GetContent(eventitem.Key, obja);
                                        // This query is deferred: it is evaluated inside the
                                        // dispatcher call below, on the UI thread, when Count and
                                        // First run.
                                        var calenderinfor = CalenderList.Where(d=>d.Key==eventitem.Key).Select(d=>CalenderList.IndexOf(d));

                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (calenderinfor != null)
                                            {
                                                if (calenderinfor.Count() > 0)
                                                {
                                                    int index = calenderinfor.First();
                                                    // The replacement is a new row object, so IsSelected
                                                    // is set again to keep the row selected after the
                                                    // refresh.
                                                    CalenderList[index] = contactinfor;
                                                    CalenderList[index].IsSelected = true;
                                                }
                                            }
                                        }));
                                        // Stops scanning this calendar's events; the outer loop
                                        // still visits the remaining calendars.
                                        break;                             
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the record set from GetEventDic and starts the insert; unlike the other actions,
        /// no device check or selection is involved.
        /// </summary>
        public void InsertMethod()
        {
            needaddDic = GetEventDic();
            TriggerInsertEvent();
        }

        private Dictionary<string, object> GetAllDic()
        {
            Dictionary<string, object> dic_Contact = new Dictionary<string, object>();

            Dictionary<string, object> listdata = new Dictionary<string, object>();
            listdata["com.apple.calendars.Event"] = GetEventDic();
            listdata["com.apple.calendars.Calendar"] = GetCalendarDic();
            dic_Contact["1/2"] = listdata;
            return dic_Contact;
        }
        /// <summary>
        /// Get the dictionary of Calendar.It's optional.
        /// You can't use this method to insert calendars for now. 
        /// Because there is a bug. If you include this dictionary to insert a calendar,The event with the calendar can't
        /// be shown in the IOSCalendar.app. In theory , it is a bug of the Apple's IOSCalendar.app.
        /// As a result, we needn't insert a new calendar.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetCalendarDic()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            List<object> list = new List<object>();
            list.Add(-1);
            list.Add(-1);
            list.Add(-1);
            list.Add(255);
            dic["colorComponents"] = list;
            dic["com.apple.syncservices.RecordEntityName"] = "com.apple.calendars.Calendar";
            dic["read only"] = 0;
            dic["title"] = "Calendar";
            return dic;
        }
        /// <summary>
        /// Get the dictionary of Event. It's necessary
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetEventDic()
        {
            // Returns a one-entry dictionary keyed by the record id "2/67", whose value holds the
            // event fields. Start and end are both set to the current UTC time, so the record
            // starts and ends at the same instant.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            Dictionary<string, object> listdata = new Dictionary<string, object>();

            //waring: calendar and exception dates are necessary, it must be object
            List<object> calendars = new List<object>();
            calendars.Add("1/2");
            List<object> exceptiondates = new List<object>();
            listdata["exception dates"] = exceptiondates;
            listdata["location"] = "office";
            listdata["calendar"] = calendars;
            listdata["com.apple.syncservices.RecordEntityName"] = "com.apple.calendars.Event";
            listdata["description"] = "成功了！！！！";
            listdata["end date"] = DateTime.UtcNow;
            listdata["location"] = "office";
            listdata["start date"] = DateTime.UtcNow;
            listdata["start date.timezone"] = "Asia/Chongqing";
            listdata["summary"] = "add test";
            listdata["url"] = "www.baidu.com";
            dic["2/67"] = listdata;
            return dic;
        }
        /// <summary>
        /// Get the dictionary of Alarm. It's optional
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetDisplayAlarmDidc()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            //alarm count = 0,2
            for (int i = 0; i < 2; i++)
            {
                string key = "4/5";
                int trigger = -86400;
                if (i == 0)
                {
                    key = "4/5";
                    trigger = -86400;//ago 1 day

                }
                else
                {
                    key = "4/6";
                    trigger = -1800;
                }
                Dictionary<string, object> listdata = new Dictionary<string, object>();

                //event Id should be  original, or the content can't be shown in IOS Calendar.app.
                List<object> calendars = new List<object>();
                calendars.Add("2/67");
                listdata["owner"] = calendars;
                listdata["com.apple.syncservices.RecordEntityName"] = "com.apple.calendars.DisplayAlarm";
                listdata["description"] = "Event reminder";
                listdata["triggerduration"] = trigger;
                dic[key] = listdata;
            }
            return dic;
        }
        /// <summary>
        /// Get the dictionary of repeat. It's optional
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetRecurrenceDic()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            Dictionary<string, object> listdata = new Dictionary<string, object>();
            listdata["com.apple.syncservices.RecordEntityName"] = "com.apple.calendars.Recurrence";
            /*Enum
            Never，Every Day，Every Weekday，Every Week，Every 2 Weeks，
            Every Month，Every Year）
            $"none","daily","weekly","monthly","yearly"*/
            listdata["frequency"] = "weekly";
            //if frequency is weekly and interval may be equal to = 2, theb repeat = 'every 2 weeks'
            listdata["interval"] = 2;
            //owner is necessary, it indicates the event Id to which this dictionary  belongs
            List<string> calendars = new List<string>();
            calendars.Add("2/67");
            listdata["owner"] = calendars;
            listdata["until"] = DateTime.Now;
            dic["5/19"] = listdata;

            return dic;
        }
        /// <summary>
        /// Shows the waiting window with InsertEvent as its callback; the message here is a fixed
        /// English string, not a resource lookup.
        /// </summary>
        public void TriggerInsertEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(InsertEvent), "Inserting, please wait a moment...");
        }
        /// <summary>
        /// The device insert runs only when needaddDic has entries; the waiting window is closed on
        /// the UI thread in every case.
        /// </summary>
        private void InsertEvent(object sender)
        {
            Thread insertThread = new Thread(() =>
            {
                if (needaddDic != null && needaddDic.Count > 0)
                {
                    try
                    {
                        Insert(needaddDic);
                        RefreshUIAfterInsert();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteDebug(String.Format("insert(event) calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }

                }
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      messageviewmodel.MessageViewObject.Close();
                  })
                );
            });
            insertThread.Start();
        }
        /// <summary>
        /// As in Modify, failures are logged here and not returned, so InsertEvent carries on as if
        /// the insert had succeeded.
        /// </summary>
        private void Insert(Dictionary<string, object> dics)
        {
            try
            {
                calendarManager.OpenMobileSync();
                calendarManager.InsertCalendars(dics);
                calendarManager.CloseMobileSync();
            }
            catch (Exception ex)
            {
                calendarManager.CloseMobileSync();
                LogMessager.WriteDebug(String.Format("Insert calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }
        private void RefreshUIAfterInsert()
        {

        }
        /// <summary>
        /// Recomputed from the live collection each time an action starts, so the snapshot reflects
        /// the current selection, not that of an earlier action.
        /// </summary>
        private void GetSelectedItems()
        {
            selectedItems = CalenderList.Where(n => n.IsSelected).ToList();
        }

        /// <summary>
        /// Returns false without touching the device when there is no manager; otherwise it opens
        /// sync, asks CheckCalendarsValid and closes sync. Every action calls it on the caller's
        /// thread before doing anything else.
        /// </summary>
        public bool iCloudOpend()
        {
            bool iscloudOpend = false;
            if (calendarManager == null)
                return iscloudOpend;
            calendarManager.OpenMobileSync();
            iscloudOpend = calendarManager.CheckCalendarsValid();
            calendarManager.CloseMobileSync();
            return iscloudOpend;
        }
        /// <summary>
        /// pop cloud window when user press button but cloud is unopen
        /// </summary>
        private void PopCloudWindow()
        {
            // Clears the list and shows the no-data panel before the modal prompt. If the user
            // chooses to continue, LoadMethod repeats the check, which can bring this window up
            // again.
            if (CalenderList != null && CalenderList.Count() > 0)
            {
                CalenderList.Clear();
            }
            DataVisibility = Visibility.Hidden;
            NodataVisibility = Visibility.Visible;
            iCloudWindow winiCloud = new iCloudWindow(iCloudType.Calendar);
            MainWindow mainwinObject = MainWindowManager.getInstence().MainWindowObject;
            if (mainwinObject != null)
                winiCloud.Owner = mainwinObject;
            winiCloud.ShowDialog();
            if (winiCloud.IsContinue)
                LoadMethod();
        }

        /// <summary>
        /// The target file is checked and cleared on the UI thread before the worker starts, so a
        /// file that cannot be deleted is reported at once and no thread is started.
        /// </summary>
        public void ExportMethod()
        {
            if (!iCloudOpend())
            {
                PopCloudWindow();
                return;
            }
            GetSelectedItems();
            if (selectedItems == null || selectedItems.Count == 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MainWindowModel_MSG_NoSelected"));
                return;
            }
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Csv File(*.csv)|*.csv";
            // Default name carries the current local date in yyyy-MM-dd form; the filter adds the
            // .csv extension.
            saveFileDialog.FileName = "Calendars(" + DateTime.Now.ToString("yyyy-MM-dd") + ")";
            Nullable<bool> dialogValue = saveFileDialog.ShowDialog();
            if (dialogValue == true)
            {
                string path = saveFileDialog.FileName;
                // WritePrepare deletes an existing file first; the path is kept in loacalpath only
                // when that succeeds.
                if (WritePrepare(path))
                {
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
        private void TriggerExportEvent()
        {
            CommonTool.PopWaitingWindow(new MessageViewModel.RefreshEventHandler(ExportEvent), LanguageResManager.GetResourceValue("MSG_Export_Wait"));
        }
        /// <summary>
        /// Writes the file on a worker thread, using loacalpath and the selectedItems snapshot
        /// taken in ExportMethod; the waiting window is closed even when writing throws.
        /// </summary>
        private void ExportEvent(object sender)
        {
            Thread exportThread = new Thread(() =>
            {
                try
                {
                    Export(loacalpath);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug(String.Format("Export calendar error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      messageviewmodel.MessageViewObject.Close();
                  })
                );
            });
            exportThread.Start();
        }

        /// <summary>
        /// Overwrites the file with UTF-8 text: one header line, then one line per selected row in
        /// snapshot order. Nothing is written when the snapshot is null or the path is empty.
        /// </summary>
        private void Export(string path)
        {
            if (selectedItems != null && !string.IsNullOrEmpty(path))
            {
                using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
                {
                    writer.WriteLine(TableTitlesString());
                    foreach (CalendarDetailViewModel item in selectedItems)
                    {
                        writer.WriteLine(EachCalendarInfo(item));
                    }
                }
            }

        }
        /// <summary>
        /// Returns true when the path is free, either because no file existed or because the old
        /// file was deleted; any failure to delete returns false.
        /// </summary>
        private bool WritePrepare(string filePath)
        {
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
        /// Joins the ten column names by appending a comma after each and then removing the last
        /// one; the order must match the fields written by EachCalendarInfo.
        /// </summary>
        private string TableTitlesString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string titles in new List<string> { "Title", "Location", "Notes", "URL", "StartTime", "EndTime", "Frequency", "Alert1", "Alert2", "IsAllDay" })
            {
                sb.Append(titles);
                sb.Append(",");
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        /// <summary>
        /// Writes ten comma-separated fields. An empty field still gets its separator so the
        /// columns stay aligned with the header, and a null info gives an empty line.
        /// </summary>
        private string EachCalendarInfo(CalendarDetailViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Summary))
                    sb.Append(CovertSpecialChar(info.Summary));
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Location))
                    sb.Append(CovertSpecialChar(info.Location));
                sb.Append(",");
                // Notes have their line breaks replaced before the comma replacement, so a
                // multi-line description stays on one CSV row.
                string note = CovertContent(info.Describle);
                if (!string.IsNullOrEmpty(note))
                    sb.Append(CovertSpecialChar(note));
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                    sb.Append(CovertSpecialChar(info.Url));
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.StartTimeToString))
                    sb.Append(CovertSpecialChar(info.StartTimeToString));
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.EndTimeToString))
                    sb.Append(CovertSpecialChar(info.EndTimeToString));
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Frequency))
                    sb.Append(CovertSpecialChar(info.Frequency));
                sb.Append(",");
                // An alarm value of 1 is written as an empty cell; any other value, including 0,
                // is written as a number.
                if (info.Alarm1 != 1)
                    sb.Append(info.Alarm1.ToString());
                sb.Append(",");
                if (info.Alarm2 != 1)
                    sb.Append(info.Alarm2.ToString());
                sb.Append(",");
                // The all-day flag is always written, as the text True or False.
                sb.Append(info.Allday.ToString());
            }
            return sb.ToString();
        }
        /// <summary>
        /// Replaces every comma with the fixed token &amp;c;a&amp; so a value cannot split into
        /// extra CSV columns; for example, "Room 1, B" becomes "Room 1&amp;c;a&amp; B". Null or
        /// empty input is returned unchanged.
        /// </summary>
        private string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var result = str.Replace(",", "&c;a&");
                return result;
            }
            return str;
        }
        /// <summary>
        /// Replaces line breaks with the fixed token &amp;r;n&amp;. "\r\n" is handled before "\n"
        /// because the reverse order would turn "a\r\nb" into "a\r&amp;r;n&amp;b", leaving a stray
        /// carriage return. Null or empty input gives an empty string.
        /// </summary>
        private string CovertContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "&r;n&");
                str = str.Replace("\n", "&r;n&");
                return str;
            }
            return "";
        }
        #endregion
    }
}
