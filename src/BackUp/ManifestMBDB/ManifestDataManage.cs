/*
 * Reads, edits and writes back an iOS backup's Manifest.mbdb catalog for one device, whose backup
 * folder is derived from the device UUID given to the constructor. Records parsed by mbdb.ReadMBDB
 * are cached in MbFileList, which every lookup, hash update and delete works on and which the
 * lookup methods reload only while it is null or empty. Edits to that list, such as removed
 * records or new DataHash values, stay in memory until WriteMBDB serializes them. Callers can also
 * get records grouped by domain with file details, or copy backed-up files to a folder while
 * progress events report each file and its percentage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PhoneBrowseUI.BackUp.ManifestMBDB
{
	public class ManifestDataManage
	{
		public delegate void ProgressMessageHandler(string messID, params object[] parms);

		public delegate void ProgressValueHandler(double provalue);

		/// <summary>
		/// Device handle; only WriteMBDB uses it, to find the session's temporary files folder.
		/// </summary>
		private CalrivioPodLib.IPod _ipod;

		private string _deviceUUID = "";

		private ManifestDataManage.ProgressMessageHandler progressMessage;

		private ManifestDataManage.ProgressValueHandler progressValue;

		/// <summary>
		/// Cached manifest records shared by all methods; deletes and hash updates change this list
		/// in place.
		/// </summary>
		private List<mbdbdump.MBFileRecord> MbFileList = new List<mbdbdump.MBFileRecord>();

		/// <summary>
		/// Folder holding Manifest.mbdb and the stored files, each file named by its record key.
		/// </summary>
		public string BackUpFolder = "";


		public event ManifestDataManage.ProgressMessageHandler ProgressMessageEvent
		{
			// Lock-free subscribe: builds the combined delegate from a snapshot, and
			// CompareExchange stores it only if the field still holds that snapshot, otherwise the
			// loop retries with the newer value so a concurrent subscriber is not lost.
			add
			{
				ManifestDataManage.ProgressMessageHandler progressMessageHandler = this.progressMessage;
				ManifestDataManage.ProgressMessageHandler progressMessageHandler2;
				do
				{
					progressMessageHandler2 = progressMessageHandler;
					ManifestDataManage.ProgressMessageHandler value2 = (ManifestDataManage.ProgressMessageHandler)Delegate.Combine(progressMessageHandler2, value);
					progressMessageHandler = Interlocked.CompareExchange<ManifestDataManage.ProgressMessageHandler>(ref this.progressMessage, value2, progressMessageHandler2);
				}
				while (progressMessageHandler != progressMessageHandler2);
			}
			// Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
			// not subscribed leaves the field unchanged.
			remove
			{
				ManifestDataManage.ProgressMessageHandler progressMessageHandler = this.progressMessage;
				ManifestDataManage.ProgressMessageHandler progressMessageHandler2 = null;
				while (true)
				{
					progressMessageHandler2 = progressMessageHandler;
					ManifestDataManage.ProgressMessageHandler value2 = (ManifestDataManage.ProgressMessageHandler)Delegate.Remove(progressMessageHandler2, value);
					progressMessageHandler = Interlocked.CompareExchange<ManifestDataManage.ProgressMessageHandler>(ref this.progressMessage, value2, progressMessageHandler2);
					if (progressMessageHandler == progressMessageHandler2)
					{
						break;
					}
				}
			}
		}

		public event ManifestDataManage.ProgressValueHandler ProgressValueEvent
		{
			add
			{
				ManifestDataManage.ProgressValueHandler progressValueHandler = this.progressValue;
				ManifestDataManage.ProgressValueHandler progressValueHandler2;
				do
				{
					progressValueHandler2 = progressValueHandler;
					ManifestDataManage.ProgressValueHandler value2 = (ManifestDataManage.ProgressValueHandler)Delegate.Combine(progressValueHandler2, value);
					progressValueHandler = Interlocked.CompareExchange<ManifestDataManage.ProgressValueHandler>(ref this.progressValue, value2, progressValueHandler2);
				}
				while (progressValueHandler != progressValueHandler2);
			}
			remove
			{
				ManifestDataManage.ProgressValueHandler progressValueHandler = this.progressValue;
				ManifestDataManage.ProgressValueHandler progressValueHandler2 = null;
				while (true)
				{
					progressValueHandler2 = progressValueHandler;
					ManifestDataManage.ProgressValueHandler value2 = (ManifestDataManage.ProgressValueHandler)Delegate.Remove(progressValueHandler2, value);
					progressValueHandler = Interlocked.CompareExchange<ManifestDataManage.ProgressValueHandler>(ref this.progressValue, value2, progressValueHandler2);
					if (progressValueHandler == progressValueHandler2)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Leaves the UUID empty, so ReadManifestDataBase returns null and the UUID-checked lookups
		/// return an empty record.
		/// </summary>
		public ManifestDataManage()
		{
		}

		public ManifestDataManage(CalrivioPodLib.IPod ipod, string deviceUUID)
		{
			this._ipod = ipod;
			this._deviceUUID = deviceUUID;
			// The backup folder is resolved once here; ValidateDataValidity resolves it again if
			// it is later found empty.
			this.BackUpFolder = PhoneBrowseUI.BackUp.BackUpRestore.HelperClass.CreateInfoPlistOutPutPath(this._deviceUUID);
		}

		/// <summary>
		/// Returns null when there is no UUID, and an empty dictionary when the folder is missing
		/// or the manifest has no records.
		/// </summary>
		public Dictionary<string, List<ManifestDataModel>> ReadManifestDataBase()
		{
			ToolsHelper.SysLog.LogMessager.WriteInfo("try to get manifest dic", 0);
			Dictionary<string, List<ManifestDataModel>> dictionary = new Dictionary<string, List<ManifestDataModel>>();
			Dictionary<string, List<ManifestDataModel>> result;
			if (string.IsNullOrEmpty(this._deviceUUID))
			{
				result = null;
			}
			else
			{
				if (!string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
				{
					// Always rereads the manifest, replacing the cached list, so any unsaved
					// in-memory deletes or hash changes are discarded.
					this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
					if (this.MbFileList != null && this.MbFileList.Count > 0)
					{
						foreach (mbdbdump.MBFileRecord mBFileRecord in this.MbFileList)
						{
							ManifestDataModel manifestDataModel = new ManifestDataModel();
							manifestDataModel.Filekey = mBFileRecord.key;
							manifestDataModel.FilePath = mBFileRecord.Path;
							manifestDataModel.FileDomain = mBFileRecord.Domain;
							this.GetBackUpFileInfo(this.BackUpFolder, mBFileRecord, manifestDataModel);
							// Groups records by domain; records sharing a domain are appended in
							// manifest order.
							if (!dictionary.ContainsKey(mBFileRecord.Domain))
							{
								dictionary.Add(mBFileRecord.Domain, new List<ManifestDataModel>
								{
									manifestDataModel
								});
							}
							else
							{
								dictionary[mBFileRecord.Domain].Add(manifestDataModel);
							}
						}
						ToolsHelper.SysLog.LogMessager.WriteInfo("manifestDic ok", 0);
					}
				}
				result = dictionary;
			}
			return result;
		}

		private void GetBackUpFileInfo(string BackUpFolder, mbdbdump.MBFileRecord item, ManifestDataModel ManifestDataItem)
		{
			// The stored copy of a backed-up file sits in the backup folder under the record key,
			// not under its device path.
			string text = Path.Combine(BackUpFolder, item.key);
			if (File.Exists(text))
			{
				ManifestDataItem.FileBackUpPath = text;
				string[] array = item.Path.Split(new char[]
				{
					'/'
				});
				if (array != null && array.Length > 0)
				{
					// File name is the last '/' segment of the device path, e.g.
					// "Library/SMS/sms.db" gives "sms.db".
					ManifestDataItem.FileName = array[array.Length - 1];
				}
				// Errors reading size or time are swallowed, so the file is still marked as
				// existing with those fields left unset.
				try
				{
					FileInfo fileInfo = new FileInfo(text);
					ManifestDataItem.FileSize = fileInfo.Length;
					ManifestDataItem.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
				}
				catch (Exception)
				{
				}
				ManifestDataItem.IsFileExist = true;
			}
			else
			{
				// With no stored copy, EditTime falls back to the backup folder's creation time
				// and FileSize is not set.
				FileInfo fileInfo2 = new FileInfo(BackUpFolder);
				ManifestDataItem.EditTime = fileInfo2.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
				ManifestDataItem.IsFileExist = false;
			}
		}

		/// <summary>
		/// Accumulates per-key results: string values collect into a List&lt;string&gt; and int
		/// values are summed, e.g. adding ("Success", 1) three times yields 3. A value of any other
		/// type for a new key is not stored.
		/// </summary>
		private void AddMessageToResultDictionary(Dictionary<string, object> ResultDictionary, string Key, object Value)
		{
			if (ResultDictionary.ContainsKey(Key))
			{
				if (ResultDictionary[Key] is List<string>)
				{
					List<string> list = ResultDictionary[Key] as List<string>;
					list.Add(Value.ToString());
				}
				else if (ResultDictionary[Key] is int)
				{
					int num = Convert.ToInt32(ResultDictionary[Key]);
					int num2 = Convert.ToInt32(Value);
					ResultDictionary[Key] = num + num2;
				}
			}
			else if (Value is string)
			{
				List<string> list2 = new List<string>();
				list2.Add(Value.ToString());
				ResultDictionary.Add(Key, list2);
			}
			else if (Value is int)
			{
				int value = Convert.ToInt32(Value);
				ResultDictionary.Add(Key, value);
			}
		}

		/// <summary>
		/// Copies each entry's stored file into TargetPath under its FileName and returns counters
		/// "Success" and "Ignore" plus message lists "Error" and "Warn".
		/// </summary>
		public Dictionary<string, object> CopyFileToTargetPath(List<ManifestDataModel> CopyFileList, string TargetPath)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			Dictionary<string, object> result;
			if (CopyFileList != null && CopyFileList.Count > 0)
			{
				if (string.IsNullOrEmpty(TargetPath))
				{
					this.AddMessageToResultDictionary(dictionary, "Error", "Target Path Is Null");
					result = dictionary;
				}
				else
				{
					if (!Directory.Exists(TargetPath))
					{
						try
						{
							Directory.CreateDirectory(TargetPath);
						}
						catch (Exception ex)
						{
							this.AddMessageToResultDictionary(dictionary, "Error", "Create Target Path Error," + ex.Message);
							result = dictionary;
							return result;
						}
					}
					// Copying still runs without subscribers; the result only gains a warning.
					if (this.progressMessage == null || this.progressValue == null)
					{
						this.AddMessageToResultDictionary(dictionary, "Warn", "Progress Event Not Register");
					}
					int num = 0;
					int count = CopyFileList.Count;
					foreach (ManifestDataModel current in CopyFileList)
					{
						// Null entries are skipped without being counted in any key.
						if (current != null)
						{
							if (!string.IsNullOrEmpty(current.FileBackUpPath))
							{
								if (File.Exists(current.FileBackUpPath))
								{
									if (this.progressMessage != null)
									{
										this.progressMessage("Copying: {0}", new object[]
										{
											current.FileName
										});
									}
									// The counter advances only while a value handler is
									// registered; e.g. the 2nd of 4 files reports 50.
									if (this.progressValue != null)
									{
										num++;
										double done = (double)num;
										double num2 = (double)count;
										double num3 = done / num2;
										this.progressValue(num3 * 100.0);
									}
									try
									{
										// File.Copy does not overwrite, so an existing target,
										// including two entries with the same FileName, throws and
										// is counted as both Ignore and Error.
										string text = Path.Combine(TargetPath, current.FileName);
										File.Copy(current.FileBackUpPath, text);
										this.AddMessageToResultDictionary(dictionary, "Success", 1);
										continue;
									}
									catch (Exception)
									{
										this.AddMessageToResultDictionary(dictionary, "Ignore", 1);
										this.AddMessageToResultDictionary(dictionary, "Error", "Copying File Fail");
										continue;
									}
								}
								// Entries whose stored file is missing or whose backup path is
								// empty count as Ignore without an error message.
								this.AddMessageToResultDictionary(dictionary, "Ignore", 1);
								continue;
							}
							this.AddMessageToResultDictionary(dictionary, "Ignore", 1);
						}
					}
					result = dictionary;
				}
			}
			else
			{
				this.AddMessageToResultDictionary(dictionary, "Error", "Copy File List Is Null");
				result = dictionary;
			}
			return result;
		}

		/// <summary>
		/// Finds the HomeDomain record whose path contains "SMS/sms.db", loading the manifest first
		/// if the cache is empty. When the folder checks fail, a new empty record is returned; when
		/// nothing matches, Find yields the record type's default value.
		/// </summary>
		public mbdbdump.MBFileRecord GetSMSDataBasePath()
		{
			mbdbdump.MBFileRecord result = new mbdbdump.MBFileRecord();
			if (!string.IsNullOrEmpty(this._deviceUUID) && !string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
			{
				if (this.MbFileList == null || this.MbFileList.Count == 0)
				{
					this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
				}
				if (this.MbFileList != null && this.MbFileList.Count > 0)
				{
					result = this.MbFileList.Find((mbdbdump.MBFileRecord m) => m.Domain == "HomeDomain" && m.Path.Contains("SMS/sms.db"));
				}
			}
			return result;
		}

		public mbdbdump.MBFileRecord GetDBFilePath(string filename)
		{
			return this.CommonGetDBFileRecord(filename, "HomeDomain");
		}

		public mbdbdump.MBFileRecord GetDBFilePath(string filename, string DomainName)
		{
			return this.CommonGetDBFileRecord(filename, DomainName);
		}

		/// <summary>
		/// Matches by exact domain and substring of path, returning the first hit in manifest
		/// order; e.g. "sms.db" also matches "Library/SMS/sms.db-shm", so whichever comes first
		/// wins.
		/// </summary>
		private mbdbdump.MBFileRecord CommonGetDBFileRecord(string filename, string DomainName)
		{
			mbdbdump.MBFileRecord mBFileRecord = new mbdbdump.MBFileRecord();
			if (!string.IsNullOrEmpty(this._deviceUUID) && !string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
			{
				if (this.MbFileList == null || this.MbFileList.Count == 0)
				{
					this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
				}
				if (this.MbFileList != null && this.MbFileList.Count > 0)
				{
					mBFileRecord = this.MbFileList.Find((mbdbdump.MBFileRecord m) => m.Domain == DomainName && m.Path.Contains(filename));
				}
			}
			return mBFileRecord;
		}

		/// <summary>
		/// Returns the string from mbdb.UpdateMBDBContentFileInfo for the SMS database's stored
		/// file, or an empty string when there is no UUID or no usable record.
		/// </summary>
		public string UpdateMBDB_SMSRecordContent()
		{
			string text = "";
			string result;
			if (string.IsNullOrEmpty(this._deviceUUID))
			{
				result = text;
			}
			else
			{
				mbdbdump.MBFileRecord sMSDataBasePath = this.GetSMSDataBasePath();
				// MbFileList.Count is checked after the lookup because the lookup may have just
				// loaded the list.
				if (sMSDataBasePath != null && !string.IsNullOrEmpty(sMSDataBasePath.key) && this.MbFileList.Count > 0 && !string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
				{
					string currentFilePath = Path.Combine(this.BackUpFolder, sMSDataBasePath.key);
					text = mbdbdump.mbdb.UpdateMBDBContentFileInfo(sMSDataBasePath.key, currentFilePath, sMSDataBasePath);
				}
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Same as the SMS update, but for the HomeDomain record matched by CommonGetDBFileRecord;
		/// the UUID check happens inside that lookup.
		/// </summary>
		public string UpdateMBDBFileHashData(string fileName)
		{
			string text = "";
			mbdbdump.MBFileRecord dBFilePath = this.GetDBFilePath(fileName);
			string result;
			if (dBFilePath != null && !string.IsNullOrEmpty(dBFilePath.key) && this.MbFileList.Count > 0 && !string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
			{
				string currentFilePath = Path.Combine(this.BackUpFolder, dBFilePath.key);
				text = mbdbdump.mbdb.UpdateMBDBContentFileInfo(dBFilePath.key, currentFilePath, dBFilePath);
				result = text;
			}
			else
			{
				result = text;
			}
			return result;
		}

		public string UpdateMBDBFileHashData(string fileName, string DomainName)
		{
			string text = "";
			mbdbdump.MBFileRecord dBFilePath = this.GetDBFilePath(fileName, DomainName);
			string result;
			if (dBFilePath != null && !string.IsNullOrEmpty(dBFilePath.key) && this.MbFileList.Count > 0 && !string.IsNullOrEmpty(this.BackUpFolder) && Directory.Exists(this.BackUpFolder))
			{
				string currentFilePath = Path.Combine(this.BackUpFolder, dBFilePath.key);
				text = mbdbdump.mbdb.UpdateMBDBContentFileInfo(dBFilePath.key, currentFilePath, dBFilePath);
				result = text;
			}
			else
			{
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Removes records and stored files in MediaDomain whose paths contain any of the given
		/// strings.
		/// </summary>
		public void RemoveSMS_MBDB_DataAndFile(List<string> RemoveAttachmentList)
		{
			if (this.ValidateDataValidity())
			{
				this.CommonDeleteFileMethod(RemoveAttachmentList, "MediaDomain");
			}
		}

		public void Remove_MBDB_DataAndFile(List<string> RemoveAttachmentList, string DomainName)
		{
			if (this.ValidateDataValidity())
			{
				this.CommonDeleteFileMethod(RemoveAttachmentList, DomainName);
			}
		}

		/// <summary>
		/// Collects, per search string, every record of the domain whose path contains it, then
		/// drops each from the cache and deletes its stored file. A record matched by two strings
		/// is collected twice; the second pass finds it already removed and its file gone, so
		/// nothing more happens. The manifest file itself changes only after WriteMBDB.
		/// </summary>
		private void CommonDeleteFileMethod(List<string> RemoveAttachmentList, string DomainName)
		{
			List<mbdbdump.MBFileRecord> list = new List<mbdbdump.MBFileRecord>();
			List<mbdbdump.MBFileRecord> list2 = this.MbFileList.FindAll((mbdbdump.MBFileRecord m) => m.Domain == DomainName);
			if (list2 != null && list2.Count > 0)
			{
				using (List<string>.Enumerator enumerator = RemoveAttachmentList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string item = enumerator.Current;
						List<mbdbdump.MBFileRecord> list3 = list2.FindAll((mbdbdump.MBFileRecord m) => m.Path.Contains(item));
						if (list3 != null && list3.Count > 0)
						{
							list.AddRange(list3);
						}
					}
				}
				if (list != null && list.Count > 0)
				{
					foreach (mbdbdump.MBFileRecord current in list)
					{
						if (current != null)
						{
							this.MbFileList.Remove(current);
							if (!string.IsNullOrEmpty(current.key))
							{
								string text = Path.Combine(this.BackUpFolder, current.key);
								if (File.Exists(text))
								{
									try
									{
										File.Delete(text);
									}
									catch (Exception ex)
									{
										// A failed delete stops the loop; records already
										// processed stay removed from the cache, and only the
										// message of the original exception is kept.
										throw new Exception(ex.Message);
									}
								}
							}
						}
					}
					list.Clear();
				}
			}
		}

		public void UpdateFileHashData(string HashValue)
		{
			// The manifest is reloaded when the list is null or empty, like the lookup methods.
			if (this.MbFileList == null || this.MbFileList.Count == 0)
			{
				this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
			}
			// Sets the hash on the cached SMS database record only; WriteMBDB must run for it to
			// reach the manifest.
			mbdbdump.MBFileRecord mBFileRecord = this.MbFileList.Find((mbdbdump.MBFileRecord m) => m.Domain == "HomeDomain" && m.Path.Contains("SMS/sms.db"));
			mBFileRecord.DataHash = HashValue;
		}

		public void UpdateFileHashData(string HashValue, string filename)
		{
			this.CommonFileHashData(HashValue, filename, "HomeDomain");
		}

		public void UpdateFileHashData(string HashValue, string filename, string DomainName)
		{
			this.CommonFileHashData(HashValue, filename, DomainName);
		}

		/// <summary>
		/// Updates DataHash on the first record matched the same way as CommonGetDBFileRecord, in
		/// memory only.
		/// </summary>
		private void CommonFileHashData(string HashValue, string filename, string DomainName)
		{
			if (this.MbFileList == null || this.MbFileList.Count == 0)
			{
				this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
			}
			mbdbdump.MBFileRecord mBFileRecord = this.MbFileList.Find((mbdbdump.MBFileRecord m) => m.Domain == DomainName && m.Path.Contains(filename));
			mBFileRecord.DataHash = HashValue;
		}

		/// <summary>
		/// Serializes the cached records into a new manifest in the session temp folder, then
		/// replaces the backup's Manifest.mbdb by deleting it and copying the new one in. Nothing
		/// is replaced when mbdb.WriteMBDB returns false.
		/// </summary>
		public void WriteMBDB()
		{
			if (!string.IsNullOrEmpty(this.BackUpFolder) && !string.IsNullOrEmpty(this._ipod.Session.TempFilesPath))
			{
				string srcFilePath = Path.Combine(this.BackUpFolder, "Manifest.mbdb");
				string mbdbNewRecords = Path.Combine(this._ipod.Session.TempFilesPath, "Manifest.mbdb");
				try
				{
					if (mbdbdump.mbdb.WriteMBDB(this.MbFileList, srcFilePath, mbdbNewRecords))
					{
						File.Delete(srcFilePath);
						File.Copy(mbdbNewRecords, srcFilePath);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
		}

		/// <summary>
		/// Same serialization, but the result is copied into TestPath, overwriting any
		/// Manifest.mbdb there, and the backup's own manifest is left as it was.
		/// </summary>
		public void WriteMBDB(string TestPath)
		{
			if (!string.IsNullOrEmpty(this.BackUpFolder) && !string.IsNullOrEmpty(this._ipod.Session.TempFilesPath))
			{
				string srcFilePath = Path.Combine(this.BackUpFolder, "Manifest.mbdb");
				string mbdbNewRecords = Path.Combine(this._ipod.Session.TempFilesPath, "Manifest.mbdb");
				try
				{
					if (mbdbdump.mbdb.WriteMBDB(this.MbFileList, srcFilePath, mbdbNewRecords))
					{
						string path = Path.Combine(TestPath, "Manifest.mbdb");
						if (File.Exists(path))
						{
							File.Delete(path);
						}
						File.Copy(mbdbNewRecords, path);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs every check even after one fails, so it can still fill BackUpFolder and the cache.
		/// Returns false for a missing UUID, an unresolvable folder, or a null record list; an
		/// empty list still passes.
		/// </summary>
		private bool ValidateDataValidity()
		{
			bool result = true;
			if (string.IsNullOrEmpty(this._deviceUUID))
			{
				result = false;
			}
			if (string.IsNullOrEmpty(this.BackUpFolder))
			{
				this.BackUpFolder = PhoneBrowseUI.BackUp.BackUpRestore.HelperClass.CreateInfoPlistOutPutPath(this._deviceUUID);
				if (string.IsNullOrEmpty(this.BackUpFolder))
				{
					result = false;
				}
			}
			if (this.MbFileList == null || this.MbFileList.Count == 0)
			{
				this.MbFileList = mbdbdump.mbdb.ReadMBDB(this.BackUpFolder);
				if (this.MbFileList == null)
				{
					result = false;
				}
			}
			return result;
		}
	}
}
