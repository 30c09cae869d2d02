namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One e-mail address of a contact, with its label.
    /// </summary>
    public class EmailDetailViewModel : LabelDetailViewModel
    {
        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }
    }
}
