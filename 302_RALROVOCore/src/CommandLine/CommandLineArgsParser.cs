/*
 * Turns a command line of --name value pairs into a flat string array. ParseFullCmdLine finds
 * every -- outside double quotes and cuts the line into one piece per --. SplitArgument then
 * splits each piece at its first unquoted space into name and value. ReadArgumentsFile strips
 * comments and blank space from an arguments file and joins it into one line of the form
 * ParseFullCmdLine expects.
 */
namespace RALROVO.Core.CommandLine
{
    #region .net

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    #endregion

    public static class CommandLineArgsParser
    {
        private const string Quotes = "\"\"";

        /// <param name="argument">
        ///    Argument without -- at the begin
        /// </param>
        private static string[] SplitArgument(string argument)
        {
            // A tab as the starting prev means the first character never counts as escaped.
            char prev = '\x09';
            bool inQuotes = false;
            for (int o = 0; o < argument.Length; o++)
            {
                // A quote preceded by a backslash does not toggle quoting, so \" stays inside a
                // value.
                if (argument[o] == '"' && prev != '\\')
                {
                    if (!inQuotes)
                    {
                        inQuotes = true;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }

                if (argument[o] == ' ' && !inQuotes)
                {
                    // The piece still begins with -- when it comes from ParseFullCmdLine. Example:
                    // --in  a b gives {"--in", "a b"}; only the spaces before the value are
                    // removed, and quotes are kept.
                    string parameter = argument.Substring(0, o);
                    string value = argument.Substring(o + 1).TrimStart();
                    return new[] { parameter, value };
                }

                prev = argument[o];
            }

            // No unquoted space means a bare switch; the caller then keeps the whole piece as one
            // entry.
            return null;
        }

        /// <summary>
        ///    Read .args file, remove comments, white characters, combine to single line
        /// </summary>
        public static string ReadArgumentsFile(string argumentsFile)
        {
            var content = File.ReadAllText(argumentsFile); // Read all file contents
            char[] separators = new[] { '\x0D', '\x0A' };
            // CR and LF both split, so CRLF and LF files behave alike, and blank lines vanish
            // through RemoveEmptyEntries.
            var lines = content.Split(separators, StringSplitOptions.RemoveEmptyEntries); // Split it to lines

            var argBuilder = new StringBuilder(content.Length);
            char[] whitespaces = new char[] { ' ', '\t' };
            
            foreach (var line in lines)
            {
                var l = line;

                // Only the last # is checked. It is kept if a double quote follows it on the line,
                // so --a x # note becomes --a x, but a # before a closing quote survives.
                var comm = l.LastIndexOf('#');

                // Remove comments
                if (comm >= 0 && l.IndexOf('"', comm) == -1)
                {
                    l = l.Remove(comm);
                }

                // Remove white characters from beginning of line
                while (l.StartsWith(" ") || l.StartsWith("\t"))
                {
                    l = l.TrimStart(whitespaces);
                }

                while (l.EndsWith(" ") || l.EndsWith("\t"))
                {
                    l = l.TrimEnd(whitespaces);
                }

                // Each line is followed by one space, so lines join into a single space-separated
                // string with a trailing space. A line left empty after trimming still adds a
                // space.
                argBuilder.AppendFormat("{0} ", l);
            }

            return argBuilder.ToString();
        }

        /// <summary>
        ///    Split full command line from console (including path to application as first argument if applicable)
        /// </summary>
        /// <param name="cmdLine"> Command line string </param>
        public static string[] ParseFullCmdLine(string cmdLine)
        {
            var dashStart = new List<int>();

            char prev = '\x09';
            bool inQuotes = false;
            for (int i = 0; i < cmdLine.Length; i++)
            {
                if (cmdLine[i] == '"' && prev != '\\')
                {
                    if (!inQuotes)
                    {
                        inQuotes = true;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }

                if (!inQuotes)
                {
                    // IndexOf limited to two characters tests for -- starting exactly at i. The
                    // i++ skips the second dash so it cannot start another match.
                    if (i + 1 < cmdLine.Length && cmdLine.IndexOf("--", i, 2) == i)
                    {
                        dashStart.Add(i++);
                    }
                }

                prev = cmdLine[i];
            }

            var partOfArgs = new List<string>(dashStart.Count);
            for (int i = 0; i < dashStart.Count; i++)
            {
                string singleArg = null;
                if (i + 1 < dashStart.Count)
                {
                    // A piece runs up to the next unquoted --. Anything before the first -- (such
                    // as the application path) is dropped. Example: app.exe --in a.txt --verbose
                    // gives {"--in", "a.txt", "--verbose"}.
                    singleArg = cmdLine.Substring(dashStart[i], dashStart[i + 1] - dashStart[i]).TrimEnd();
                }
                else
                {
                    singleArg = cmdLine.Substring(dashStart[i]).TrimEnd();
                }

                var splitted = SplitArgument(singleArg);
                if (splitted != null)
                {
                    partOfArgs.AddRange(splitted);
                }
                else
                {
                    partOfArgs.Add(singleArg);
                }
            }
            return partOfArgs.ToArray();
        }
    }
}
