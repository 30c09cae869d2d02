using System.Windows;
using System.Windows.Input;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// View model of MessageView: a message with the buttons of its ButtonType, or with none while
    /// work started through RefreshEvent runs (IsRefreshDate). The chosen button sets DiaResult.
    /// </summary>
    public class MessageViewModel : ViewModelBase
    {
        public delegate void RefreshEventHandler(object sender);

        /// <summary>
        /// Raised by RefreshDate with this view model as sender, once the view is shown.
        /// </summary>
        public event RefreshEventHandler RefreshEvent;

        public MessageViewModel(string message)
        {
            Message = message;
            OkVisibility = Visibility.Collapsed;
            CancelVisibility = Visibility.Collapsed;
        }

        public MessageViewModel(string message, ButtonType buttonType)
        {
            Message = message;
            OkVisibility = Visibility.Visible;
            CancelVisibility = buttonType == ButtonType.Ok ? Visibility.Collapsed : Visibility.Visible;
            OkText = buttonType == ButtonType.YesNO ? "Yes" : "OK";
            CancelText = buttonType == ButtonType.YesNO ? "No" : "Cancel";
        }

        public string Message { get; private set; }
        public string OkText { get; private set; }
        public string CancelText { get; private set; }
        public Visibility OkVisibility { get; private set; }
        public Visibility CancelVisibility { get; private set; }
        public Visibility MinBtnVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// True for OK or Yes, false for Cancel or No, null when the window was closed otherwise.
        /// </summary>
        public bool? DiaResult { get; set; }

        public bool IsRefreshDate { get; set; }

        /// <summary>
        /// The MessageView showing this view model, set when it has rendered.
        /// </summary>
        public Window MessageViewObject { get; set; }

        public void RefreshDate()
        {
            if (RefreshEvent != null)
            {
                RefreshEvent(this);
            }
        }

        public ICommand OkCommand
        {
            get { return new RelayCommand(o => Close(true)); }
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand(o => Close(false)); }
        }

        private void Close(bool result)
        {
            DiaResult = result;
            if (MessageViewObject != null)
            {
                MessageViewObject.Close();
            }
        }
    }
}
