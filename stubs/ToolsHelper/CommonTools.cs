// Stand-in for the maker's helper library (ToolsHelper.Tool): not the real library.
// The program's data folder, size strings, the signer of a signed file and the iTunes folder.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace ToolsHelper.Tool
{
    public static class CommonTools
    {
        public enum FolderType { Install }

        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>&lt;AppData&gt;/calriVio/&lt;exe name&gt;, created if missing.</summary>
        public static string GetAPPDATAPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "calriVio", AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The size in the largest unit under 1024, with <paramref name="unit"/> decimals.</summary>
        public static string GetFileSizeString(long size, int unit)
        {
            double value = size;
            int index = 0;
            while (value >= 1024 && index < Units.Length - 1)
            {
                value /= 1024;
                index++;
            }
            return value.ToString("F" + (index == 0 ? 0 : unit)) + " " + Units[index];
        }

        /// <summary>True when the file's Authenticode certificate names <paramref name="signer"/>.</summary>
        public static bool GetNameOfSigner(string file, string signer)
        {
            try
            {
                X509Certificate cert = X509Certificate.CreateFromSignedFile(file);
                return cert.Subject.Contains(signer);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string iTunesFolderPath(FolderType type)
        {
            if (OperatingSystem.IsWindows())
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Apple Computer, Inc.\\iTunes"))
                {
                    object dir = key == null ? null : key.GetValue("InstallDir");
                    if (dir != null)
                        return dir.ToString();
                }
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "iTunes");
        }
    }
}
