/*
 * Holds the fields of one contact for binding: names, organisation, notes, birth date, picture and
 * seven typed lists of multi-value entries (phone numbers, e-mail addresses, web addresses,
 * related names, street addresses, instant-messaging accounts and dates), each entry a
 * LabelDetailViewModel subclass with its own key and label. Every setter stores its value and
 * raises PropertyChanged under its own name through ViewModelBase, with no checks and no link
 * between members. FullName is the only derived member: its getter falls back to the name parts,
 * but because those setters raise only their own names, a view bound to FullName does not refresh
 * when a part changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One contact as the contact list and the modify window show it; the lists stay null until an entry of their kind is added.
    /// </summary>
    public class ContactDetailViewModel : ViewModelBase
    {
        private string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Setting it raises only its own event, and nothing in this class acts on the selection.
        /// </summary>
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

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        private string _middleName;
        public string MiddleName
        {
            get { return _middleName; }
            set
            {
                _middleName = value;
                OnPropertyChanged("MiddleName");
            }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        private string _firstNameYomi;
        public string FirstNameYomi
        {
            get { return _firstNameYomi; }
            set
            {
                _firstNameYomi = value;
                OnPropertyChanged("FirstNameYomi");
            }
        }

        private string _lastNameYomi;
        public string LastNameYomi
        {
            get { return _lastNameYomi; }
            set
            {
                _lastNameYomi = value;
                OnPropertyChanged("LastNameYomi");
            }
        }

        /// <summary>
        /// Stays null until FullName is assigned, and the getter treats an empty string the same as
        /// null.
        /// </summary>
        private string _fullName;
        /// <summary>The given full name, else the name parts.</summary>
        public string FullName
        {
            // Uses the stored full name when it is neither null nor empty; otherwise it joins the
            // non-empty parts among first, middle and last name with single spaces. For example,
            // with no full name, first "Ann", middle null and last "Lee", the result is "Ann Lee";
            // with every part null or empty it is the empty string, never null.
            get { return !string.IsNullOrEmpty(_fullName) ? _fullName : string.Join(" ", new[] { _firstName, _middleName, _lastName }.Where(p => !string.IsNullOrEmpty(p))); }
            set
            {
                // Assigning null or an empty string here makes the getter return the joined name
                // parts again.
                _fullName = value;
                OnPropertyChanged("FullName");
            }
        }

        private string _prefix;
        public string Prefix
        {
            get { return _prefix; }
            set
            {
                _prefix = value;
                OnPropertyChanged("Prefix");
            }
        }

        private string _suffix;
        public string Suffix
        {
            get { return _suffix; }
            set
            {
                _suffix = value;
                OnPropertyChanged("Suffix");
            }
        }

        private string _nickName;
        public string NickName
        {
            get { return _nickName; }
            set
            {
                _nickName = value;
                OnPropertyChanged("NickName");
            }
        }

        private string _company;
        public string Company
        {
            get { return _company; }
            set
            {
                _company = value;
                OnPropertyChanged("Company");
            }
        }

        private string _department;
        public string Department
        {
            get { return _department; }
            set
            {
                _department = value;
                OnPropertyChanged("Department");
            }
        }

        private string _jobTitle;
        public string JobTitle
        {
            get { return _jobTitle; }
            set
            {
                _jobTitle = value;
                OnPropertyChanged("JobTitle");
            }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// Nullable, so a contact without a birth date holds null rather than a default date.
        /// </summary>
        private DateTime? _birthdate;
        public DateTime? Birthdate
        {
            get { return _birthdate; }
            set
            {
                _birthdate = value;
                OnPropertyChanged("Birthdate");
            }
        }

        /// <summary>
        /// Raw picture bytes; setting them does not rebuild ImageIconSource, which has to be set on
        /// its own.
        /// </summary>
        private byte[] _image;
        public byte[] Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        private ImageSource _imageIconSource;
        public ImageSource ImageIconSource
        {
            get { return _imageIconSource; }
            set
            {
                _imageIconSource = value;
                OnPropertyChanged("ImageIconSource");
            }
        }

        /// <summary>
        /// Stored by reference as given, so later changes the caller makes to the dictionary show
        /// through, and they raise no notification.
        /// </summary>
        private Dictionary<string, object> _originalDic;
        public Dictionary<string, object> OriginalDic
        {
            get { return _originalDic; }
            set
            {
                _originalDic = value;
                OnPropertyChanged("OriginalDic");
            }
        }

        /// <summary>
        /// A List rather than an observable collection, and the same holds for every list below:
        /// adding or removing entries in place raises no event, so a bound view refreshes only when
        /// a new list is assigned through the setter.
        /// </summary>
        private List<PhoneNumberDetailViewModel> _phoneNumberList;
        public List<PhoneNumberDetailViewModel> PhoneNumberList
        {
            get { return _phoneNumberList; }
            set
            {
                _phoneNumberList = value;
                OnPropertyChanged("PhoneNumberList");
            }
        }

        private List<EmailDetailViewModel> _emailList;
        public List<EmailDetailViewModel> EmailList
        {
            get { return _emailList; }
            set
            {
                _emailList = value;
                OnPropertyChanged("EmailList");
            }
        }

        private List<URLDetailViewModel> _uRLList;
        public List<URLDetailViewModel> URLList
        {
            get { return _uRLList; }
            set
            {
                _uRLList = value;
                OnPropertyChanged("URLList");
            }
        }

        private List<RelatedNameDetailViewModel> _relatedNameList;
        public List<RelatedNameDetailViewModel> RelatedNameList
        {
            get { return _relatedNameList; }
            set
            {
                _relatedNameList = value;
                OnPropertyChanged("RelatedNameList");
            }
        }

        private List<StreetDetailViewModel> _streetAddressList;
        public List<StreetDetailViewModel> StreetAddressList
        {
            get { return _streetAddressList; }
            set
            {
                _streetAddressList = value;
                OnPropertyChanged("StreetAddressList");
            }
        }

        private List<IMDetailViewModel> _iMList;
        public List<IMDetailViewModel> IMList
        {
            get { return _iMList; }
            set
            {
                _iMList = value;
                OnPropertyChanged("IMList");
            }
        }

        private List<DateDetailViewModel> _dateList;
        public List<DateDetailViewModel> DateList
        {
            get { return _dateList; }
            set
            {
                _dateList = value;
                OnPropertyChanged("DateList");
            }
        }
    }
}
