// Stand-in for the maker's helper library (ToolsHelper.Tool): not the real library.
// File-name cleaning, zip packing and the unpacking of the device's file-relay archive (gzip'd tar).
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ToolsHelper.Tool
{
    public class FileValidate
    {
        private static readonly FileValidate _instance = new FileValidate();

        public static FileValidate getInstence()
        {
            return _instance;
        }

        /// <summary>Drops the characters a Windows file name cannot hold.</summary>
        public string ReplaceSpecialChar(string name)
        {
            return new string(name.Where(c => "\\/:*?\"<>|".IndexOf(c) < 0 && c >= 32).ToArray());
        }
    }

    public static class ZipClass
    {
        /// <summary>Every file below the folder, sub-folders included.</summary>
        public static string[] GetFiles(string path)
        {
            return Directory.GetFiles(path, "*", SearchOption.AllDirectories);
        }

        /// <summary>Zips the files, each named by its path below the folder they share.</summary>
        public static void MakeZipFile(string[] files, string zipFile, int level, string password, string comment)
        {
            string root = files.Length == 0 ? "" : Path.GetDirectoryName(files[0]);
            foreach (string file in files)
            {
                while (!file.StartsWith(root + Path.DirectorySeparatorChar))
                    root = Path.GetDirectoryName(root);
            }
            CompressionLevel compression = level == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
            using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (string file in files.Where(f => f != zipFile))
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(root, file).Replace('\\', '/'), compression);
                if (comment != null)
                    zip.Comment = comment;
            }
        }
    }

    public class Com7zHelpers
    {
        private static readonly Com7zHelpers _instance = new Com7zHelpers();

        public static Com7zHelpers getInstence()
        {
            return _instance;
        }

        /// <summary>Unpacks a gzip'd tar archive into the folder; false when it cannot be read.</summary>
        public bool DeCompress(string archivePath, string outputFolder, int mode)
        {
            try
            {
                Directory.CreateDirectory(outputFolder);
                using (FileStream file = File.OpenRead(archivePath))
                using (GZipStream gzip = new GZipStream(file, CompressionMode.Decompress))
                {
                    TarFile.ExtractToDirectory(gzip, outputFolder, true);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
