/*
 * Chooses between uninstall and install mode at startup. Uninstall runs only after a Yes
 * confirmation and discards status messages; anything else opens the installer window.
 */
using SmartPrintInstaller;
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace SmartPrintInstaller
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // args[0] is the executable path, so args[1] is the first real argument. The
            // lower-cased file name is matched too, so a copy named, for example, Uninstall.exe
            // starts in uninstall mode.
            string[] args = Environment.GetCommandLineArgs();
            string currentFile = Path.GetFileName(Application.ExecutablePath).ToLower();

            if (currentFile.Contains("uninstall") || currentFile.Contains("unwise") ||
                (args.Length > 1 && args[1].StartsWith("-u")))
            {
                DialogResult result = MessageBox.Show("Are you sure you want to uninstall SmartPrint", "Uninstall SmartPrint", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    Installer installer = new Installer();
                    // A no-op handler is required because Installer invokes the delegate without a
                    // null check.
                    installer.DisplayInstallationStatus = delegate { };
                    installer.UnInstall();
                    MessageBox.Show("SmartPrint has been removed successfully.", "SmartPrint Installation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }    
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
