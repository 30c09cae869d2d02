namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One web address of a contact, with its label.
    /// </summary>
    public class URLDetailViewModel : LabelDetailViewModel
    {
        private string _uRL;
        public string URL
        {
            get { return _uRL; }
            set
            {
                _uRL = value;
                OnPropertyChanged("URL");
            }
        }
    }
}
