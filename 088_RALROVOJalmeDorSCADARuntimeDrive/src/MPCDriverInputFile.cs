/*
 * Reads one text file, matches a regular expression against its whole content and stores the
 * number captured by the first group in a named variable of a VariablesStorage. FileName,
 * ReadingRegex and the semicolon-separated variable name are settings that Read uses on each call.
 * ParseStringValue turns the captured text into a double, and variables that get no value are
 * reported through Trace.
 */
using System;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Text.RegularExpressions;
using System.IO;

using System.Diagnostics;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCDriverInputFile
    {
        private string m_FileName;
        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        private string m_ReadingRegex;
        public string ReadingRegex
        {
            get { return m_ReadingRegex; }
            set { m_ReadingRegex = value; }
        }

        /// <summary>
        /// Filled only through the ReadingRegexVariables setter, which adds at most one name, so
        /// this list never holds more than one entry.
        /// </summary>
        private List<string> m_ReadingRegexVariables;
        public string ReadingRegexVariables
        {
            get
            {
                String buffer = "";
                for (int i = 0; i < m_ReadingRegexVariables.Count; i++)
                {
                    buffer += m_ReadingRegexVariables[i] + (i < m_ReadingRegexVariables.Count - 1 ? ";" : "");
                }
                return buffer;
            }
            // Keeps only the text before the first semicolon: 'SW.inp1;' and 'SW.inp1;SW.inp2'
            // both leave the single entry 'SW.inp1'. A null value throws when Split is called.
            set
            {
                m_ReadingRegexVariables.Clear();
                string[] lines = value.Split(';');
                if (lines.Length > 0)
                    m_ReadingRegexVariables.Add(lines[0]);                
                
            }
        }

        /// <summary>
        /// The default pattern (.*) captures the first line of the file into group 1, because .
        /// does not match a newline: a file holding 12.5, a newline and 7 yields 12.5.
        /// </summary>
        public MPCDriverInputFile():base()
        {
            m_ReadingRegexVariables = new List<string>();
            m_ReadingRegex = @"(.*)";
            m_FileName = "unknown";
        }

        /// <summary>
        /// Returns false only when an existing file cannot be opened or read; every other outcome,
        /// including a missing file, a failed match or an invalid pattern, returns true.
        /// </summary>
        public bool Read(VariablesStorage vStorage)
        {
            string buffer = "";

            // A missing file is not an error: buffer stays empty, the default pattern then
            // captures an empty string, parsing gives NaN and the variable is logged as not set.
            if (File.Exists(m_FileName))
            {
                try
                {
                    // FileShare.Read lets other readers open the file meanwhile, but the open
                    // throws, and Read returns false, while another handle already holds the file
                    // for writing.
                    using (StreamReader streamReader = new StreamReader(new FileStream(m_FileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        buffer = streamReader.ReadToEnd();
                    }
                }
                catch
                {
                    return false;
                }
            }
           
            try
            {                              
                Regex regEx = new Regex(m_ReadingRegex);
                Match m = regEx.Match(buffer);
                // Starts as a copy of the names; a name is removed once its variable has been set,
                // so what remains is reported.
                List<string> missingValues = new List<string>(m_ReadingRegexVariables);

                for (int i = 0; i < m.Groups.Count && i < m_ReadingRegexVariables.Count; i++)
                {
                    string varName = m_ReadingRegexVariables[i];
                    VariableItem var = MPCDriverImplementation.FindVariable(vStorage, varName);
                    if (var != null)
                    {
                        // Group 0 is the whole match, so a value needs a pattern with at least one
                        // capturing group; the first capture of group 1 is the text parsed.
                        if (m.Groups.Count > 1 && m.Groups[1].Captures.Count > 0)
                        {
                            double valueReadFromFile = ParseStringValue(m.Groups[1].Captures[0].Value);
                            // An unparseable capture leaves the variable untouched and its name in
                            // missingValues.
                            if (!Double.IsNaN(valueReadFromFile))
                            {
                                var.EngineVariable.SetDoubleValue(valueReadFromFile, ValueAttributes.NowAndGood);
                                var.EngineVariable.CommitValue(true, true);
                                missingValues.Remove(varName);
                            }                                
                        }
                    }
                }
                if (missingValues.Count > 0)
                {
                    string logMessage = string.Format("9MPC Driver error: Variable \"{0}\" was not set\ndata are\n\"{1}\"", missingValues[0], buffer);
                    System.Diagnostics.Trace.WriteLine(logMessage, "MPC Driver");
                }

                //for rest of the variables that were not read from the file
                foreach (string varName in missingValues)
                {
                    VariableItem var = MPCDriverImplementation.FindVariable(vStorage, varName);
                }                
            }
            catch (Exception e)
            {
                // An invalid pattern makes the Regex constructor throw ArgumentException, which
                // lands here and is only logged together with the file content.
                string logMessage = string.Format("9MPC Driver error: {0}\ndata:{1}", e.ToString(), buffer);
                System.Diagnostics.Trace.WriteLine(logMessage, "MPC Driver");
            }
            return true;
        }

        /// <summary>
        /// Tries three spellings in turn and returns NaN if none parses. For '3,25' the first two
        /// attempts fail under the invariant culture, and the third, with the comma replaced by a
        /// dot, gives 3.25.
        /// </summary>
        private double ParseStringValue(string text)
        {
            double d = double.NaN;

            if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                if (!double.TryParse(text.Replace('.', ','), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                    if (!double.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                    {
                        return double.NaN;
                    }
            return d;
        }

        public override string ToString()
        {
            return m_FileName;
        }

        public MPCDriverInputFile Clone()
        {
            MPCDriverInputFile ifl = new MPCDriverInputFile();
            ifl.FileName = this.FileName;
            ifl.ReadingRegex = this.ReadingRegex;
            ifl.ReadingRegexVariables = this.ReadingRegexVariables;
            return ifl;
        }


        /// <summary>
        /// Removes the first two characters (the prefix) of a variable name
        /// </summary>
        public static string TruncateVariablePrefix(string variableWithPrefix)
        { 
            // Strings shorter than two characters make Substring throw
            // ArgumentOutOfRangeException.
            return variableWithPrefix.Substring(2);
        }

    }
}
