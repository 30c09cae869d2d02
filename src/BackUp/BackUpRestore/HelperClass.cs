using System;
using System.IO;

namespace PhoneBrowseUI.BackUp.BackUpRestore
{
    public static class HelperClass
    {
        /// <summary>
        /// The folder of the backup with the given name in the standard backup location
        /// (&lt;ApplicationData&gt;\Apple Computer\MobileSync\Backup), which is created when missing; an empty
        /// name gives the location itself.
        /// </summary>
        public static string CreateInfoPlistOutPutPath(string deviceUUID)
        {
            string location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup");
            Directory.CreateDirectory(location);
            return Path.Combine(location, deviceUUID);
        }
    }
}
