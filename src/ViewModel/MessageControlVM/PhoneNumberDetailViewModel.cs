namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One phone number of a contact, with its label.
    /// </summary>
    public class PhoneNumberDetailViewModel : LabelDetailViewModel
    {
        private string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }
    }
}
