using System;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One date of a contact (anniversary or other), with its label.
    /// </summary>
    public class DateDetailViewModel : LabelDetailViewModel
    {
        private DateTime? _date;
        public DateTime? Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }
    }
}
