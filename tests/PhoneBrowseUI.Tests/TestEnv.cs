using System.Collections.Generic;
using System.IO;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using ToolsHelper.Plist;

// The tests share one device root and the device library's singletons, as the program's one UI thread does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneBrowseUI.Tests;

/// <summary>
/// One temp folder per test run: the program's data folder and backup location (through
/// XDG_CONFIG_HOME) and the stand-in's device root (STANDIN_DEVICE_ROOT) live in it.
/// </summary>
public static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "pbtests-" + System.Guid.NewGuid().ToString("N"));
    private static int _counter;

    static TestEnv()
    {
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        Directory.CreateDirectory(Path.Combine(Root, "devices"));
        System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        System.Environment.SetEnvironmentVariable("STANDIN_DEVICE_ROOT", Path.Combine(Root, "devices"));
    }

    public static string NewFolder(string name)
    {
        string path = Path.Combine(Root, name + "-" + System.Threading.Interlocked.Increment(ref _counter));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A device folder with a DeviceInfo.plist; returns the folder.</summary>
    public static string NewDeviceFolder(Dictionary<string, object> info = null)
    {
        string serial = "SERIAL" + System.Threading.Interlocked.Increment(ref _counter).ToString("D4");
        string folder = Path.Combine(Root, "devices", serial);
        Directory.CreateDirectory(folder);
        WritePlist(Path.Combine(folder, "DeviceInfo.plist"), info ?? new Dictionary<string, object> { { "Version", "6.1" } });
        return folder;
    }

    /// <summary>Connects the device folder the way the main window does and returns its IPod.</summary>
    public static IPod Connect(string deviceFolder)
    {
        CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.NoLoad);
        return CIPodManager.getInstence().GetCIPodByKey(Path.GetFileName(deviceFolder));
    }

    public static void WritePlist(string path, object value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, PListReadWrite.writeXml(value));
    }

    public static List<object> L(params object[] items) => new List<object>(items);
}
