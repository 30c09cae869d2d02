/*
 * Builds a backup on disk for a connected device's hashing serial, reads its manifest through
 * ManifestDataManage into a BackupFileManager, then browses and exports from it and checks the
 * encryption flags. Exports end by raising FileProgressCompleteEvent, so each export waits for
 * that event before the shared ResultSingleton counts are read. The steps run in a fixed order:
 * connect the device, write the backup, read the manifest, then browse or export.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalrivioPodLib;
using PhoneBrowseUI.BackUp.BackUpRestore;
using PhoneBrowseUI.BackUp.ManifestMBDB;
using PhoneBrowseUI.ViewModel;

namespace PhoneBrowseUI.Tests;

/// <summary>Browsing a local backup and exporting from it, as MainWindowViewModel.GetBackUpManager / GetChildrenOfDomain / ExportMethod do.</summary>
public class BackupTests
{
    /// <summary>
    /// The backup is keyed by SerialNumberForHashing, the same value later given to
    /// ManifestDataManage and BackupFileManager. It holds HomeDomain with Library/Notes and two
    /// text files, plus an empty MediaDomain, and the manifest is written only after every entry is
    /// added.
    /// </summary>
    private static (IPod ipod, string serial, BackupFixture backup) NewBackup()
    {
        string folder = TestEnv.NewDeviceFolder();
        IPod ipod = TestEnv.Connect(folder);
        string serial = ipod.DeviceInfo.SerialNumberForHashing;
        var backup = new BackupFixture(serial);
        backup.Dir("HomeDomain", "").Dir("HomeDomain", "Library").Dir("HomeDomain", "Library/Notes");
        backup.File("HomeDomain", "Library/Notes/a.txt", BackupFixture.Text("alpha"));
        backup.File("HomeDomain", "Library/Notes/b.txt", BackupFixture.Text("beta"));
        backup.Dir("MediaDomain", "");
        backup.WriteManifest();
        return (ipod, serial, backup);
    }

    private static BackupFileManager Manager(IPod ipod, string serial)
    {
        var data = new ManifestDataManage(ipod, serial).ReadManifestDataBase();
        return new BackupFileManager(data, serial);
    }

    /// <summary>
    /// Single throws when no child or more than one child has the name, so each lookup also asserts
    /// that the name is unique under its parent.
    /// </summary>
    private static ManifestDataModel Child(BackupFileManager manager, ManifestDataModel parent, string name) =>
        manager.GetChildrenByModel(parent).Single(m => m.FileName == name);

    [Fact]
    public void BrowsesFromTheRootDownToAFile()
    {
        var (ipod, serial, _) = NewBackup();
        BackupFileManager manager = Manager(ipod, serial);

        // The children of the path "/" are the top level. The domains appear shortened to /Home
        // and /Media, and /Applications is expected even though the backup has no app domain.
        var top = manager.GetChildrenByModel(new ManifestDataModel { FilePath = "/", FileName = "topfile", FileDomain = "" });
        Assert.Equal(new[] { "/Home", "/Media", "/Applications" }, top.Select(m => m.FilePath));

        var library = Child(manager, top[0], "Library");
        var notes = Child(manager, library, "Notes");
        var files = manager.GetChildrenByModel(notes);
        Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(m => m.FileName));
        Assert.True(files[0].IsFileExist);
        // 5 is the length of "alpha", the content written for a.txt.
        Assert.Equal(5, files[0].FileSize);
        Assert.Equal("/Home/Library/Notes/a.txt", files[0].FilePath);
    }

    [Fact]
    public void ABackupWithoutManifestGivesNoEntries()
    {
        string folder = TestEnv.NewDeviceFolder();
        IPod ipod = TestEnv.Connect(folder);
        // Only the backup folder is made, with no manifest in it. Assert.Empty fails on null, so
        // the read must give an empty collection rather than null.
        Directory.CreateDirectory(HelperClass.CreateInfoPlistOutPutPath(ipod.DeviceInfo.SerialNumberForHashing));

        Assert.Empty(new ManifestDataManage(ipod, ipod.DeviceInfo.SerialNumberForHashing).ReadManifestDataBase());
    }

    /// <summary>
    /// The completion handler is attached before RefreshExportInfo and startProgress, so a
    /// completion raised at once is not missed. The event may fire on another thread, and the
    /// ten-second wait turns a hang into a failure.
    /// </summary>
    private static void Export(BackupFileManager manager, List<ManifestDataModel> items, string target)
    {
        using var done = new ManualResetEventSlim();
        manager.FileProgressCompleteEvent += (id, close, parms) => done.Set();
        manager.RefreshExportInfo(items, target);
        manager.startProgress();
        Assert.True(done.Wait(10000));
    }

    [Fact]
    public void ExportsFilesAndFoldersAndRenamesOnAClash()
    {
        var (ipod, serial, _) = NewBackup();
        BackupFileManager manager = Manager(ipod, serial);
        var notes = Child(manager, Child(manager, manager.GetChildrenByModel(new ManifestDataModel { FilePath = "/" })[0], "Library"), "Notes");
        var fileA = Child(manager, notes, "a.txt");
        string target = TestEnv.NewFolder("export");
        // A file named a.txt already sits in the target, so exporting a.txt itself clashes while
        // Notes/a.txt does not.
        File.WriteAllText(Path.Combine(target, "a.txt"), "older");
        using var clash = new ManualResetEventSlim();
        manager.FileExistsEvent += () => clash.Set();

        Export(manager, new List<ManifestDataModel> { notes, fileA }, target);

        // The folder is copied with both of its files under Notes, and the old a.txt is kept. The
        // clashing copy becomes a(1).txt and FileExistsEvent fires. The success count is 2, one
        // per selected item rather than one per file copied.
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "Notes", "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "Notes", "b.txt")));
        Assert.Equal("older", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a(1).txt")));
        Assert.Equal(2, CalrivioPodLib.Transfer.MediaTrans.ResultSingleton.getInstence().MediaSuccessCount);
        Assert.True(clash.Wait(5000));
    }

    [Fact]
    public void AFailedCopyOrACutShortFolderIsNotCountedAsASuccess()
    {
        var (ipod, serial, backup) = NewBackup();
        BackupFileManager manager = Manager(ipod, serial);
        var notes = Child(manager, Child(manager, manager.GetChildrenByModel(new ManifestDataModel { FilePath = "/" })[0], "Library"), "Notes");
        var fileA = Child(manager, notes, "a.txt");
        // Removing the backed-up copy of a.txt makes its export fail, giving one failure and no
        // success.
        File.Delete(fileA.FileBackUpPath);

        Export(manager, new List<ManifestDataModel> { fileA }, TestEnv.NewFolder("export"));

        var results = CalrivioPodLib.Transfer.MediaTrans.ResultSingleton.getInstence();
        Assert.Equal(0, results.MediaSuccessCount);
        Assert.Equal(1, results.MediaFaildCount);

        // The folder still holds a.txt with no backing file, and the failure count after exporting
        // the folder is expected to stay at 1.
        Export(manager, new List<ManifestDataModel> { notes }, TestEnv.NewFolder("export"));
        Assert.Equal(1, results.MediaFaildCount);

        // This handler is attached only now, so only the third export is cancelled, as soon as a
        // file inside the folder starts copying. The cut-short folder must not count as a success.
        manager.FileProgressMessageEvent += (id, parms) => { if (id == "MSG_iBook_Copy_Subfile") manager.SyncCancel(); };
        Export(manager, new List<ManifestDataModel> { notes }, TestEnv.NewFolder("export"));
        Assert.Equal(0, results.MediaSuccessCount);
    }

    [Fact]
    public void BackupEncryptionIsReadFromTheDeviceAndRestoreFromTheManifest()
    {
        string plain = TestEnv.NewDeviceFolder();
        string locked = TestEnv.NewDeviceFolder();
        // The device check is expected to follow WillEncrypt in Lockdown.plist.
        TestEnv.WritePlist(Path.Combine(plain, "Lockdown.plist"), new Dictionary<string, object> { { "WillEncrypt", false } });
        TestEnv.WritePlist(Path.Combine(locked, "Lockdown.plist"), new Dictionary<string, object> { { "WillEncrypt", true } });
        IPod plainPod = TestEnv.Connect(plain);
        IPod lockedPod = TestEnv.Connect(locked);

        Assert.False(new BREncryption(plainPod).CheckDeviceBackUpEncryption());
        Assert.True(new BREncryption(lockedPod).CheckDeviceBackUpEncryption());

        string serial = lockedPod.DeviceInfo.SerialNumberForHashing;
        // The BackupFixture object is not kept; only what its constructor writes for the serial
        // matters, and CheckDeviceRestore is expected to find the encrypted flag there.
        new BackupFixture(serial, encrypted: true);
        Assert.True(new BREncryption(lockedPod, serial).CheckDeviceRestore());
    }
}
