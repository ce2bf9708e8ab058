/*
 * Turns a file path and optional printer settings into a command line for an external print
 * program, starts that program, and schedules deletion of the file. Each PrintDocument overload
 * builds an argument string and hands it to LaunchPrinter. LaunchPrinter finds the executable
 * through ResolvePrinterApplicationPath, starts it with a hidden window, and calls Clean whether
 * or not the start succeeded. Clean writes a temporary batch script that waits 60 seconds and then
 * deletes both the printed file and itself, so the print program has time to open the file first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing.Printing;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace SmartPrintEngine
{
    public class DocumentPrinter
    {
        /// <summary>
        /// Matches only ".pdf" with its leading dot, in any case; "pdf" without the dot returns
        /// false.
        /// </summary>
        public static bool Supports(string fileExtension)
        {
            return string.Equals(".pdf", fileExtension, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A non-empty printer name gives a silent print with an options list; a null settings
        /// object or an empty name shows the print dialog instead. For example, pages 2 to 5, color
        /// enabled, Duplex.Vertical, paper "A4" and landscape give -print-settings
        /// "2-5,color,vertical,paper=a4,landscape,fit".
        /// </summary>
        public static void PrintDocument(string filename, PrinterSettings settings)
        {
            StringBuilder arguments = new StringBuilder("-exit-when-done ");
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.PrinterName))
                {
                    // Print silently without print dialog, using selecte options below
                    arguments.AppendFormat("-silent -print-to \"{0}\" ", settings.PrinterName);
                    
                    var options = new List<string>();
                    // The range is added only when both pages are positive and in order, so the
                    // default of 0 leaves it out and the whole document prints.
                    if (settings.FromPage > 0 && settings.ToPage > 0 && settings.FromPage <= settings.ToPage)
                    {   // set page range
                        options.Add(string.Format("{0}-{1}", settings.FromPage, settings.ToPage));
                    }

                    // Set color or mono chrome
                    if (settings.SupportsColor && settings.DefaultPageSettings.Color)
                        options.Add("color");
                    else
                        options.Add("monochrome"); 


                    // Set duplex
                    if (settings.CanDuplex)
                    {
                        // Uses the Duplex enum name in lower case, e.g. Duplex.Simplex becomes
                        // "simplex"; printers that cannot duplex get no duplex option at all.
                        options.Add( settings.Duplex.ToString().ToLower());
                    }


                    // Set paper size
                    options.Add("paper=" + settings.DefaultPageSettings.PaperSize.PaperName.ToLower());

                    // Set orientation
                    if (settings.DefaultPageSettings.Landscape)
                    {
                        // Adds two options as one entry; after the comma join it reads the same as
                        // two separate entries.
                        options.Add("landscape,fit");
                    }

                    // set print options
                    arguments.AppendFormat("-print-settings \"{0}\" ", string.Join(",", options));
                }
                else
                {
                    // An empty printer name shows the print dialog, so the user picks the printer
                    // there.
                    arguments.Append("-print-dialog ");
                }
            }
            else
            {
                arguments.Append("-print-dialog ");
            }

            // The quotes keep a path that contains spaces as a single argument.
            arguments.AppendFormat(" \"{0}\" ", filename);
            LaunchPrinter(filename, arguments.ToString());
        }

        /// <summary>
        /// Always shows the print dialog, with no preset options.
        /// </summary>
        public static void PrintDocument(string filename)
        {
            string arguments = string.Format("-exit-when-done -print-dialog \"{0}\" ", filename);
            LaunchPrinter(filename, arguments);
        }

        /// <summary>
        /// Prints silently to the named printer with the program's default options: no page range,
        /// color, duplex or paper settings.
        /// </summary>
        public static void PrintDocument(string filename, string printerName)
        {
            string arguments = string.Format("-exit-when-done -silent -print-to \"{0}\" \"{1}\" ", printerName, filename);
            LaunchPrinter(filename, arguments);
        }

        /// <summary>
        /// Tries the configured value as given (relative paths resolve against the working
        /// directory). It then looks for its file name in the current directory, the assembly's
        /// CodeBase directory, its Location directory and the AppDomain base directory. If none
        /// exist, the configured value is returned unchanged and LaunchPrinter reports it missing.
        /// </summary>
        private static string ResolvePrinterApplicationPath()
        {
            string ret = Config.PrinterApp;
            if (!File.Exists(ret))
            {
                // look from current engine's dir
                var currentDirectoryPath = Path.Combine(Environment.CurrentDirectory, Path.GetFileName(ret));
                if (File.Exists(currentDirectoryPath))
                {
                    return currentDirectoryPath;
                }
                
                // look from SmartPrintEngine's dir
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                string codeBasePath = Path.Combine(dir, Path.GetFileName(ret));
                if (File.Exists(codeBasePath))
                {
                    return codeBasePath;
                }

                // or look from current application's dir
                dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string locationPath = Path.Combine(dir, Path.GetFileName(ret));
                if (File.Exists(locationPath))
                {
                    return locationPath;
                }

                var baseDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(ret));
                if (File.Exists(baseDirectoryPath))
                {
                    return baseDirectoryPath;
                }
                
            }

            return ret;
        }

        private static void LaunchPrinter(string fileToPrint, string arguments)
        {
            string printerApp = ResolvePrinterApplicationPath();

            // Throws before the try, so Clean is not reached on this path; TryProcessItem's catch
            // calls Clean for the downloaded file instead.
            if (!File.Exists(printerApp))
                throw new FileNotFoundException(string.Format("The printer application {0} cannot be found.", printerApp));

            try
            {
                var startInfo = new ProcessStartInfo(printerApp, arguments);
                startInfo.CreateNoWindow = false;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                var proc = new Process();
                proc.StartInfo = startInfo;
                // Start returns without waiting for the print program, so printing continues after
                // this method returns.
                proc.Start();
            }
            finally
            {
                // Runs in finally, so the file's deletion is scheduled even when Start throws.
                Clean(fileToPrint);
            }
        }

        /// <summary>
        /// Any failure is swallowed by the empty catch, so cleaning never throws to callers. A null
        /// or empty name does nothing.
        /// </summary>
        public static void Clean(string filename)
        {
            // don't delete immediately, the printer app may still be using the file;
            // use fire and forget deletion after a minute
            try
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    // The ".bat" suffix is needed so the shell runs the file.
                    string batFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bat");
                    using (StreamWriter sw = new StreamWriter(batFile))
                    {
                        // Waits 60 seconds; /nobreak keeps a key press from cutting the wait
                        // short.
                        sw.WriteLine("timeout /t 60 /nobreak ");
                        // Doubling % stops batch variable expansion from changing paths that
                        // contain percent signs.
                        sw.WriteLine("del -Y \"{0}\" ", filename.Replace("%", "%%"));
                        // The script deletes itself last, after the printed file.
                        sw.WriteLine("del -Y \"{0}\" ", batFile.Replace("%", "%%"));
                        sw.Flush();
                    }

                    var startInfo = new ProcessStartInfo(batFile);
                    startInfo.CreateNoWindow = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    var delProc = new Process();
                    delProc.StartInfo = startInfo;
                    // The script runs on its own, so the caller does not wait out the minute.
                    delProc.Start();
                }
            }
            catch (Exception)
            {
                
            }
        }       

        
    }
}
