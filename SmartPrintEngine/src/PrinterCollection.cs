/*
 * Lists local printers by querying the WMI Win32_Printer class and copying four properties of each
 * into Printer objects. GetDefaultPrinter reuses that list to pick the printer flagged as default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace SmartPrintEngine
{
	public static class PrinterCollection
	{
		/// <summary>
		/// Get All Installed Printer on the local machine
		/// </summary>
		/// <returns>a list of instance <seealso cref="Printer"/></returns>
		public static List<Printer> GetInstalledPrinters()
		{
			var collection = new List<Printer>();
			// Each call runs a fresh WMI query; nothing is cached.
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * from Win32_Printer");
			foreach (ManagementObject printer in searcher.Get())
			{
				var item = new Printer();
				// Convert.ToString turns a null property value into an empty string.
				item.Name = Convert.ToString(printer.GetPropertyValue("Name"));
				// Kept as the raw WMI value, without conversion.
				item.Status = printer.GetPropertyValue("Status");
				// Convert.ToBoolean turns a null property value into false.
				item.IsDefault = Convert.ToBoolean(printer.GetPropertyValue("Default"));
				item.IsNetwork = Convert.ToBoolean(printer.GetPropertyValue("Network"));

				collection.Add(item);
			}
			return collection;
		}

		public static string GetDefaultPrinter()
		{
			// Stays empty when no printer is flagged as default.
			string ret = "";
			var printers = GetInstalledPrinters();
			if (printers != null)
			{
				// If several printers are flagged, the first one in query order wins.
				var printer = printers.FirstOrDefault(t => t.IsDefault);
				if (printer != null)
				{
					ret = printer.Name;
				}
			}
			return ret;
		}
	}
}
