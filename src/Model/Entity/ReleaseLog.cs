namespace PhoneBrowseUI.Model.Entity
{
    /// <summary>
    /// One line of an update's release notes.
    /// </summary>
    public class ReleaseLog
    {
        public string LogType { get; set; }
        public bool Display { get; set; }
        public string Detail { get; set; }
    }
}
