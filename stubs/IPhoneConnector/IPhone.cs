// Stand-in for the maker's device connection library (IPhoneConnector): not the real library.
// The device's services over its folder: lockdown values from Lockdown.plist, app folders under Applications/,
// the MobileSync record stores under MobileSync/ and the file relay of Root/private/var/mobile/Library.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ToolsHelper.Plist;

namespace IPhoneConnector
{
    public enum FileType { File, Directory }

    public class IPhoneFileInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public DateTime LastEdited { get; set; }
        public FileType Type { get; set; }
    }

    /// <summary>Connection failures; a device folder always connects, so these are never raised.</summary>
    public static class IPhoneConnectionListener
    {
        public delegate void FailToConnectHandler(string errorMsgKey);
        public delegate void OpenServiceFaildHandler();

#pragma warning disable CS0067
        public static event FailToConnectHandler FailToConnect;
        public static event OpenServiceFaildHandler OpenServiceFaildEvent;
#pragma warning restore CS0067
    }

    public class IPhone
    {
        private readonly string _deviceFolder;
        private readonly string _root;
        private string _appKey;

        public IPhone(string deviceFolder, string root)
        {
            _deviceFolder = deviceFolder;
            _root = root;
        }

        private string AppFolder(string appKey)
        {
            return System.IO.Path.Combine(_deviceFolder, "Applications", appKey);
        }

        /// <summary>The local path of a device path: inside the connected app, else below this provider's root.</summary>
        public string LocalPath(string devicePath)
        {
            return Combine(_appKey == null ? _root : AppFolder(_appKey), devicePath);
        }

        internal static string Combine(string root, string devicePath)
        {
            string relative = (devicePath ?? "").Replace('\\', '/').Trim('/');
            return relative.Length == 0 ? root : System.IO.Path.Combine(root, relative.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public bool AppConnection(string appKey)
        {
            if (string.IsNullOrEmpty(appKey) || !Directory.Exists(AppFolder(appKey)))
                return false;
            _appKey = appKey;
            return true;
        }

        public void CloseAppConnection()
        {
            _appKey = null;
        }

        public List<IPhoneFileInfo> GetAppDirectory(string appKey, string path)
        {
            string local = Combine(AppFolder(appKey), path);
            if (!Directory.Exists(local))
                return new List<IPhoneFileInfo>();
            return new DirectoryInfo(local).GetFileSystemInfos().OrderBy(i => i.Name)
                .Select(i => Info(path.TrimEnd('/') + "/" + i.Name, i)).ToList();
        }

        public bool ItemExists(string path)
        {
            string local = LocalPath(path);
            return File.Exists(local) || Directory.Exists(local);
        }

        public IPhoneFileInfo GetFileInfo(string path)
        {
            string local = LocalPath(path);
            if (Directory.Exists(local))
                return Info(path, new DirectoryInfo(local));
            if (File.Exists(local))
                return Info(path, new FileInfo(local));
            return null;
        }

        private static IPhoneFileInfo Info(string path, FileSystemInfo info)
        {
            bool folder = info is DirectoryInfo;
            return new IPhoneFileInfo
            {
                Name = info.Name,
                Path = path,
                Size = folder ? 0 : ((FileInfo)info).Length,
                LastEdited = info.LastWriteTime,
                Type = folder ? FileType.Directory : FileType.File,
            };
        }

        private Dictionary<string, object> Lockdown()
        {
            string file = System.IO.Path.Combine(_deviceFolder, "Lockdown.plist");
            return File.Exists(file) ? PListReadWrite.readPlist(file) as Dictionary<string, object> : null;
        }

        /// <summary>A lockdown value from Lockdown.plist (domain null = top level): strings as they are, other values as an XML plist.</summary>
        public string CopyValueForStr(string domain, string key)
        {
            Dictionary<string, object> values = Lockdown();
            object scope;
            if (values != null && domain != null)
                values = values.TryGetValue(domain, out scope) ? scope as Dictionary<string, object> : null;
            object value;
            if (values == null || !values.TryGetValue(key, out value) || value == null)
                return null;
            return value is string text ? text : PListReadWrite.writeXml(value);
        }

        public bool GetDeviceBackUpEncryption()
        {
            Dictionary<string, object> values = Lockdown();
            object value;
            return values != null && values.TryGetValue("WillEncrypt", out value) && value is bool encrypt && encrypt;
        }

        public MobileSyncService CreateMobileSync()
        {
            return new MobileSyncService(System.IO.Path.Combine(_deviceFolder, "MobileSync"));
        }

        public FileRelayService CreateFileRelay()
        {
            return new FileRelayService(System.IO.Path.Combine(_deviceFolder, "Root"));
        }
    }

    /// <summary>Hands out the device's user databases as a gzip'd tar of Root/private/var/mobile/Library.</summary>
    public class FileRelayService
    {
        private readonly string _root;

        public FileRelayService(string root)
        {
            _root = root;
        }

        public void GetFiles(string source, string targetPath)
        {
            string library = System.IO.Path.Combine(_root, "private", "var", "mobile", "Library");
            using (FileStream file = File.Create(targetPath))
            using (GZipStream gzip = new GZipStream(file, CompressionLevel.Optimal))
            using (TarWriter tar = new TarWriter(gzip))
            {
                if (!Directory.Exists(library))
                    return;
                foreach (string path in Directory.GetFiles(library, "*", SearchOption.AllDirectories))
                    tar.WriteEntry(path, System.IO.Path.GetRelativePath(_root, path).Replace('\\', '/'));
            }
        }

        public void StopFileRelayService()
        {
        }
    }
}
