/*
 * Holds the data shapes exchanged with the web API through Json.NET. AuthToken maps the login
 * reply's snake_case fields, and PrintQueueItem and PrintQueueSiteInfo are read from queue
 * responses. SetStatusRequest and MFAValidateData are serialized as PUT bodies; properties without
 * JsonProperty use their C# names.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

namespace SmartPrintEngine
{
    public class AuthToken
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "session_state")]
        public string SessionState { get; set; }

        [JsonProperty(PropertyName="authenticator")]
        public string Authenticator { get; set; }
    }

    /// <summary>
    /// ClientToken is filled in locally by GetNextPendingItem. PendingCount tells the processor
    /// whether to keep draining the site.
    /// </summary>
    public class PrintQueueItem
    {
        public long PrintQueueId { get; set; }
        public long SiteId { get; set; }
        public long FileId { get; set; }
        public int VersionNo { get; set; }
        public PrintQueueItemStatus Status { get; set; }
        public string Processor { get; set; }
        public string FileName { get; set; }
        public int PendingCount { get; set; }
        public string ViewToken { get; set; }
        public string ClientToken { get; set; }
        public bool Printable { get; set; }
    }

public class PrintQueueSiteInfo
    {
        public long SiteId { get; set; }
        public string Name { get; set; }
        public int PendingCount { get; set; }
        /// <summary>
        /// Stays None when the reply omits the field.
        /// </summary>
        public MFAProviderType MFAProviderId { get; set; } = MFAProviderType.None;

        public override string ToString()
        {
            // A site named "Main" with 3 pending items shows as "Main (3)".
            return $"{Name} ({PendingCount})";
        }
    }

    public class SetStatusRequest
    {
        public long PrintQueueId { get; set; }
        public long FileId { get; set; }
        /// <summary>
        /// Json.NET writes enums as numbers by default.
        /// </summary>
        public PrintQueueItemStatus Status { get; set; }
        public string Processor { get; set; }
    }


    public class MFAValidateData
    {
        public string Pin { get; set; }
        public MFAProviderType Provider { get; set; }
        public string MFAAuthenticationData { get; set; }
    }
}
