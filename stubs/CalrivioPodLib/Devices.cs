// Stand-in for the maker's device library (CalrivioPodLib): not the real library.
// Device discovery: every sub-folder of STANDIN_DEVICE_ROOT (default <ApplicationData>/DeviceStandIn) is one
// connected device named by its serial number; a folder that appears or goes is a connect or disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalrivioPodLib.CPod
{
    public class CIPodManager
    {
        private static readonly CIPodManager _instance = new CIPodManager();
        private readonly Dictionary<string, IPod> _pods = new Dictionary<string, IPod>();

        public static CIPodManager getInstence()
        {
            return _instance;
        }

        internal void Add(string key, IPod ipod)
        {
            lock (_pods)
                _pods[key] = ipod;
        }

        public IPod GetCIPodByKey(string key)
        {
            lock (_pods)
            {
                IPod ipod;
                return key != null && _pods.TryGetValue(key, out ipod) ? ipod : null;
            }
        }

        public void DestoryCIPodByKey(string key)
        {
            lock (_pods)
                _pods.Remove(key);
        }

        public void DestoryAllCIPod()
        {
            lock (_pods)
                _pods.Clear();
        }
    }

    public class CIPodConnect
    {
        public delegate void DeviceConnectedHandler(object sender, EventArgs e);
        public delegate void DeviceDisconnectedHandlder(object sender, EventArgs e);
        public delegate void IPodCreatedFinishedEventHander(string serialnumber);

        public event DeviceConnectedHandler OnIPodConnected;
        public event DeviceDisconnectedHandlder OnIPodDisconnected;
        public event IPodCreatedFinishedEventHander OnIPodCreatedFinished;

        private static readonly CIPodConnect _instance = new CIPodConnect();
        private FileSystemWatcher _watcher;

        public static CIPodConnect GetInstance()
        {
            return _instance;
        }

        /// <summary>The folder whose sub-folders are the connected devices.</summary>
        public static string DeviceRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("STANDIN_DEVICE_ROOT");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DeviceStandIn")
                    : root;
            }
        }

        /// <summary>Creates and registers an IPod for every device folder.</summary>
        public void ConnectedAllIPod(IPodLoadAction action)
        {
            if (!Directory.Exists(DeviceRoot))
                return;
            foreach (string folder in Directory.GetDirectories(DeviceRoot).OrderBy(f => f))
                Connect(folder);
        }

        private void Connect(string folder)
        {
            string serial = Path.GetFileName(folder);
            if (CIPodManager.getInstence().GetCIPodByKey(serial) != null)
                return;
            OnIPodConnected?.Invoke(new DeviceBaseInfo { Serialnumber = serial, Connecttype = ConnectType.Connect }, EventArgs.Empty);
            CIPodManager.getInstence().Add(serial, new IPod(folder));
            OnIPodCreatedFinished?.Invoke(serial);
        }

        private void Disconnect(string folder)
        {
            string serial = Path.GetFileName(folder);
            if (CIPodManager.getInstence().GetCIPodByKey(serial) == null)
                return;
            CIPodManager.getInstence().DestoryCIPodByKey(serial);
            OnIPodDisconnected?.Invoke(serial, EventArgs.Empty);
        }

        /// <summary>Watches the device root for device folders that appear or go.</summary>
        public void ListenForDeviceChanges(IntPtr hwnd)
        {
            if (_watcher != null)
                return;
            Directory.CreateDirectory(DeviceRoot);
            _watcher = new FileSystemWatcher(DeviceRoot) { NotifyFilter = NotifyFilters.DirectoryName };
            _watcher.Created += (s, e) => Connect(e.FullPath);
            _watcher.Deleted += (s, e) => Disconnect(e.FullPath);
            _watcher.Renamed += (s, e) => { Disconnect(e.OldFullPath); Connect(e.FullPath); };
        }

        public void StartListen()
        {
            if (_watcher != null)
                _watcher.EnableRaisingEvents = true;
        }

        internal void StopListen()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
        }
    }

    /// <summary>The groups of music database files the support mail copies from the device.</summary>
    public class DBFileBackUp
    {
        public enum BackUpFileEnum { iTunesCDBname, iOS5iTuneLIbraryName, ArtWorkDBName, iTunesDBName, Ringtones, Smartplaylist, SqliteDBName, Book }

        private static readonly DBFileBackUp _instance = new DBFileBackUp();

        public static DBFileBackUp getInstence()
        {
            return _instance;
        }

        public Dictionary<string, List<string>> CreateFileNameDirectory()
        {
            return new Dictionary<string, List<string>>
            {
                { BackUpFileEnum.iTunesCDBname.ToString(), new List<string> { "iTunesCDB" } },
                { BackUpFileEnum.iOS5iTuneLIbraryName.ToString(), new List<string> { "iTunes Library.itlp" } },
                { BackUpFileEnum.ArtWorkDBName.ToString(), new List<string> { "ArtworkDB" } },
                { BackUpFileEnum.iTunesDBName.ToString(), new List<string> { "iTunesDB" } },
                { BackUpFileEnum.Ringtones.ToString(), new List<string> { "Ringtones.plist" } },
                { BackUpFileEnum.Smartplaylist.ToString(), new List<string> { "iTunesPrefs" } },
                { BackUpFileEnum.SqliteDBName.ToString(), new List<string> { "iTunes Library.itlp/Locations.itdb", "iTunes Library.itlp/Library.itdb", "iTunes Library.itlp/Dynamic.itdb" } },
                { BackUpFileEnum.Book.ToString(), new List<string> { "Books.plist" } },
            };
        }
    }
}

