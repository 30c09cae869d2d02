// Stand-in for the maker's device library (CalrivioPodLib): not the real library.
// Installed apps are the folders <device>/Applications/<bundle id>/ with their Info.plist and Icon.png.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.Plist;

namespace CalrivioPodLib.Applications
{
    public class ApplicationEntry
    {
        public string AppKey { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }
        public byte[] AppIcon { get; set; }
    }

    public class ApplicationManager
    {
        private readonly IPod _ipod;

        public ApplicationManager(IPod ipod)
        {
            _ipod = ipod;
        }

        internal string AppsFolder
        {
            get { return Path.Combine(_ipod.DeviceFolder, "Applications"); }
        }

        public List<ApplicationEntry> ParseAppList()
        {
            List<ApplicationEntry> apps = new List<ApplicationEntry>();
            if (!Directory.Exists(AppsFolder))
                return apps;
            foreach (string folder in Directory.GetDirectories(AppsFolder).OrderBy(f => f))
            {
                ApplicationEntry app = new ApplicationEntry { AppKey = Path.GetFileName(folder) };
                string plist = Path.Combine(folder, "Info.plist");
                Dictionary<string, object> info = File.Exists(plist) ? PListReadWrite.readPlist(plist) as Dictionary<string, object> : null;
                object value;
                app.AppName = info != null && info.TryGetValue("CFBundleDisplayName", out value) ? value.ToString() : app.AppKey;
                app.Version = info != null && info.TryGetValue("CFBundleVersion", out value) ? value.ToString() : "";
                string icon = Path.Combine(folder, "Icon.png");
                app.AppIcon = File.Exists(icon) ? File.ReadAllBytes(icon) : null;
                apps.Add(app);
            }
            return apps;
        }
    }

    /// <summary>Keeps the apps that are still installed on the device.</summary>
    public class VerifyAppInfo
    {
        private readonly IPod _ipod;

        public VerifyAppInfo(IPod ipod)
        {
            _ipod = ipod;
        }

        public List<ApplicationEntry> StartVerifyApp(List<ApplicationEntry> list)
        {
            if (list == null)
                return new List<ApplicationEntry>();
            return list.Where(a => !string.IsNullOrEmpty(a.AppKey) && Directory.Exists(Path.Combine(_ipod.ApplicationManager.AppsFolder, a.AppKey))).ToList();
        }
    }
}
