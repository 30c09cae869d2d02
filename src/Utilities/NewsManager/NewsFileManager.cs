/*
 * Downloads and parses the news feed through one AntoPrompt instance. The constructor points the
 * prompt's local news path at news.xml in its update cache folder. DownLoadNewsFiles passes the
 * server address to the prompt's download. DownLoadXMlAnalyzeContent then reads that same file
 * with LINQ to XML, so callers download first and parse afterwards.
 */
using System.Linq;
using System.Xml.Linq;

namespace PhoneBrowseUI.Utilities.NewsManager
{
    /// <summary>
    /// Downloads the news file through the updater and reads the triggers of one program and
    /// version from it.
    /// </summary>
    public class NewsFileManager
    {
        private readonly AntoPrompt _prompt = new AntoPrompt();

        public NewsFileManager()
        {
            // The path is set once here, and LocalNewsPath reads it back from the prompt, so the
            // download and the parse use the same file.
            _prompt.LocalNewsPath = System.IO.Path.Combine(_prompt.GetUpdateCachePath(), "news.xml");
        }

        public string LocalNewsPath
        {
            get { return _prompt.LocalNewsPath; }
        }

        public UpdateStatueEnum DownLoadNewsFiles(string serverUrl)
        {
            return _prompt.DownLoadNewsFiles(serverUrl);
        }

        /// <summary>
        /// The triggers of the software named softName (ignoring case) under the newsinfo of the
        /// given version, or null when the file, the version or the software is missing.
        /// </summary>
        public NewsInfor DownLoadXMlAnalyzeContent(string softName, string version)
        {
            // An empty name or version, or no local file, gives null before any XML is read. A
            // file that is not well-formed XML makes XDocument.Load throw, and nothing here
            // catches it.
            if (string.IsNullOrEmpty(softName) || string.IsNullOrEmpty(version) || !System.IO.File.Exists(LocalNewsPath))
                return null;
            // The version attribute must equal the argument exactly, so "2.1" does not match
            // "2.1.0". Among the matching software elements, the first whose name equals softName,
            // ignoring case, is used.
            XElement software = XDocument.Load(LocalNewsPath).Descendants("newsinfo")
                .Where(n => (string)n.Attribute("version") == version)
                .Descendants("software")
                .FirstOrDefault(s => string.Equals((string)s.Attribute("name"), softName, System.StringComparison.OrdinalIgnoreCase));
            if (software == null)
                return null;
            NewsInfor news = new NewsInfor();
            foreach (XElement trigger in software.Descendants("trigger"))
            {
                XElement mode = trigger.Element("mode");
                TriggerDetail detail = new TriggerDetail
                {
                    Name = (string)trigger.Attribute("name"),
                    NewsId = (string)trigger.Element("newsid"),
                    Wait = (string)trigger.Element("wait"),
                    Display = (string)trigger.Element("display"),
                    Mode = mode == null ? null : (string)mode.Attribute("name"),
                };
                // A trigger without a mode element keeps Mode null and keeps the empty
                // AdDetailList from the initializer.
                if (mode != null)
                {
                    // Every child of mode becomes a page, whatever its element name. A missing
                    // language attribute becomes "", while a missing child element gives null.
                    detail.AdDetailList = mode.Elements().Select(page => new AdDetail
                    {
                        Language = (string)page.Attribute("language") ?? "",
                        Head = (string)page.Element("head"),
                        Width = (string)page.Element("width"),
                        Height = (string)page.Element("height"),
                        Url = (string)page.Element("url"),
                    }).ToList();
                }
                news.TriggerDetailList.Add(detail);
            }
            return news;
        }
    }
}
