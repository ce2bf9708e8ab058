/*
 * Feeds launch links to the application's non-public Program.ProcessParameter and checks what they
 * change: the stored auth JSON, the ApiBaseUrl saved in a config file and the debug log. Each call
 * runs in a new application domain whose configuration file is a temporary copy of
 * SmartPrint.exe.config. Saved settings therefore land in the copy, which is read back after the
 * domain is unloaded and then deleted, and the shipped config keeps its value.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using SmartPrintEngine;
using Xunit;

namespace SmartPrint.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchLinkStoresTokenAndApiBaseAndLogsWithAuthMasked()
        {
            string token = Guid.NewGuid().ToString("N");
            string json = "{\"access_token\":\"" + token + "\"}";

            // The auth JSON is URL-escaped inside the query, and the url value ends in a slash so
            // the saved form can be checked.
            string apiBase = Launch("smartprint://launcher?auth=" + Uri.EscapeDataString(json) + "&url=http://127.0.0.1:5999/&debug=1");

            Assert.Equal(json, SmartPrintApiClient.AuthData);
            Assert.Equal("http://127.0.0.1:5999", apiBase);
            string log = File.ReadAllText(Logger.LogFilename);
            // The logged link ends right after the host, so the query that carries the token is
            // not written on that line, and the auth value appears only masked.
            Assert.Contains("DEBUG - Launch URL: smartprint://launcher" + Environment.NewLine, log);
            Assert.Contains("DEBUG - auth: ***", log);
            Assert.DoesNotContain(token, log);
        }

        [Fact]
        public void LinkOfAnotherSchemeChangesNothing()
        {
            const string kept = "{\"access_token\":\"kept\"}";
            SmartPrintApiClient.AuthData = kept;

            string apiBase = Launch("https://launcher?auth=%7B%7D&url=http://127.0.0.1:5999&debug=1");

            Assert.Equal(kept, SmartPrintApiClient.AuthData);
            // A link whose scheme is https is ignored, so the copy still holds the value from the
            // shipped config in the base directory.
            Assert.Equal(ApiBaseUrlIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartPrint.exe.config")), apiBase);
        }

        [Fact]
        public void LinkToAnotherHostKeepsTheSavedApiBase()
        {
            string apiBase = Launch("smartprint://launcher?url=http://127.0.0.1:5999/v2", "smartprint://launcher?url=http://elsewhere.example/");

            Assert.Equal("http://127.0.0.1:5999/v2", apiBase);
        }

        /// <summary>
        /// Runs Program.ProcessParameter on each link, as Main does, in an application domain whose
        /// config file is a scratch copy of SmartPrint.exe.config; returns the ApiBaseUrl it then holds.
        /// </summary>
        private static string Launch(params string[] links)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.Copy(Path.Combine(baseDir, "SmartPrint.exe.config"), config);
            try
            {
                // An application domain's configuration file is fixed when the domain is created,
                // so each run needs its own domain to read and write its own copy.
                var domain = AppDomain.CreateDomain("SmartPrint", null, new AppDomainSetup() { ApplicationBase = baseDir, ConfigurationFile = config });
                domain.SetData("links", links);
                domain.DoCallBack(ProcessParameter);
                AppDomain.Unload(domain);
                return ApiBaseUrlIn(config);
            }
            finally
            {
                // The copy is deleted in finally even if the callback throws.
                File.Delete(config);
            }
        }

        private static string ApiBaseUrlIn(string config)
        {
            var map = new ExeConfigurationFileMap() { ExeConfigFilename = config };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings["ApiBaseUrl"].Value;
        }

        /// <summary>
        /// Runs inside the new domain, so it is static and takes the links from domain data instead
        /// of a closure; reflection reaches ProcessParameter, which is non-public, through the
        /// assembly that holds PrintForm.
        /// </summary>
        private static void ProcessParameter()
        {
            foreach (string link in (string[])AppDomain.CurrentDomain.GetData("links"))
                typeof(PrintForm).Assembly.GetType("SmartPrint.Program")
                    .GetMethod("ProcessParameter", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { link });
        }
    }
}
