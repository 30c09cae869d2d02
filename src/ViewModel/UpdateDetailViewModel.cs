/*
 * Wraps an UpdateInfo so its update details can be shown through bindings. Version and the two
 * dates are read-only and formatted from the wrapped object on each read. UpdateUri, Remark and
 * Needupdate write through to that object and raise a change only when the value actually differs.
 * ProductName and MessageTips are kept in this class instead and raise a change on every set.
 * Releaselog turns the release-log list into numbered lines.
 */
using System.Collections.Generic;
using PhoneBrowseUI.Model.Entity;

namespace PhoneBrowseUI.ViewModel
{
    public class UpdateDetailViewModel : ViewModelBase
    {
        private readonly UpdateInfo _updateInfo;

        private string _productName;

        private string _messageTips;

        public UpdateDetailViewModel(UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
        }

        public string Version
        {
            get{ return _updateInfo.AppVersion.ToString(); }
        }

        public string Releasedate
        {
            // The release date is compact with no separators (for example 20240105), unlike the
            // update date below, which includes the time.
            get{ return _updateInfo.ReleaseDateTime.ToString("yyyyMMdd"); }
        }

        public string Updatedate
        {
            get{ return _updateInfo.UpdateDateTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string UpdateUri
        {
            get { return _updateInfo.UpdateURI; }
            set
            {
                if(value == _updateInfo.UpdateURI)
                    return;

                _updateInfo.UpdateURI = value;
                OnPropertyChanged("UpdateUri");
            }
        }

        public string Remark
        {
            get { return _updateInfo.Remark; }
            set
            {
                if (value == _updateInfo.Remark)
                    return;

                _updateInfo.Remark = value;
                OnPropertyChanged("Remark");
            }
        }

        public bool Needupdate
        {
            get{ return _updateInfo.MustUpdate; }
            set
            {
                if (value == _updateInfo.MustUpdate)
                    return;

                _updateInfo.MustUpdate = value;
                OnPropertyChanged("Needupdate");
            }
        }

        public string Releaselog
        {
            get
            {
                return GetDisplayLog(_updateInfo.ReleaseLogList);
            }
        }

        public string ProductName
        {
            get{ return _productName; }
            set
            {
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }


        /// <summary>
        /// Numbering counts only the entries marked for display, so hidden entries leave no gaps.
        /// For example, entries A (shown), B (hidden) and C (shown) give "1. A\n2. C\n". An empty
        /// list, or one with nothing shown, gives an empty string.
        /// </summary>
        private string GetDisplayLog(List<ReleaseLog> ReleaseLoglist)
        {
            string releaseLog = "";
            int index = 1;
            foreach (var r in ReleaseLoglist)
            {
                if (r.Display==true)
                {
                    releaseLog += index + ". " + r.Detail + "\n";
                    index++;
                }
                   
            }
            return releaseLog;
        }

        public string MessageTips
        {
            get{ return _messageTips; }
            set
            {
                _messageTips = value;
                OnPropertyChanged("MessageTips");
            }
        }
    }
}
