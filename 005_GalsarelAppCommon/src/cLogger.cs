using System;
using Xamarin.Forms;

namespace Galsarel.App.Common
{
    /// <summary>
    /// The app's logger: each line whose type is at or above LoggingLevel is appended to the app's
    /// log file through the platform's file service; SaveLogFileInDocuments exports that file.
    /// </summary>
    public static class cLogger
    {
        /// <summary>
        /// Several names stand for one level: the parts of the app named them differently.
        /// </summary>
        public enum enLoggingType
        {
            Trace = 0, Stream = Trace, Disco = Trace,
            Debug = 1, DebugAndroid = Debug,
            Info = 2, Information = Info, INFO = Info, INFORMATION = Info, InfoLogging = Info, Log = Info, General = Info, Status = Info,
            Warning = 3, Warn = Warning,
            Error = 4, ERROR = Error, ErrorLogging = Error, Exception = Error, emError = Error, kError = Error,
            Fatal = 5,
        }

        public const string LogFileName = "GalsarelApp.log";

        public static string AppName;
        public static Guid Marker;
        public static enLoggingType LoggingLevel;

        public static void TraceIt(string sender, string message, enLoggingType loggingType, string timeStamp = null, Exception e = null, bool isProtocolLog = false)
        {
            if (loggingType < LoggingLevel)
                return;
            string line = $"{timeStamp ?? Thermostat.Utils.GetCurrentTime()} {AppName} {Marker} {loggingType} {sender}: {message}{(e == null ? "" : " " + e)}{Environment.NewLine}";
            try
            {
                DependencyService.Get<ISaveAndLoad>()?.AppendText(LogFileName, line);
            }
            catch (Exception)
            {
                // No file service (the platform is not started): the line is dropped.
            }
        }

        /// <summary>
        /// Exports the log file, headed by the given message, into the public documents folder as
        /// the file named after fileId.
        /// </summary>
        public static bool SaveLogFileInDocuments(bool deleteOtherFiles, string message, string fileId)
        {
            var files = DependencyService.Get<ISaveAndLoad>();
            string log = files.FileExists(LogFileName) ? files.LoadText(LogFileName) : "";
            return files.SaveTextInDocumentsFolder(fileId + ".txt", "EXPORTED LOG " + AppName + Environment.NewLine + message + Environment.NewLine + log, deleteOtherFiles);
        }
    }
}
