/*
 * Gathers the diagnostics picked on a support dialog, packs them into one zip and tries to mail
 * it. SendEmailCommand runs GetSendInfo. That method appends software and system text to the
 * shared fileBuilder, then has CreateFileAndCopyToFolder write that text, device details, copied
 * device database files and the log into a scratch folder. The folder is zipped into a fixed
 * LogFile folder under %TEMP%, and the scratch copies are deleted. A worker thread then calls the
 * native SendMail; if that fails, it opens the default mail handler and the zip's folder through
 * ShellExecute. Device choices come from check boxes in the supplied panel, and each box's Tag
 * holds a serial number.
 */
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View.Dialog;
using PhoneBrowseUI.View.Windows;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text;
using System.Data;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Management;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// View model behind the send-log window. Its fields are reused from one send to the next, so
    /// the command clears fileBuilder and resets IsCancel before each run.
    /// </summary>
    public class SendEmailViewModel : ViewModelBase
    {
        /// <summary>
        /// Panel holding the device check boxes. CreateDeviesList adds to it, and CheckDevices and
        /// GetDeviceInfo read every CheckBox child in it.
        /// </summary>
        StackPanel _devicesPanel;
        /// <summary>
        /// Supplies serialnumber, the key of the current device, which picks the one box
        /// CreateDeviesList adds.
        /// </summary>
        MainWindowViewModel _mainwindowvm;
        SendEmailInfo _sendEmailInfo;
        /// <summary>
        /// Window handle passed as the owner to both ShellExecute calls in the mail fallback.
        /// </summary>
        private nint _windowIntPtr=IntPtr.Zero;
        /// <summary>
        /// Set true only when the zip step cannot get a temp folder; while it is true, GetSendInfo
        /// does not start the send thread.
        /// </summary>
        private bool IsCancel;
        /// <summary>
        /// Full path of the last zip, set right after MakeZipFile returns.
        /// </summary>
        public string ZipPath="";
        /// <summary>
        /// Holds the plain-text report. Sections are appended in the order software, system,
        /// drives, devices, and then written to writeFile.txt.
        /// </summary>
        StringBuilder fileBuilder = new StringBuilder();
        /// <summary>
        /// Paths of files written into the scratch folder. A non-empty list lets the zip step run,
        /// but the zip's contents come from the folder itself.
        /// </summary>
        List<string> ZipList = new List<string>();


        #region 属性
        /// <summary>
        /// Both options start checked, so a send with no changes includes software, log and system
        /// details.
        /// </summary>
        private bool _isSendLogFile = true;
        public bool IsSendLogFile
        {
            get
            {
                return _isSendLogFile;
            }
            set
            {
                _isSendLogFile = value;
                base.OnPropertyChanged("IsSendLogFile");
            }
        }

        private bool _isSendSystemInfo = true;
        public bool IsSendSystemInfo
        {
            get
            {
                return _isSendSystemInfo;
            }
            set
            {
                _isSendSystemInfo = value;
                base.OnPropertyChanged("IsSendSystemInfo");
            }
        }

        private bool _isEnabledDevicesList;
        public bool IsEnabledDevicesList
        {
            get
            {
                return _isEnabledDevicesList;
            }
            set
            {
                _isEnabledDevicesList = value;
                base.OnPropertyChanged("IsEnabledDevicesList");
            }
        }

        /// <summary>
        /// Maps DBFileBackUp.BackUpFileEnum member names to lists of device file names. It is
        /// reloaded for each device in ReadDBToFolder and indexed by every Read method.
        /// </summary>
        private Dictionary<string, List<string>> BDFileDictionary;

        /// <summary>
        /// Folder that holds the zip. It is empty until the zip step sets it to the LogFile folder
        /// under the temp path; the send step and the folder-opening fallback both read it.
        /// </summary>
        private string _zipFileOutPut = "";
        public string ZipFileOutPut
        {
            get
            {
                return _zipFileOutPut;
            }
            set
            {
                _zipFileOutPut = value;

            }
        }

        /// <summary>
        /// Label for the running-info check box, filled in the constructor from a localized
        /// template with the product name.
        /// </summary>
        public string CbRunningContent
        {
            get
            {
                return _cbRunningContent;
            }
            set
            {
                _cbRunningContent = value;
                base.OnPropertyChanged("CbRunningContent");
            }
        }
        private string _cbRunningContent = "";

        public string CbSystemContent
        {
            get
            {
                return _cbSystemContent;
            }
            set
            {
                _cbSystemContent = value;
                base.OnPropertyChanged("CbSystemContent");
            }
        }
        private string _cbSystemContent = "";

        public string CbDeviceContent
        {
            get
            {
                return _cbDeviceContent;
            }
            set 
            {
                _cbDeviceContent = value;
                base.OnPropertyChanged("CbDeviceContent");
            }
        }
        private string _cbDeviceContent = "";
        #endregion



        #region 命令

        private ICommand _sendEmailCommand;
        /// <summary>
        /// Each read builds a new RelayCommand; its handler ignores the parameter and runs
        /// SendEmailToCalrivio.
        /// </summary>
        public ICommand SendEmailCommand
        {
            get
            {
                return new RelayCommand((param) => SendEmailToCalrivio());
            }
            set { _sendEmailCommand = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Win32 ShellExecute, called with the "open" verb in the mail fallback; nShowCmd 1 is
        /// SW_SHOWNORMAL.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern nint ShellExecute(nint hwnd, string lpOperation,
                                            string lpFile,
                                            string lpParameters,
                                            string lpDirectory,
                                            int nShowCmd
                                            );

        /// <summary>
        /// Native mail call taking recipient, subject, body text and attachment path. A true result
        /// counts as sent; false or an exception leads to the ShellExecute fallback.
        /// </summary>
        [DllImport("SendMail.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SendMail(string address, string subject, string head, string attach);

        /// <summary>
        /// Stores the owner handle, main view model and device panel, and fills the three labels
        /// from localized templates. The device check box is added last. A null panel gives an
        /// empty device list, and CheckDevices then always returns false.
        /// </summary>
        public SendEmailViewModel(IntPtr windowIntPtr, MainWindowViewModel mainwindowvm,StackPanel DevicesPanel)
        {
            _sendEmailInfo = new SendEmailInfo();
            _windowIntPtr = windowIntPtr;
            _devicesPanel = DevicesPanel;
            _mainwindowvm = mainwindowvm;

            SoftwareInfo info = SoftwareInfo.getInstence();
            string ProductName = info.ProductName;
            #region 赋值

            // {0} in the running-info and device templates becomes the product name; the system
            // label is used as the resource gives it.
            CbRunningContent = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_RunningInfo"), ProductName);

            CbSystemContent = LanguageResManager.GetResourceValue("SendEmail_CheckBox_OperationSystem");

            CbDeviceContent = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), ProductName);

            #endregion

            CreateDeviesList();
        }
        #endregion

        //创建设备列表选择器
        private void CreateDeviesList()
        {
            // Adds at most one check box, for the device whose serial matches the main view
            // model's serialnumber. Nothing is added when the panel is null, the serial is empty
            // or the manager has no device under that key.
            if (_devicesPanel != null)
            {
                if (!string.IsNullOrEmpty(_mainwindowvm.serialnumber))
                {
                    IPod DeviceInfo = CIPodManager.getInstence().GetCIPodByKey(_mainwindowvm.serialnumber);
                    if (DeviceInfo != null)
                    {

                        // The box starts checked and stores the serial in Tag, which GetDeviceInfo
                        // uses to look the device up again. Its label reuses the device template,
                        // with the device's name in place of {0}.
                        CheckBox cb = new CheckBox();
                        cb.Margin = new Thickness(15, 10, 5, 0);
                        cb.Content = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), DeviceInfo.DeviceInfo.DeviceName);
                        cb.IsChecked = true;
                        cb.Tag = _mainwindowvm.serialnumber;
                        _devicesPanel.Children.Add(cb);
                    }
                }
            }
        }

        //命令  获取发送的信息内容
        private void SendEmailToCalrivio()
        {
            // Clearing here keeps text from an earlier send out of this report.
            if (fileBuilder != null)
                fileBuilder.Clear();

            // Reset so that a cancel from a previous run does not block this one; the zip step may
            // set it again.
            IsCancel = false;

            GetSendInfo();
        }

        //获取需要发送的信息
        private void GetSendInfo()
        {
            // Software details share one try with an empty catch. If GetSoftWareInfo throws, the
            // version line from GetiTunesLibInfo is skipped and the section is left partial.
            if (IsSendLogFile)
            {
                try
                {
                    GetSoftWareInfo();

                    GetiTunesLibInfo();
                }
                catch (Exception ee)
                { }
            }

            // Appends the registry section and then the drive list; each of these methods catches
            // and logs its own errors.
            if (IsSendSystemInfo)
            {
                GetWindowInfo();

                GetDriveLetterFreeSpace();
            }

            // Files are built when at least one option is on or a device box is checked. A
            // device-only send still produces writeFile.txt, holding just the Devices Info
            // section.
            if (IsSendLogFile || IsSendSystemInfo || CheckDevices())
            {
                CreateFileAndCopyToFolder();
            }

            // The same test decides between sending and the "choose at least one item" message.
            // With nothing selected, no folder, zip or mail is touched.
            if (IsSendLogFile || IsSendSystemInfo || CheckDevices())
            {
                // IsCancel is true here only when the zip step found no temp folder.
                if (!IsCancel)
                {
                    try
                    {
                        SoftwareInfo entity = SoftwareInfo.getInstence();
                        // For example, an AppName of "Foo" gives the subject "Foo LogFile".
                        string subject = entity.ProgramBaseInfo.AppName + " LogFile";
                        // Uses ZipFileOutPut as CreateFileAndCopyToFolder left it, which gives
                        // logfile.zip inside the LogFile folder under the temp path.
                        string pathzip = Path.Combine(ZipFileOutPut, "logfile.zip");
                        // The template gets "\r\n" as {0}, so the localized text decides where the
                        // line breaks fall.
                        string bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Success_body"), "\r\n");
                        // The native call runs on a new thread so that it does not block the UI
                        // thread. The thread is not marked as background, so it keeps the process
                        // running until it ends.
                        Thread trd = new Thread(() =>
                        {
                            bool sent = false;
                            try
                            {
                                // An exception from the native call is logged and leaves sent
                                // false, so the fallback below still runs.
                                sent = SendMail("logfile@mail.example", subject, bodyContent, pathzip);
                            }
                            catch (Exception mailEx)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", mailEx.StackTrace, mailEx.Message), LogMessager.LogMessageType.Error);
                            }
                            if (!sent)
                            {
                                // The fallback switches to the failure body and builds a URL from
                                // the localized base, the subject, "&body=" and that body; for
                                // example, base + "Foo LogFile" + "&body=" + text. The zip path
                                // goes in as the ShellExecute parameters.
                                bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Fail_body"), "\r\n");
                                string url = LanguageResManager.GetResourceValue("Logfile_Email_Url") + subject + "&body=" + bodyContent;
                                //调用默认邮件程序发送邮件
                                ShellExecute(_windowIntPtr,"open",url,pathzip, null,1);

                                //调用windows显示压缩文件的目录
                                if (!string.IsNullOrEmpty(ZipFileOutPut))
                                {
                                    // Opening the folder lets the user attach logfile.zip by hand.
                                    // ZipFileOutPut is read when the thread reaches this call, not
                                    // when the thread was started.
                                    ShellExecute(_windowIntPtr, "open", @ZipFileOutPut, null, null, 1);
                                }
                            }
                        });
                        trd.Start();
                    }
                    catch (Exception ee)
                    {
                        // Reached only when building the request or starting the thread throws;
                        // failures inside the thread are handled there and never get here.
                        string Tipstext = LanguageResManager.GetResourceValue("Message_About_NoEmail");
                        ShowDialogMessage(Tipstext);
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            else
            {
                ShowDialogMessage(LanguageResManager.GetResourceValue("SupportWindow_LeastItem"));
            }
        }

        //获取提示框弹出窗体
        private void ShowDialogMessage(string TipsText)
        {
            // Message box with only an Ok button and the minimise button hidden.
            MessageViewModel vm = new MessageViewModel(TipsText, ButtonType.Ok);
            vm.MinBtnVisibility = Visibility.Hidden;

            MessageView messageView = new MessageView();
            // The dialog is owned by the first SendEmailWindow among the main window's owned
            // windows; if none is found, it opens without an owner.
            var wins = MainWindowManager.getInstence().MainWindowObject.OwnedWindows;
            if (wins != null && wins.Count > 0)
            {
                foreach (var win in wins)
                {
                    if (win is SendEmailWindow)
                    {
                        messageView.Owner = win as SendEmailWindow;
                        break;
                    }
                }
            }
            messageView.DataContext = vm;
            // ShowDialog blocks the caller until the user closes the message.
            messageView.ShowDialog();
        }

        //检查设备选择列表
        private bool CheckDevices()
        {
            // True when any CheckBox child of the panel is checked. Children that are not
            // CheckBoxes are ignored, and a null or empty panel gives false. Only the count of the
            // collected list matters.
            List<CheckBox> CBSource = new List<CheckBox>();
            if (_devicesPanel != null)
            {
                UIElementCollection devicesItems = _devicesPanel.Children;
                if (devicesItems != null && devicesItems.Count > 0)
                {
                    foreach (var item in devicesItems)
                    {
                        if (item is CheckBox)
                        {
                            CheckBox cb = item as CheckBox;

                            if (cb.IsChecked.Value)
                            {
                                CBSource.Add(cb);
                            }
                        }
                    }
                }
            }
            if (CBSource != null && CBSource.Count > 0)
            {
                return true;
            }
            return false;
        }

        //创建文件夹收集文件信息   并复制文件
        private void CreateFileAndCopyToFolder()
        {
            // All intermediate files live under <AppData>\calriVio\<exe name>\ErrorLog\LogFile;
            // when that base path cannot be resolved nothing is written and no zip is made.
            string TempPath = getErrorLogPath();
            string Path = "";
            if (!string.IsNullOrEmpty(TempPath))
            {
                //创建临时文件夹【用于将需要发送的信息集合起来，打包为Zip压缩文件，然后在发送给Email邮箱】
                Path = System.IO.Path.Combine(TempPath, "LogFile");
                // The steps run in a fixed order: empty the scratch folder, copy device files and
                // append device text, write writeFile.txt, copy the log, zip, then delete the
                // scratch folder. Device text must be appended before WriteInFile, or it would be
                // missing from writeFile.txt.
                CreateFolder(Path);
                GetDeviceInfo(Path);

                //创建writeFile.txt文件 存放需要Email的内容
                string WriteFilePath = System.IO.Path.Combine(Path, "writeFile.txt");
                WriteInFile(WriteFilePath);

                // The log copy depends only on IsSendLogFile; system info alone does not include
                // it.
                if (IsSendLogFile)
                {
                    GetLogFile(Path);
                }
                //打包为ZIP文件
                try
                {
                    // With an empty list no zip is made, ZipFileOutPut is not updated and IsCancel
                    // keeps its earlier value.
                    if (ZipList != null && ZipList.Count > 0)
                    {
                        ZipFileOutPut = GetTempFolderPath();
                        if (!string.IsNullOrEmpty(ZipFileOutPut))
                        {
                            string ZipOut = System.IO.Path.Combine(ZipFileOutPut, "LogFile");
                            if (!Directory.Exists(ZipOut))
                            {
                                Directory.CreateDirectory(ZipOut);
                            }
                            // From here ZipFileOutPut names the LogFile folder under
                            // %TEMP%\calriVio, which the send step combines with "logfile.zip".
                            ZipFileOutPut = ZipOut;
                            string zipFile = System.IO.Path.Combine(ZipOut, "logfile.zip");
                            // Any older zip is deleted first, so the new archive does not carry
                            // over earlier contents.
                            if (File.Exists(zipFile))
                            {
                                File.Delete(zipFile);
                            }
                            // The file set comes from ZipClass.GetFiles on the scratch folder, not
                            // from ZipList.
                            string[] files = ZipClass.GetFiles(Path);

                            ZipClass.MakeZipFile(files, zipFile, 6, null, null);
                            ZipPath = zipFile;

                            IsCancel = false;
                        }
                        else
                        {
                            IsCancel = true;
                        }
                    }
                }
                catch (Exception ee)
                {
                    // A zip failure is only logged; the send step still runs with the same zip
                    // path.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
                }
                //清理临时文件夹文件
                try
                {
                    // Cleanup runs whether or not zipping worked. It empties and deletes the
                    // scratch LogFile folder so that only the zip under the temp path remains, and
                    // any error here is ignored.
                    string[] Files = Directory.GetFiles(Path);
                    string[] folders = Directory.GetDirectories(Path);
                    CleanFiles(Files);
                    CleanFolder(folders);
                    if (Directory.Exists(Path))
                        Directory.Delete(Path);
                }
                catch (Exception ex)
                { }
            }
        }
        /// <summary>
        /// 获取临时文件夹
        /// </summary>
        /// <returns></returns>
        private string GetTempFolderPath()
        {
            // Builds a fixed subfolder of the TEMP environment variable and creates it if it is
            // missing. If TEMP is unset, ToString throws, and the caller's try catches it.
            string TempPath = System.IO.Path.Combine(Environment.GetEnvironmentVariables()["TEMP"].ToString(), "calriVio");
            if (!string.IsNullOrEmpty(TempPath))
            {
                if (!Directory.Exists(TempPath))
                {
                    Directory.CreateDirectory(TempPath);
                }
                return TempPath;
            }
            return "";

        }
        /// <summary>
        /// 清理文件
        /// </summary>
        /// <param name="files"></param>
        private void CleanFiles(string[] files)
        {
            // Deletes each listed file that still exists; a null or empty array does nothing, and
            // directories are not touched.
            if (files != null && files.Length > 0)
            {
                foreach (string File in files)
                {
                    if (System.IO.File.Exists(File))
                    {
                        System.IO.File.Delete(File);
                    }
                }
            }
        }
        /// <summary>
        /// 清理文件夹及其文件
        /// </summary>
        /// <param name="folders"></param>
        private void CleanFolder(string[] folders)
        {
            // Works depth-first: each folder's files and subfolders are removed before
            // Directory.Delete, which needs an empty folder when called without its recursive
            // flag. An error partway through leaves the remaining folders in place and propagates
            // to the caller.
            if (folders != null && folders.Length > 0)
            {
                foreach (string folder in folders)
                {
                    string[] files = Directory.GetFiles(folder);
                    string[] fold = Directory.GetDirectories(folder);
                    if (files != null && files.Length > 0)
                    {
                        CleanFiles(files);
                    }
                    if (fold != null && fold.Length > 0)
                    {
                        CleanFolder(fold);
                    }
                    Directory.Delete(folder);
                }
            }
        }

        //获取系统信息
        private void GetWindowInfo()
        {
            try
            {
                // Values come from HKLM Windows NT CurrentVersion, and a missing value adds an
                // empty string. If the key cannot be opened, the header is written first, then the
                // null key throws and the error is logged.
                Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                fileBuilder.Append("--------------------------------------System Info--------------------------------------\r\n");
                fileBuilder.Append("System Name：" + key2.GetValue("ProductName") + "\r\n");
                fileBuilder.Append("System Version：" + key2.GetValue("CurrentVersion") + "   " + key2.GetValue("CurrentBuildNumber") + "\r\n");
                fileBuilder.Append("System Path：" + key2.GetValue("SystemRoot") + "\r\n");
                fileBuilder.Append("System User：" + key2.GetValue("RegisteredOwner") + "\r\n");
                // Appends the processor address width, for example "Windows 64", or just "Windows
                // " when the query fails.
                fileBuilder.Append("Windows " + Distinguish64or32System() + "\r\n");
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 获取处理器的地址宽度（32或64）
        /// </summary>
        /// <returns>地址宽度，失败时为空字符串</returns>
        public string Distinguish64or32System()
        {
            // Queries WMI Win32_Processor on the local machine. With several processors, the last
            // one's AddressWidth is returned; with none, the result is empty.
            try
            {
                string addressWidth = String.Empty;
                ConnectionOptions mConnOption = new ConnectionOptions();
                ManagementScope mMs = new ManagementScope(@"\\localhost", mConnOption);
                ObjectQuery mQuery = new ObjectQuery("select AddressWidth from Win32_Processor"); ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mMs, mQuery);
                ManagementObjectCollection mObjectCollection = mSearcher.Get();
                foreach (ManagementObject mObject in mObjectCollection)
                {
                    addressWidth = mObject["AddressWidth"].ToString();
                }

                return addressWidth;
            }
            catch (Exception ee)
            {
                // Failures go to the console rather than to the log, and the method returns an
                // empty string.
                Console.WriteLine(ee.ToString());
                return String.Empty;
            }
        }
        //获取盘符简单信息
        private void GetDriveLetterFreeSpace()
        {
            try
            {
                // Each drive adds its name, "FreeSpace:" and a size string from CommonTool. A
                // drive that throws, such as one that is not ready, sends control to the outer
                // catch and ends the list at that drive.
                System.IO.DriveInfo[] paths = System.IO.DriveInfo.GetDrives();
                if (paths != null)
                {
                    fileBuilder.Append("--------------------------------------User DriveLetter--------------------------------------\r\n");
                    foreach (System.IO.DriveInfo d in paths)
                    {
                        fileBuilder.Append(d + " FreeSpace:" + CommonTool.GetFileSizeString(d.AvailableFreeSpace, 2) + "\r\n");
                    }
                }

            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        //获取软件信息
        private void GetSoftWareInfo()
        {
            // Appends product name, version, release time, install base directory and registration
            // flag from the SoftwareInfo singleton. A null AppName throws here, and GetSendInfo
            // catches it.
            fileBuilder.Append("--------------------------------------SoftWare Info--------------------------------------\r\n");

            SoftwareInfo entity = SoftwareInfo.getInstence();
            fileBuilder.Append("Product Name:" + entity.ProgramBaseInfo.AppName.ToString() + "\r\n");
            fileBuilder.Append("Product Version:" + entity.ProgramBaseInfo.AppVersion + "\r\n");
            fileBuilder.Append("Release Time:" + entity.ReleaseTime + "\r\n");
            fileBuilder.Append("Install Path:" + AppDomain.CurrentDomain.BaseDirectory + "\r\n");
            fileBuilder.Append("IsRegister:" + entity.IsRegister + "\r\n");

        }

        //获取iTunes的版本
        private void GetiTunesLibInfo()
        {
            // Adds one line; it is called right after GetSoftWareInfo, so the line falls under the
            // same header.
            SoftwareInfo entity = SoftwareInfo.getInstence();
            fileBuilder.Append("iTunes Version:" + entity.SystemiTunesVersion + "\r\n");
        }
        //获取设备的信息
        private void GetDeviceInfo(string FolderPath)
        {
            try
            {
                // The header is written even when no device is checked. Each checked box's Tag
                // must hold a serial: a null Tag or a null panel throws, the catch below logs it,
                // and any later devices are skipped.
                fileBuilder.Append("--------------------------------------Devices Info--------------------------------------\r\n");
                List<CheckBox> CBSource = new List<CheckBox>();
                UIElementCollection devicesItems = _devicesPanel.Children;
                if (devicesItems != null && devicesItems.Count > 0)
                {
                    foreach (var item in devicesItems)
                    {
                        if (item is CheckBox)
                        {
                            CheckBox cb = item as CheckBox;

                            if (cb.IsChecked.Value)
                            {
                                CBSource.Add(cb);
                            }
                        }
                    }
                }
                if (CBSource != null && CBSource.Count() > 0)
                {
                    foreach (var cb in CBSource)
                    {
                        IPod CurrentDevice = CIPodManager.getInstence().GetCIPodByKey(cb.Tag.ToString());

                        if (CurrentDevice != null)
                        {
                            //将设备的信息写入
                            fileBuilder.Append("Device Name:" + CurrentDevice.DeviceInfo.DeviceName);
                            fileBuilder.Append("\r\n");
                            fileBuilder.Append("SerialNumber:" + CurrentDevice.DeviceInfo.SerialNumber);
                            fileBuilder.Append("\r\n");
                            fileBuilder.Append("SerialNumberForHashing:" + CurrentDevice.DeviceInfo.SerialNumberForHashing);
                            fileBuilder.Append("\r\n");

                            fileBuilder.Append("Family:" + CurrentDevice.DeviceInfo.Family);
                            fileBuilder.Append("\r\n");

                            // Version and AirSync lines are added only for iOS devices.
                            if (CurrentDevice.DeviceInfo.IsIosDevice)
                            {
                                fileBuilder.Append("Ios Version:" + CurrentDevice.DeviceInfo.Version);
                                fileBuilder.Append("\r\n");

                                fileBuilder.Append("AirSync:" + CurrentDevice.DeviceInfo.IsAirSync);
                                fileBuilder.Append("\r\n");
                            }

                            //将文件从设备中的iTunes文件夹中复制文件出来
                            ReadDBToFolder(CurrentDevice, CurrentDevice.DeviceInfo.DeviceName, FolderPath);

                        }
                        // A blank line separates devices and is written even when the serial no
                        // longer resolves to a device.
                        fileBuilder.Append("\r\n");
                    }
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        //复制文件
         private void ReadDBToFolder( IPod ipod, string DeviceName, String dPath)
         {
            // Each device gets a subfolder of the scratch folder named after the device, so two
            // devices with the same name share one folder.
            string DevicePath = System.IO.Path.Combine(dPath, DeviceName);

            if (!Directory.Exists(DevicePath))
            {
                Directory.CreateDirectory(DevicePath);
            }else{
                // An existing folder loses only its top-level files; subfolders such as the .itlp
                // library folder are kept and written into again.
                string[] Temps = System.IO.Directory.GetFiles(DevicePath);
                if (Temps != null && Temps.Length > 0)
                {
                    foreach (var st in Temps)
                    {
                        if(File.Exists(st))
                        {
                            File.Delete(st);
                        }
                    }
                }
            }

            // The name lists are fetched again for every device before the four copy steps run in
            // order.
            BDFileDictionary = DBFileBackUp.getInstence().CreateFileNameDirectory();
            ReadiTunesCDBFile(ipod, DevicePath);
            ReadIOS5SqliteDB(ipod, DevicePath);
            ReadiTunesSD(ipod, DevicePath);
            // ReadSqliteDB has no try of its own, so its errors reach GetDeviceInfo's catch and
            // stop any devices after this one.
            ReadSqliteDB(ipod, DevicePath);
        }

        private void ReadiTunesCDBFile(IPod ipod, String DirectoryFolderPath)
        {
            try
            {
                // Looks up the file names by the enum member's name; a missing key throws
                // KeyNotFoundException, which is logged here. Files come from ITunesFolderPath
                // under the device's drive letter and are copied flat into the device folder.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.iTunesCDBname).ToString()];
                string FolderPath = System.IO.Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 复制iOS5的iTunes数据库文件
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadIOS5SqliteDB(IPod ipod, String DirectoryFolderPath)
        {
            try
            {
                // Same lookup-and-copy pattern as ReadiTunesCDBFile, using the iOS5 library name
                // list and the same device folder.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.iOS5iTuneLIbraryName).ToString()];
                string FolderPath = System.IO.Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message),LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 复制artwork.db文件
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadArtworkDB(IPod ipod, String DirectoryFolderPath)
        {
            try
            {
                // Same lookup-and-copy pattern, keyed by the ArtWorkDBName list.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.ArtWorkDBName).ToString()];
                string FolderPath = System.IO.Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 复制iTunes数据库
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadiTunesDB(IPod ipod, String DirectoryFolderPath)
        {
            try
            {
                // Same lookup-and-copy pattern, keyed by the iTunesDBName list.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.iTunesDBName).ToString()];
                string FolderPath = System.IO.Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 备份ringtone文件
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadRingtone(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                // Same lookup-and-copy pattern, keyed by the Ringtones list.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.Ringtones).ToString()];
                string FolderPath = System.IO.Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 备份Smartplaylist 文件
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadiTunesSD(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                // Same lookup-and-copy pattern, keyed by the Smartplaylist list.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.Smartplaylist).ToString()];
                string FolderPath = System.IO.Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(FolderPath))
                {
                    CopyFileToPcFolder(FileNameList, FolderPath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 备份Sqlite数据库
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadSqliteDB(IPod iPod, string DirectoryFolderPath)
        {
            
                // Unlike the other readers, this one has no catch. It copies from the .itlp folder
                // inside ITunesFolderPath into a folder of the same name under the device folder,
                // creating that folder first.
                List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.SqliteDBName).ToString()];
                string FolderPath = System.IO.Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(FolderPath))
                {
                    string SqlitePath = System.IO.Path.Combine(FolderPath, "iTunes Library.itlp");
                    if (iPod.FileSystem.DirectoryExists(SqlitePath))
                    {
                        string PcFileFolder = System.IO.Path.Combine(DirectoryFolderPath, "iTunes Library.itlp");
                        if (!Directory.Exists(PcFileFolder))
                        {
                            Directory.CreateDirectory(PcFileFolder);
                        }
                        CopyFileToPcFolder(FileNameList, SqlitePath, PcFileFolder, iPod);
                    }
                }
            
        }

        /// <summary>
        /// 读取iBooks图书目录
        /// </summary>
        /// <param name="iPod"></param>
        private void ReadiBooks(IPod iPod, string DirectoryFolderPath)
        {
            // Uses the Book list and reads from Books at the device's drive root rather than under
            // ITunesFolderPath. Copies go to a Books subfolder of the PC folder, and there is no
            // catch here.
            List<string> FileNameList = BDFileDictionary[(DBFileBackUp.BackUpFileEnum.Book).ToString()];
            string FolderPath = System.IO.Path.Combine(iPod.FileSystem.DriveLetter, "Books");

            if (iPod.FileSystem.DirectoryExists(FolderPath))
            {
                string PcFileFolderPath = System.IO.Path.Combine(DirectoryFolderPath, "Books");
                if (!Directory.Exists(PcFileFolderPath))
                {
                    Directory.CreateDirectory(PcFileFolderPath);
                }
                CopyFileToPcFolder(FileNameList, FolderPath, PcFileFolderPath, iPod);
            }
        }

        /// <summary>
        /// 将设备上读取的文件复制到PC上
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void CopyFileToPcFolder(List<string> fileNameList, string folderPath, string PcFolderPath, IPod iPod)
        {
            try
            {
                string deviceFilepath = "";
                string pcFilepath = "";
                // Each name is joined to both the device folder and the PC folder, so the copy
                // keeps its name. Only files that exist and have a length above zero are copied,
                // so empty files are skipped. The length is read before the existence check, and
                // any exception ends the rest of the list.
                foreach (var deviceFile in fileNameList)
                {
                    deviceFilepath = System.IO.Path.Combine(folderPath, deviceFile);
                    pcFilepath = System.IO.Path.Combine(PcFolderPath, deviceFile);
                    long tt = iPod.FileSystem.GetFileLength(deviceFilepath);
                    if (iPod.FileSystem.FileExists(deviceFilepath) && (tt > 0))
                    {
                        iPod.FileSystem.CopyFileFromDevice(deviceFilepath, pcFilepath);
                    }
                }
            }
            catch (Exception ee)
            { LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error); }

        }

        #region Path

        /// <summary>
        /// 获取日志文件
        /// </summary>
        /// <param name="FolderPath"></param>
        private void GetLogFile(string FolderPath)
        {
            try
            {
                // The source is log_system.log in the ErrorLog folder. The copy overwrites an
                // earlier one and is added to ZipList only when the source exists.
                string logFilePath = System.IO.Path.Combine(getErrorLogPath(), "log_system.log");
                string TempPath = System.IO.Path.Combine(FolderPath, "log_system.log");
                if (File.Exists(logFilePath))
                {
                    File.Copy(logFilePath, TempPath, true);
                    ZipList.Add(TempPath);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Returns ZipList as an array, or null when the list is empty.
        /// </summary>
        private string[] CreateZipArray()
        {
            string[] FileSource = null;
            if (ZipList != null && ZipList.Count > 0)
            {
                FileSource = ZipList.ToArray();
            }
            return FileSource;
        }
        /// <summary>
        /// Appends ErrorLog to CommonTool.GetRoamingCatalogue. An empty base is returned unchanged,
        /// and any exception gives an empty string, which makes CreateFileAndCopyToFolder do
        /// nothing.
        /// </summary>
        private string getErrorLogPath()
        {
            string errorLogPath = "";
            try
            {
                errorLogPath = CommonTool.GetRoamingCatalogue();
                if (!String.IsNullOrEmpty(errorLogPath))
                {
                    errorLogPath = System.IO.Path.Combine(errorLogPath,"ErrorLog");
                }
            }
            catch(Exception ex)
            {
                errorLogPath = "";
            }
            return errorLogPath;
        }
        /// <summary>
        /// Reads AppData from the machine-wide Shell Folders key and falls back to %TEMP%; either
        /// way the result is &lt;base&gt;\calriVio\&lt;exe name before first dot&gt;, e.g.
        /// "PhoneBrowse.exe" gives "PhoneBrowse".
        /// </summary>
        private string GetRoamingCatalogue()
        {
            string RoamingPath;
            // Both fallbacks call ToString on the TEMP entry, so an unset TEMP makes this method
            // throw.
            Register Appdatainfo = new Register("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders\\", RegDomain.LocalMachine);
            if (Appdatainfo.IsSubKeyExist())
            {
                object roamingValue = Appdatainfo.ReadRegeditKey("AppData");
                if (roamingValue != null)
                {
                    RoamingPath = System.IO.Path.Combine(roamingValue.ToString(), "calriVio");
                    RoamingPath = System.IO.Path.Combine(RoamingPath, System.AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                }
                else
                {
                    RoamingPath = System.IO.Path.Combine(System.Environment.GetEnvironmentVariables()["TEMP"].ToString(), "calriVio");
                    RoamingPath = System.IO.Path.Combine(RoamingPath, System.AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                }
            }
            else
            {
                RoamingPath = System.IO.Path.Combine(System.Environment.GetEnvironmentVariables()["TEMP"].ToString(), "calriVio");
                RoamingPath = System.IO.Path.Combine(RoamingPath, System.AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
            }
            return RoamingPath;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="FolderPath"></param>
        private void CreateFolder(string FolderPath)
        {
            // A missing folder is created. An existing one is emptied of files and subfolders and
            // kept, since CreateDirectory on an existing path does nothing.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            else
            {
                string[] files = Directory.GetFiles(FolderPath);
                string[] folders = Directory.GetDirectories(FolderPath);
                CleanFiles(files);
                CleanFolder(folders);
                Directory.CreateDirectory(FolderPath);
            }
        }
        #endregion



        /// <summary>
        /// 将信息写入文件中
        /// </summary>
        /// <param name="writePath"></param>
        private void WriteInFile(string writePath)
        {
            try
            {
                // The file is replaced on every call and its path is added to ZipList; WriteLine
                // puts one newline after the report text. On failure the error is logged and the
                // path is not added to ZipList.
                if (fileBuilder != null && !string.IsNullOrEmpty(writePath))
                {
                    if (File.Exists(writePath))
                    {
                        File.Delete(writePath);
                    }

                    string content = fileBuilder.ToString();
                    StreamWriter sw = new StreamWriter(writePath, false);
                    sw.WriteLine(content);
                    sw.Close();
                    ZipList.Add(writePath);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.Error);
            }
        }
    }

    /// <summary>
    /// Plain holder for system and product strings, with no change notification; the view model
    /// creates one in its constructor.
    /// </summary>
    public class SendEmailInfo
    {
        #region 字段

        private string _systemName;

        public string SystemName
        {
            get { return _systemName; }
            set { _systemName = value; }
        }

        private string _systemVersion;

        public string SystemVersion
        {
            get { return _systemVersion; }
            set { _systemVersion = value; }
        }

        private string _systemPath;

        public string SystemPath
        {
            get { return _systemPath; }
            set { _systemPath = value; }
        }

        private string _systemUser;

        public string SystemUser
        {
            get { return _systemUser; }
            set { _systemUser = value; }
        }

        private string _driveLetterFreeSpace;

        public string DriveLetterFreeSpace
        {
            get { return _driveLetterFreeSpace; }
            set { _driveLetterFreeSpace = value; }
        }

        private string _productName;

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        private string _productVersion;

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        private string _productPath;

        public string ProductPath
        {
            get { return _productPath; }
            set { _productPath = value; }
        }

        #endregion
    }
}
