// Stand-in for the maker's device connection library (IPhoneConnector): not the real library.
// The device's sync service over record stores <device>/MobileSync/<data class>.plist, each a dict of
// record id to record. It answers the DeviceLink / SyncServices messages and applies the changes it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ToolsHelper.Plist;

namespace IPhoneConnector
{
    public class MobileSyncService
    {
        private const string EntityKey = "com.apple.syncservices.RecordEntityName";
        private const string EmptyParameter = "___EmptyParameterString___";
        private const string ContactsClass = "com.apple.Contacts";
        /// <summary>The fields by which a record belongs to other records; a record with none of them is a primary record.</summary>
        private static readonly string[][] ReferenceLevels = { new[] { "contact", "calendar" }, new[] { "owner" } };
        private static readonly Regex Placeholder = new Regex(@"^\d+/(.+)/\d+$");

        private readonly string _folder;
        private string _dataClass;
        private Queue<Dictionary<string, object>> _batches = new Queue<Dictionary<string, object>>();
        private bool _pullingChanges;

        public MobileSyncService(string folder)
        {
            _folder = folder;
        }

        private string StorePath
        {
            get { return Path.Combine(_folder, _dataClass + ".plist"); }
        }

        private Dictionary<string, object> LoadStore()
        {
            return File.Exists(StorePath) ? (Dictionary<string, object>)PListReadWrite.readPlist(StorePath) : new Dictionary<string, object>();
        }

        private void SaveStore(Dictionary<string, object> store)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(StorePath, PListReadWrite.writeXml(store));
        }

