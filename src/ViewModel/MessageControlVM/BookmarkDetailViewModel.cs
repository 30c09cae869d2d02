/*
 * Holds one bookmark or folder entry for binding. Each setter stores the value and then raises
 * PropertyChanged through ViewModelBase under the property's own name, so bound views refresh. An
 * entry links down to its entries through Children and up to another entry through DispalayFather,
 * but neither setter updates the other side. Only Children starts with a value, an empty
 * collection; the other reference members stay null until they are set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PhoneBrowseUI.ViewModel.MessageControlVM
{
    /// <summary>
    /// One Safari bookmark or folder in the bookmark tree; Children holds the folder's loaded entries.
    /// </summary>
    public class BookmarkDetailViewModel : ViewModelBase
    {
        private string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                // The event is raised on every set, even when the new value equals the old one, so
                // a bound view refreshes each time.
                OnPropertyChanged("Key");
            }
        }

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

        private int _position;
        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        private bool _isFolder;
        public bool IsFolder
        {
            get { return _isFolder; }
            set
            {
                _isFolder = value;
                OnPropertyChanged("IsFolder");
            }
        }

        private string _iconPath;
        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                OnPropertyChanged("IconPath");
            }
        }

        /// <summary>
        /// A plain List: adding or removing keys in place raises no notification, and only
        /// assigning a new list through the setter does.
        /// </summary>
        private List<string> _fatherKeys;
        public List<string> FatherKeys
        {
            get { return _fatherKeys; }
            set
            {
                _fatherKeys = value;
                OnPropertyChanged("FatherKeys");
            }
        }

        /// <summary>
        /// Setting this reference does not add this entry to that entry's Children.
        /// </summary>
        private BookmarkDetailViewModel _dispalayFather;
        public BookmarkDetailViewModel DispalayFather
        {
            get { return _dispalayFather; }
            set
            {
                _dispalayFather = value;
                OnPropertyChanged("DispalayFather");
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so a tree view can bind to it and entries can be added
        /// before anything is assigned; the ObservableCollection reports each add and remove by
        /// itself.
        /// </summary>
        private ObservableCollection<BookmarkDetailViewModel> _children = new ObservableCollection<BookmarkDetailViewModel>();
        public ObservableCollection<BookmarkDetailViewModel> Children
        {
            get { return _children; }
            set
            {
                // Replacing the collection raises Children so the bound view rebinds to the new
                // instance, while handlers attached to the old collection's CollectionChanged stay
                // on the old one.
                _children = value;
                OnPropertyChanged("Children");
            }
        }
    }
}
