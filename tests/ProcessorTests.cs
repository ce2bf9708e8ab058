using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SmartPrintEngine;
using Xunit;

namespace SmartPrint.Tests
{
    public class ProcessorTests
    {
        [Fact]
        public void PrintsTheSitesPdfsAndMarksTheOtherFileUnsupported()
        {
            using (var api = new ApiStandIn())
            {
                int lastJob = Cups.LastJob();
                var processor = new SmartPrintProcessor();
                var events = ApiStandIn.Run(processor);

                Assert.True(api.Logged("letter.pdf Done"));
                Assert.True(api.Logged("invoice.pdf Done"));
                Assert.True(api.Logged("notes.txt Unsupported"));
                Assert.Contains(events, e => e.EventType == ProcessorEventTypes.FileNotSupported);
                Assert.DoesNotContain(events, e => e.EventType == ProcessorEventTypes.ErrorOccurred);
                // Exactly two jobs: notes.txt must never reach the printer.
                var jobs = Cups.PrintedJobs(lastJob, 2);
                Assert.Equal(2, jobs.Count);
                Assert.Contains(jobs, j => j.Contains("_letter.pdf"));
                Assert.Contains(jobs, j => j.Contains("_invoice.pdf"));
            }
        }

        [Fact]
        public void DocumentStillConvertingGoesBackToPending()
        {
            using (var api = new ApiStandIn("[{ \"SiteId\": 1, \"Name\": \"Office\", \"Documents\": [{ \"File\": \"letter.pdf\", \"Converting\": 10 }] }]"))
            {
                var processor = new SmartPrintProcessor();
                var events = ApiStandIn.Run(processor);

                Assert.True(api.Logged("letter.pdf Pending"));
                Assert.Contains(events, e => e.EventType == ProcessorEventTypes.ErrorOccurred
                    && e.Message == "File conversion is still in progress.");
            }
        }

        [Fact]
        public void StopDuringARunLeavesTheSitesLaterDocumentsPending()
        {
            using (var api = new ApiStandIn("[{ \"SiteId\": 1, \"Name\": \"Office\", \"Documents\": [{ \"File\": \"letter.pdf\", \"Converting\": 1 }, { \"File\": \"invoice.pdf\" }] }]"))
            {
                var processor = new SmartPrintProcessor();
                // Start runs on a task so that the test can call Stop while the first document is
                // still in progress.
                var run = Task.Run(() => processor.Start());
                Assert.True(api.Logged("letter.pdf converting"));
                processor.Stop();
                run.Wait();

                // The document already started is finished, but invoice.pdf is never picked up, so
                // Stop takes effect between documents.
                Assert.True(api.Logged("letter.pdf Done"));
                Assert.False(api.Logged("invoice.pdf PickUp"));
            }
        }

        [Fact]
        public void RefusedTokenReportsAuthenticationFailed()
        {
            using (var api = new ApiStandIn())
            {
                SmartPrintApiClient.AuthData = "{\"access_token\":\"refused\"}";
                var processor = new SmartPrintProcessor();
                var events = ApiStandIn.Run(processor);

                Assert.Contains(events, e => e.EventType == ProcessorEventTypes.ErrorOccurred);
                Assert.Contains(events, e => e.EventType == ProcessorEventTypes.AuthenticationFailed);
            }
        }

        [Fact]
        public void SecondFactorSitePrintsOnceThePinIsValidated()
        {
            using (var api = new ApiStandIn("[{ \"SiteId\": 2, \"Name\": \"Secure\", \"MFAProviderId\": 1, \"Pin\": \"4321\", \"Documents\": [{ \"File\": \"letter.pdf\" }] }]"))
            {
                var processor = new SmartPrintProcessor();
                var events = ApiStandIn.Run(processor);
                // The first pass stops at the site's second factor and reports
                // AuthenticationFailed without an error, and SelectedSite keeps the site, whose
                // MFAProviderId 1 in the JSON is read as MFAProviderType.Email.
                Assert.Contains(events, e => e.EventType == ProcessorEventTypes.AuthenticationFailed);
                Assert.DoesNotContain(events, e => e.EventType == ProcessorEventTypes.ErrorOccurred);
                Assert.Equal(MFAProviderType.Email, processor.SelectedSite.MFAProviderId);

                var client = new SmartPrintApiClient();
                // The authenticator comes from the stored token (a1 in AcceptedToken) and is sent
                // back as MFAAuthenticationData.
                string authenticator = SmartPrintApiClient.AuthToken.Authenticator;
                // A wrong PIN gives false rather than an exception; the site's own PIN, 4321,
                // gives true.
                Assert.False(client.MfaSiteAuthentication(new MFAValidateData() { Pin = "0000", Provider = MFAProviderType.Email, MFAAuthenticationData = authenticator }));
                Assert.True(client.MfaSiteAuthentication(new MFAValidateData() { Pin = "4321", Provider = MFAProviderType.Email, MFAAuthenticationData = authenticator }));

                // With the PIN validated, a second pass prints the document.
                ApiStandIn.Run(processor);
                Assert.True(api.Logged("letter.pdf Done"));
            }
        }

        [Fact]
        public void LoginStoresTheNewTokenAndWrongCredentialsKeepTheOld()
        {
            using (var api = new ApiStandIn())
            {
                SmartPrintApiClient.AuthData = "{\"access_token\":\"refused\"}";

                // A failed login surfaces as a WebException and leaves the stored token as it was.
                Assert.Throws<WebException>(() => SmartPrintApiClient.Login(ApiStandIn.User, "wrong"));
                Assert.Equal("refused", SmartPrintApiClient.AuthToken.AccessToken);

                Assert.True(SmartPrintApiClient.Login(ApiStandIn.User, ApiStandIn.Password));
                string token = SmartPrintApiClient.AuthToken.AccessToken;
                Assert.NotEqual("refused", token);

                var sites = new SmartPrintApiClient().GetSitesWithPendingItems();
                // The new token is accepted: the example queue lists two sites with pending items.
                Assert.Equal(2, sites.Count);
            }
        }
    }
}
