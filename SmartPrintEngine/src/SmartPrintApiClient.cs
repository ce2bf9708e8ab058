/*
 * Talks to the print-queue web API over HTTP and keeps the login reply on disk. Login posts form
 * credentials and stores the raw reply, passed through StringCipher.Encrypt, in a data file via
 * AuthData, which also clears the cached token. AuthToken decodes that file once, and
 * AuthorizationHeader turns it into a Bearer header that Get and Put attach to each request. The
 * instance methods build URLs from ApiBaseUrl to list sites, fetch the next item, set statuses,
 * validate MFA and download files. WebClient errors are not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace SmartPrintEngine
{
    public class SmartPrintApiClient
    {

        /// <summary>
        /// Read once from configuration when the type loads; setting ApiBaseUrl changes it for
        /// every instance, since it is static.
        /// </summary>
        private static string _apiBaseUrl = Config.ApiBaseUrl;

        /// <summary>
        /// Get/Sets the Api Base URL
        /// </summary>
        public static string ApiBaseUrl
        {
            get
            {
                return SmartPrintApiClient._apiBaseUrl;
            }
            set
            {
                SmartPrintApiClient._apiBaseUrl = value;
            }
        }

        private static string ApiLoginUrl
        {
            get
            {
                // Relies on Config having stripped any trailing slash, so a base of "x" gives
                // "x/api/client/login".
                return ApiBaseUrl + "/api/client/login";
            }
        }


        private static string AuthFilename
        {
            get
            {
                // The data folder sits beside the assembly and is created on any access if it is
                // missing.
                string dir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                dir = Path.Combine(dir, "data");

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return Path.Combine(dir, "smartprint.data");
            }
        }

        /// <summary>
        /// The getter returns null when the file is missing or reading or decoding fails, and logs
        /// the error. The setter clears the cached token first, so the next AuthToken read parses
        /// the new content. A failed write is only logged.
        /// </summary>
        public static string AuthData
        {
            get
            {
                try
                {
                    string authFile = SmartPrintApiClient.AuthFilename;

                    if (File.Exists(authFile))
                    {
                        string encodedData = File.ReadAllText(authFile);
                        return StringCipher.Decrypt(encodedData);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                }
                return null;
            }
            set
            {
                try
                {
                    // Cleared before the write, so even a failed write makes AuthToken reread
                    // whatever the file now holds.
                    _authToken = null;
                    string authFile = SmartPrintApiClient.AuthFilename;
                    var encodedData = StringCipher.Encrypt(value);
                    File.WriteAllText(authFile, encodedData);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                }
            }
        }

        /// <summary>
        /// A static cache shared by all instances. Null means both "not loaded" and "no usable
        /// token", so a missing file is retried on every read.
        /// </summary>
        private static AuthToken _authToken;

        public static AuthToken AuthToken
        {
            get
            {
                if (_authToken == null)
                {
                    var json = SmartPrintApiClient.AuthData;
                    // Blank or missing data leaves the token null, and invalid JSON is logged and
                    // also leaves it null.
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        try
                        {
                            _authToken = JsonConvert.DeserializeObject<AuthToken>(json);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex);
                        }
                    }
                }
                return _authToken;
            }
        }

        public static string AuthorizationHeader
        {
            get
            {
                if (AuthToken != null)
                {
                    // An AccessToken of "abc" gives "Bearer abc"; a null AccessToken gives "Bearer
                    // " with a trailing space.
                    return string.Format("{0} {1}", "Bearer", AuthToken.AccessToken);
                }
                return null;
            }
        }

        public static bool IsAuthTokenValid
        {
            get
            {
                return AuthToken != null && !string.IsNullOrEmpty(AuthToken.AccessToken);
            }
        }

        /// <summary>
        /// A non-success reply makes UploadValues throw WebException, and nothing is stored. Any
        /// reply that succeeds is stored whole. The return value only says whether it parses to a
        /// non-empty access_token.
        /// </summary>
        public static bool Login(string username, string password)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = AuthorizationHeader;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                NameValueCollection data = new NameValueCollection();
                data.Add("grant_type", "password");
                data.Add("scope", "SmartPrint");
                data.Add("username", username);
                data.Add("password", password);

                Logger.Log("Loging in...", "INFO");

                var responseBytes = client.UploadValues(ApiLoginUrl, data);
                // Setting AuthData clears the token cache, so IsAuthTokenValid below parses this
                // reply.
                SmartPrintApiClient.AuthData = Encoding.UTF8.GetString(responseBytes);

                return IsAuthTokenValid;
            }
        }

        /// <summary>
        /// Fetches pending items
        /// </summary>
        /// <returns></returns>
        public IList<PrintQueueSiteInfo> GetSitesWithPendingItems(string processor = "")
        {
            // With the default empty processor, the query ends in "processor=" with no value.
            string url = ApiBaseUrl + "/v1/my-print-queues/sites?processor=" + processor;

            Logger.Log("Getting sites with pending print items", "INFO");

            string response = this.Get(url);
            if (!string.IsNullOrEmpty(response))
            {
                // A JSON body of "null" deserializes to null and is treated as no sites.
                var sites = JsonConvert.DeserializeObject<List<PrintQueueSiteInfo>>(response);
                if (sites != null)
                {
                    Logger.Log(string.Format("  {0} item(s) found.", sites.Count), "INFO");
                    return sites;
                }
            }

            Logger.Log("  No pending item(s) found.", "INFO");
            // Returns an empty list rather than null, so callers can read Count directly.
            return new List<PrintQueueSiteInfo>();
        }

        /// <summary>
        /// Gets first pending item for a site.
        /// </summary>
        /// <param name="siteId">id of the site</param>
        /// <returns><seealso cref="PrintQueueItem"/></returns>
        public PrintQueueItem GetNextPendingItem(long siteId, string processor = "")
        {
            PrintQueueItem item = null;
            // A fresh GUID is made for each request. It is sent to the server and copied onto the
            // returned item, so DownloadFile can present the same token later.
            var tokenId = Guid.NewGuid().ToString(); // used to set the status of the file

            string url = string.Format("{0}/v1/sites/{1}/print-queues/next?clientToken={2}&processor={3}",
                ApiBaseUrl, siteId, tokenId, processor);

            Logger.Log("Getting next pending item for site: " + siteId.ToString(), "INFO");

            string response = this.Get(url);
            if (!string.IsNullOrWhiteSpace(response))
            {
                item = JsonConvert.DeserializeObject<PrintQueueItem>(response);
            }

            if (item != null)
            {
                // Set after deserialization, so it overrides any ClientToken value the server
                // sent.
                item.ClientToken = tokenId;
                Logger.Log(string.Format("  An item is found => {0} - {1} from site {2}", item.FileId, item.FileName, item.SiteId), "INFO");
            }
            else
            {
                Logger.Log("  No pending item(s) found.", "INFO");
            }

            return item;
        }

        /// <summary>
        /// The PUT reply must parse as a boolean ("true" or "false" in any case, surrounding spaces
        /// allowed); anything else counts as false.
        /// </summary>
        public bool MfaSiteAuthentication(MFAValidateData payload)
        {
            string url = string.Format("{0}/v1/mfa/validateForSession", ApiBaseUrl);
            Logger.Log("MFA Authentication...", "INFO");
            var resp = Put(url, payload);
            bool isValid = false;
            if (!bool.TryParse(resp, out isValid))
            {
                isValid = false;
            }
            return isValid;
        }

        public void SetPrintQueueItemStatus(PrintQueueItem item, PrintQueueItemStatus status)
        {
            string url = string.Format("{0}/v1/sites/{1}/print-queues/{2}",
                ApiBaseUrl, item.SiteId, item.PrintQueueId);

            // Processor is the machine name; the PUT reply body is ignored.
            SetStatusRequest request = new SetStatusRequest()
            {
                PrintQueueId = item.PrintQueueId,
                FileId = item.FileId,
                Status = status,
                Processor = Environment.MachineName
            };

            Logger.Log("  Setting print status to: " + status.ToString(), "INFO");

            this.Put(url, request);
        }


        /// <summary>
        /// Overwrites saveAsFilename on each attempt. The request carries no Authorization header,
        /// only the tokens in the query string. While the reply has the conversion header, it waits
        /// 2 s and downloads again. Checks with retry 0 to 5 pass, so the seventh flagged reply
        /// throws after six sleeps (12 s).
        /// </summary>
        public void DownloadFile(long siteId, long fileId, string viewToken, string clientToken, string saveAsFilename)
        {
            string url = string.Format("{0}/v1/sites/{1}/print-queues/files/{2}/binaries?viewToken={3}&clientToken={4}",
                ApiBaseUrl, siteId, fileId, viewToken, clientToken);

            int retry = 0;
            bool isConverting = false;
            using (WebClient client = new WebClient())
            {
                do
                {
                    client.DownloadFile(url, saveAsFilename);
                    if (client.ResponseHeaders["X-BravaNor-ConversionInProgress"] != null)
                    {
                        if (retry++ > 5)
                        {
                            isConverting = false;
                            throw new FileConversionInProgressException();
                        }
                        Thread.Sleep(2000);
                        isConverting = true;
                    }
                    else
                    {
                        isConverting = false;
                    }
                } while (isConverting);
            }

        }

        /// <summary>
        /// Returns the body as a string. HTTP errors throw WebException, which TryPrintNextDocument
        /// inspects for 401 replies.
        /// </summary>
        protected string Get(string url)
        {
            string result = string.Empty;

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = AuthorizationHeader;
                result = client.DownloadString(url);
            }
            return result;
        }

        /// <summary>
        /// Sends the payload as JSON with PUT and returns the reply body decoded as UTF-8.
        /// </summary>
        protected string Put(string url, object payload)
        {
            using (WebClient client = new WebClient())
            {
                var jsonPayload = JsonConvert.SerializeObject(payload);
                var postData = Encoding.UTF8.GetBytes(jsonPayload);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = AuthorizationHeader;

                var responseBytes = client.UploadData(url, "PUT", postData);
                return Encoding.UTF8.GetString(responseBytes);
            }
        }
    }
}
