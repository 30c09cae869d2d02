/*
 * Answers two questions about iPhone backups: whether backup encryption is turned on for the
 * connected device, and whether an existing backup on disk is encrypted. The first asks the live
 * device through the IPod's file-system provider, cast to IPhone. The second finds the backup
 * folder from the device UUID and reads the IsEncrypted key from its Manifest.plist. Only the
 * two-argument constructor supplies a UUID, and CheckDeviceRestore throws without one.
 */
namespace PhoneBrowseUI.BackUp.BackUpRestore
{
    using CalrivioPodLib;
    using IPhoneConnector;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Security.Cryptography;
    using ToolsHelper.Plist;
    using ToolsHelper.SysLog;

    public class BREncryption
    {
        private IPod _ipod;
        /// <summary>
        /// Filled in by CheckDeviceBackUpEncryption from the file-system provider; it stays null
        /// until that call, or when there is no provider.
        /// </summary>
        private IPhone _iphone;
        private string _deviceUUID;

        public BREncryption(IPod ipod)
        {
            this._deviceUUID = "";
            this._ipod = ipod;
        }

        public BREncryption(IPod ipod, string DeviceUUID)
        {
            this._deviceUUID = "";
            this._ipod = ipod;
            this._deviceUUID = DeviceUUID;
        }

        /// <summary>
        /// Returns false when there is no IPod, when the provider is null, or when the device query
        /// throws. The exception is logged and not rethrown.
        /// </summary>
        public bool CheckDeviceBackUpEncryption()
        {
            bool flag = false;
            if (this._ipod != null)
            {
                object provider = this._ipod.FileSystem.GetProvider();
                this._iphone = (provider != null) ? ((IPhone) provider) : null;
                if (this._iphone != null)
                {
                    try
                    {
                        flag = this._iphone.GetDeviceBackUpEncryption();
                    }
                    catch (Exception exception)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), LogMessager.LogMessageType.Error);
                    }
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Throws when the IPod or UUID is missing, when the backup folder or Manifest.plist is
        /// absent, or when IsEncrypted cannot be converted. Returns false when the plist reads as
        /// null or has no IsEncrypted key.
        /// </summary>
        public bool CheckDeviceRestore()
        {
            bool flag = false;
            if ((this._ipod == null) || string.IsNullOrEmpty(this._deviceUUID))
            {
                throw new Exception("Failed to find BackUp Directory");
            }
            string dirPath = HelperClass.CreateInfoPlistOutPutPath(this._deviceUUID);
            if (!Directory.Exists(dirPath))
            {
                throw new Exception("Failed to find BackUp Directory");
            }
            string str2 = Path.Combine(dirPath, "Manifest.plist");
            if (!File.Exists(str2))
            {
                throw new Exception("Failed to find Manifest.plist path");
            }
            object obj2 = PListReadWrite.readPlist(str2);
            if (obj2 != null)
            {
                Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
                if (dictionary.ContainsKey("IsEncrypted"))
                {
                    try
                    {
                        // The value goes through ToString first, so a boolean true and the text
                        // "True" both convert. Other text, or a null value, lands in the catch and
                        // is rethrown as a new exception.
                        flag = Convert.ToBoolean(dictionary["IsEncrypted"].ToString());
                    }
                    catch (Exception)
                    {
                        throw new Exception("IsEncrypted Value Is Null");
                    }
                }
            }
            return flag;
        }
    }
}
