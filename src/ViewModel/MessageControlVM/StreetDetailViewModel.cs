/*
 * Holds one postal address of a contact, split into street, city, state, postal code and country,
 * besides the key and label that LabelDetailViewModel provides. Each part is a free string with no
 * checks or formatting. Every setter raises PropertyChanged under its own name, so the parts can
 * be bound and edited one by one, and nothing here joins them into one line.
 */
namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One street address of a contact, with its label.
    /// </summary>
    public class StreetDetailViewModel : LabelDetailViewModel
    {
        private string _street;
        public string Street
        {
            get { return _street; }
            set
            {
                _street = value;
                OnPropertyChanged("Street");
            }
        }

        private string _city;
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged("City");
            }
        }

        private string _state;
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Kept as a string, so leading zeros and letters in a postal code survive.
        /// </summary>
        private string _postalCode;
        public string PostalCode
        {
            get { return _postalCode; }
            set
            {
                _postalCode = value;
                OnPropertyChanged("PostalCode");
            }
        }

        private string _country;
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                OnPropertyChanged("Country");
            }
        }
    }
}
