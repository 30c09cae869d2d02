// Stand-in for the maker's device library (CalrivioPodLib): not the real library.
// A device file system is a folder (Media/ or Root/ of the device folder); device paths are "/"-rooted below it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalrivioPodLib.Entity;
using IPhoneConnector;

namespace CalrivioPodLib.IPodDevice.FileSystems
{
    public enum DeviceTypeEnum { Ipod, Ipad, IDEVICE_IPHONE, IDEVICE_IPHONE4, IDEVICE_IPAD, IDEVICE_IPOD }

    public class FileSystem
    {
        private readonly IPhone _provider;

        public FileSystem(IPhone provider)
        {
            _provider = provider;
        }

        /// <summary>The root of device paths.</summary>
        public string DriveLetter { get { return "/"; } }

        public string ITunesFolderPath { get { return "iTunes_Control/iTunes"; } }

        public object GetProvider()
        {
            return _provider;
        }

        /// <summary>The local path of a device path (inside the connected app when there is one).</summary>
        public string LocalPath(string devicePath)
        {
            return _provider.LocalPath(devicePath);
        }

        public bool FileExists(string path)
        {
            return File.Exists(LocalPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(LocalPath(path));
        }

        public long GetFileLength(string path)
        {
            string local = LocalPath(path);
            return File.Exists(local) ? new FileInfo(local).Length : 0;
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            File.Copy(LocalPath(devicePath), localPath, true);
        }

        public Stream OpenFile(string path, FileAccess access)
        {
            return new FileStream(LocalPath(path), FileMode.OpenOrCreate, access);
        }

        public List<FileInfoEntity> GetAllFolders(string path)
        {
            string local = LocalPath(path);
            if (!Directory.Exists(local))
                return new List<FileInfoEntity>();
            return new DirectoryInfo(local).GetDirectories().OrderBy(d => d.Name)
                .Select(d => Entry(path, d.Name, "", d.LastWriteTime)).ToList();
        }

        public List<FileInfoEntity> GetAllFiles(string path)
        {
            string local = LocalPath(path);
            if (!Directory.Exists(local))
                return new List<FileInfoEntity>();
            return new DirectoryInfo(local).GetFiles().OrderBy(f => f.Name)
                .Select(f => Entry(path, f.Name, f.Length.ToString(), f.LastWriteTime)).ToList();
        }

        private static FileInfoEntity Entry(string parent, string name, string size, DateTime edited)
        {
            return new FileInfoEntity
            {
                FileName = name,
                FilePath = parent.TrimEnd('/') + "/" + name,
                FileSize = size,
                LastEditedTime = edited.ToString("yyyy-MM-dd HH:mm:ss"),
            };
        }
    }
}

namespace CalrivioPodLib.Entity
{
    public class FileInfoEntity
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>Size in bytes as text; empty for a folder.</summary>
        public string FileSize { get; set; }
        public string LastEditedTime { get; set; }
    }
}
