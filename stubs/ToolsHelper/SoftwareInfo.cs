// Stand-in for the maker's helper library (ToolsHelper.RegisterInfo): not the real library.
// Program facts read from the program's own entry assembly, and read-only registry access.
// IsRegister is false: this stand-in registers nothing and lets no check pass.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace ToolsHelper.RegisterInfo
{
    public enum AppNameEnum { PhoneBrowseBasic }

    public enum RegDomain { ClassesRoot, CurrentUser, LocalMachine, Users, CurrentConfig }

    public class ProgramBaseInfo
    {
        public AppNameEnum AppName { get; set; }
        public string AppVersion { get; set; }
    }

    public class SoftwareInfo
    {
        private static SoftwareInfo _instance;

        public static string ProgramAppName
        {
            get { return ProgramAssembly.GetName().Name; }
        }

        /// <summary>The registration file; none exists, since nothing registers the program.</summary>
        public static string RegFilePath { get; private set; }

        private static Assembly ProgramAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(SoftwareInfo).Assembly; }
        }

        public static SoftwareInfo getInstence()
        {
            if (_instance == null)
            {
                Assembly assembly = ProgramAssembly;
                AssemblyProductAttribute product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
                _instance = new SoftwareInfo
                {
                    ProgramBaseInfo = new ProgramBaseInfo { AppName = AppNameEnum.PhoneBrowseBasic, AppVersion = assembly.GetName().Version.ToString() },
                    ProductName = product != null ? product.Product : assembly.GetName().Name,
                    ReleaseTime = File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd"),
                };
            }
            return _instance;
        }

        public ProgramBaseInfo ProgramBaseInfo { get; private set; }
        public string ProductName { get; private set; }
        public string ReleaseTime { get; private set; }
        public bool IsRegister { get { return false; } }

        public string SystemiTunesVersion
        {
            get
            {
                string dll = Path.Combine(ToolsHelper.Tool.CommonTools.iTunesFolderPath(ToolsHelper.Tool.CommonTools.FolderType.Install), "iTunes.exe");
                return File.Exists(dll) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(dll).FileVersion : "";
            }
        }
    }

    public class Register
    {
        private readonly string _subKey;
        private readonly RegDomain _domain;

        public Register(string subKey, RegDomain domain)
        {
            _subKey = subKey;
            _domain = domain;
        }

        private RegistryKey Open()
        {
            if (!OperatingSystem.IsWindows())
                return null;
            RegistryKey root;
            switch (_domain)
            {
                case RegDomain.ClassesRoot: root = Registry.ClassesRoot; break;
                case RegDomain.CurrentUser: root = Registry.CurrentUser; break;
                case RegDomain.Users: root = Registry.Users; break;
                case RegDomain.CurrentConfig: root = Registry.CurrentConfig; break;
                default: root = Registry.LocalMachine; break;
            }
            return root.OpenSubKey(_subKey.TrimEnd('\\'));
        }

        public bool IsSubKeyExist()
        {
            using (RegistryKey key = Open())
                return key != null;
        }

        public bool IsRegeditKeyExist(string name)
        {
            using (RegistryKey key = Open())
                return key != null && Array.IndexOf(key.GetValueNames(), name) >= 0;
        }

        public object ReadRegeditKey(string name)
        {
            using (RegistryKey key = Open())
                return key == null ? null : key.GetValue(name);
        }
    }
}
