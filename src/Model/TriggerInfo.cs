namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// One trigger of the news feed: when it fires (TriggerName is a TriggerOccasion name), the news
    /// it shows, how long to wait and how often to display it.
    /// </summary>
    public class TriggerInfo
    {
        public string TriggerName { get; set; }
        public string NewsId { get; set; }
        public string Wait { get; set; }
        public string Display { get; set; }
        public ModeInfo ModeItem { get; set; }
    }
}
