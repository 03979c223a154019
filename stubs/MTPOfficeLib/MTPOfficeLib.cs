// Stand-in for the vendor's MTP library (MTPOfficeLib), which can't be had here. It logs, and
// its licence is never activated: no key, file, setting or date activates it, so
// StartSuppressingOfficeDialogs always reports an inactive library.
using System;
using System.Diagnostics;
using System.IO;

namespace MTPOPublisher
{
    public static class MTPOfficeLib
    {
        // Set by InitializeLibrary (-L); empty means the log goes to the debug window only.
        static string libraryLogPath = string.Empty;

        public static void LogToDebugWindow(string message)
        {
            LogToDebugWindow(message, 0);
        }

        public static void LogToDebugWindow(string message, int level)
        {
            var line = "MTPOfficeLib [" + level + "] " + message;
            Trace.WriteLine(line);
            if (libraryLogPath.Length > 0)
            {
                File.AppendAllText(libraryLogPath, line + Environment.NewLine);
            }
        }

        public static string GetMTPOfficeLibraryVersion()
        {
            return typeof(MTPOfficeLib).Assembly.GetName().Version.ToString();
        }

        public static void InitializeLibrary(string key1, string key2, string key3, string key4, string key5, string logPath, int chineseLicense)
        {
            // No key is accepted: the library stays not activated.
            libraryLogPath = logPath ?? string.Empty;
        }

        public static int StartSuppressingOfficeDialogs()
        {
            // Non-zero: the library is not activated.
            return 1;
        }

        public static void StopSuppressingOfficeDialogs()
        {
            // Nothing was suppressed, so there is nothing to undo.
        }
    }
}
