using System.Collections.Generic;

namespace PhoneBrowseUI.Utilities.NewsManager
{
    /// <summary>
    /// The news feed of one program and version: its triggers.
    /// </summary>
    public class NewsInfor
    {
        public List<TriggerDetail> TriggerDetailList { get; set; } = new List<TriggerDetail>();
    }

    /// <summary>
    /// One trigger of the news feed: the occasion it fires on (Name is a TriggerOccasion name),
    /// the news it shows, the wait and display counts, the display mode and its pages per language.
    /// </summary>
    public class TriggerDetail
    {
        public string Name { get; set; }
        public string NewsId { get; set; }
        public string Wait { get; set; }
        public string Display { get; set; }
        public string Mode { get; set; }
        public List<AdDetail> AdDetailList { get; set; } = new List<AdDetail>();
    }

    /// <summary>
    /// The page a trigger shows in one language ("default" for any other).
    /// </summary>
    public class AdDetail
    {
        public string Language { get; set; }
        public string Head { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Url { get; set; }
    }
}
