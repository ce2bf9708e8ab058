/*
 * Appends timestamped, level-tagged lines to a per-day log file in a "logs" folder beside the
 * assembly. Each Log* wrapper first checks LoggingEnabled, which reads the "Logging" setting once
 * and caches it. Log formats the line and swallows write failures. The file name and the enabled
 * flag are both cached in static fields on first use.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net;
using System.Configuration;

namespace SmartPrintEngine
{
    public static class Logger
    {
        /// <summary>
        /// Computed on first access and kept for the life of the process, so a run that spans
        /// midnight UTC keeps writing to the first day's file.
        /// </summary>
        private static string _logFile;

        /// <summary>
        /// Null until first read, then holds the parsed setting for the rest of the process.
        /// </summary>
        private static bool? _loggingEnabled;

        public static string LogFilename
        {
            get
            {
                if (string.IsNullOrEmpty(_logFile))
                {
                    string dir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    dir = Path.Combine(dir, "logs");

                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // The name is "smartprint-", then the UTC date in yyyy-MM-dd form, then
                    // ".log".
                    _logFile = Path.Combine(dir, "smartprint-" + DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log");
                }
                return _logFile;
            }
        }

        public static bool LoggingEnabled
        {
            get
            {
                if (!_loggingEnabled.HasValue)
                {
                    string logConfig = ConfigurationManager.AppSettings["Logging"];
                    if (!string.IsNullOrEmpty(logConfig))
                    {
                        // Any non-empty value other than "true" (in any case) disables logging,
                        // e.g. "yes" or "1".
                        _loggingEnabled = string.Equals(logConfig, "True", StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        // A missing or empty setting means logging is on.
                        _loggingEnabled = true;
                    }
                }
                return _loggingEnabled.Value;
            }
        }

        public static void LogInfo(string format, params object[] values)
        {
            if (!LoggingEnabled) return;

            // string.Format runs outside Log's try, so a format string that does not match the
            // values throws to the caller.
            Log(string.Format(format, values), "INFO");
        }

        public static void LogInfo(string details)
        {
            if (!LoggingEnabled) return;

            Log(details, "INFO");
        }

        public static void LogWarning(string details)
        {
            if (!LoggingEnabled) return;

            Log(details, "WARN");
        }

        public static void LogDebug(string details)
        {
            if (!LoggingEnabled) return;

            Log(details, "DEBUG");
        }

        public static void LogError(Exception ex)
        {
            if (!LoggingEnabled) return;

            // The message and the stack trace go into one entry, on separate lines.
            Log(ex.Message + Environment.NewLine + ex.StackTrace, "ERROR");
        }

        /// <summary>
        /// Adds the server's response body to the entry; with no response, only the message and
        /// stack trace are written.
        /// </summary>
        public static void LogError(WebException webex)
        {
            if (!LoggingEnabled) return;

            string responseBody = string.Empty;
            if (webex.Response != null)
            {
                // The stream is read before Log's try, so a read failure propagates to the caller.
                using (var stream = webex.Response.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    responseBody = reader.ReadToEnd();
                }
            }

            Log(webex.Message + " " + responseBody + " " + Environment.NewLine + 
                webex.StackTrace, "ERROR");

        }

        public static void LogError(string format, params object[] values)
        {
            if (!LoggingEnabled) return;

            Log(string.Format(format, values), "ERROR");
        }

        /// <summary>
        /// Unlike the wrappers, Log does not check LoggingEnabled, so direct calls, such as those
        /// in the API client and processor, write even when logging is disabled. Each entry starts
        /// with a newline, so the file begins with an empty line and has no trailing newline.
        /// </summary>
        public static void Log(string details, string type = "INFO")
        {
            try
            {
                details = string.Format("{0} {1} - {2}", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), type, details);
                // The empty catch means a locked or unwritable file silently drops the entry.
                File.AppendAllText(LogFilename, Environment.NewLine + details);
            }
            catch (Exception)
            {

            }
        }
    }
}
