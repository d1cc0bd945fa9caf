using System;
using System.IO;
using TaleWorlds.Engine;

namespace NoHarmony2
{
    /// <summary>
    /// The module's files in the game's configs folder: its log and its config.
    /// </summary>
    public class FileManager
    {
        public enum LogLvl { FALTAL, ERROR, WARNING, INFO, DEBUG }

        public string logFile = "NoHarmony.txt";
        public string confDir = "NoHarmony";
        public bool localized = false;
        public string logDateFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly object fileLock = new object();

        public string Folder => Path.Combine(Utilities.GetConfigsPath(), confDir);

        /// <summary>
        /// Appends the date, the level and the message to the log file.
        /// </summary>
        public void Log(LogLvl level, string message)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, logFile), DateTime.Now.ToString(logDateFormat) + " [" + level + "] " + message + Environment.NewLine);
            }
        }
    }
}
