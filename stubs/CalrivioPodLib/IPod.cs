// Stand-in for the maker's device library (CalrivioPodLib): not the real library.
// A device is a folder: <device>/DeviceInfo.plist, Media/ (file system), Root/ (jailbreak file system),
// Applications/<bundle id>/ (apps), Lockdown.plist, MobileSync/, Backup/. See the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using CalrivioPodLib.Applications;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Info;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.iTunesDB;
using IPhoneConnector;

namespace CalrivioPodLib
{
    public class IPod
    {
        public IPod(string deviceFolder)
        {
            DeviceFolder = deviceFolder;
            Serial = System.IO.Path.GetFileName(deviceFolder);
            FileSystem = new FileSystem(new IPhone(deviceFolder, System.IO.Path.Combine(deviceFolder, "Media")));
            JailbreakFileSystem = new FileSystem(new IPhone(deviceFolder, System.IO.Path.Combine(deviceFolder, "Root")));
            ApplicationManager = new ApplicationManager(this);
            Session = new Session(Serial);
            RefreshDeviceInfo();
            RefreshMusic();
        }

        /// <summary>The folder that plays this device.</summary>
        public string DeviceFolder { get; private set; }
        internal string Serial { get; private set; }

        public DeviceInfo DeviceInfo { get; private set; }
        public FileSystem FileSystem { get; private set; }
        public FileSystem JailbreakFileSystem { get; private set; }
        public ApplicationManager ApplicationManager { get; private set; }
        public Session Session { get; private set; }
        public TrackList Tracks { get; private set; }
        public ConnetTypeEnum PodConnectType { get { return ConnetTypeEnum.IMOBILEDEVICE_CONNECTION_USB; } }

        public bool IsJailbreaked
        {
            get { return Directory.Exists(System.IO.Path.Combine(DeviceFolder, "Root")); }
        }

        /// <summary>Reads DeviceInfo.plist again; a missing key gives the property type's default.</summary>
        public void RefreshDeviceInfo()
        {
            DeviceInfo info = new DeviceInfo();
            string plist = System.IO.Path.Combine(DeviceFolder, "DeviceInfo.plist");
            if (File.Exists(plist) && ToolsHelper.Plist.PListReadWrite.readPlist(plist) is Dictionary<string, object> values)
            {
                foreach (PropertyInfo property in typeof(DeviceInfo).GetProperties())
                {
                    object value;
                    if (values.TryGetValue(property.Name, out value) && value != null)
                        property.SetValue(info, ConvertTo(value, property.PropertyType));
                }
            }
            // The program keys a device by its hashing serial number, which is the folder's name.
            info.SerialNumberForHashing = Serial;
            if (string.IsNullOrEmpty(info.SerialNumber))
                info.SerialNumber = Serial;
            DeviceInfo = info;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value.ToString(), true);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Rebuilds the music database from the media files.</summary>
        public void RefreshMusic()
        {
            Tracks = new TrackList(System.IO.Path.Combine(DeviceFolder, "Media"));
        }

        public void WaitForMusicDBReady()
        {
            if (Tracks == null)
                RefreshMusic();
        }

        public void EndSync()
        {
        }

        /// <summary>Disconnects the device from the program (the folder stays).</summary>
        public void Eject()
        {
            CIPodManager.getInstence().DestoryCIPodByKey(Serial);
        }
    }
}

namespace CalrivioPodLib.CPod
{
    public enum ConnetTypeEnum { IMOBILEDEVICE_CONNECTION_USB, IMOBILEDEVICE_CONNECTION_LIBUSBMUXD }

    public enum ConnectType { Connect, DisConnect }

    public enum IPodLoadAction { NoLoad, Load }

    public class DeviceBaseInfo
    {
        public string Serialnumber { get; set; }
        public ConnectType Connecttype { get; set; }
    }

    /// <summary>A per-device temp folder that exists.</summary>
    public class Session
    {
        public Session(string serial)
        {
            TempFilesPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DeviceStandIn", serial);
            Directory.CreateDirectory(TempFilesPath);
        }

        public string TempFilesPath { get; private set; }
    }
}

namespace CalrivioPodLib.Info
{
    public enum DeviceFamily { iPhone, iPad, iPod }

    public class DeviceInfo
    {
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberForHashing { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DeviceFamily Family { get; set; }
        public string DeviceColor { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsIosDevice { get; set; } = true;
        public bool IsAirSync { get; set; }
        public bool BarreyCharging { get; set; }
        public int CurrentCapacity { get; set; }
        public long TotalDiskCapacity { get; set; }
        public long TotalDataAvailable { get; set; }
        public long TotalSystemCapacity { get; set; }
        public long MobileApplicationUsage { get; set; }
        public long TimeZoneOffsetFromUTC { get; set; }
    }
}
