/*
 * Runs the print loop. A timer fires TryPrintNextDocument, which picks a site with pending items,
 * fetches its next item, and downloads and prints it through TryProcessItem. Progress is queued as
 * ProcessorEvent objects that a UI polls through NextEvent. The lock stops runs from overlapping:
 * the timer handler uses TryEnter, Start locks directly, and TryProcessItem re-enters on the same
 * thread. Paused keeps the timer from restarting and skips printing. Start does an immediate run;
 * Pause, Resume, CancelAllDocuments and Stop only change the timer and Status.
 */
using System;
using System.IO;
using System.Drawing.Printing;
using System.Timers;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Net;
using System.Linq;
using Newtonsoft.Json;

namespace SmartPrintEngine
{
    /// <summary>
    /// Parameter carries the site list for SiteListChanged and the selected site for
    /// PendingItemsChanged; the other published events leave it null.
    /// </summary>
    public enum ProcessorEventTypes
    {
        Unknown,
        ErrorOccurred,
        ItemChanged,
        StatusChanged,
        PausedChanged,
        PendingItemsChanged,
        SiteListChanged,
        AuthenticationFailed,
        FileNotSupported,
        NoPrinterSelected,
        Idle
    }
    public class ProcessorEvent
    {
        public ProcessorEventTypes EventType { get; set; }
        public string Message { get; set; }
        public object Parameter { get; set; }
    }

    public class SmartPrintProcessor
    {
        public bool IsBusy { get; set; }
        public string ClientId { get; set; }
        public string CurrentFileName { get; set; }
        public PrintStatus Status { get; set; }
        public IList<PrintQueueItem> Items { get; set; }
        public PrintQueueSiteInfo SelectedSite { get; set; }
        public PrinterSettings PrinterSettings { get; set; }

        /// <summary>
        /// Filled from timer threads and drained by NextEvent, hence a concurrent queue.
        /// </summary>
        private ConcurrentQueue<ProcessorEvent> _events;
        /// <summary>
        /// Cached site list, fetched from the server again only once it is empty.
        /// </summary>
        private IList<PrintQueueSiteInfo> _sites;
        private SmartPrintApiClient _printApi;
        private System.Timers.Timer _processTimer;
        /// <summary>
        /// Held for a whole run, so at most one run is active at a time.
        /// </summary>
        private object _processLock = new object();
        /// <summary>
        /// Counts consecutive site fetches that found nothing; reset when a site appears.
        /// </summary>
        private int _idleCount;

        public SmartPrintProcessor()
        {
            this.PrinterSettings = new PrinterSettings();
            this.ClientId = Environment.MachineName;
            this._printApi = new SmartPrintApiClient();
            this._events = new ConcurrentQueue<ProcessorEvent>();
            this._processTimer = new System.Timers.Timer();
            this._processTimer.AutoReset = true;
            this._processTimer.Interval = Config.FetchItemInterval;
            this._processTimer.Elapsed += _processTimer_Elapsed;
            // The timer starts out stopped, so nothing runs until Start or Resume.
            this._processTimer.Stop();
        }

        private void PublishEvent(ProcessorEventTypes eventType, string message = "", object parameters = null)
        {
            var evt = new ProcessorEvent()
            {
                EventType = eventType,
                Message = message,
                Parameter = parameters,
            };
            this._events.Enqueue(evt);
        }

