using System;
using System.IO;

namespace PhoneBrowseUI.BackUp.BackUpRestore
{
    public static class HelperClass
    {
        /// <summary>
        /// The folder of the backup with the given name in the standard backup location
        /// (&lt;ApplicationData&gt;\Apple Computer\MobileSync\Backup); an empty name gives the location itself.
        /// </summary>
        public static string CreateInfoPlistOutPutPath(string deviceUUID)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup", deviceUUID);
        }
    }
}
