using System;

namespace Installer.InstallerUtil.Cmd
{
    /// <summary>
    /// The installer's log: each call is written as one line, naming its level, to standard error.
    /// </summary>
    public static class GlobalLog
    {
        public enum LogLevel
        {
            TRACE,
            DEBUG,
            WARN
        }

        /// <summary>
        /// Write a message at the given level.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public static void Log(LogLevel level, string message)
        {
            Console.Error.WriteLine(string.Format("{0}: {1}", level, message));
        }
    }
}
