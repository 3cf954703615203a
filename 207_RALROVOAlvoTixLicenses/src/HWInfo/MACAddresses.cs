/*
 * Runs external commands to obtain network adapter listings and extracts MAC addresses from text.
 * GetIPConfigOutput runs "ipconfig /all" and GetMacFromIfconfigOutput runs getmac.sh; each
 * captures standard output, and ParseMAC splits every MAC-shaped match in such text into six
 * two-digit hex parts. The methods share no state.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace RALROVO.AlvoTix.Licenses.HWInfo
{
    partial class MACAddresses {
        
        static string GetIPConfigOutput()
        {
            using (Process pr = new Process()) {
            pr.StartInfo.UseShellExecute = false;
            pr.StartInfo.FileName = "ipconfig";
            pr.StartInfo.Arguments = "/all";
            pr.StartInfo.CreateNoWindow = true;
            pr.StartInfo.RedirectStandardOutput = true;
            pr.Start();
            // The output is read to the end before WaitForExit, so the child process cannot stall
            // on a full output pipe while this code waits for it to exit.
            string result = pr.StandardOutput.ReadToEnd();
            pr.WaitForExit();
            return result;
            }
        }
        
        static string GetMacFromIfconfigOutput()
        {
            using (Process pr = new Process()) {
            pr.StartInfo.UseShellExecute = false;
            pr.StartInfo.FileName = "getmac.sh";
            pr.StartInfo.CreateNoWindow = true;
            pr.StartInfo.RedirectStandardOutput = true;
            pr.Start();
            // The same read-then-wait order as in GetIPConfigOutput.
            string result = pr.StandardOutput.ReadToEnd();
            pr.WaitForExit();
            return result;
            }
        }

        static private string[,] ParseMAC(string ip_config_output)
        {
            // Matches five hex pairs, each followed by a space or dash, and then a sixth pair;
            // group 1 keeps all five captures and group 2 holds the last pair.
            System.Text.RegularExpressions.Regex mac_regex =
                new System.Text.RegularExpressions.Regex(
                    "(?:([0-9a-fA-F][0-9a-fA-F])[ -]){5}([0-9a-fA-F][0-9a-fA-F])",
                        RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection result = mac_regex.Matches(ip_config_output);
            if (result != null) {
                // One row per match. For example, "00-1A-2B-3C-4D-5E" fills a row with "00", "1A",
                // "2B", "3C", "4D", "5E"; any row that is not filled stays null.
                string[,] addresses = new string[result.Count, 6];
                int i = 0;
                foreach (Match tmp in result) {
                    if (tmp != null
                        && tmp.Groups.Count == 3
                        && tmp.Groups[2].Captures.Count == 1
                        && tmp.Groups[1].Captures.Count == 5) {
                        int j = 0;
                        try
                        {
                            foreach (Capture capture in tmp.Groups[1].Captures)
                            {
                                if (j < 6)
                                {
                                    addresses[i, j++] = capture.Value;
                                }
                            }
                            // After the five group-1 captures j is 5, so the sixth column receives
                            // the last pair.
                            if (j < 6)
                            {
                                addresses[i, j] = tmp.Groups[2].Captures[0].Value;
                            }
                        }
                        catch (NullReferenceException)
                        {
                            return null;
                        }
                        i++;
                    }
                }
                return addresses;
            }
            else {
                return null;
            }
        }
    }
}
