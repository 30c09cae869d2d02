using System.ComponentModel;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bound views and carries the
    /// window title in DisplayName.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string DisplayName { get; protected set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