namespace CalrivioPodLib.CMMI
{
    public static class Device
    {
        public static void StopListeningForDeviceChanges()
        {
            CalrivioPodLib.CPod.CIPodConnect.GetInstance().StopListen();
        }
    }
}

namespace CalrivioPodLib.Exceptions
{
    public class BaseCalrivioTransLibException : Exception
    {
        public BaseCalrivioTransLibException(string messageId, params object[] msgParas) : base(messageId)
        {
            MessageId = messageId;
            MsgParas = msgParas;
        }

        public string MessageId { get; private set; }
        public object[] MsgParas { get; private set; }
    }
}

namespace CalrivioPodLib.Databinding
{
    public class DataBoundList<T> : System.Collections.ObjectModel.Collection<T>
    {
        public DataBoundList(IList<T> items) : base(items)
        {
        }
    }
}

namespace CalrivioPodLib.Parsers
{
    public static class Helpers
    {
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 2001-01-01 UTC, as local time.</summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timeStamp)
        {
            return Epoch2001.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>A duration in seconds as hh:mm:ss.</summary>
        public static string GetProgressTimeString(long seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }
    }
}

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public enum MediaTypeEnum { Audio, Video, Ringtone, EpubBook, PdfBook }

    public class TrackFileSize
    {
        public long ByteCount { get; set; }
    }

    public class Track
    {
        public MediaTypeEnum MediaType { get; set; }
        public bool IsVideo { get { return MediaType == MediaTypeEnum.Video; } }
        public bool FileIsExist { get; set; }
        public TrackFileSize FileSize { get; set; }
    }

    /// <summary>The music database, built from the media files on the device.</summary>
    public class TrackList
    {
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov" };

        public TrackList(string mediaRoot)
        {
            List<Track> tracks = new List<Track>();
            AddFiles(tracks, Path.Combine(mediaRoot, "iTunes_Control", "Music"), null);
            AddFiles(tracks, Path.Combine(mediaRoot, "iTunes_Control", "Ringtones"), MediaTypeEnum.Ringtone);
            AddFiles(tracks, Path.Combine(mediaRoot, "Books"), null);
            BindingList = new CalrivioPodLib.Databinding.DataBoundList<Track>(tracks);
        }

        private static void AddFiles(List<Track> tracks, string folder, MediaTypeEnum? type)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories))
            {
                string ext = file.Extension.ToLowerInvariant();
                MediaTypeEnum media = type ?? (ext == ".epub" ? MediaTypeEnum.EpubBook
                    : ext == ".pdf" ? MediaTypeEnum.PdfBook
                    : Array.IndexOf(VideoExtensions, ext) >= 0 ? MediaTypeEnum.Video : MediaTypeEnum.Audio);
                tracks.Add(new Track { MediaType = media, FileIsExist = true, FileSize = new TrackFileSize { ByteCount = file.Length } });
            }
        }

        public CalrivioPodLib.Databinding.DataBoundList<Track> BindingList { get; private set; }
    }
}

namespace CalrivioPodLib.Util
{
    public static class GlobalTools
    {
        /// <summary>No copy of the iTunes library is kept by this stand-in, so the offset is 0.</summary>
        public static int GetCigOffset()
        {
            return 0;
        }

        public static string GetAppDataTempPath()
        {
            return Path.GetTempPath();
        }

        public static string GetiTunesVersion()
        {
            return ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().SystemiTunesVersion;
        }

        public static string GetFileVersion(string path)
        {
            return File.Exists(path) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion : null;
        }
    }
}
