/*
 * Runs a SmartPrintProcessor on a thread-pool task and mirrors its progress in a form where the
 * user picks a printer, pauses, resumes or cancels. Load fills the printer list, Shown starts a
 * 500 ms timer and then the processor, and FormClosing stops both. The form learns what the
 * processor does by polling: each timer tick drains the processor's NextEvent queue on the UI
 * thread and updates the status label, the site list and the current file name. An
 * AuthenticationFailed event can open a PIN dialog that validates the site's second factor through
 * SmartPrintApiClient while the processor is paused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using SmartPrintEngine;

namespace SmartPrint
{
    public partial class PrintForm : Form
    {
        private readonly SmartPrintProcessor _processor;
        /// <summary>
        /// Re-entry guard for AuthenticateSite, set for the whole time the PIN dialog is open and
        /// cleared in its finally block.
        /// </summary>
        private bool _askingPin;

        public PrintForm()
        {
            InitializeComponent();
            _processor = new SmartPrintProcessor();
        }

        private void PrintForm_Load(object sender, EventArgs e)
        {
            string defaultPrinter = PrinterCollection.GetDefaultPrinter();
            foreach (Printer printer in PrinterCollection.GetInstalledPrinters())
            {
                cmbPrinters.Items.Add(printer);
                // Printers are matched to the default by name; if none matches, nothing is
                // selected and the processor's printer name is left as it is.
                if (printer.Name == defaultPrinter)
                {
                    // Setting SelectedItem raises SelectedIndexChanged, which copies this name
                    // into the processor's PrinterSettings.
                    cmbPrinters.SelectedItem = printer;
                }
            }
        }

        private void PrintForm_Shown(object sender, EventArgs e)
        {
            eventTimer.Start();
            // Task.Run puts Start on a thread-pool thread, so Shown returns and the form keeps
            // handling messages and timer ticks while the processor runs.
            Task.Run(() => _processor.Start());
        }

        private void PrintForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer is stopped first, so no tick drains events or reads the file name while
            // the processor shuts down.
            eventTimer.Stop();
            _processor.Stop();
        }

        private void cmbPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The as cast gives null when no item is selected, and then the processor's settings
            // are left unchanged.
            var printer = cmbPrinters.SelectedItem as Printer;
            if (printer != null)
            {
                _processor.PrinterSettings.PrinterName = printer.Name;
            }
        }

        private void btnPrinterSettings_Click(object sender, EventArgs e)
        {
            using (var dialog = new PrintDialog())
            {
                // The dialog edits the processor's own PrinterSettings object, so what the user
                // chooses there is what the processor prints with.
                dialog.PrinterSettings = _processor.PrinterSettings;
                dialog.AllowSomePages = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Brings the combo box in line with a printer chosen in the dialog; selecting
                    // it raises SelectedIndexChanged, which writes the same name back.
                    foreach (Printer printer in cmbPrinters.Items)
                    {
                        if (printer.Name == _processor.PrinterSettings.PrinterName)
                        {
                            cmbPrinters.SelectedItem = printer;
                        }
                    }
                }
            }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            // The toggle is decided by the processor's Status, not by the button text: if Status
            // is Paused the click resumes, otherwise it pauses.
            if (_processor.Status == PrintStatus.Paused)
            {
                _processor.Resume();
                btnPause.Text = "Pause";
            }
            else
            {
                _processor.Pause();
                btnPause.Text = "Resume";
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _processor.CancelAllDocuments();
            // Only the label is reset here; the next click still decides from Status.
            btnPause.Text = "Pause";
        }

        private void eventTimer_Tick(object sender, EventArgs e)
        {
            ProcessorEvent evt;
            // Every queued event is shown in one tick; NextEvent gives null once the queue is
            // empty.
            while ((evt = _processor.NextEvent) != null)
            {
                ShowEvent(evt);
            }
            lblCurrentFile.Text = _processor.CurrentFileName;
        }

        private void ShowEvent(ProcessorEvent evt)
        {
            // Event types not listed here are ignored.
            switch (evt.EventType)
            {
                case ProcessorEventTypes.StatusChanged:
                case ProcessorEventTypes.Idle:
                case ProcessorEventTypes.ErrorOccurred:
                case ProcessorEventTypes.FileNotSupported:
                case ProcessorEventTypes.NoPrinterSelected:
                    lblStatus.Text = evt.Message;
                    break;
                case ProcessorEventTypes.SiteListChanged:
                    lstSites.Items.Clear();
                    // Parameter must be an IList of PrintQueueSiteInfo, or the cast throws; the
                    // list box is rebuilt from it.
                    foreach (PrintQueueSiteInfo site in (IList<PrintQueueSiteInfo>)evt.Parameter)
                    {
                        lstSites.Items.Add(site);
                    }
                    break;
                case ProcessorEventTypes.PendingItemsChanged:
                    // Replaces the entry whose SiteId matches; a site not in the list is not added
                    // here.
                    var changed = (PrintQueueSiteInfo)evt.Parameter;
                    for (int i = 0; i < lstSites.Items.Count; i++)
                    {
                        if (((PrintQueueSiteInfo)lstSites.Items[i]).SiteId == changed.SiteId)
                        {
                            lstSites.Items[i] = changed;
                        }
                    }
                    break;
                case ProcessorEventTypes.AuthenticationFailed:
                    lblStatus.Text = evt.Message;
                    AuthenticateSite();
                    break;
            }
        }

        private void AuthenticateSite()
        {
            var site = _processor.SelectedSite;
            // Without a selected site, or for a site with no second factor, there is no PIN to ask
            // for, so the user is told to relaunch instead.
            if (site == null || site.MFAProviderId == MFAProviderType.None)
            {
                lblStatus.Text = "Authentication failed. Please re-launch SmartPrint from the site.";
                return;
            }
            if (_askingPin)
            {
                return;
            }

            // The processor waits while the dialog is up, so no further refusal asks again.
            _askingPin = true;
            // Remembered so the finally block resumes only a processor that this method paused: if
            // the user had paused it, it stays paused after the dialog.
            bool wasPaused = _processor.Status == PrintStatus.Paused;
            _processor.Pause();
            try
            {
                string pin = AskPin(site);
                if (pin != null)
                {
                    // The authenticator from the current AuthToken goes with the PIN; it is null
                    // when there is no token.
                    var data = new MFAValidateData()
                    {
                        Pin = pin,
                        Provider = site.MFAProviderId,
                        MFAAuthenticationData = SmartPrintApiClient.AuthToken?.Authenticator,
                    };
                    lblStatus.Text = new SmartPrintApiClient().MfaSiteAuthentication(data)
                        ? "PIN accepted." : "The PIN was refused.";
                }
            }
            catch (Exception ex)
            {
                // A failed call is logged and shown; the finally block still resumes the processor
                // and clears the guard.
                Logger.LogError(ex);
                lblStatus.Text = "The PIN could not be validated: " + ex.Message;
            }
            finally
            {
                if (!wasPaused)
                {
                    _processor.Resume();
                }
                _askingPin = false;
            }
        }

        private string AskPin(PrintQueueSiteInfo site)
        {
            using (var dialog = new Form())
            {
                var label = new Label() { Text = string.Format("{0} asks for the PIN of your {1} second factor:", site.Name, site.MFAProviderId), Left = 12, Top = 12, Width = 300, Height = 30 };
                var pinBox = new TextBox() { Left = 12, Top = 46, Width = 300, UseSystemPasswordChar = true };
                // AcceptButton and CancelButton below let Enter and Esc close the dialog through
                // these buttons.
                var ok = new Button() { Text = "OK", Left = 156, Top = 78, DialogResult = DialogResult.OK };
                var cancel = new Button() { Text = "Cancel", Left = 237, Top = 78, DialogResult = DialogResult.Cancel };
                dialog.Text = "SmartPrint - PIN";
                dialog.ClientSize = new System.Drawing.Size(324, 114);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.AddRange(new Control[] { label, pinBox, ok, cancel });
                // Returns the typed text on OK, which may be empty, and null on Cancel, Esc or
                // closing the window, since those give Cancel.
                return dialog.ShowDialog(this) == DialogResult.OK ? pinBox.Text : null;
            }
        }
    }
}
