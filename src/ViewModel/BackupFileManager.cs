/*
 * Builds a browsable tree from backup manifest entries grouped by domain, and copies chosen
 * entries from the backup store to a local folder while reporting progress and a result for each
 * item. The constructor rewrites every entry's path into one slash-rooted namespace, and
 * GetChildrenByModel then lists the direct children of any folder in it, with folders before
 * files. RefreshExportInfo must supply the entries, the target folder and the device before the
 * progress hooks BeforeProgress and DoProgress run the export. The export walks folders
 * recursively through GetChildrenByModel and streams each file with CopyFileFromDevice. It shares
 * the inherited threadBreak flag, which stops the remaining work, the IsCover and IsAllCover
 * flags, which choose between overwriting and renaming, and ResultList, which collects the
 * outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using CalrivioPodLib.CPod;
using ToolsHelper.Tool;
using CalrivioPodLib.Transfer.MediaTrans;
using PhoneBrowseUI.BackUp.ManifestMBDB;

namespace PhoneBrowseUI.ViewModel
{
    public class BackupFileManager : AbstractProgress
    {
        /// <summary>
        /// The dictionary is kept by reference, and ResetPathAndName changes its models in place,
        /// so the caller's own entries carry the rewritten paths afterwards.
        /// </summary>
        public BackupFileManager(Dictionary<string, List<ManifestDataModel>> MDInfoDic, string serialnumber)
        {
            AllDataDic = MDInfoDic;
            serilnumber = serialnumber;
            ResetPathAndName();
        }
        /// <summary>
        /// Keyed by domain name; each list holds that domain's entries, with FilePath relative to
        /// the domain until ResetPathAndName prefixes it.
        /// </summary>
        private Dictionary<string, List<ManifestDataModel>> AllDataDic = new Dictionary<string, List<ManifestDataModel>>();
        /// <summary>
        /// Used only by RefreshExportInfo to look up the device for the export.
        /// </summary>
        private string serilnumber = "";

        /// <summary>
        /// Prefixes each entry's path with its domain's folder and sets FileName to the last path
        /// segment, or to the domain name for the domain's own root entry. The prefix is added to
        /// the stored value, so each run adds it again.
        /// </summary>
        private void ResetPathAndName()
        {
            string domainname = "";
            string Applicationname = "";
            foreach (var item in AllDataDic)
            {
                if (item.Key.StartsWith("AppDomain"))
                {
                    // For example, key "AppDomain-foo" gives "/Applications/foo", and an entry
                    // "Documents/a.txt" becomes "/Applications/foo/Documents/a.txt" with FileName
                    // "a.txt".
                    Applicationname = "/Applications/" + item.Key.Replace("AppDomain-", "");
                    foreach (var model in item.Value)
                    {
                        if (string.IsNullOrEmpty(model.FilePath))
                        {
                            model.FilePath = Applicationname;
                            model.FileName = item.Key.Replace("AppDomain-", "");
                        }
                        else
                        {
                            model.FilePath = Applicationname + "/" + model.FilePath;
                            model.FileName = model.FilePath.Substring(model.FilePath.LastIndexOf("/") + 1);
                        }

                    }
                }
                else
                {
                    // Replace removes every "Domain" in the key, so "HomeDomain" gives "/Home" and
                    // its root entry gets FileName "Home".
                    domainname = "/" + item.Key.Replace("Domain", "");
                    foreach (var model in item.Value)
                    {
                        if (string.IsNullOrEmpty(model.FilePath))
                        {
                            model.FilePath = domainname;
                            model.FileName = item.Key.Replace("Domain", "");
                        }
                        else
                        {
                            model.FilePath = domainname + "/" + model.FilePath;
                            model.FileName = model.FilePath.Substring(model.FilePath.LastIndexOf("/") + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the model is null or has no path. Otherwise a child is any
        /// folder entry, and in a domain folder also any file entry, whose path starts with the
        /// parent's path and whose last slash sits exactly at the parent path's length, so deeper
        /// descendants are left out.
        /// </summary>
        public List<ManifestDataModel> GetChildrenByModel(ManifestDataModel model)
        {
            List<ManifestDataModel> childrenlist = new List<ManifestDataModel>();
            if (model != null && !string.IsNullOrEmpty(model.FilePath))
            {
                if (model.FilePath == "/")
                {
                    foreach (var item in AllDataDic)
                    {
                        foreach (var child in item.Value)
                        {
                            //Filepath directly under / and is folder
                            if (child.FilePath.StartsWith(model.FilePath) && !child.IsFileExist && child.FilePath.LastIndexOf("/") == 0)
                            {
                                childrenlist.Add(child);
                            }
                        }
                    }
                    // This entry is not in the dictionary. Its path "/Applications" sends later
                    // lookups to the branch that scans every app domain, and it borrows the first
                    // child's EditTime when there is one.
                    ManifestDataModel applictionmodel = new ManifestDataModel()
                    {
                        FilePath = "/Applications",
                        FileName = "Applications",
                        FileDomain = ""
                    };
                    if (childrenlist.Count() > 0)
                    {
                        applictionmodel.EditTime = childrenlist.First().EditTime;
                    }
                    childrenlist.Add(applictionmodel);
                }
                else if (model.FilePath == "/Applications")
                {
                    // Each app is its own domain, so all domains are scanned. "/Applications" has
                    // 13 characters, and "/Applications/foo" has its last slash at index 13, so it
                    // matches, while "/Applications/foo/Documents" does not.
                    foreach (var item in AllDataDic)
                    {
                        foreach (var child in item.Value)
                        {
                            //Filepath startswith /Applications and length == /Applications/AppName/
                            if (child.FilePath.StartsWith(model.FilePath) && !child.IsFileExist && child.FilePath.LastIndexOf("/") == model.FilePath.Count())
                            {
                                childrenlist.Add(child);
                            }
                        }
                    }
                }
                else
                {
                    // Below the top two levels, children are looked up only in the parent's own
                    // domain, so a FileDomain that is not a dictionary key yields an empty list.
                    if (AllDataDic.ContainsKey(model.FileDomain))
                    {
                        // For the folder "/Home/Library" (13 characters), "/Home/Library/Prefs"
                        // has its last slash at 13 and is a child, while "/Home/LibraryX" has its
                        // last slash at 5 and is not.
                        foreach (var child in AllDataDic[model.FileDomain])
                        {
                            //Filepath startswith PathofFolder and is folder and length equal
                            if (child.FilePath.StartsWith(model.FilePath) && !child.IsFileExist && child.FilePath.LastIndexOf("/") == model.FilePath.Count())
                            {
                                childrenlist.Add(child);
                            }
                        }
                        // A second pass adds the files after all the folders, so the list always
                        // shows folders first.
                        foreach (var child in AllDataDic[model.FileDomain])
                        {
                            //Filepath startswith PathofFolder and is file and length equal
                            if (child.FilePath.StartsWith(model.FilePath) && child.IsFileExist && child.FilePath.LastIndexOf("/") == model.FilePath.Count())
                            {
                                childrenlist.Add(child);
                            }
                        }
                    }
                    
                }
            }
            return childrenlist;
        }









        #region  Handler Delegate
        public delegate void FileExistsHandler();
        public event FileExistsHandler FileExistsEvent;

        public delegate void DirectoryExistsHandler();
        public event DirectoryExistsHandler DirectoryExistsEvent;


        /// <summary>
        /// IsCover applies to a single clash and is reset once it is used; IsAllCover keeps
        /// overwriting for the rest of the export and skips the name checks.
        /// </summary>
        public bool IsCover = false;
        public bool IsAllCover = false;
        #endregion

        #region for progress
        /// <summary>
        /// pod is assigned only in RefreshExportInfo, so that call must come first, or the export
        /// does not start.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (this.pod != null)
            {
                if (this.CheckShareExporterInfo())
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        protected override void DoProgress()
        {
            // With no entries or no target path, no item is processed, but the completion event is
            // still raised below.
            if (ExportList != null && ExportList.Count() > 0 && !string.IsNullOrEmpty(ExportPath))
            {
                TotalItem = ExportList.Count();
                CurrentItem = 0;
                // One DriveInfo for the target's root volume serves every free-space check during
                // the run.
                DriveInfo Driveroot = new DriveInfo(Path.GetPathRoot(ExportPath));
                // The total is the sum of file sizes, with folders counted recursively through
                // their children.
                this.transTotalSize = CalculateTotalSize(ExportList);
                foreach (var med in ExportList)
                {
                    // After a break, each remaining item still advances the counter and is
                    // recorded as ignored and cancelled, so the totals match the list.
                    if (this.threadBreak)
                    {
                        CurrentItem++;
                        OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { CurrentItem, TotalItem });
                        ResultList.MediaIgnoreCount++;
                        ResultList.RecordReult(med.FileName, CalrivioPodLib.CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                    }
                    else
                    {
                        CurrentItem++;
                        OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { CurrentItem, TotalItem });
                        // This is checked again for each item, so the target folder is recreated
                        // if it disappears during the export.
                        if (!Directory.Exists(ExportPath))
                        {
                            Directory.CreateDirectory(ExportPath);
                        }
                        if (!med.IsFileExist)
                        {
                            //Folder
                            ExportModelFolder(med, ExportPath, true, ref Driveroot);

                        }
                        else
                        {
                            //file
                            ExportModelFile(med, ExportPath, ref Driveroot);

                        }
                    }
                }
            }
            //chnageto completed
            OnFileProgressCompleteEvent("MSG_COM_Completed", false, null);
        }
        /// <summary>
        /// Exports one top-level file. A lack of space fails this file and sets threadBreak, so
        /// DoProgress marks every later item as cancelled.
        /// </summary>
        private void ExportModelFile(ManifestDataModel sourcefile, string targetPath,ref DriveInfo driveRoot)
        {
            string FileName = sourcefile.FileName;
            long avalible = driveRoot.AvailableFreeSpace;
            // The check fails when the sizes are equal too: with 1,000 bytes free, a 1,000-byte
            // file is refused.
            if (avalible <= sourcefile.FileSize)
            {
                this.threadBreak = true;
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(FileName, CalrivioPodLib.CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Failed_Driver_OutofSpace", null);
                OnProgressPopupEvent("MSG_COM_Out_Of_Space", CalrivioPodLib.CommonEnum.ErrorLevelEnum.Error, new object[] { driveRoot.Name });
            }
            if (!threadBreak)
            {
                if (!string.IsNullOrEmpty(FileName))
                {
                    string localCurrFile = Path.Combine(targetPath, FileName);
                    // With IsAllCover set, no check is made, and CopyFileFromDevice overwrites any
                    // existing file at the same name.
                    if (!IsAllCover)
                    {
                        //Exists
                        CheckFileExists(targetPath, ref FileName, ref localCurrFile);
                    }
                    //copyFile
                    OnFileProgressMessageEvent("MSG_COM_Copying_File", new object[] { FileName });
                    try
                    {
                        CopyFileFromDevice(sourcefile.FileBackUpPath, localCurrFile);
                        ResultList.MediaSuccessCount++;
                        ResultList.RecordReult(FileName, CalrivioPodLib.CommonEnum.ResultTypeEnum.OK, "MSG_TranResult_Success", null);
                    }
                    catch
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(FileName, CalrivioPodLib.CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Failed_Unknown_Erorr", null);
                    }
                }
                else
                {
                    OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", CalrivioPodLib.CommonEnum.ErrorLevelEnum.Exclamation);
                }
            }     
        }
        /// <summary>
        /// Creates the local folder and fills it recursively. Only the call with IsRoot set checks
        /// for a name clash and records a result, so nested folders merge into any folder of the
        /// same name that already exists.
        /// </summary>
        private void ExportModelFolder(ManifestDataModel folder, string targetPath, bool IsRoot, ref DriveInfo driveRoot)
        {
            if (!threadBreak)
            {
                string foldername = folder.FileName;

                if (!string.IsNullOrEmpty(foldername))
                {
                    string localCurrDir = Path.Combine(targetPath, foldername);
                    // Folder names are used as given, both here and in the recursive calls; only
                    // the names of files inside a folder pass through ReplaceSpecialChar below.
                    if (!IsAllCover)
                    {
                        if (IsRoot && !IsAllCover)
                        {
                            //Exists
                            CheckDirectoryExists(targetPath, ref foldername, ref localCurrDir);
                        }
                    }
                    if (!Directory.Exists(localCurrDir))
                    {
                        if (IsRoot)
                        {
                            OnFileProgressMessageEvent("MSG_iBook_Copy_Folder", new object[] { foldername });
                        }
                        else
                        {
                            OnFileProgressMessageEvent("MSG_iBook_Create_SubFolder", new object[] { foldername });
                        }
                        Directory.CreateDirectory(localCurrDir);
                    }
                    // Subfolders are exported by recursion. Files are copied here directly, and
                    // each failed copy is recorded under its own name.
                    List<ManifestDataModel> childrenlist = GetChildrenByModel(folder);
                    if (childrenlist != null && childrenlist.Count() > 0)
                    {
                        string localCurrFile = "";
                        foreach (var child in childrenlist)
                        {
                            if (threadBreak)
                                break;
                            if (!child.IsFileExist)
                            {
                                ExportModelFolder(child, localCurrDir, false, ref driveRoot);
                            }
                            else
                            {
                                // Same space rule as for top-level files, but no failed entry is
                                // written for the child.
                                long avalible = driveRoot.AvailableFreeSpace;
                                if (avalible <= child.FileSize)
                                {
                                    this.threadBreak = true;
                                    OnProgressPopupEvent("MSG_COM_Out_Of_Space", CalrivioPodLib.CommonEnum.ErrorLevelEnum.Error, new object[] { driveRoot.Name });

                                }
                                if (!threadBreak)
                                {
                                    // A name that turns out empty after cleaning is skipped with a
                                    // popup, and nothing is recorded for it.
                                    string itemName = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(child.FileName);
                                    if (!string.IsNullOrEmpty(itemName))
                                    {
                                        localCurrFile = Path.Combine(localCurrDir, itemName);
                                        OnFileProgressMessageEvent("MSG_iBook_Copy_Subfile", new object[] { itemName });
                                        try
                                        {
                                            // Files inside a folder are copied without a clash
                                            // check, so an existing file of the same name in a
                                            // merged folder is overwritten.
                                            CopyFileFromDevice(child.FileBackUpPath, localCurrFile);
                                        }
                                        catch
                                        {
                                            ResultList.MediaFaildCount++;
                                            ResultList.RecordReult(itemName, CalrivioPodLib.CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                        }
                                    }
                                    else
                                    {
                                        OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", CalrivioPodLib.CommonEnum.ErrorLevelEnum.Exclamation);
                                    }
                                }

                            }
                        }

                        // Only the top-level folder gets a result entry. Its nested items are not
                        // counted one by one, save failed copies. A folder cut short by a break,
                        // such as running out of space, is recorded as cancelled, as the items
                        // after it are.
                        if (IsRoot && !threadBreak)
                        {
                            ResultList.MediaSuccessCount++;
                            ResultList.RecordReult(foldername, CalrivioPodLib.CommonEnum.ResultTypeEnum.OK, "MSG_TranResult_Success", null);
                        }
                        else if (IsRoot)
                        {
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(foldername, CalrivioPodLib.CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                        }
                    }
                }
                else
                {
                    OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", CalrivioPodLib.CommonEnum.ErrorLevelEnum.Exclamation);
                }
            }
        }

        #endregion

        #region Parameter
        /// <summary>
        /// Reset to false at the start of every copy, and the copy loop runs only while it is
        /// false.
        /// </summary>
        private bool IsCopyCanceled = false;
        /// <summary>
        /// Counts the bytes of the current file only, and is reset for each copy.
        /// </summary>
        private long bytesTransferred = 0;

        private List<ManifestDataModel> ExportList = null;
        private string ExportPath = null;

        /// <summary>
        /// These hold the streams of the copy in progress, and they are set anew for each file.
        /// </summary>
        private FileStream ExportSourceFile,ExportDestinationFile;
        #endregion
        #region Methods
        /// <summary>
        /// The device is found by the serial number given at construction and is stored in pod for
        /// BeforeProgress.
        /// </summary>
        public void RefreshExportInfo(List<ManifestDataModel> modelist,string ExportToPath)
        {
            ExportList = modelist;
            ExportPath = ExportToPath;
            pod = CIPodManager.getInstence().GetCIPodByKey(serilnumber);
            
        }

        /// <summary>
        /// When the directory exists, a thread raises DirectoryExistsEvent once
        /// detailCollectedEvent is signalled. The flags are read right after that thread starts,
        /// without waiting for it.
        /// </summary>
        private void CheckDirectoryExists(string targetPath, ref string folderName, ref string localCurrDir)
        {
            if (Directory.Exists(localCurrDir))
            {
                ThreadStart childMethodStart = delegate
                {
                    if (DirectoryExistsEvent != null)
                    {
                        this.detailCollectedEvent.WaitOne();
                        DirectoryExistsEvent();
                    }
                };
                Thread childThread = new Thread(childMethodStart);
                childThread.Start();
            }

            // IsCover is consumed here even when no directory existed, whereas CheckFileExists
            // consumes it only on a clash.
            if (IsCover || IsAllCover)
            {
                IsCover = false;
                return;
            }
            else
            {
                // Appends "(n)" until a name is free: if "Photos" and "Photos(1)" both exist,
                // folderName and localCurrDir come back as "Photos(2)".
                string tempName = folderName;
                int nIndex = 0;
                while (true)
                {
                    if (!Directory.Exists(localCurrDir))
                    {
                        folderName = tempName;
                        return;
                    }
                    else
                    {
                        nIndex++;
                        tempName = folderName + "(" + nIndex.ToString() + ")";
                        localCurrDir = Path.Combine(targetPath, tempName);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing unless the file exists; then it raises FileExistsEvent on a thread in the
        /// same way as CheckDirectoryExists, and either keeps the name to overwrite or picks a free
        /// one.
        /// </summary>
        private void CheckFileExists(string targetPath, ref string fileName, ref string localCurrFile)
        {
            if (File.Exists(localCurrFile))
            {
                ThreadStart childMethodStart = delegate
                {
                    if (FileExistsEvent != null)
                    {
                        this.detailCollectedEvent.WaitOne();
                        FileExistsEvent();
                    }
                };
                Thread childThread = new Thread(childMethodStart);
                childThread.Start();
                if (IsCover || IsAllCover)
                {
                    IsCover = false;
                    return;
                }
                else
                {
                    string tempName = fileName;
                    int nIndex = 0;
                    // The counter goes before the last dot: "a.txt" gives "a(1).txt", "x.tar.gz"
                    // gives "x.tar(1).gz", and a name with no dot, "README", gives "README(1)".
                    int dotIndex = fileName.LastIndexOf(".");
                    if (dotIndex < 0)
                    {
                        dotIndex = fileName.Length;
                    }
                    while (true)
                    {
                        if (!File.Exists(localCurrFile))
                        {
                            fileName = tempName;
                            return;
                        }
                        else
                        {
                            nIndex++;
                            tempName = fileName.Insert(dotIndex, "(" + nIndex.ToString() + ")");
                            localCurrFile = Path.Combine(targetPath, tempName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folder entries add nothing themselves; only the files found under them count.
        /// </summary>
        private long CalculateTotalSize(List<ManifestDataModel> pathlist)
        {
            long totalSize = 0;

            if (pathlist != null && pathlist.Count() > 0)
            {
                foreach (var item in pathlist)
                {
                    if (item.IsFileExist)
                    {
                        totalSize += item.FileSize;
                    }
                    else //Handle Folder
                    {
                        totalSize += GetFolderSize(item);
                    }
                }
            }
            return totalSize;
        }
        /// <summary>
        /// Recurses through GetChildrenByModel, so it finds the same children that
        /// ExportModelFolder copies.
        /// </summary>
        private long GetFolderSize(ManifestDataModel foldermodel)
        {
            long folderSize = 0;
            List<ManifestDataModel> childrenlist = GetChildrenByModel(foldermodel);
            if (childrenlist != null && childrenlist.Count() > 0)
            {
                foreach (var item in childrenlist)
                {
                    if (item.IsFileExist)
                    {
                        folderSize += item.FileSize;
                    }
                    else //Handle Folder
                    {
                        folderSize += GetFolderSize(item);
                    }
                }
            }

            return folderSize;
        }

        
        /// <summary>
        /// Streams the backup file to the destination in chunks. File.Create truncates any existing
        /// file, and exceptions are rethrown so that callers can record the item as failed.
        /// </summary>
        public void CopyFileFromDevice(string source, string destination)
        {
            IsCopyCanceled = false; ;
            bytesTransferred = 0;
            try
            {
                using (FileStream fs = File.OpenRead(source))
                {
                    ExportSourceFile = fs;
                    using (FileStream fsTarget = File.Create(destination))
                    {
                        ExportDestinationFile = fsTarget;
                        // The buffer holds 131,072 bytes (128 KiB). A 300 KiB file is read as 128,
                        // 128 and 44 KiB, so bytesTransferred goes to 131,072, 262,144 and 307,200
                        // before a read returns 0.
                        byte[] buffer = new byte[1024 * 128];
                        //before 
                        OnFileCopyProgress(fs.Length, bytesTransferred, 0);
                        while (!IsCopyCanceled)
                        {
                            int n = fs.Read(buffer, 0, buffer.Length);
                            //After
                            if (n <= 0)
                            {
                                OnFileCopyProgress(fs.Length, bytesTransferred, n);
                                break;
                            }
                            fsTarget.Write(buffer, 0, n);
                            bytesTransferred += n;
                            OnFileCopyProgress(fs.Length, bytesTransferred, n);
                        }
                        fsTarget.Dispose();
                        fsTarget.Close();
                        fs.Dispose();
                        fs.Close();
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
