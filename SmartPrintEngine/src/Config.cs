/*
 * Reads three settings from the application's appSettings and falls back to a built-in value when
 * a key is missing or unusable, so callers never handle absent configuration themselves.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace SmartPrintEngine
{
    internal static class Config
    {
        public static int FetchItemInterval
        {
            get
            {
                var value = ConfigurationManager.AppSettings["FetchItemInterval"];
                // Used when the key is missing or not an integer. For example, "abc" or an empty
                // value both give 80000, which the processor uses as its timer interval in
                // milliseconds.
                var defaultVal = 80000;
                var intVal = 0;
                
                if (int.TryParse(value, out intVal))
                {
                    return intVal;
                }

                return defaultVal;
            }
        }
        public static string ApiBaseUrl
        {
            get
            {
                // A missing key becomes an empty string rather than null, so the Trim calls below
                // cannot throw.
                string apiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"] ?? "";
                return apiBaseUrl.Trim().TrimEnd('/'); // avoid double slashes
            }
        }
        public static string PrinterApp
        {
            get
            {
                var printerApp = ConfigurationManager.AppSettings["PrinterApp"];
                // Only a missing key falls back, and an empty value is returned as is. The value
                // may be a bare file name, which DocumentPrinter resolves against several
                // directories.
                return printerApp ?? "SumatraPDF.exe";
            }
        }
    }
}