        /// <summary>Handles one message (an XML plist array); the reply as an XML plist array, or null when no reply is awaited.</summary>
        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            List<object> msg = (List<object>)PListReadWrite.readPlist(Encoding.UTF8.GetBytes(message));
            List<object> reply = Handle(msg);
            return waitingReply ? Encoding.UTF8.GetBytes(PListReadWrite.writeXml(reply)) : null;
        }

        private List<object> Handle(List<object> msg)
        {
            string name = msg[0].ToString();
            switch (name)
            {
                case "SDMessageSyncDataClassWithDevice":
                    _dataClass = msg[1].ToString();
                    _batches.Clear();
                    _pullingChanges = false;
                    return new List<object> { name, _dataClass, msg[2], msg[3], msg[4], EmptyParameter };
                case "SDMessageGetAllRecordsFromDevice":
                    _batches = Batches(LoadStore());
                    return new List<object> { name, _dataClass };
                case "SDMessageGetChangesFromDevice":
                    if (_pullingChanges)
                        return new List<object> { "SDMessageDeviceReadyToReceiveChanges", _dataClass };
                    _pullingChanges = true;
                    _batches.Clear();
                    return new List<object> { name, _dataClass };
                case "SDMessageAcknowledgeChangesFromDevice":
                    if (_batches.Count > 0)
                        return new List<object> { "SDMessageProcessChanges", _dataClass, _batches.Dequeue(), _batches.Count > 0 };
                    if (_pullingChanges)
                        return new List<object> { "SDMessageProcessChanges", _dataClass, new Dictionary<string, object>(), false, EmptyParameter };
                    return new List<object> { "SDMessageDeviceReadyToReceiveChanges", _dataClass };
                case "SDMessageProcessChanges":
                    return new List<object> { "SDMessageRemapRecordIdentifiers", _dataClass, ProcessChanges(msg) };
                case "SDMessageFinishSessionOnDevice":
                    _batches.Clear();
                    _pullingChanges = false;
                    return new List<object> { "SDMessageDeviceFinishedSession", _dataClass };
                default:
                    return new List<object>(msg);
            }
        }

        /// <summary>The records in the order the device sends them: primary records first, then each level of records that refer to them.</summary>
        private static Queue<Dictionary<string, object>> Batches(Dictionary<string, object> store)
        {
            Queue<Dictionary<string, object>> batches = new Queue<Dictionary<string, object>>();
            batches.Enqueue(store.Where(r => Level(r.Value) == 0).ToDictionary(r => r.Key, r => r.Value));
            for (int level = 1; level <= ReferenceLevels.Length; level++)
            {
                Dictionary<string, object> batch = store.Where(r => Level(r.Value) == level).ToDictionary(r => r.Key, r => r.Value);
                if (batch.Count > 0)
                    batches.Enqueue(batch);
            }
            return batches;
        }

        private static int Level(object record)
        {
            Dictionary<string, object> fields = (Dictionary<string, object>)record;
            for (int i = ReferenceLevels.Length - 1; i >= 0; i--)
            {
                if (ReferenceLevels[i].Any(fields.ContainsKey))
                    return i + 1;
            }
            return 0;
        }

        private static string Entity(object record)
        {
            object entity;
            return record is Dictionary<string, object> fields && fields.TryGetValue(EntityKey, out entity) ? entity as string : null;
        }

        private static List<object> References(object record)
        {
            Dictionary<string, object> fields = record as Dictionary<string, object>;
            if (fields == null)
                return null;
            foreach (string key in ReferenceLevels.SelectMany(l => l))
            {
                object refs;
                if (fields.TryGetValue(key, out refs))
                    return refs as List<object>;
            }
            return null;
        }

        /// <summary>
        /// Applies [SDMessageProcessChanges, class, {id: record | empty marker}, ...]: a record upserts, the marker deletes
        /// (with the records that then refer to nothing), and placeholders "p/&lt;id&gt;/n" clear the named entity's records
        /// of record &lt;id&gt; before they are sent again. New records get fresh ids; the result maps sent id to stored id.
        /// </summary>
        private Dictionary<string, object> ProcessChanges(List<object> msg)
        {
            Dictionary<string, object> changes = msg[2] as Dictionary<string, object>;
            Dictionary<string, object> remap = new Dictionary<string, object>();
            if (changes == null || changes.Count == 0)
                return remap;
            Dictionary<string, object> store = LoadStore();
            if (changes.All(c => c.Value is string s && s == c.Key && Placeholder.IsMatch(c.Key)))
            {
                List<object> entities = msg.OfType<Dictionary<string, object>>().Skip(1)
                    .Select(d => d.TryGetValue("SyncDeviceLinkEntityNamesKey", out object names) ? names as List<object> : null)
                    .FirstOrDefault(n => n != null) ?? new List<object>();
                HashSet<string> owners = new HashSet<string>(changes.Keys.Select(k => Placeholder.Match(k).Groups[1].Value));
                foreach (string id in store.Keys.ToList())
                {
                    List<object> refs = References(store[id]);
                    if (entities.Contains(Entity(store[id])) && refs != null && refs.Any(r => owners.Contains(r.ToString())))
                        store.Remove(id);
                }
                SaveStore(store);
                return remap;
            }
            foreach (KeyValuePair<string, object> change in changes)
            {
                if (change.Value is string marker && marker == EmptyParameter)
                {
                    Delete(store, change.Key);
                    continue;
                }
                Dictionary<string, object> record = change.Value as Dictionary<string, object>;
                if (record == null)
                    continue;
                record = record.Where(f => !(f.Value is Dictionary<string, object> && f.Key.StartsWith("com.apple.")))
                    .ToDictionary(f => f.Key, f => f.Value);
                // The contacts manager sends the entries of a contact under counter keys, always as new records.
                bool subRecordOfContact = _dataClass == ContactsClass && record.ContainsKey("contact");
                object existing;
                if (!subRecordOfContact && store.TryGetValue(change.Key, out existing) && (Entity(record) == null || Entity(record) == Entity(existing)))
                {
                    if (Entity(record) == null && Entity(existing) != null)
                        record[EntityKey] = Entity(existing);
                    store[change.Key] = record;
                    continue;
                }
                string id = _dataClass != ContactsClass && !store.ContainsKey(change.Key) ? change.Key : FreshId(store);
                store[id] = record;
                remap[change.Key] = id;
            }
            SaveStore(store);
            return remap;
        }

        private static string FreshId(Dictionary<string, object> store)
        {
            long max = 0;
            foreach (string key in store.Keys)
            {
                long n;
                if (long.TryParse(key, out n) && n > max)
                    max = n;
            }
            return (max + 1).ToString();
        }

        private static void Delete(Dictionary<string, object> store, string id)
        {
            if (!store.Remove(id))
                return;
            foreach (string other in store.Keys.ToList())
            {
                List<object> refs = References(store[other]);
                if (refs != null && refs.RemoveAll(r => r.ToString() == id) > 0 && refs.Count == 0)
                    Delete(store, other);
            }
        }

        public void StopMobileSyncService()
        {
            _batches.Clear();
            _pullingChanges = false;
        }
    }
}
