// Stand-in for WMI, which is Windows-only (Mono's ManagementObjectSearcher.Get throws
// NotImplementedException). Only what PrinterCollection calls: the query "SELECT * from
// Win32_Printer" answered from the printers that System.Drawing.Printing lists (CUPS here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            // Only Name, Status, Default and Network exist here, so any other name throws
            // KeyNotFoundException, unlike WMI, which throws ManagementException for a property
            // the object lacks.
            return _properties[propertyName];
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public List<ManagementObject> Get()
        {
            if (!string.Equals(_query.Trim(), "SELECT * from Win32_Printer", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only the Win32_Printer query is answered here: " + _query);

            string defaultPrinter = new PrinterSettings().PrinterName;
            var printers = new List<ManagementObject>();
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                var settings = new PrinterSettings() { PrinterName = name };
                printers.Add(new ManagementObject(new Dictionary<string, object>()
                {
                    { "Name", name },
                    { "Status", settings.IsValid ? "OK" : "Unknown" },
                    { "Default", name == defaultPrinter },
                    { "Network", IsNetworkDevice(name) },
                }));
            }
            return printers;
        }

        /// <summary>
        /// A CUPS queue is a network printer when its device URI names a network protocol.
        /// </summary>
        private static bool IsNetworkDevice(string printerName)
        {
            var startInfo = new ProcessStartInfo("lpstat", "-v \"" + printerName + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (var lpstat = Process.Start(startInfo))
            {
                string output = lpstat.StandardOutput.ReadToEnd();
                lpstat.WaitForExit();
                string uri = output.Substring(output.IndexOf(':') + 1).Trim();
                return Regex.IsMatch(uri, "^(ipps?|https?|socket|lpd|smb|dnssd):");
            }
        }
    }
}
