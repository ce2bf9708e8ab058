using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Windows.Forms;
using SmartPrintEngine;

namespace SmartPrint
{
    static class Program
    {
        /// <summary>
        /// Точка входа в приложение.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // args[0] is the program path, so args[1] is the first real argument; it must be
                // handled before the token check below because it may set AuthData.
                ProcessParameter(args[1]);
            }
            if (!SmartPrintApiClient.IsAuthTokenValid)
            {
                MessageBox.Show("Authentication failed. Please re-launch SmartPrint from the site.", "SmartPrint - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // No message loop is running yet, so the return is what actually ends the process.
                Application.Exit();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PrintForm());
        }

        private static void ProcessParameter(string smartPrintAppUrl)
        {
            if (string.IsNullOrEmpty(smartPrintAppUrl))
            {
                return;
            }
            // Lowercasing makes the prefix match case-insensitive; any other argument is ignored
            // silently.
            if (!smartPrintAppUrl.ToLower().StartsWith("smartprint://launcher"))
            {
                return;
            }
            try
            {
                // A malformed link makes the Uri constructor throw; the catch below logs it and
                // startup continues with the stored settings.
                var url = new Uri(smartPrintAppUrl);
                var param = System.Web.HttpUtility.ParseQueryString(url.Query);

                // ParseQueryString url-decodes values and returns null for absent keys, so
                // parameters left out of the link keep their current values.
                if (param["auth"] != null)
                {
                    SmartPrintApiClient.AuthData = param["auth"];
                }

                if (param["url"] != null)
                {
                    Uri apiUrl = null;
                    Uri currentUrl = null;
                    // Once an API base is set, a link may change it only on the same host, so no
                    // page can send the stored token elsewhere.
                    if (Uri.TryCreate(param["url"], UriKind.Absolute, out apiUrl)
                        && (!Uri.TryCreate(SmartPrintApiClient.ApiBaseUrl, UriKind.Absolute, out currentUrl)
                            || string.Equals(apiUrl.Host, currentUrl.Host, StringComparison.OrdinalIgnoreCase)))
                    {
                        SmartPrintApiClient.ApiBaseUrl = param["url"].TrimEnd('/');
                        UpdateAppSettings("ApiBaseUrl", SmartPrintApiClient.ApiBaseUrl);
                    }
                }
                if (param["debug"] != null)
                {
                    LogParameters(smartPrintAppUrl, param);
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception);
            }
        }
        private static void LogParameters(string smartPrintAppUrl, NameValueCollection param)
        {
            // Only the part before '?' is logged, so the raw query with the token never reaches
            // the log.
            var queryStart = smartPrintAppUrl.IndexOf('?');
            var launchUrl = queryStart >= 0 ? smartPrintAppUrl.Substring(0, queryStart) : smartPrintAppUrl;
            Logger.LogDebug(string.Format("Launch URL: {0}", launchUrl));
            foreach (string key in param.Keys)
            {
                var value = string.Equals(key, "auth", StringComparison.OrdinalIgnoreCase) ? "***" : param[key];
                Logger.LogDebug(string.Format("{0}: {1} ", key, value));
            }
        }

        private static void UpdateAppSettings(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The indexer returns null when the key is absent, so the setting must already
                // exist in the config file; otherwise the exception is logged and only the
                // in-memory value changes.
                config.AppSettings.Settings[key].Value = value;
                config.Save();
                // Refreshing drops the cached section, so later AppSettings reads see the saved
                // value.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }
    }
}
