// Stand-in for the maker's device library (CalrivioPodLib): not the real library.
// Transfers and procedures between the computer and a device folder, with the progress events the program shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Transfer.Entity;

namespace CalrivioPodLib.CommonEnum
{
    /// <summary>The result of one transferred item; OK and Success are one value under two names.</summary>
    public enum ResultTypeEnum { Success, OK = Success, Failed, Ignore, DevSpace }

    public enum ErrorLevelEnum { Error, Exclamation }
}

namespace CalrivioPodLib.Transfer.Entity
{
    public class RsultInfoEntity
    {
        public string ProgressEventName { get; set; }
        public ResultTypeEnum ResultType { get; set; }
        public string ReasonText { get; set; }
        public object[] FormatArgument { get; set; }
    }
}

namespace CalrivioPodLib.Transfer.MediaTrans
{
    /// <summary>The counts and items of the last transfer, shared by the progress and the result windows.</summary>
    public class ResultSingleton
    {
        private static readonly ResultSingleton _instance = new ResultSingleton();

        public static ResultSingleton getInstence()
        {
            return _instance;
        }

        public int MediaSuccessCount { get; set; }
        public int MediaFaildCount { get; set; }
        public int MediaExsitCount { get; set; }
        public int MediaIgnoreCount { get; set; }
        public int PlaylistSuccessCount { get; set; }
        public int PlaylistFaildCount { get; set; }
        public int PlaylistExsitCount { get; set; }
        public int PlaylistIgnoreCount { get; set; }
        public List<RsultInfoEntity> ResultInfoList { get; } = new List<RsultInfoEntity>();
        public List<RsultInfoEntity> PlaylistResultInfoList { get; } = new List<RsultInfoEntity>();

        public void RecordReult(string name, ResultTypeEnum type, string reasonId, object[] args)
        {
            lock (ResultInfoList)
                ResultInfoList.Add(new RsultInfoEntity { ProgressEventName = name, ResultType = type, ReasonText = reasonId, FormatArgument = args });
        }

        internal void Reset()
        {
            MediaSuccessCount = MediaFaildCount = MediaExsitCount = MediaIgnoreCount = 0;
            PlaylistSuccessCount = PlaylistFaildCount = PlaylistExsitCount = PlaylistIgnoreCount = 0;
            ResultInfoList.Clear();
            PlaylistResultInfoList.Clear();
        }
    }

    public abstract class AbstractProgress
    {
        public delegate void FileProgressDetailHandler(long totalTime, long takeTime, double singleProgressValue, double totalProgressValue);
        public delegate void FileProgressMessageHandler(string messID, params object[] parms);
        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);
        public delegate void SingleProgressCompleteHandle(string filepath);
        public delegate void FileProgressCompleteHandle(string messID, bool closeflag, params object[] parms);

        public event FileProgressDetailHandler FileProgressDetailEvent;
        public event FileProgressMessageHandler FileProgressMessageEvent;
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;
        public event SingleProgressCompleteHandle SingelProgessCompleteEvent;
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        protected IPod pod;
        protected bool threadBreak;
        protected long transTotalSize;
        protected int CurrentItem;
        protected int TotalItem;
        protected ManualResetEvent detailCollectedEvent = new ManualResetEvent(true);
        protected ResultSingleton ResultList = ResultSingleton.getInstence();

        private readonly Stopwatch _clock = new Stopwatch();
        private long _bytesDone;

        protected abstract bool BeforeProgress();
        protected abstract void DoProgress();

        /// <summary>Runs BeforeProgress, then DoProgress, on a worker thread; a refused start completes at once.</summary>
        public void startProgress()
        {
            ResultList.Reset();
            threadBreak = false;
            _bytesDone = 0;
            _clock.Restart();
            Thread thread = new Thread(() =>
            {
                if (BeforeProgress())
                    DoProgress();
                else
                    OnFileProgressCompleteEvent("MSG_COM_Completed", false, null);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void SyncCancel()
        {
            threadBreak = true;
        }

        /// <summary>True when the device the transfer needs is connected.</summary>
        protected bool CheckShareExporterInfo()
        {
            return pod != null && CIPodManager.getInstence().GetCIPodByKey(pod.Serial) == pod;
        }

        protected void OnProgressPopupEvent(string messID, ErrorLevelEnum level, params object[] parms)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} {1} {2}", level, messID, parms == null ? "" : string.Join(",", parms)));
        }

        protected void OnFileProgressMessageEvent(string messID, params object[] parms)
        {
            FileProgressMessageEvent?.Invoke(messID, parms);
        }

        protected void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            FileTotalProgressMessageEvent?.Invoke(messID, parms);
        }

        protected void OnSingelProgessCompleteEvent(string filepath)
        {
            SingelProgessCompleteEvent?.Invoke(filepath);
        }

