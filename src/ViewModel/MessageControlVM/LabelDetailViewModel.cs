namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// The record key and label of one multi-value entry of a contact; IsComstomLabel marks a label the user typed.
    /// </summary>
    public abstract class LabelDetailViewModel : ViewModelBase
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

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        private bool _isComstomLabel;
        public bool IsComstomLabel
        {
            get { return _isComstomLabel; }
            set
            {
                _isComstomLabel = value;
                OnPropertyChanged("IsComstomLabel");
            }
        }
    }
}
