// Stand-in for the maker's helper library (ToolsHelper.SysLog): not the real library.
// Appends each message as one line to ErrorLog/log_system.log in the program's data folder.
using System;
using System.IO;

namespace ToolsHelper.SysLog
{
    public static class LogMessager
    {
        public enum LogMessageType { Info, Debug, Error, ERROR, Exception, FATAL }

        private static readonly object _lock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "ErrorLog", "log_system.log"); }
        }

        public static void Init()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
        }

        public static void Write(string message, LogMessageType type)
        {
            lock (_lock)
            {
                try
                {
                    Init();
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine));
                }
                catch (IOException)
                {
                }
            }
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteInfo(string message, int level)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }
    }
}
