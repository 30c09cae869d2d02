/*
 * Fills in the file details of SMS attachments from a device backup's manifest. A single shared
 * instance caches the manifest dictionary read through ManifestDataManage, together with the
 * device UUID it came from. Each public overload first loads that cache, refreshes it, or replaces
 * it with a dictionary the caller supplies. It then takes the "MediaDomain" entries and matches
 * every attachment against them by its AttGUID. Results are written onto the AttachmentModel
 * objects passed in, as AttachDetailList, rather than returned.
 */
using CalrivioPodLib;
using PhoneBrowseUI.BackUp.ManifestMBDB;
using PhoneBrowseUI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    /// <summary>
    /// 该类用于对比出SMS中附件的MDFilePath
    /// </summary>
    public class SMSBackUpAttachment
    {
       /// <summary>
       /// Shared instance handed out by CreateInstence, so the manifest cache below is kept between
       /// callers.
       /// </summary>
       private static SMSBackUpAttachment _instence = null;

       /// <summary>
       /// Creates the instance on the first call and returns that same object on every later call.
       /// </summary>
       public static  SMSBackUpAttachment CreateInstence()
       {
           if (_instence == null)
           {
               _instence = new SMSBackUpAttachment(); return _instence;
           }
           return _instence;
       }

        /// <summary>
        /// 根据indowsmobile的Manifestdb中数据识别出附件位置
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <returns></returns>
        private Dictionary<string, List<ManifestDataModel>> MDInfoDic;
        /// <summary>
        /// Device UUID the cached MDInfoDic was read for. It is cleared by the dictionary
        /// overloads, and while it is null IsCacheStale ignores the requested device.
        /// </summary>
        private string MDInfoUUID;
        /// <summary>
        /// Loads the manifest when nothing is cached or the cache holds another device's manifest.
        /// A null or empty cache means "not loaded", so a failed read is tried again on the next call.
        /// </summary>
        public void MatchAttachmentManifestDB(IPod ipod, string deviceUUID, List<AttachmentModel> AttachmentList)
        {
            if (IsCacheStale(deviceUUID))
            {
                MDInfoDic = ReadManifestDB(ipod, deviceUUID);
            }
            // The cache may still be null after a failed read; GetMediaDomainContent turns that
            // into an empty list, so the matching step changes nothing.
            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            MatchAndReadFileContent(MediaDomainList, AttachmentList);
        }
        /// <summary>
        ///   根据indowsmobile的Manifestdb中数据识别出备份文件相应的主字段
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <param name="AttachmentItem">单个文件</param>
        public void MatchAttachmentManifestDB(IPod ipod, string deviceUUID, AttachmentModel AttachmentItem)
        {
            if (IsCacheStale(deviceUUID))
            {
                MDInfoDic = ReadManifestDB(ipod, deviceUUID);
            }
            //单独处理
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();
            // Wrapping the single item in a list lets it share the batch matching path; the item
            // itself is updated in place.
            AttachmentList.Add(AttachmentItem);

            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            MatchAndReadFileContent(MediaDomainList, AttachmentList);
        }

        /// <summary>
        /// /刷新当前数据库
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <param name="AttachmentList"></param>
        /// <param name="IsRefreshDB"></param>
        public void MatchAttachmentManifestDB(IPod ipod, string deviceUUID, List<AttachmentModel> AttachmentList, bool IsRefreshDB)
        {
            RefreshDataBase(ipod, deviceUUID, IsRefreshDB);

            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            MatchAndReadFileContent(MediaDomainList, AttachmentList);
        }

        /// <summary>
        /// 刷新当前数据库
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <param name="AttachmentList"></param>
        /// <param name="IsRefreshDB"></param>
        public void MatchAttachmentManifestDB(IPod ipod, string deviceUUID, AttachmentModel AttachmentList, bool IsRefreshDB)
        {
            RefreshDataBase(ipod, deviceUUID, IsRefreshDB);
            List<AttachmentModel> AttachmentItems = new List<AttachmentModel>();
            AttachmentItems.Add(AttachmentList);
            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            MatchAndReadFileContent(MediaDomainList, AttachmentItems);
        }
        /// <summary>
        /// 重载方法，用于文件复用
        /// 
        /// </summary>
        /// <param name="mdifestDic"></param>
        /// <param name="AttachmentList"></param>
        public void MatchAttachmentManifestDB(Dictionary<string, List<ManifestDataModel>> mdifestDic, List<AttachmentModel> AttachmentList)
        {
            // Replaces the cache with the caller's dictionary without reading the device. Because
            // MDInfoUUID is cleared, a later device-based call finds a non-empty cache not stale
            // and reuses this dictionary whatever UUID it passes.
            MDInfoDic = mdifestDic;
            MDInfoUUID = null;
            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            MatchAndReadFileContent(MediaDomainList, AttachmentList);
        }
        /// <summary>
        /// 重载方法，用于文件复用
        /// </summary>
        /// <param name="mdifestDic"></param>
        /// <param name="AttachmentItem"></param>
        public void MatchAttachmentManifestDB(Dictionary<string, List<ManifestDataModel>> mdifestDic, AttachmentModel AttachmentItem)
        {
            MDInfoDic = mdifestDic;
            MDInfoUUID = null;
            List<ManifestDataModel> MediaDomainList = GetMediaDomainContent(MDInfoDic);
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();
            AttachmentList.Add(AttachmentItem);
            MatchAndReadFileContent(MediaDomainList, AttachmentList);
        }

        /// <summary>
        /// 匹配及处理主数据
        /// </summary>
        private void MatchAndReadFileContent(List<ManifestDataModel> MediaDomainList, List<AttachmentModel> AttachmentList)
        {
            if (MediaDomainList == null)
            {
                return;
            }
            if (AttachmentList == null || AttachmentList.Count() == 0)
            {
                return;
            }
            //查找主Domain下所有文件节点， 存在的主文件信息
            List<ManifestDataModel> MediaDomainListExist = MediaDomainList.FindAll(m => m.IsFileExist == true);
            // Only entries marked as present on disk take part; if there are none, every
            // attachment is left untouched.
            if (MediaDomainListExist != null && MediaDomainListExist.Count > 0)
            {
                List<ManifestDataModel> AttachMentItem = null;
                foreach (AttachmentModel item in AttachmentList)
                {
                    //前处理过  存在文件
                    if (item != null)
                    {
                        // An entry belongs to the attachment when its path contains the AttGUID
                        // anywhere, so one attachment can collect several entries, such as the
                        // file and its preview.
                        AttachMentItem = MediaDomainListExist.FindAll(f => f.FilePath.Contains(item.AttGUID));
                        // Attachments with no matching entry keep whatever AttachDetailList they
                        // already had; it is not reset.
                        if (AttachMentItem != null && AttachMentItem.Count > 0)
                        {
                            List<AttachDetailModel> AttachDetailList = new List<AttachDetailModel>();
                            foreach (ManifestDataModel attachItem in AttachMentItem)
                            {
                                AttachDetailModel DetailItem = new AttachDetailModel();
                                // The name is the last '/'-separated segment, e.g.
                                // "Library/SMS/Attachments/x/GUID/photo.jpg" gives "photo.jpg"; a
                                // path with no '/' is used whole.
                                string[] fileArr = attachItem.FilePath.Split('/');
                                DetailItem.FileName = fileArr[fileArr.Length - 1];
                                DetailItem.FileSize = attachItem.FileSize;
                                DetailItem.BackUpFilePath = attachItem.FileBackUpPath;
                                //添加预览图标识
                                if (!string.IsNullOrEmpty(attachItem.FilePath) && attachItem.FilePath.Contains("preview-"))
                                {
                                    // Paths containing "preview-" are flagged so callers can tell
                                    // preview images apart from the attachment file itself.
                                    DetailItem.IsPerviewImage = true;
                                }
                                else
                                {
                                    DetailItem.IsPerviewImage = false;
                                }
                                AttachDetailList.Add(DetailItem);
                            }
                            //赋值
                            item.AttachDetailList = AttachDetailList;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 刷新数据库
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <param name="IsRefreshDB"></param>
        private void RefreshDataBase(IPod ipod, string deviceUUID, bool IsRefreshDB)
        {
            // True forces a re-read even when a cache exists. False behaves like the plain
            // overloads and loads only when the cache is null, empty or from another device.
            if (IsRefreshDB)
            {
                // Forced reload; if the read fails, the previous cache is replaced by null, so the
                // next call tries reading again.
                MDInfoDic = ReadManifestDB(ipod, deviceUUID);
            }
            else
            {
                if (IsCacheStale(deviceUUID))
                {
                    MDInfoDic = ReadManifestDB(ipod, deviceUUID);
                }
            }
        }
        /// <summary>
        /// 获取MediaDomain节点下的信息
        /// </summary>
        /// <param name="MDInfoDic"></param>
        /// <returns></returns>

        private List<ManifestDataModel> GetMediaDomainContent(Dictionary<string, List<ManifestDataModel>> MDInfoDic)
        {
            List<ManifestDataModel> MediaDomainList = new List<ManifestDataModel>();
            // A null or empty dictionary, or one without a "MediaDomain" key, yields an empty
            // list, never null.
            if (MDInfoDic != null && MDInfoDic.Count > 0 && MDInfoDic.ContainsKey("MediaDomain"))
            {
                // Returns the dictionary's own list, not a copy; matching only filters it with
                // FindAll, so the cache is left unchanged.
                MediaDomainList = MDInfoDic["MediaDomain"];
            }
            return MediaDomainList;
        }



        /// <summary>
        /// 对接当前方法，获取MBDB文件信息
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="deviceUUID"></param>
        /// <returns></returns>
        private Dictionary<string, List<ManifestDataModel>> ReadManifestDB(IPod ipod, string deviceUUID)
        {
            // Stays null when either input is missing or the read throws; the exception is
            // swallowed and MDInfoUUID keeps its previous value.
            Dictionary<string, List<ManifestDataModel>> MDInfoDic = null;
            if (ipod != null && !string.IsNullOrEmpty(deviceUUID))
            {
                try
                {
                    ManifestDataManage manager = new ManifestDataManage(ipod, deviceUUID);
                    MDInfoDic = manager.ReadManifestDataBase();
                    // Recorded whenever ReadManifestDataBase returns without throwing, even with a
                    // null or empty result; IsCacheStale still reports such a cache as stale
                    // through its emptiness check.
                    MDInfoUUID = deviceUUID;
                }
                catch (Exception)
                {
                }
            }
            return MDInfoDic;
        }

        private bool IsCacheStale(string deviceUUID)
        {
            // Example: a cache read for device "A" is stale for a request for "B"; when MDInfoUUID
            // is null, only an absent or empty dictionary makes it stale.
            return MDInfoDic == null || MDInfoDic.Count == 0 || (MDInfoUUID != null && MDInfoUUID != deviceUUID);
        }
    }
}
