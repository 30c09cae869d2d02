// Stand-in for the maker's helper library (ToolsHelper.Tool.Win32API): not the real library.
// Private-profile (INI) reading and writing with the Win32 signatures, written in managed code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ToolsHelper.Tool
{
    public static class Win32API
    {
        private static List<string> ReadLines(string filePath)
        {
            return File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
        }

        /// <summary>Index of the key's line within the section, or -1; sectionEnd is where the section stops (or -1 if absent).</summary>
        private static int Find(List<string> lines, string section, string key, out int sectionEnd)
        {
            bool inSection = false;
            sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                        return -1;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = lines.Count;
                    continue;
                }
                if (!inSection)
                    continue;
                sectionEnd = i + 1;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Unlike Win32, a null section or key matches nothing here rather than listing names, and
        /// quotes around a value are kept instead of being stripped.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            List<string> lines = ReadLines(filePath);
            int end;
            int index = Find(lines, section, key, out end);
            string value = index < 0 ? (def ?? "") : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            if (value.Length > size - 1)
                value = value.Substring(0, Math.Max(0, size - 1));
            retVal.Clear();
            retVal.Append(value);
            return value.Length;
        }

        /// <summary>
        /// Unlike Win32, a null val writes "key=" instead of deleting the key, and a failed write
        /// throws instead of returning zero.
        /// </summary>
        public static long WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            string path = filePath;
            List<string> lines = ReadLines(path);
            int end;
            int index = Find(lines, section, key, out end);
            string entry = key + "=" + val;
            if (index >= 0)
                lines[index] = entry;
            else if (end >= 0)
                lines.Insert(end, entry);
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllLines(path, lines);
            return 1;
        }
    }
}
