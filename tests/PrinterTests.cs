/*
 * Checks printing on the CUPS queue SmartPrintTest. PrinterCollection must list it as the local
 * default printer, and DocumentPrinter.PrintDocument must turn page range, paper size and
 * orientation into a CUPS job whose attributes ipptool reports. New jobs are found by noting the
 * highest job number before printing and then waiting for jobs numbered after it.
 */
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using SmartPrintEngine;
using Xunit;

namespace SmartPrint.Tests
{
    public class PrinterTests
    {
        /// <summary>The CUPS queue that stubs/host.sh adds and makes the default.</summary>
        private const string PrinterName = "SmartPrintTest";

        [Fact]
        public void InstalledPrintersListTheCupsQueueAsDefault()
        {
            var printer = PrinterCollection.GetInstalledPrinters().Single(p => p.Name == PrinterName);

            Assert.True(printer.IsDefault);
            Assert.False(printer.IsNetwork);
            Assert.Equal(PrinterName, PrinterCollection.GetDefaultPrinter());
        }

        [Fact]
        public void NamedPrintersSettingsReachThePrinterProgram()
        {
            var settings = new PrinterSettings() { PrinterName = PrinterName, FromPage = 2, ToPage = 3 };
            settings.DefaultPageSettings.Landscape = true;
            settings.DefaultPageSettings.PaperSize = new PaperSize("Letter", 850, 1100);
            string file = Path.Combine(Path.GetTempPath(), "settings-test.pdf");
            File.Copy(Path.Combine("example", "letter.pdf"), file, true);
            int lastJob = Cups.LastJob();

            DocumentPrinter.PrintDocument(file, settings);

            string job = Assert.Single(Cups.PrintedJobs(lastJob, 1));
            Assert.Contains("page-ranges (rangeOfInteger) = 2-3", job);
            // Monochrome and fit-to-page appear even though the test sets neither, so
            // PrintDocument adds them to every job for a named printer's settings.
            Assert.Contains("print-color-mode (keyword) = monochrome", job);
            Assert.Contains("media (keyword) = letter", job);
            Assert.Contains("landscape (boolean) = true", job);
            Assert.Contains("fit-to-page (boolean) = true", job);

            lastJob = Cups.LastJob();
            // The overload that takes only a printer name must also produce exactly one job.
            DocumentPrinter.PrintDocument(file, PrinterName);
            Assert.Single(Cups.PrintedJobs(lastJob, 1));
        }
    }
}
