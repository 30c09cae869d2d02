/*
 * Holds one calendar entry's fields as properties that report changes. Most setters store the
 * value and then call OnPropertyChanged with the property's name; Alarm1 and Alarm2 only store it.
 * StartTimeToString and EndTimeToString are computed on each read from StartTime, EndTime and
 * Allday. No setter raises a change for those two names.
 */
using System;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    public class CalendarDetailViewModel: ViewModelBase
    {
        private bool _isSelected = false;
        public bool IsSelected 
        {
            get { return _isSelected; } 
            set { 
                // The field is set before the notification so that listeners reading IsSelected
                // during it see the new value; the other setters follow the same order.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private string _key = "";
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        private string _summary = "";
        public string Summary
        {
            get { return _summary; }
            set
            {
                _summary = value;
                OnPropertyChanged("Summary");
            }
        }

        /// <summary>
        /// Both alarms start at 1, and their setters raise no change notification, so a bound view
        /// is not told of a new value.
        /// </summary>
        private long _alarm1 = 1;
        public long Alarm1
        {
            get { return _alarm1; }
            set { _alarm1 = value; }
        }

        private long _alarm2 = 1;
        public long Alarm2
        {
            get { return _alarm2; }
            set { _alarm2 = value; }
        }

        private string _frequency = "";
        public string Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        private bool _allday = false;
        public bool Allday
        {
            get { return _allday; }
            set
            {
                _allday = value;
                OnPropertyChanged("Allday");
            }
        }

        private string _location = "";
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        private DateTime? _startTime = null;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        public string StartTimeToString
        {
            get
            {
                // A null StartTime gives an empty string; otherwise Allday picks a date-only
                // format or the full date with 24-hour time, such as 09:30:00.
                if (StartTime != null)
                {
                    if (Allday)
                        return ((DateTime)StartTime).ToString("yyyy-MM-dd");
                    else
                        return StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    return "";
                }
            }
        }

        private DateTime? _endTime = null;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        public string EndTimeToString
        {
            get
            {
                if (EndTime != null)
                {
                    // All-day ends are shown one day earlier. An end stored as the midnight after
                    // the event's last day therefore displays as that last day, so a one-day event
                    // shows the same start and end date.
                    if (Allday)
                        return ((DateTime)EndTime).AddDays(-1).ToString("yyyy-MM-dd");
                    else
                        return EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    // Empty when EndTime is null, as for the start.
                    return "";
                }
            }
        }

        private string _describle = "";
        public string Describle
        {
            get { return _describle; }
            set
            {
                _describle = value;
                OnPropertyChanged("Describle");
            }
        }

        private string _url = "";
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }

    }
}
