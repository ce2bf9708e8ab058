using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmartPrint.Tests
{
    /// <summary>
    /// What reached the CUPS printer stand-in, read with lpstat and ipptool.
    /// </summary>
    public static class Cups
    {
        /// <summary>
        /// Waits for the CUPS jobs made after the one given and returns what ipptool shows of each.
        /// </summary>
        public static List<string> PrintedJobs(int afterJob, int count)
        {
            var jobs = new List<string>();
            for (int tries = 0; tries < 100 && jobs.Count < count; tries++)
            {
                Thread.Sleep(200);
                jobs.Clear();
                int lastJob = LastJob();
                for (int job = afterJob + 1; job <= lastJob; job++)
                    jobs.Add(Run("ipptool", "-tv ipp://localhost/jobs/" + job + " get-job-attributes.test"));
            }
            return jobs;
        }

        public static int LastJob()
        {
            int last = 0;
            foreach (Match m in Regex.Matches(Run("lpstat", "-W all -o"), @"-(\d+)\s"))
                last = Math.Max(last, int.Parse(m.Groups[1].Value));
            return last;
        }

        private static string Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
