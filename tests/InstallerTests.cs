/*
 * Drives SmartPrintInstaller.Installer under a throwaway HOME and checks what Install and
 * UnInstall leave behind: program files, the config's ApiBaseUrl, the uninstall entry, the
 * smartprint URL handler and two shortcuts. xUnit builds a new instance for each test, so the
 * constructor checks HOME before anything is written, and Dispose removes the registry's Software
 * tree and the whole folder so that the next test installs from nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using SmartPrintInstaller;
using Xunit;

namespace SmartPrint.Tests
{
    /// <summary>
    /// Runs with the scratch home folder that test.runsettings gives the test host, and removes it.
    /// </summary>
    public sealed class InstallerTests : IDisposable
    {
        /// <summary>
        /// The per-user uninstall entry that Install writes and UnInstall removes; the tests read
        /// its DisplayName.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\SmartPrint";
        private static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        private static readonly string Folder = Path.Combine(Home, ".config", "SmartPrint");
        private static readonly string Config = Path.Combine(Folder, "SmartPrint.exe.config");
        private static readonly string DesktopShortcut = Path.Combine(Home, "Desktop", "SmartPrint.lnk");
        /// <summary>
        /// Path.Combine on Linux does not split at backslashes, so everything between .config and
        /// SmartPrint.lnk is a single folder name, and the test expects the shortcut at exactly
        /// that path.
        /// </summary>
        private static readonly string ProgramsShortcut = Path.Combine(Home, ".config", @"Microsoft\Windows\Start Menu\Programs\SmartPrint", "SmartPrint.lnk");

        /// <summary>
        /// A no-op status callback, so progress reports from Install and UnInstall go nowhere.
        /// </summary>
        private readonly Installer _installer = new Installer() { DisplayInstallationStatus = delegate { } };

        public InstallerTests()
        {
            // Stops before anything is written unless HOME is the scratch folder, because Dispose
            // deletes HOME and the registry's Software tree.
            Assert.EndsWith("SmartPrintTests-home", Home);
            // The desktop folder that Windows always has.
            Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
        }

        public void Dispose()
        {
            // Repeats the constructor's guard, so a run with a different HOME never removes that
            // folder.
            if (Home.EndsWith("SmartPrintTests-home"))
            {
                // Through the registry first: Mono keeps the keys it has opened in memory.
                Registry.CurrentUser.DeleteSubKeyTree("Software", false);
                Directory.Delete(Home, true);
            }
        }

        /// <summary>Parses the installed SmartPrint.exe.config as a whole.</summary>
        private static string InstalledApiBaseUrl()
        {
            // XDocument.Load throws on a file that is not well-formed XML and Single throws unless
            // there is exactly one ApiBaseUrl entry, so this also checks that the file is valid
            // after a rewrite.
            return XDocument.Load(Config).Descendants("add").Single(a => (string)a.Attribute("key") == "ApiBaseUrl").Attribute("value").Value;
        }

        [Fact]
        public void InstallPutsFilesKeysAndShortcutsInPlace()
        {
            _installer.Install();

            foreach (string file in new[] { "SmartPrint.exe", "SmartPrintEngine.dll", "Newtonsoft.Json.dll", "SmartPrint.ico", "Uninstall.bat" })
                Assert.True(File.Exists(Path.Combine(Folder, file)), file);
            Assert.NotNull(InstalledApiBaseUrl());
            Assert.Equal("Document Printer", Registry.CurrentUser.OpenSubKey(UninstallKey).GetValue("DisplayName"));
            string command = (string)Registry.CurrentUser.OpenSubKey(@"Software\Classes\smartprint\shell\open\command").GetValue(null);
            Assert.Equal("\"" + Path.Combine(Folder, "SmartPrint.exe") + "\" \"%1\"", command);
            Assert.Contains("TargetPath=" + Path.Combine(Folder, "SmartPrint.exe"), File.ReadAllText(ProgramsShortcut));
            Assert.Equal(File.ReadAllText(ProgramsShortcut), File.ReadAllText(DesktopShortcut));

            // Once installed, DetectInstallation reports the existing install by throwing rather
            // than by a return value.
            Assert.Throws<ApplicationAlreadyInstalledException>(() => _installer.DetectInstallation());
        }

        [Fact]
        public void InstallingOverALongerConfigLeavesItValid()
        {
            _installer.Install();
            string original = InstalledApiBaseUrl();
            // Makes the ApiBaseUrl more than 400 characters longer, so the second Install writes a
            // shorter file over a longer one; if the old tail were left behind, the file would no
            // longer parse.
            File.WriteAllText(Config, File.ReadAllText(Config).Replace("<add key=\"ApiBaseUrl\" value=\"" + original + "\"",
                "<add key=\"ApiBaseUrl\" value=\"http://127.0.0.1:5999/" + new string('x', 400) + "\""));

            _installer.Install();

            // The reinstall writes back the original value instead of keeping the edited one.
            Assert.Equal(original, InstalledApiBaseUrl());
        }

        [Fact]
        public void UninstallRemovesShortcutsAndUninstallKey()
        {
            _installer.Install();

            _installer.UnInstall();

            Assert.False(File.Exists(DesktopShortcut));
            Assert.False(File.Exists(ProgramsShortcut));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
            // The script that removes the folder on Windows is left in the temp folder.
            foreach (string script in Directory.GetFiles(Path.GetTempPath(), "*.bat"))
                if (File.ReadAllText(script).Contains(Folder))
                    File.Delete(script);
        }
    }
}
