/*
 * Builds a fake device backup for tests. The constructor writes Info.plist and Manifest.plist. Dir
 * and File gather manifest records, and File also writes each blob at once under the record's key.
 * WriteManifest has to run after the last Dir or File call, because only then are the gathered
 * records turned into Manifest.mbdb. Sqlite makes database bytes that can be passed to File as
 * content.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using mbdbdump;
using PhoneBrowseUI.BackUp.BackUpRestore;

namespace PhoneBrowseUI.Tests;

/// <summary>Writes a backup of a device into the backup location: Info.plist, Manifest.plist, Manifest.mbdb and the hashed blobs.</summary>
public class BackupFixture
{
    public readonly string Folder;
    private readonly List<MBFileRecord> _records = new List<MBFileRecord>();

    public BackupFixture(string serial, bool encrypted = false)
    {
        Folder = HelperClass.CreateInfoPlistOutPutPath(serial);
        Directory.CreateDirectory(Folder);
        TestEnv.WritePlist(Path.Combine(Folder, "Info.plist"), new Dictionary<string, object> { { "Target Identifier", serial } });
        TestEnv.WritePlist(Path.Combine(Folder, "Manifest.plist"), new Dictionary<string, object> { { "IsEncrypted", encrypted } });
    }

    public BackupFixture Dir(string domain, string path)
    {
        // 0x41ED is the Unix mode 040755, a directory with permissions 755. Its DataHash stays
        // null, so WriteMBDB writes the absent marker for the hash instead of a digest.
        _records.Add(new MBFileRecord { Domain = domain, Path = path, Mode = 0x41ED });
        return this;
    }

    public string File(string domain, string path, byte[] content)
    {
        // 0x81A4 is the Unix mode 0100644, a regular file with permissions 644. The length and the
        // hash below must both describe the same content bytes.
        var record = new MBFileRecord { Domain = domain, Path = path, Mode = 0x81A4, FileLength = (ulong)content.Length };
        record.DataHash = System.Convert.ToHexString(SHA1.HashData(content)).ToLowerInvariant();
        _records.Add(record);
        // The blob's file name is the record's key, which is the SHA-1 of "Domain-Path". For
        // example, domain "HomeDomain" and path "Library/SMS/sms.db" hash the text
        // "HomeDomain-Library/SMS/sms.db".
        string blob = Path.Combine(Folder, record.key);
        System.IO.File.WriteAllBytes(blob, content);
        return blob;
    }

    public void WriteManifest()
    {
        // Records are written in the order Dir and File were called. The whole file is recreated
        // on each call, so records added later reach the manifest only if this is called again.
        mbdb.WriteMBDB(_records, null, Path.Combine(Folder, "Manifest.mbdb"));
    }

    /// <summary>Runs SQL on a new SQLite file and returns its bytes.</summary>
    public static byte[] Sqlite(params string[] sql)
    {
        string path = Path.Combine(TestEnv.NewFolder("db"), "sms.db");
        using (var conn = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
        {
            conn.Open();
            foreach (string statement in sql)
            {
                using (var cmd = new SQLiteCommand(statement, conn))
                    cmd.ExecuteNonQuery();
            }
        }
        // Clearing the pools closes pooled connections, which releases the file before its bytes
        // are read.
        SQLiteConnection.ClearAllPools();
        return System.IO.File.ReadAllBytes(path);
    }

    public static byte[] Text(string s) => Encoding.UTF8.GetBytes(s);
}
