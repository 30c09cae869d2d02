using System;
using System.Collections.Generic;

namespace PhoneBrowseUI.Model.Entity
{
    /// <summary>
    /// One entry of the update feed (update.xml), as AutoUpdate parses it.
    /// </summary>
    public class UpdateInfo
    {
        public string AppName { get; set; }
        public Version AppVersion { get; set; }
        public DateTime UpdateDateTime { get; set; }
        public DateTime ReleaseDateTime { get; set; }
        public bool MustUpdate { get; set; }
        public string UpdateURI { get; set; }
        public List<ReleaseLog> ReleaseLogList { get; set; }
        public string Remark { get; set; }
    }
}
