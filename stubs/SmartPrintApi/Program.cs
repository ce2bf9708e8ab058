// Stand-in for the site's print-queue web API, a server that can't be had here. Started as
// `mono SmartPrintApi.exe <port> <queue file>`, it listens on 127.0.0.1 only, serves the calls that
// SmartPrintApiClient makes from the queue the JSON file describes, keeps their state in memory and
// writes one line to stdout for each call and its outcome.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using SmartPrintEngine;

namespace SmartPrintApi
{
    class Document
    {
        public string File { get; set; }
        /// <summary>For how many more downloads the file is still being converted.</summary>
        public int Converting { get; set; }
        [JsonIgnore]
        public PrintQueueItem Item { get; set; }
    }

    class Site
    {
        public long SiteId { get; set; }
        public string Name { get; set; }
        public MFAProviderType MFAProviderId { get; set; }
        public string Pin { get; set; }
        public List<Document> Documents { get; set; } = new List<Document>();

        public IEnumerable<Document> Pending
        {
            get { return Documents.Where(d => d.Item.Status == PrintQueueItemStatus.Pending); }
        }
    }

    class Queue
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public HashSet<string> AcceptedTokens { get; set; } = new HashSet<string>();
        public List<Site> Sites { get; set; } = new List<Site>();
    }

    class Response
    {
        public int Status = 200;
        public string Body = "";
        public byte[] Bytes;
        public string Header;
        public string Note = "";
    }

    static class Program
    {
        static Queue _queue;
        static string _folder;
        /// <summary>The sites whose second factor each bearer token has validated.</summary>
        static readonly Dictionary<string, HashSet<long>> _validated = new Dictionary<string, HashSet<long>>();

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            _folder = Path.GetDirectoryName(Path.GetFullPath(args[1]));
            _queue = JsonConvert.DeserializeObject<Queue>(File.ReadAllText(args[1]));

            long id = 0;
            foreach (var site in _queue.Sites)
            {
                foreach (var document in site.Documents)
                {
                    id++;
                    document.Item = new PrintQueueItem()
                    {
                        PrintQueueId = id,
                        SiteId = site.SiteId,
                        FileId = 1000 + id,
                        FileName = Path.GetFileName(document.File),
                        Status = PrintQueueItemStatus.Pending,
                        ViewToken = Guid.NewGuid().ToString("N"),
                        Printable = DocumentPrinter.Supports(Path.GetExtension(document.File)),
                    };
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                Response response;
                try
                {
                    response = Handle(request);
                }
                catch (Exception ex)
                {
                    response = new Response() { Status = 500, Note = ex.Message };
                }

                Console.WriteLine("{0} {1} -> {2} {3}", request.HttpMethod, request.Url.PathAndQuery, response.Status, response.Note);
                context.Response.StatusCode = response.Status;
                if (response.Header != null)
                {
                    var header = response.Header.Split(':');
                    context.Response.Headers[header[0]] = header[1];
                }
                byte[] bytes = response.Bytes ?? Encoding.UTF8.GetBytes(response.Body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static Response Handle(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;

            if (route == "POST /api/client/login")
            {
                var form = HttpUtility.ParseQueryString(body);
                if (form["username"] != _queue.UserName || form["password"] != _queue.Password)
                    return new Response() { Status = 400, Body = "{\"error\":\"invalid_grant\"}", Note = "wrong credentials" };
                var token = new AuthToken()
                {
                    AccessToken = Guid.NewGuid().ToString("N"),
                    SessionState = Guid.NewGuid().ToString("N"),
                    Authenticator = Guid.NewGuid().ToString("N"),
                };
                _queue.AcceptedTokens.Add(token.AccessToken);
                return new Response() { Body = JsonConvert.SerializeObject(token), Note = "token issued" };
            }

            // The client sends no bearer token with the download: the view and client tokens stand for it.
            Match match;
            if ((match = Regex.Match(route, @"^GET /v1/sites/(\d+)/print-queues/files/(\d+)/binaries$")).Success)
            {
                var document = FindSite(match)?.Documents.FirstOrDefault(d => d.Item.FileId == long.Parse(match.Groups[2].Value));
                if (document == null)
                    return new Response() { Status = 404, Note = "no such file" };
                if (document.Item.ClientToken == null || request.QueryString["viewToken"] != document.Item.ViewToken
                    || request.QueryString["clientToken"] != document.Item.ClientToken)
                    return new Response() { Status = 403, Note = "tokens do not match" };
                var response = new Response() { Bytes = File.ReadAllBytes(Path.Combine(_folder, document.File)), Note = document.Item.FileName };
                if (document.Converting > 0)
                {
                    document.Converting--;
                    response.Header = "X-BravaNor-ConversionInProgress:true";
                    response.Note += " converting";
                }
                return response;
            }

            string authorization = request.Headers["Authorization"] ?? "";
            string bearer = authorization.StartsWith("Bearer ") ? authorization.Substring("Bearer ".Length) : null;
            if (bearer == null || !_queue.AcceptedTokens.Contains(bearer))
                return new Response() { Status = 401, Note = "token refused" };

            if (route == "GET /v1/my-print-queues/sites")
            {
                var sites = _queue.Sites.Where(s => s.Pending.Any()).Select(s => new PrintQueueSiteInfo()
                {
                    SiteId = s.SiteId,
                    Name = s.Name,
                    PendingCount = s.Pending.Count(),
                    MFAProviderId = s.MFAProviderId,
                }).ToList();
                return new Response() { Body = JsonConvert.SerializeObject(sites), Note = sites.Count + " site(s)" };
            }

            if ((match = Regex.Match(route, @"^GET /v1/sites/(\d+)/print-queues/next$")).Success)
            {
                var site = FindSite(match);
                if (site == null)
                    return new Response() { Status = 404, Note = "no such site" };
                if (site.MFAProviderId != MFAProviderType.None && !IsValidated(bearer, site))
                    return new Response() { Status = 401, Header = "X-BravaNor-MFA-RequiresOneOf:" + site.MFAProviderId, Note = "second factor required" };
                var document = site.Pending.FirstOrDefault();
                if (document == null)
                    return new Response() { Note = "none pending" };
                document.Item.ClientToken = request.QueryString["clientToken"];
                document.Item.PendingCount = site.Pending.Count() - 1;
                return new Response() { Body = JsonConvert.SerializeObject(document.Item), Note = document.Item.FileName };
            }

            if ((match = Regex.Match(route, @"^PUT /v1/sites/(\d+)/print-queues/(\d+)$")).Success)
            {
                var document = FindSite(match)?.Documents.FirstOrDefault(d => d.Item.PrintQueueId == long.Parse(match.Groups[2].Value));
                if (document == null)
                    return new Response() { Status = 404, Note = "no such item" };
                var status = JsonConvert.DeserializeObject<SetStatusRequest>(body).Status;
                document.Item.Status = status;
                if (status == PrintQueueItemStatus.Pending)
                    document.Item.ClientToken = null;
                return new Response() { Note = document.Item.FileName + " " + status };
            }

            if (route == "PUT /v1/mfa/validateForSession")
            {
                var data = JsonConvert.DeserializeObject<MFAValidateData>(body);
                var site = _queue.Sites.FirstOrDefault(s => s.MFAProviderId != MFAProviderType.None
                    && s.MFAProviderId == data.Provider && s.Pin == data.Pin);
                if (site == null)
                    return new Response() { Body = "false", Note = "PIN refused" };
                if (!_validated.ContainsKey(bearer))
                    _validated[bearer] = new HashSet<long>();
                _validated[bearer].Add(site.SiteId);
                return new Response() { Body = "true", Note = "session validated for site " + site.SiteId };
            }

            return new Response() { Status = 404, Note = "no such call" };
        }

        static Site FindSite(Match match)
        {
            long siteId = long.Parse(match.Groups[1].Value);
            return _queue.Sites.FirstOrDefault(s => s.SiteId == siteId);
        }

        static bool IsValidated(string bearer, Site site)
        {
            HashSet<long> sites;
            return _validated.TryGetValue(bearer, out sites) && sites.Contains(site.SiteId);
        }
    }
}
