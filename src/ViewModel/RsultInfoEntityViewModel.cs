/*
 * Holds one row of a transfer result as three strings set by the caller: the item's name, its
 * result and a remark. Each setter raises PropertyChanged under its own name without comparing
 * values, so a bound row refreshes on every assignment, and ResultType is free text rather than an
 * enumeration.
 */
namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// One row of the transfer result details: the item, its result and the reason text.
    /// </summary>
    public class RsultInfoEntityViewModel : ViewModelBase
    {
        private string _progressEventName;
        public string ProgressEventName
        {
            get { return _progressEventName; }
            set
            {
                _progressEventName = value;
                OnPropertyChanged("ProgressEventName");
            }
        }

        private string _resultType;
        public string ResultType
        {
            get { return _resultType; }
            set
            {
                _resultType = value;
                OnPropertyChanged("ResultType");
            }
        }

        private string _resultRemark;
        public string ResultRemark
        {
            get { return _resultRemark; }
            set
            {
                _resultRemark = value;
                OnPropertyChanged("ResultRemark");
            }
        }
    }
}
