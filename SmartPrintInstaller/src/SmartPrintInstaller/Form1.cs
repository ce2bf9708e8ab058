/*
 * Runs an Installer when the Install button is clicked, after checking for a running copy and an
 * existing installation, and lists each progress line the installer reports through the
 * DisplayInstallationStatus callback. The outcome shown counts as success only if no error line
 * was reported and SmartPrintInstalled confirms the installation afterwards.
 */
using System;
using System.Windows.Forms;

namespace SmartPrintInstaller
{
    public partial class Form1 : Form
    {
        private const string Caption = "SmartPrint Installation";
        private readonly Installer _installer;
        /// <summary>
        /// Set by any error line and reset before each Install.
        /// </summary>
        private bool _errorShown;

        public Form1()
        {
            InitializeComponent();
            _installer = new Installer();
            _installer.DisplayInstallationStatus = DisplayInstallationStatus;
        }

        private void DisplayInstallationStatus(string status, bool error)
        {
            _errorShown |= error;
            lstStatus.Items.Add(error ? "ERROR: " + status : status);
            // Scrolls to the newest line; Refresh repaints now because Install runs on the UI
            // thread and no messages are handled until it returns.
            lstStatus.TopIndex = lstStatus.Items.Count - 1;
            lstStatus.Refresh();
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                _installer.DetectRunningInstance();
                // DetectInstallation runs only if no running instance was found; exception types
                // not caught below leave this handler.
                _installer.DetectInstallation();
            }
            catch (ApplicationAlreadyRunningException)
            {
                MessageBox.Show("SmartPrint is running. Close it first, then install again.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            catch (NewVersionAlreadyInstalledException)
            {
                MessageBox.Show("A newer version of SmartPrint is already installed. Nothing has been installed.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            catch (ApplicationAlreadyInstalledException)
            {
                // Answering Yes falls through and installs over the existing copy.
                if (MessageBox.Show("SmartPrint is already installed. Do you want to install it over the installed one?", Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }

            btnInstall.Enabled = false;
            lstStatus.Items.Clear();
            _errorShown = false;
            _installer.Install();
            btnInstall.Enabled = true;

            if (!_errorShown && _installer.SmartPrintInstalled())
                MessageBox.Show("SmartPrint has been installed.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("The installation did not complete.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
