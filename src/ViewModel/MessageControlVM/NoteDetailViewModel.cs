/*
 * Holds one note's fields for data binding. The string properties default to "", and each setter
 * raises OnPropertyChanged from ViewModelBase with the property's own name so bound views refresh.
 * ModifyDateTime is the exception: its setter raises no notification. DateInfo has no backing
 * field and computes a relative label from ModifyDateTime each time it is read.
 */
using System;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    public class NoteDetailViewModel : ViewModelBase
    {
        #region MyRegion
        /// <summary>
        /// Each setter in this class assigns and notifies unconditionally, so setting the same
        /// value again still raises PropertyChanged.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// The "" defaults give bindings empty text rather than null until a value is assigned.
        /// </summary>
        private string _key = "";
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        private string _subject = "";
        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }
        private string _content = "";
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }
        private string _createdDate = "";
        public string CreatedDate
        {
            get
            {
                return _createdDate;
            }
            set
            {
                _createdDate = value;
                OnPropertyChanged("CreatedDate");
            }
        }
        private string _modifiedDate = "";

        public string ModifiedDate
        {
            get
            {
                return _modifiedDate;
            }
            set
            {
                _modifiedDate = value;
                OnPropertyChanged("ModifiedDate");
            }
        }

        private string _contentType = "";
        public string ContentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                _contentType = value;
                OnPropertyChanged("ContentType");
            }
        }
        private string _author = "";
        public string Author
        {
            get
            {
                return _author;
            }
            set
            {
                _author = value;
                OnPropertyChanged("Author");
            }
        }
        /// <summary>
        /// Setting this raises no PropertyChanged for itself or for DateInfo, so a bound DateInfo
        /// shows a new label only when it is read again.
        /// </summary>
        private DateTime? _modifyDateTime = null;
        public DateTime? ModifyDateTime
        {
            get
            {
                return _modifyDateTime;
            }

            set
            {
                _modifyDateTime = value;
            }
        }
        /// <summary>
        /// Null gives "". A difference of 0 days gives "Today", 1 gives "Yesterday" and 3 gives "3
        /// days ago". A future date gives a negative count and therefore "".
        /// </summary>
        public string DateInfo
        {
            get
            {
                if (ModifyDateTime != null)
                {
                    int date = -1;
                    try
                    {
                        // Both sides are cut to midnight, so only calendar days count. A change at
                        // 23:59 read at 00:01 the next day gives 1, which shows "Yesterday".
                        date = (DateTime.Now.Date - ModifyDateTime.Value.Date).Days;
                    }
                    catch (Exception)
                    {
                        date = -1;
                    }
                    if (date == 0)
                    {
                        return "Today";
                    }
                    else if (date == 1)
                    {
                        return "Yesterday";
                    }
                    else if (date > 1)
                    {
                        return string.Format("{0} days ago", date);
                    }
                    else
                        return "";
                }
                return "";
            }
        }


        #endregion
    }
}
