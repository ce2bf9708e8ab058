using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SmartPrintEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartPrint.Tests
{
    /// <summary>
    /// Runs the API stand-in on a free loopback port, on the example queue or on a queue a test
    /// writes beside it, and points SmartPrintApiClient at it.
    /// </summary>
    public sealed class ApiStandIn : IDisposable
    {
        public const string User = "printer@example.com";
        public const string Password = "secret";
        public const string AcceptedToken = "{\"access_token\":\"launch-token\",\"authenticator\":\"a1\"}";

        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public ApiStandIn(string sitesJson = null)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example");
            string queueFile = Path.Combine(folder, "queue.json");
            if (sitesJson != null)
            {
                queueFile = Path.Combine(folder, "test-queue.json");
                File.WriteAllText(queueFile, "{ \"UserName\": \"" + User + "\", \"Password\": \"" + Password
                    + "\", \"AcceptedTokens\": [\"launch-token\"], \"Sites\": " + sitesJson + " }");
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var started = new ManualResetEventSlim();
            var startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartPrintApi.exe"), port, queueFile));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            _process = new Process() { StartInfo = startInfo };
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_lines) _lines.Add(e.Data);
                started.Set();
            };
            _process.Start();
            _process.BeginOutputReadLine();
            Assert.True(started.Wait(20000), "the API stand-in did not start");

            SmartPrintApiClient.ApiBaseUrl = "http://127.0.0.1:" + port;
            SmartPrintApiClient.AuthData = AcceptedToken;
        }

        /// <summary>
        /// Whether the stand-in wrote a line holding the text; its output reaches the test a little
        /// after the call it tells of, so this waits for it a while.
        /// </summary>
        public bool Logged(string text)
        {
            for (int tries = 0; tries < 50; tries++)
            {
                lock (_lines)
                {
                    if (_lines.Any(line => line != null && line.Contains(text)))
                        return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        /// <summary>
        /// One pass of the processor as a window drives it: Start(), then every event it published.
        /// </summary>
        public static List<ProcessorEvent> Run(SmartPrintProcessor processor)
        {
            processor.Start();
            processor.Stop();
            var events = new List<ProcessorEvent>();
            ProcessorEvent evt;
            while ((evt = processor.NextEvent) != null)
                events.Add(evt);
            return events;
        }
    }
}
