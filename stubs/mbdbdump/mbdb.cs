// Stand-in for the maker's mbdbdump library: not the real library.
// Reads and writes a backup's Manifest.mbdb (the iOS 4-9 manifest format) for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace mbdbdump
{
    public class MBFileRecord
    {
        public string Domain { get; set; }
        public string Path { get; set; }
        public string LinkTarget { get; set; }
        /// <summary>Lower-case hex SHA-1 of the content; empty when the record has none.</summary>
        public string DataHash { get; set; }
        public byte[] EncryptionKey { get; set; }
        public ushort Mode { get; set; }
        public ulong Inode { get; set; }
        public uint UserId { get; set; }
        public uint GroupId { get; set; }
        public uint MTime { get; set; }
        public uint ATime { get; set; }
        public uint CTime { get; set; }
        public ulong FileLength { get; set; }
        public byte ProtectionClass { get; set; }
        public List<KeyValuePair<string, byte[]>> Properties { get; set; } = new List<KeyValuePair<string, byte[]>>();

        /// <summary>The name of the record's blob in the backup: hex SHA-1 of "Domain-Path".</summary>
        public string key
        {
            get { return mbdb.Sha1Hex(Encoding.UTF8.GetBytes(Domain + "-" + Path)); }
        }
    }

    public static class mbdb
    {
        private static readonly byte[] Header = { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 };

        public static List<MBFileRecord> ReadMBDB(string backupFolder)
        {
            List<MBFileRecord> records = new List<MBFileRecord>();
            string file = System.IO.Path.Combine(backupFolder, "Manifest.mbdb");
            if (!File.Exists(file))
                return records;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                byte[] header = reader.ReadBytes(6);
                if (header.Length != 6 || Encoding.ASCII.GetString(header, 0, 4) != "mbdb")
                    throw new InvalidDataException("Manifest.mbdb has no mbdb header");
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    MBFileRecord record = new MBFileRecord();
                    record.Domain = ReadString(reader);
                    record.Path = ReadString(reader);
                    record.LinkTarget = ReadString(reader);
                    byte[] hash = ReadData(reader);
                    record.DataHash = hash == null ? "" : Convert.ToHexString(hash).ToLowerInvariant();
                    record.EncryptionKey = ReadData(reader);
                    record.Mode = (ushort)ReadBig(reader, 2);
                    record.Inode = ReadBig(reader, 8);
                    record.UserId = (uint)ReadBig(reader, 4);
                    record.GroupId = (uint)ReadBig(reader, 4);
                    record.MTime = (uint)ReadBig(reader, 4);
                    record.ATime = (uint)ReadBig(reader, 4);
                    record.CTime = (uint)ReadBig(reader, 4);
                    record.FileLength = ReadBig(reader, 8);
                    record.ProtectionClass = reader.ReadByte();
                    int count = reader.ReadByte();
                    for (int i = 0; i < count; i++)
                        record.Properties.Add(new KeyValuePair<string, byte[]>(ReadString(reader), ReadData(reader)));
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>Takes the hash and length of the file now at <paramref name="filePath"/> into the record; returns the new hash.</summary>
        public static string UpdateMBDBContentFileInfo(string key, string filePath, MBFileRecord record)
        {
            byte[] content = File.ReadAllBytes(filePath);
            record.DataHash = Sha1Hex(content);
            record.FileLength = (ulong)content.Length;
            return record.DataHash;
        }

        public static bool WriteMBDB(List<MBFileRecord> records, string srcFilePath, string newMbdbPath)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(newMbdbPath)))
                {
                    writer.Write(Header);
                    foreach (MBFileRecord record in records)
                    {
                        WriteData(writer, Encoding.UTF8.GetBytes(record.Domain ?? ""));
                        WriteData(writer, Encoding.UTF8.GetBytes(record.Path ?? ""));
                        WriteData(writer, record.LinkTarget == null ? null : Encoding.UTF8.GetBytes(record.LinkTarget));
                        WriteData(writer, string.IsNullOrEmpty(record.DataHash) ? null : Convert.FromHexString(record.DataHash));
                        WriteData(writer, record.EncryptionKey);
                        WriteBig(writer, record.Mode, 2);
                        WriteBig(writer, record.Inode, 8);
                        WriteBig(writer, record.UserId, 4);
                        WriteBig(writer, record.GroupId, 4);
                        WriteBig(writer, record.MTime, 4);
                        WriteBig(writer, record.ATime, 4);
                        WriteBig(writer, record.CTime, 4);
                        WriteBig(writer, record.FileLength, 8);
                        writer.Write(record.ProtectionClass);
                        writer.Write((byte)record.Properties.Count);
                        foreach (KeyValuePair<string, byte[]> property in record.Properties)
                        {
                            WriteData(writer, Encoding.UTF8.GetBytes(property.Key));
                            WriteData(writer, property.Value);
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        internal static string Sha1Hex(byte[] data)
        {
            return Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
        }

        private static ulong ReadBig(BinaryReader reader, int bytes)
        {
            ulong value = 0;
            for (int i = 0; i < bytes; i++)
                value = (value << 8) | reader.ReadByte();
            return value;
        }

        private static void WriteBig(BinaryWriter writer, ulong value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--)
                writer.Write((byte)(value >> (8 * i)));
        }

        private static byte[] ReadData(BinaryReader reader)
        {
            int length = (int)ReadBig(reader, 2);
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static string ReadString(BinaryReader reader)
        {
            byte[] data = ReadData(reader);
            return data == null ? "" : Encoding.UTF8.GetString(data);
        }

        private static void WriteData(BinaryWriter writer, byte[] data)
        {
            if (data == null)
            {
                WriteBig(writer, 0xFFFF, 2);
                return;
            }
            WriteBig(writer, (ulong)data.Length, 2);
            writer.Write(data);
        }
    }
}