        /// <summary>
        /// Each read removes one event and returns null when the queue is empty, so a consumer
        /// reads until it gets null.
        /// </summary>
        public ProcessorEvent NextEvent
        {
            get
            {
                ProcessorEvent item = null;
                this._events.TryDequeue(out item);
                return item;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, since no SynchronizingObject is set on the timer.
        /// </summary>
        private void _processTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick that comes while a run holds the lock (the timer restarted by Resume or
            // CancelAllDocuments) is skipped.
            if (this.Status != PrintStatus.Paused && System.Threading.Monitor.TryEnter(_processLock))
            {
                try
                {
                    this.TryPrintNextDocument();
                }
                finally
                {
                    // Released in finally only after TryEnter succeeded, so an exception cannot
                    // leave the lock held.
                    System.Threading.Monitor.Exit(_processLock);
                }
            }

        }

        private void TrySelectSite()
        {
            // A null or empty list triggers a fetch; otherwise the cached list is reused without
            // calling the server.
            if ((_sites?.Count ?? 0) == 0)
            {
                _sites = _printApi.GetSitesWithPendingItems(this.ClientId);
                this.SelectedSite = _sites?.FirstOrDefault();
                if (SelectedSite != null)
                {
                    PublishEvent(ProcessorEventTypes.SiteListChanged, "", _sites);
                    _idleCount = 0;
                    _processTimer.Interval = Config.FetchItemInterval;
                }
                else
                {
                    _idleCount++;
                    // With the default 80000 ms interval, the 30th empty fetch in a row sets the
                    // interval to 60000 ms and restarts the count. The next fetch that finds a
                    // site sets it back to FetchItemInterval.
                    if (_idleCount >= 30)
                    {
                        _idleCount = 0;
                        _processTimer.Interval = 60 * 1000;
                    }
                }
            }
        }

        private void TryPrintNextDocument()
        {
            try
            {
                // The timer is stopped so elapsed ticks cannot overlap a run; the finally block
                // restarts it unless the processor was paused or stopped.
                this._processTimer.Stop();
                // Cleared so listeners see no file while a run is checking for items.
                this.CurrentFileName = string.Empty;

                PublishEvent(ProcessorEventTypes.StatusChanged, "Checking for items...");

                TrySelectSite();

                if (SelectedSite == null)
                {
                    PublishEvent(ProcessorEventTypes.Idle, "Waiting for items...");
                    return;
                }


                var item = _printApi.GetNextPendingItem(SelectedSite.SiteId, ClientId);

                if (item == null)
                {
                    // A site with no next item is dropped from the cache. Once the last site is
                    // dropped, SelectedSite becomes null and the next run fetches the list again.
                    this._sites.Remove(SelectedSite);
                    this.SelectedSite = this._sites?.FirstOrDefault();
                    PublishEvent(ProcessorEventTypes.SiteListChanged, "", this._sites);
                    PublishEvent(ProcessorEventTypes.Idle, "Waiting for items...");
                    this.CurrentFileName = "";
                }
                else
                {
                    PublishEvent(ProcessorEventTypes.PendingItemsChanged, "", SelectedSite);

                    // Status can change to Paused on another thread during the fetch; the fetched
                    // item is then not processed in this run.
                    if (this.Status == PrintStatus.Paused)
                    {
                        PublishEvent(ProcessorEventTypes.StatusChanged, "Paused");
                    }
                    else
                    {
                        this.CurrentFileName = item.FileName;
                        this.Status = PrintStatus.Printing;

                        // Unexpected errors are rethrown from here and skip the lines below; the
                        // outer catch reports them and the finally restarts the timer.
                        TryProcessItem(item);

                        // Copies the server's remaining count onto the site for display.
                        SelectedSite.PendingCount = item.PendingCount;

                        PublishEvent(ProcessorEventTypes.PendingItemsChanged, "", SelectedSite);

                        if (item.PendingCount > 0)
                        {
                            // Recursion drains the site; every level's finally restarts the timer
                            // unless paused, and a long queue grows the stack.
                            this.TryPrintNextDocument();
                        }
                        else
                        {
                            PublishEvent(ProcessorEventTypes.Idle, "Waiting for items...");
                        }

                        // Resets to Ready unless a pause arrived meanwhile; with recursion, the
                        // inner levels reset first.
                        if (this.Status != PrintStatus.Paused)
                        {
                            this.Status = PrintStatus.Ready;
                        }
                    }
                }
            }
            catch (WebException webex)
            {
                // A 401 with the MFA header publishes only AuthenticationFailed. A 401 without it
                // publishes ErrorOccurred, then AuthenticationFailed through HandleWebException. A
                // 500 publishes only ErrorOccurred.
                string mfaHeader = string.Empty;
                WebHeaderCollection responseHeaders = webex.Response?.Headers;
                HttpStatusCode? responseStatusCode = (webex.Response as HttpWebResponse)?.StatusCode;
                // HasKeys is false when the reply has no headers, so the lookup is skipped.
                if (responseStatusCode == HttpStatusCode.Unauthorized && (responseHeaders?.HasKeys() ?? false))
                {
                    mfaHeader = responseHeaders["X-BravaNor-MFA-RequiresOneOf"];
                }

                if (!string.IsNullOrEmpty(mfaHeader))
                {
                    PublishEvent(ProcessorEventTypes.AuthenticationFailed, "Authentication failed.");
                }
                else
                {
                    this.PublishEvent(ProcessorEventTypes.ErrorOccurred, webex.Message);

                    this.HandleWebException(webex.Response);

                }
                Logger.LogError(webex);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                this.PublishEvent(ProcessorEventTypes.ErrorOccurred, ex.Message);
            }
            finally
            {
                // Paused covers both Pause and Stop; in every other state the timer restarts after
                // each run, whether it succeeded or failed.
                if (this.Status != PrintStatus.Paused)
                {
                    this._processTimer.Start(); // resume
                }
            }
        }

        private void HandleWebException(WebResponse response)
        {
            // The as cast gives null for non-HTTP responses, so only an HTTP 401 publishes here.
            if ((response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                this.PublishEvent(ProcessorEventTypes.AuthenticationFailed,
                    "Authentication Failed.");
            }
        }
        /// <summary>
        /// Status updates go PickUp before the download, Printing after it, and Done once the print
        /// program has started. Error, Unsupported or Pending replace them on the other paths. Done
        /// means the program was launched, since LaunchPrinter does not wait.
        /// </summary>
        private void TryProcessItem(PrintQueueItem item)
        {
            Logger.Log($"Start processing file {item.FileName} from {SelectedSite.Name}", "INFO");

            var filepath = "";
            try
            {
                // Re-entered by the thread that already holds the lock from the timer handler or
                // Start.
                lock (_processLock)
                {
                    // The constructor sets PrinterSettings, so only a caller assigning null
                    // reaches this; no status is sent for the item.
                    if (this.PrinterSettings == null)
                    {
                        this.PublishEvent(ProcessorEventTypes.NoPrinterSelected, "No Printer selected.");
                        Logger.Log("No printer selected.", "INFO");
                        return;
                    }

                    // The item is marked Unsupported on the server and is not downloaded.
                    if (!item.Printable)
                    {
                        this.PublishEvent(ProcessorEventTypes.FileNotSupported, "Skipped, not supported for printing.");
                        Logger.Log("  Skipped, not supported for printing.", "INFO");
                        _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Unsupported);
                        return;
                    }

                    this.IsBusy = true;

                    // get the temp directory for this app
                    var tempDirectory = System.IO.Path.Combine(
                        System.IO.Path.GetTempPath(),
                        "SmartPrint"
                    );

                    // keep only a plain file name so the download stays inside the temp directory
                    var fileName = string.Join("_", (item.FileName ?? string.Empty).Split(System.IO.Path.GetInvalidFileNameChars()));
                    // Invalid file-name characters become "_", so "a/b:c.pdf" gives "a_b_c.pdf".
                    // It is prefixed with local time to hundredths of a second, as
                    // yyMMddHHmmssff_a_b_c.pdf. A null FileName leaves only the prefix and "_".
                    var tempFile = $"{DateTime.Now.ToString("yyMMddHHmmssff")}_{fileName}";

                    // create the path if it doesn't exist
                    if (!System.IO.Directory.Exists(tempDirectory))
                    {
                        System.IO.Directory.CreateDirectory(tempDirectory);
                    }

                    // determine the filepath to write to - note: there is a chance we will overwrite a 
                    // file, but collisions are unlikely
                    filepath = System.IO.Path.Combine(tempDirectory, tempFile);

                    _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.PickUp);

                    this.PublishEvent(ProcessorEventTypes.StatusChanged, "Downloading file ...");
                    Logger.Log("  Downloading file ...", "INFO");

                    _printApi.DownloadFile(item.SiteId, item.FileId,
                        item.ViewToken, item.ClientToken,
                        filepath);


                    this.PublishEvent(ProcessorEventTypes.StatusChanged, "Download complete.");
                    Logger.Log("  Download complete.", "INFO");

                    _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Printing);

                    // DownloadFile throws on HTTP failures, so this branch covers a download that
                    // returned without leaving a file.
                    if (!System.IO.File.Exists(filepath))
                    {
                        _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Error);
                        this.PublishEvent(ProcessorEventTypes.ErrorOccurred, "An error has occured while downloading the file.");
                        Logger.Log("  An error has occured while downloading the file.", "INFO");
                    }
                    else
                    {
                        this.PublishEvent(ProcessorEventTypes.StatusChanged, "Sending file to printer ...");
                        Logger.Log("  Trying to print downloaded file", "INFO");

                        Logger.Log("  Using Document Printer " + Config.PrinterApp, "INFO");

                        // The printer launch itself schedules the file's deletion a minute later.
                        DocumentPrinter.PrintDocument(filepath, this.PrinterSettings);


                        this.PublishEvent(ProcessorEventTypes.StatusChanged, "File has been sent to the printer.");
                        Logger.Log("  File has been sent to the printer.", "INFO");

                        _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Done);
                    }
                }
            }
            catch (FileConversionInProgressException)
            {
                // The item goes back to Pending and the exception is not rethrown, so the run
                // carries on with the next item.
                _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Pending);
                PublishEvent(ProcessorEventTypes.ErrorOccurred, "File conversion is still in progress.");
                Logger.Log("  File conversion is still in progress.", "INFO");
            }
            catch (Exception ex)
            {
                // filepath is still empty if the failure came before it was set, and Clean ignores
                // empty names.
                DocumentPrinter.Clean(filepath);
                this.PublishEvent(ProcessorEventTypes.ErrorOccurred, "Error: " + ex.Message);
                Logger.Log("  Error encountered while processing file. " + ex.Message, "INFO");
                _printApi.SetPrintQueueItemStatus(item, PrintQueueItemStatus.Error);
                // Rethrown to TryPrintNextDocument, which logs it and publishes ErrorOccurred a
                // second time.
                throw ex;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the lock.
                Logger.Log($"Done processing file {item.FileName} from {SelectedSite.Name}", "INFO");
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Does not interrupt a run in progress; that run sees Paused, and its finally leaves the
        /// timer stopped.
        /// </summary>
        public void Pause()
        {
            Logger.Log("Paused.", "INFO");
            _processTimer.Stop();
            this.Status = PrintStatus.Paused;
        }



        /// <summary>
        /// Does not affect items already sent or a run in progress. It leaves Status at Ready and
        /// restarts the timer, so the next tick runs.
        /// </summary>
        public void CancelAllDocuments()
        {
            Logger.Log("Cancelled.", "INFO");
            _processTimer.Stop();
            this.Status = PrintStatus.Paused;
            this.Status = PrintStatus.Ready;
            _processTimer.Start();
        }

        /// <summary>
        /// Runs one cycle synchronously on the calling thread while holding the lock, so a tick
        /// that arrives meanwhile is skipped. The cycle's finally then starts the timer.
        /// </summary>
        public void Start()
        {
            Logger.Log("Started.", "INFO");
            this.Status = PrintStatus.Ready;
            lock (_processLock)
            {
                this.TryPrintNextDocument();
            }
        }

        /// <summary>
        /// Unlike Start, it waits for the next tick, after FetchItemInterval or the idle interval,
        /// before checking for items.
        /// </summary>
        public void Resume()
        {
            Logger.Log("Resumed.", "INFO");
            this.Status = PrintStatus.Ready;
            _processTimer.Start();
        }

        /// <summary>
        /// Same as Pause, but also clears IsBusy; a run in progress still continues to its end.
        /// </summary>
        public void Stop()
        {
            Logger.Log("Stopped.", "INFO");
            _processTimer.Stop();
            this.Status = PrintStatus.Paused;
            this.IsBusy = false;
        }

    }
}