        protected void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            _clock.Stop();
            FileProgressCompleteEvent?.Invoke(messID, closeflag, parms);
        }

        /// <summary>Reports one step of a file copy: the file's size, the bytes copied of it so far and the bytes of this step.</summary>
        protected void OnFileCopyProgress(long total, long transferred, long current)
        {
            _bytesDone += current;
            double single = total > 0 ? transferred * 100.0 / total : 100;
            double overall = transTotalSize > 0 ? _bytesDone * 100.0 / transTotalSize : single;
            long taken = (long)_clock.Elapsed.TotalSeconds;
            long totalTime = _bytesDone > 0 && transTotalSize > 0 ? (long)(_clock.Elapsed.TotalSeconds * transTotalSize / _bytesDone) : taken;
            FileProgressDetailEvent?.Invoke(totalTime, taken, single, overall);
        }

        /// <summary>Copies one file in chunks, reporting progress.</summary>
        protected void CopyWithProgress(string source, string target)
        {
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = File.Create(target))
            {
                byte[] buffer = new byte[128 * 1024];
                long done = 0;
                int n;
                OnFileCopyProgress(input.Length, 0, 0);
                while (!threadBreak && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    done += n;
                    OnFileCopyProgress(input.Length, done, n);
                }
            }
        }

        protected FileSystem DeviceFileSystem(bool forJailBreak)
        {
            return forJailBreak ? pod.JailbreakFileSystem : pod.FileSystem;
        }

        protected static long LocalSize(string path)
        {
            if (File.Exists(path))
                return new FileInfo(path).Length;
            return Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
        }

        /// <summary>Copies each item (a file or a folder) from source(path) to target(path, name), then completes.</summary>
        protected void TransferAll(List<string> items, Func<string, string> name, Func<string, string> source,
            Func<string, string, string> target, Action<string> afterEach)
        {
            TotalItem = items.Count;
            transTotalSize = items.Sum(p => LocalSize(source(p)));
            foreach (string path in items)
            {
                CurrentItem++;
                OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                string itemName = name(path);
                if (threadBreak)
                {
                    ResultList.MediaIgnoreCount++;
                    ResultList.RecordReult(itemName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                    continue;
                }
                OnFileProgressMessageEvent("MSG_COM_Copying_File", itemName);
                TransferItem(source(path), target(path, itemName), itemName);
                afterEach?.Invoke(itemName);
            }
            OnFileProgressCompleteEvent("MSG_COM_Completed", false, null);
        }

        /// <summary>Copies a file or a folder tree, recording one result per top-level item.</summary>
        protected void TransferItem(string source, string target, string name)
        {
            try
            {
                if (Directory.Exists(source))
                {
                    Directory.CreateDirectory(target);
                    foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, dir)));
                    foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                        CopyWithProgress(file, Path.Combine(target, Path.GetRelativePath(source, file)));
                }
                else
                {
                    CopyWithProgress(source, target);
                }
                ResultList.MediaSuccessCount++;
                ResultList.RecordReult(name, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
            }
            catch (Exception e)
            {
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(name, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Unknown_Erorr", null);
                ToolsHelper.SysLog.LogMessager.WriteDebug(e.Message);
            }
        }
    }

    /// <summary>Copies device files and folders to a folder of the computer.</summary>
    public class FileSystemExporter : AbstractProgress
    {
        private readonly string _serial;
        private readonly List<string> _exportList;
        private readonly string _exportPath;
        private readonly bool _forJailBreak;

        public FileSystemExporter(string serialnumber, List<string> exportList, string exportPath, bool forJailBreak)
        {
            _serial = serialnumber;
            _exportList = exportList;
            _exportPath = exportPath;
            _forJailBreak = forJailBreak;
        }

        protected override bool BeforeProgress()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(_serial);
            return pod != null && _exportList != null && Directory.Exists(_exportPath);
        }

        protected override void DoProgress()
        {
            FileSystem fs = DeviceFileSystem(_forJailBreak);
            TransferAll(_exportList, path => path.TrimEnd('/').Split('/').Last(), fs.LocalPath,
                (path, name) => Path.Combine(_exportPath, name), null);
        }
    }

    /// <summary>Copies files and folders of the computer into a device folder.</summary>
    public class FileSystemImporter : AbstractProgress
    {
        private readonly string _serial;
        private readonly List<string> _importList;
        private readonly string _targetPath;
        private readonly bool _forJailBreak;

        public FileSystemImporter(string serialnumber, List<string> importList, string targetPath, bool forJailBreak)
        {
            _serial = serialnumber;
            _importList = importList;
            _targetPath = targetPath;
            _forJailBreak = forJailBreak;
        }

        protected override bool BeforeProgress()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(_serial);
            return pod != null && _importList != null && DeviceFileSystem(_forJailBreak).DirectoryExists(_targetPath);
        }

        protected override void DoProgress()
        {
            FileSystem fs = DeviceFileSystem(_forJailBreak);
            Func<string, string> devicePath = name => _targetPath.TrimEnd('/') + "/" + name;
            TransferAll(_importList, path => Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)), path => path,
                (path, name) => fs.LocalPath(devicePath(name)), name => OnSingelProgessCompleteEvent(devicePath(name)));
        }
    }
}

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public abstract class AbstractProcedure
    {
        public delegate void ProcedureMessageHandler(string messID, params object[] parms);
        public delegate void SingleCompeleteHandler(string messID, params object[] parms);
        public delegate void ProcedureCompeleteHandler(string messID, params object[] parms);

        public event ProcedureMessageHandler ProcedureMessageEvent;
        public event SingleCompeleteHandler SingleCompeleteEvent;
        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;

        private readonly string _serial;
        private readonly bool _forJailBreak;

        protected AbstractProcedure(string serialnumber, bool forJailBreak)
        {
            _serial = serialnumber;
            _forJailBreak = forJailBreak;
        }

        /// <summary>Does the work on a worker thread and raises the events as it goes.</summary>
        public void StartProcedure()
        {
            Thread thread = new Thread(() =>
            {
                IPod pod = CIPodManager.getInstence().GetCIPodByKey(_serial);
                bool ok = false;
                if (pod != null)
                {
                    try
                    {
                        Run(_forJailBreak ? pod.JailbreakFileSystem : pod.FileSystem);
                        ok = true;
                    }
                    catch (Exception e)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteDebug(e.Message);
                    }
                }
                ProcedureCompeleteEvent?.Invoke(ok ? "MSG_COM_Completed" : "MSG_COM_Failed", null);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        protected abstract void Run(FileSystem fs);

        protected void OnMessage(string messID, params object[] parms)
        {
            ProcedureMessageEvent?.Invoke(messID, parms);
        }

        protected void OnSingleCompelete(string messID, params object[] parms)
        {
            SingleCompeleteEvent?.Invoke(messID, parms);
        }
    }

    public class DeleteFileSystem : AbstractProcedure
    {
        private readonly List<string> _paths;

        public DeleteFileSystem(string serialnumber, List<string> paths, bool forJailBreak) : base(serialnumber, forJailBreak)
        {
            _paths = paths;
        }

        protected override void Run(FileSystem fs)
        {
            foreach (string path in _paths)
            {
                OnMessage("MSG_COM_Deleting_File", path);
                string local = fs.LocalPath(path);
                if (Directory.Exists(local))
                    Directory.Delete(local, true);
                else
                    File.Delete(local);
                OnSingleCompelete("MSG_COM_Deleted", path);
            }
        }
    }

    public class RenameFileSystem : AbstractProcedure
    {
        private readonly string _oldPath;
        private readonly string _newPath;
        private readonly string _newName;

        public RenameFileSystem(string serialnumber, string oldPath, string newPath, string newName, bool forJailBreak) : base(serialnumber, forJailBreak)
        {
            _oldPath = oldPath;
            _newPath = newPath;
            _newName = newName;
        }

        protected override void Run(FileSystem fs)
        {
            string source = fs.LocalPath(_oldPath);
            string target = fs.LocalPath(_newPath);
            if (Directory.Exists(source))
                Directory.Move(source, target);
            else
                File.Move(source, target);
            OnSingleCompelete("MSG_COM_Renamed", _newName);
        }
    }

    public class NewFolderFileSystem : AbstractProcedure
    {
        private readonly string _path;
        private readonly string _name;

        public NewFolderFileSystem(string serialnumber, string path, string name, bool forJailBreak) : base(serialnumber, forJailBreak)
        {
            _path = path;
            _name = name;
        }

        protected override void Run(FileSystem fs)
        {
            Directory.CreateDirectory(fs.LocalPath(_path));
            OnSingleCompelete("MSG_COM_Created", _name);
        }
    }
}

namespace CalrivioPodLib.Transfer.Method
{
    public enum PipeType { BackUp, Restore }

    /// <summary>The device's backup service: copies the device's prepared backup (&lt;device&gt;/Backup/) into the backup folder, with an Info.plist naming the device when it holds none.</summary>
    public class DeviceBackUp
    {
        private readonly string _serial;

        public DeviceBackUp(string serialnumber, PipeType type)
        {
            _serial = serialnumber;
        }

        /// <summary>Copies the backup into <paramref name="targetFolder"/>, reporting the percentage done; false when there is none.</summary>
        public bool StartBackUp(string targetFolder, Action<double> progress)
        {
            IPod pod = CIPodManager.getInstence().GetCIPodByKey(_serial);
            string source = pod == null ? null : Path.Combine(pod.DeviceFolder, "Backup");
            if (source == null || !Directory.Exists(source))
                return false;
            string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            Directory.CreateDirectory(targetFolder);
            for (int i = 0; i < files.Length; i++)
            {
                string target = Path.Combine(targetFolder, Path.GetRelativePath(source, files[i]));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(files[i], target, true);
                if (progress != null)
                    progress((i + 1) * 100.0 / files.Length);
            }
            // A backup service writes the backup's Info.plist, which names the device it belongs to.
            string infoPlist = Path.Combine(targetFolder, "Info.plist");
            if (!File.Exists(infoPlist))
                File.WriteAllText(infoPlist, ToolsHelper.Plist.PListReadWrite.writeXml(new Dictionary<string, object>
                {
                    { "Target Identifier", pod.DeviceInfo.SerialNumberForHashing },
                    { "Device Name", pod.DeviceInfo.DeviceName ?? "" }
                }));
            return true;
        }
    }
}
