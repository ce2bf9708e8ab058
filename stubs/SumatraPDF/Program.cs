// Stand-in for the PDF printer program SumatraPDF.exe, which is Windows-only. It takes the arguments
// that DocumentPrinter builds and hands the file to CUPS with lp, mapping the print settings to lp's
// options; it exits with lp's exit code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace SumatraPDF
{
    static class Program
    {
        static int Main(string[] args)
        {
            var lpArgs = new List<string>();
            string file = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-exit-when-done":
                    case "-silent":
                    case "-print-dialog": // lp without -d prints to the default printer
                        break;
                    case "-print-to":
                        lpArgs.Add("-d");
                        lpArgs.Add(args[++i]);
                        break;
                    case "-print-settings":
                        foreach (string setting in args[++i].Split(','))
                        {
                            string option = LpOption(setting.Trim());
                            if (option != null)
                            {
                                lpArgs.Add("-o");
                                lpArgs.Add(option);
                            }
                        }
                        break;
                    default:
                        file = args[i];
                        break;
                }
            }
            lpArgs.Add("--");
            lpArgs.Add(file);

            var startInfo = new ProcessStartInfo("lp", string.Join(" ", lpArgs.Select(a => "\"" + a + "\"")));
            startInfo.UseShellExecute = false;
            using (var lp = Process.Start(startInfo))
            {
                lp.WaitForExit();
                return lp.ExitCode;
            }
        }

        static string LpOption(string setting)
        {
            if (Regex.IsMatch(setting, @"^\d+(-\d+)?$"))
                return "page-ranges=" + setting;
            if (setting.StartsWith("paper="))
                return "media=" + setting.Substring("paper=".Length);
            switch (setting)
            {
                case "color": return "print-color-mode=color";
                case "monochrome": return "print-color-mode=monochrome";
                case "simplex": return "sides=one-sided";
                case "vertical": return "sides=two-sided-long-edge";
                case "horizontal": return "sides=two-sided-short-edge";
                case "landscape": return "landscape";
                case "fit": return "fit-to-page";
                // Any other setting, such as odd, even or a copy count like 2x, is dropped here
                // without a warning, unlike SumatraPDF, which applies them.
                default: return null;
            }
        }
    }
}
