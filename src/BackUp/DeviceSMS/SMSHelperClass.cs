/*
 * Chooses the SMS database class by device OS version and exports chat lists to folders of text
 * files. Export runs from ExportSMSDataContent, which creates an SMS folder under the target path
 * and, for each chat, a subfolder named by its identifier holding message.txt and an Attachment
 * folder. WriteInMessageTxt then appends the chat's messages to that text file and copies each
 * attachment's backup file into the Attachment folder. IsPathInsideFolder checks every path built
 * from a chat identifier or attachment file name, and anything that resolves outside its base
 * folder is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalrivioPodLib;

namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    public static class SMSHelperClass
    {

        /// <summary>
        /// 判断设备是否为iOS 6及以上版本，iOS 6及以上版本使用新的短信数据结构
        /// </summary>
        public static Boolean IsHighIOSVersion(IPod ipod)
        {
            Boolean result = false;
            // A null device throws instead of defaulting to either database layout.
            if (ipod == null)
            {
                throw new Exception("Ipod Is Null!");
            }
            String ver= ipod.DeviceInfo.Version;
            int major;
            // Only the part before the first dot counts: "6.1.3" and "10.2" give majors 6 and 10
            // and return true, while "5.1" gives 5 and ends with false.
            if (int.TryParse(ver.Split('.')[0], out major) && major >= 6)
            {
                result = true;
            }
            else if (ver[0].ToString().Contains("5"))
            {
                result = false;
            }
            return result;
        }

        public static SMSDBAbstract CreateSMSDBClass(IPod ipod,String deviceUUID,String dbPath)
        {
            // Devices at major version 6 or above get SMSDataBase_6, which also receives the
            // device object; all others get SMSDataBase_5.
            SMSDBAbstract result = null;
            if (IsHighIOSVersion(ipod))
            {
                result = new SMSDataBase_6(ipod,deviceUUID,dbPath);
            }
            else
            {
                result = new SMSDataBase_5(deviceUUID, dbPath);
            }
            return result;
        }

        /// <summary>
        /// 导出短信列表中的短信
        /// </summary>
        /// <param name="ExportPath">目标路径</param>
        /// <param name="Smschatlist">待导出的短信列表</param>
        public static void ExportSMSDataContent(String ExportPath, List<SMSChatModel> Smschatlist)
        {
            String exportFolder = Path.Combine(ExportPath, "SMS");
            // The SMS folder is created even when the list holds no chats.
            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }
            if (Smschatlist.Count > 0)//有短信，有聊天记录 创建目录
            {
                StringBuilder sbfolder;
                String folderpath = "",
                RecordPath = "",AttachmentPath="";
                foreach (SMSChatModel smschat in Smschatlist)
                {
                    sbfolder = new StringBuilder();
                    sbfolder.Append(smschat.ChatIdentifier);
                    // The chat identifier becomes a folder name as it stands, so an identifier
                    // such as "../x" can resolve outside the SMS folder; the next check skips such
                    // chats.
                    folderpath = Path.Combine(exportFolder, sbfolder.ToString());
                    if (!IsPathInsideFolder(exportFolder, folderpath))
                    {
                        continue;
                    }
                    // Runs before the message check in WriteInMessageTxt, so a chat with no
                    // messages still leaves its folder, an empty message.txt and an empty
                    // Attachment folder.
                    RecordPath = CreateFile(folderpath);
                    AttachmentPath = Path.Combine(folderpath, "Attachment");
                    if (!Directory.Exists(AttachmentPath))
                    {
                        Directory.CreateDirectory(AttachmentPath);
                    }
                    WriteInMessageTxt(smschat, RecordPath, AttachmentPath);
                }
            }
        }
        /// <summary>
        /// 写入短信信息到文本文件
        /// </summary>
        /// <param name="ChatItem">短信会话</param>
        /// <param name="RecordPath">文本文件</param>
        /// <param name="attachfolder">附件路径</param>
        private static void WriteInMessageTxt(SMSChatModel ChatItem, String RecordPath, String attachfolder)
        {
            if (ChatItem.MsgModelList != null && ChatItem.MsgModelList.Count > 0)
            {
                // Opened in append mode, so exporting again adds a new block headed by the current
                // time instead of replacing earlier output.
                StreamWriter smsWriter = new StreamWriter(RecordPath, true);
                smsWriter.WriteLine("--------------------------------" + DateTime.Now + "--------------------------------");
                foreach (MessageModel sms in ChatItem.MsgModelList)
                {
                    // IsSent is what decides whether a message is written as sent ("Send to") or
                    // as received ("from").
                    String chatinfor = (!sms.IsSent) ? "from \"{0}\" message, Date:{1}" : "Send to \"{0}\" message, Date:{1}";
                    smsWriter.WriteLine(string.Format(chatinfor, ChatItem.ChatIdentifier, sms.MsgDateText));
                    smsWriter.WriteLine(sms.MsgText);
                    if (sms.AttachmentList != null && sms.AttachmentList.Count > 0)
                    {
                        StringBuilder sbfilename = new StringBuilder();
                        foreach (AttachmentModel attach in sms.AttachmentList)
                        {
                            if (attach.AttachDetailList != null && attach.AttachDetailList.Count > 0)
                            {
                                foreach (AttachDetailModel attacphitem in attach.AttachDetailList)
                                {
                                    // Each detail's name is listed whether or not its backup file
                                    // exists or its copy is skipped by the path check.
                                    sbfilename.Append(attacphitem.FileName);
                                    sbfilename.Append(", ");
                                    if (File.Exists(attacphitem.BackUpFilePath))
                                    {
                                        String filepath = Path.Combine(attachfolder, attacphitem.FileName);
                                        if (!IsPathInsideFolder(attachfolder, filepath))
                                        {
                                            continue;
                                        }
                                        // An existing file of the same name is deleted first
                                        // because File.Copy without an overwrite flag throws when
                                        // the target exists.
                                        if (File.Exists(filepath))
                                        {
                                            File.Delete(filepath);
                                        }
                                        File.Copy(attacphitem.BackUpFilePath, filepath);
                                    }
                                }
                            }
                        }
                        String tmp = sbfilename.ToString();
                        if (!String.IsNullOrEmpty(tmp))
                        {
                            // Removes only the comma of the final ", ": "a.jpg, b.png, " has
                            // length 14, index 12 is that comma, and the line ends as "a.jpg,
                            // b.png " with a trailing space; with no named details the line reads
                            // "Attachment: " alone.
                            tmp = tmp.Remove(tmp.Length - 2, 1);
                        }
                        smsWriter.WriteLine("Attachment: " + tmp);
                    }
                    smsWriter.WriteLine(" ");
                    smsWriter.WriteLine(" ");
                }
                smsWriter.Close();
            }
        }

        private static bool IsPathInsideFolder(String baseFolder, String path)
        {
            // Both paths are resolved to full form and the base gets exactly one trailing
            // separator, so a sibling folder "SMSOld" does not pass as inside "SMS", and the base
            // folder itself does not count as inside. The prefix test ignores case.
            String root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static String CreateFile(String path)
        {
            // Creates the chat folder if needed and an empty message.txt only when absent, leaving
            // existing content in place for the append in WriteInMessageTxt.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);                
            }
            path = Path.Combine(path, "message.txt");
            if (!File.Exists(path))
            {
                FileStream fstream = File.Create(path);
                fstream.Close();
            }
            return path;
        }

    }
}
