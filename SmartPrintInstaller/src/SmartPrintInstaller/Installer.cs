/*
 * Installs a per-user application by copying the files embedded in this assembly into a folder
 * under the roaming application data path. It also writes an uninstall entry and a URL protocol
 * under the current user's registry hive, and creates Start Menu and desktop shortcuts. A caller
 * first uses DetectInstallation and DetectRunningInstance, which report problems by throwing the
 * exception types declared here, and then calls Install or UnInstall. Progress and errors go only
 * through the DisplayInstallationStatus delegate. That delegate must be set before Install or
 * UnInstall runs, because both invoke it with no null check. Several path properties create their
 * folders as a side effect of being read.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SmartPrintInstaller
{
    /// <summary>
    /// Thrown by DetectInstallation when the registered version is higher than this installer's
    /// file version.
    /// </summary>
    public class NewVersionAlreadyInstalledException : ApplicationException
    {
        public NewVersionAlreadyInstalledException() { }
    }

    /// <summary>
    /// Thrown by DetectInstallation when the registered version is equal to or lower than this
    /// installer's file version.
    /// </summary>
    public class ApplicationAlreadyInstalledException : ApplicationException
    {
        public ApplicationAlreadyInstalledException() { }
    }

    /// <summary>
    /// Thrown by DetectRunningInstance when any process with the program's process name exists.
    /// </summary>
    public class ApplicationAlreadyRunningException : ApplicationException
    {
        public ApplicationAlreadyRunningException() { }
    }

    public class Installer
    {
        /// <summary>
        /// Used as the folder name, the shortcut base name and the uninstall key name, and in lower
        /// case as the URL scheme.
        /// </summary>
        public const string ProgramID = "SmartPrint";
        public const string ProgramName = "Document Printer";
        const string ProgramPublisher = "EvneNo, Inc";
        const string ProgramProcessName = "SmartPrint";
        const string ProgramFileName = "SmartPrint.exe";
        /// <summary>
        /// Written only as the DisplayVersion value; version comparisons use the assembly's file
        /// version instead.
        /// </summary>
        const string ProgramVersion = "1.1";
        const string ProgramUninstaller = "Uninstall.bat";
        const string ProgramIconFileName = "SmartPrint.ico";

        private string UserApplicationDataPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        /// <summary>
        /// Reading this creates the folder if it is missing, so every path built on it (executable,
        /// icon, uninstaller) also ensures the folder exists; with roaming data at
        /// ...\AppData\Roaming it yields ...\AppData\Roaming\SmartPrint.
        /// </summary>
        private string InstallationFolder
        {
            get
            {
                string folder = Path.Combine(UserApplicationDataPath, ProgramID);

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return folder;
            }
        }

        string ExecutableFile
        {
            get
            {
                return Path.Combine(InstallationFolder, ProgramFileName);
            }
        }

        /// <summary>
        /// The per-user Start Menu programs subfolder for the application, also created on read if
        /// it is missing.
        /// </summary>
        private string UserProgramsFolder
        {
            get
            {
                string programsFolder = Path.Combine(UserApplicationDataPath, @"Microsoft\Windows\Start Menu\Programs\" + ProgramID);

                if (!Directory.Exists(programsFolder))
                {
                    Directory.CreateDirectory(programsFolder);
                }
                return programsFolder;
            }
        }

        private string UserProgramsShortcutFile
        {
            get
            {
                return Path.Combine(UserProgramsFolder, ProgramID + ".lnk");
            }
        }

        private string DesktopShortcutFile
        {
            get
            {
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                return Path.Combine(desktopFolder, ProgramID + ".lnk");
            }
        }

        private string ApplicationIconFile
        {
            get
            {
                return Path.Combine(InstallationFolder, Installer.ProgramIconFileName);
            }
        }

        private string UninstallFile
        {
            get
            {
                return Path.Combine(InstallationFolder, Installer.ProgramUninstaller);
            }
        }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER, where per-user entries for the installed programs list
        /// are kept.
        /// </summary>
        private string UninstallRegistryKey
        {
            get
            {
                return string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}", Installer.ProgramID);
            }
        }

        /// <summary>
        /// Receives a status text plus a flag that is true when the text describes an error.
        /// </summary>
        public delegate void DisplayInstallationStatusDelegate(string status, bool error);

        public DisplayInstallationStatusDelegate DisplayInstallationStatus { get; set; }


        public void DetectInstallation()
        {
            if (!File.Exists(this.ExecutableFile)) return;

            using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser)
            {
                RegistryKey uninstallKey = currentUser.CreateSubKey(this.UninstallRegistryKey);
                if (uninstallKey != null)
                {
                    string versionText = uninstallKey.GetValue("Version") as string;
                    if (!string.IsNullOrEmpty(versionText))
                    {
                        // The Version constructor throws a FormatException on unparsable text, and
                        // that exception propagates to the caller.
                        Version versionInstalled = new Version(versionText);
                        Version myVersion = new Version(GetInstallerVersion());

                        if (versionInstalled.CompareTo(myVersion) > 0)
                            throw new NewVersionAlreadyInstalledException();
                        else
                            throw new ApplicationAlreadyInstalledException();
                    }
                }
            }
        }

        public bool SmartPrintInstalled()
        {
             return File.Exists(this.ExecutableFile);
        }

        /// <summary>
        /// Matches by process name only, so any running process with that name triggers the
        /// exception, wherever its image file lives.
        /// </summary>
        public void DetectRunningInstance()
        {
            string appExe = this.ExecutableFile;
            if (!File.Exists(appExe)) return;

            Process[] processes = Process.GetProcessesByName(Installer.ProgramProcessName);
            if (processes.Length > 0)
            {
                throw new ApplicationAlreadyRunningException();
            }
        }

        /// <summary>
        /// Reads the file version from the version resource of the installer's own file; the same
        /// text is stored as the registry Version value and compared in DetectInstallation.
        /// </summary>
        private string GetInstallerVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            return info.FileVersion;
        }

        /// <summary>
        /// InstallApplicationFiles reports and swallows its own errors, so the existence of the
        /// executable is the test for success. The registry keys are written before that check
        /// either way.
        /// </summary>
        public void Install()
        {
            try
            {
                this.DisplayInstallationStatus("Installation started.", false);

                this.DisplayInstallationStatus("Installing application files...", false);
                this.InstallApplicationFiles();
                this.InstallRegistryKeys();
                if (File.Exists(this.ExecutableFile))
                {
                    this.DisplayInstallationStatus("Copying application files done.", false);

                    this.DisplayInstallationStatus("Installing application shortcuts...", false);
                    this.InstallShortcuts();

                    this.DisplayInstallationStatus("Installation completed.", false);
                }
                else //copying failed.
                {
                    this.DisplayInstallationStatus("Error in installing application files.", true);
                }
               
            }
            catch (Exception ex)
            {
                this.DisplayInstallationStatus(ex.Message, true);
            }
        }


        /// <summary>
        /// Copies every manifest resource except .resources and .manifest entries into the
        /// installation folder, then writes the uninstall batch file. For example, the resource
        /// SmartPrintInstaller.Files.SmartPrint.exe becomes SmartPrint.exe.
        /// </summary>
        private void InstallApplicationFiles()
        {
            try
            {
                if (!Directory.Exists(InstallationFolder))
                {
                    Directory.CreateDirectory(InstallationFolder);
                }

                Assembly assembly = Assembly.GetExecutingAssembly();
                string[] resourceNames = assembly.GetManifestResourceNames();

                foreach (string resourceName in resourceNames)
                {
                    if (resourceName.EndsWith(".resources"))
                    {
                        continue;
                    }

                    if (resourceName.EndsWith(".manifest"))
                    {
                        continue;
                    }

                    // A resource outside the Files prefix keeps its full resource name as its file
                    // name.
                    string fileName = resourceName;
                    if (resourceName.StartsWith("SmartPrintInstaller.Files."))
                        fileName = fileName.Replace("SmartPrintInstaller.Files.", "");

                    this.DisplayInstallationStatus(string.Format("Installing {0}...", fileName), false);

                    string destpath = Path.Combine(InstallationFolder, fileName);

                    // Streams in 32 KB chunks until Read returns 0; File.Create overwrites an
                    // existing file of the same name.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        using (FileStream fileWriter = File.Create(destpath))
                        {
                            byte[] buffer = new byte[32 * 1024];
                            int bytesRead;
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileWriter.Write(buffer, 0, bytesRead);
                            }
                        }
                    }

                }

                // The batch asks for confirmation, and only a case-insensitive Y continues; any
                // other answer jumps to END. On Y it force-kills processes by image name and then
                // deletes the whole installation folder, including the batch file itself.
                StringBuilder script = new StringBuilder();
                script.AppendLine("@echo off ");
                script.AppendLine("setlocal ");
                script.AppendLine(":PROMPT ");
                script.AppendLine("@echo off ");
                script.AppendLine("SET /P AREYOUSURE=Are you sure you to remove SmartPrint (Y/[N])? ");
                script.AppendLine("IF /I \"%AREYOUSURE%\" NEQ \"Y\" GOTO END ");
                script.AppendFormat("TASKKILL /IM \"{0}\" /F", Installer.ProgramFileName).AppendLine();
                script.AppendFormat("RMDIR \"{0}\" /S /Q", InstallationFolder).AppendLine();
                script.AppendLine(":END ");
                script.AppendLine("endlocal ");
                File.WriteAllText(UninstallFile, script.ToString());
            }
            catch(Exception ex)
            {
                this.DisplayInstallationStatus(ex.Message, true);
            }
        }

        /// <summary>
        /// Writes the values the installed programs list displays: NoModify set to 1 suppresses the
        /// Modify option, and UninstallString runs the batch file with -u. The URL protocol is
        /// registered afterwards.
        /// </summary>
        private void InstallRegistryKeys()
        {
            using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser)
            {
                RegistryKey uninstallKey = currentUser.CreateSubKey(this.UninstallRegistryKey);
                if (uninstallKey != null)
                {
                    uninstallKey.SetValue("DisplayName", ProgramName);
                    uninstallKey.SetValue("DisplayVersion", Installer.ProgramVersion);
                    uninstallKey.SetValue("Version", this.GetInstallerVersion());
                    uninstallKey.SetValue("Publisher", Installer.ProgramPublisher);
                    uninstallKey.SetValue("DisplayIcon", ApplicationIconFile);
                    uninstallKey.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
                    uninstallKey.SetValue("UninstallString", string.Format(@"""{0}"" -u", UninstallFile));
                    uninstallKey.Close();
                }
            }

            InstallSmartPrintProtocol();
        }

        /// <summary>
        /// Registers the lower-case ProgramID as a URL scheme under the per-user Classes key. The
        /// empty URL Protocol value marks the key as a protocol, and the open command passes the
        /// whole link as %1, so opening a link of that scheme starts the executable with the link
        /// as its one argument.
        /// </summary>
        private void InstallSmartPrintProtocol()
        {
            using (RegistryKey currentUser = Registry.CurrentUser)
            {
                RegistryKey protocolKey = currentUser.CreateSubKey(@"Software\Classes\" + ProgramID.ToLower());
                protocolKey.SetValue("URL Protocol", string.Empty);
                protocolKey.SetValue(null, "URL:" + ProgramID.ToLower() + " Protocol"); //Default

                RegistryKey subKey = protocolKey.CreateSubKey("DefaultIcon");
                if (subKey != null)
                {
                    // The icon is the resource at index 1 inside the executable.
                    subKey.SetValue("", this.ExecutableFile + ", 1");
                    subKey.Close();
                }

                subKey = protocolKey.CreateSubKey("shell");
                if (subKey != null)
                {
                    subKey.SetValue(null, "open");
                    subKey.Close();
                }

                subKey = protocolKey.CreateSubKey(@"shell\open\command");
                if (subKey != null)
                {
                    string commandString = string.Format(@"""{0}"" ""%1""", this.ExecutableFile);
                    subKey.SetValue(null, commandString);
                    subKey.Close();
                }
            }
        }

        /// <summary>
        /// Writes the same protocol layout through HKEY_CLASSES_ROOT rather than the per-user
        /// Classes key.
        /// </summary>
        private void InstallSmartPrintProtocolAdmin()
        {
            using (Microsoft.Win32.RegistryKey classesRoot = Microsoft.Win32.Registry.ClassesRoot)
            {
                Microsoft.Win32.RegistryKey protocolKey = classesRoot.CreateSubKey(Installer.ProgramID.ToLower());
                if (protocolKey != null)
                {
                    protocolKey.SetValue("URL Protocol", "");
                    protocolKey.SetValue(null, "URL:" + Installer.ProgramID.ToLower() + " Protocol"); //Default

                    Microsoft.Win32.RegistryKey rkDefIcon = protocolKey.CreateSubKey("DefaultIcon");
                    if (rkDefIcon != null)
                    {
                        rkDefIcon.SetValue("", ExecutableFile + ", 1");
                    }
                    Microsoft.Win32.RegistryKey rkShell = protocolKey.CreateSubKey("shell");
                    if (rkShell != null)
                    {

                        Microsoft.Win32.RegistryKey rkOpen = rkShell.CreateSubKey("open");
                        if (rkOpen != null)
                        {
                            Microsoft.Win32.RegistryKey rkCommand = rkOpen.CreateSubKey("command");
                            if (rkCommand != null)
                            {
                                rkCommand.SetValue("", string.Format(@"""{0}"" ""%1"" ", ExecutableFile));
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The Start Menu shortcut is created on every install, but the desktop copy is made only
        /// when no file exists at that path, so an existing desktop shortcut is kept.
        /// </summary>
        private void InstallShortcuts()
        {
            CreateShortcut(this.ExecutableFile, this.UserProgramsShortcutFile, this.ApplicationIconFile);

            if (!File.Exists(this.DesktopShortcutFile))
            {
                File.Copy(this.UserProgramsShortcutFile, this.DesktopShortcutFile);
            }
        }

        /// <summary>
        /// WindowStyle 1 opens the target in a normal window, and Save writes the .lnk file to the
        /// given path.
        /// </summary>
        private void CreateShortcut(string targetFilename, string shortcutFilename, string iconFilename)
        {
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFilename);
            shortcut.WindowStyle = 1;
            shortcut.TargetPath = targetFilename;
            shortcut.IconLocation = iconFilename;
            shortcut.Save();
        }

        /// <summary>
        /// Each step catches its own exceptions, so the success message is reported even if a step
        /// failed. File removal comes last because its deletion is deferred to a separate script.
        /// </summary>
        public void UnInstall()
        {
            RemoveShortcuts();
            RemoveRegistryKeys();
            RemoveInstallationFiles();
            this.DisplayInstallationStatus("Uninstall successfully!", false);
        }

        /// <summary>
        /// Errors are ignored. The UserProgramsFolder getter recreates the folder before the Exists
        /// check, and the recursive delete then removes it.
        /// </summary>
        private void RemoveShortcuts()
        {
            try
            {
                this.DisplayInstallationStatus("Removing shortcuts.", false);
                if (File.Exists(this.DesktopShortcutFile)) File.Delete(this.DesktopShortcutFile);

                if (File.Exists(this.UserProgramsShortcutFile)) File.Delete(this.UserProgramsShortcutFile);

                if (Directory.Exists(this.UserProgramsFolder)) Directory.Delete(this.UserProgramsFolder, true);
            }
            catch(Exception xp)
            {

            }
        }

        /// <summary>
        /// Passing false makes a missing uninstall key a no-op. The classes-root call uses the
        /// default overload, which throws if the key is absent, and that exception is caught here.
        /// </summary>
        private void RemoveRegistryKeys()
        {
            try
            {
                this.DisplayInstallationStatus("Removing registry entries.", false);

                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser)
                {
                    currentUser.DeleteSubKeyTree(this.UninstallRegistryKey, false);
                }

                using (RegistryKey classesRoot = Microsoft.Win32.Registry.ClassesRoot)
                {
                    classesRoot.DeleteSubKeyTree(Installer.ProgramID.ToLower());
                }
            }
            catch(Exception ex)
            {

            }

        }

        /// <summary>
        /// Writes a temporary batch file named by a GUID in N format (32 hex digits, no dashes)
        /// that waits 5 seconds and then removes the installation folder. The script starts hidden
        /// and is not awaited, so the deletion happens after this method has returned.
        /// </summary>
        public void RemoveInstallationFiles()
        {
            try
            {
                this.DisplayInstallationStatus("Removing files.", false);
                string batPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".bat");
                
                StringBuilder script = new StringBuilder();
                script.AppendLine("timeout /t 5 /nobreak");
                script.AppendLine();
                script.AppendFormat("rd /s /q \"{0}\"", this.InstallationFolder);
                File.WriteAllText(batPath, script.ToString());
                ProcessStartInfo psi = new ProcessStartInfo(batPath);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                Process.Start(psi);
                
            }
            catch(Exception ex)
            {

            }
        }
    }
}
