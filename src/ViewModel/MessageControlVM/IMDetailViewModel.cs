/*
 * Holds one instant-messaging account of a contact as two free strings, the user name and the
 * service, besides the key and label from LabelDetailViewModel; each setter raises PropertyChanged
 * under its own name.
 */
namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One instant-messaging account of a contact, with its label.
    /// </summary>
    public class IMDetailViewModel : LabelDetailViewModel
    {
        private string _user;
        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        private string _service;
        public string Service
        {
            get { return _service; }
            set
            {
                _service = value;
                OnPropertyChanged("Service");
            }
        }
    }
}
