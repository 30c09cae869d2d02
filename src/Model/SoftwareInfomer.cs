using System.Collections.Generic;

namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// The news feed entries of one program and version, as AntoPrompt parses them.
    /// </summary>
    public class SoftwareInfomer
    {
        public string SoftwareName { get; set; }
        public string Version { get; set; }
        public string TargetName { get; set; }
        public List<TriggerInfo> TriggerList { get; set; } = new List<TriggerInfo>();

        public void AddTriggerItem(TriggerInfo item)
        {
            TriggerList.Add(item);
        }
    }
}
