namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One related name of a contact, with its label.
    /// </summary>
    public class RelatedNameDetailViewModel : LabelDetailViewModel
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
    }
}
