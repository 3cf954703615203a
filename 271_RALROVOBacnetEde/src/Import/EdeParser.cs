using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace RALROVO.Bacnet.Ede.Import
{
    public partial class EdeParser {
        private string m_MandatoryRow; // Enthält die Mandatory/Optional Reihe
        private string m_DescriptionRow; // Enthält die Zeile mit den Beschreibungen der Spalten
        private string m_ProjectName; // Enthält den Projektnamen

        private string m_Text; //Text was to be parsed
        private int m_Rows; //How many rows this text is
        private Model m_Model; 

        /// <summary>
        /// Not filled in any shown path.
        /// </summary>
        private List<string> m_ListOfDevices = new List<string> (); //To check if a device name has been used as requested

        //constructor
        public EdeParser(string text, Model model)
        {
            m_Text = text;
            m_Model = model;
            // Row count here comes from the semicolon count divided by 15, not from line breaks.
            m_Rows = getNumberOfRows(text);

            CreateData(text);
        }

        //Calculate number of rows
        public int getNumberOfRows(string str)
        {
            int i = 0,
            r = 0;
            // The scan starts at index 1, so a semicolon at index 0 is never counted. For example,
            // 45 semicolons give 3 rows.
            while (i < str.Length-1)
            {
                i++;
                if (str.ElementAt(i) == ';') {r++;}
            }
            // Integer division drops the remainder, so 44 semicolons give 2.
            return r/15;
        }

        public void CreateData(string str)
        {
            // The text is split at the first three '#'. Part 1 is the header block, part 2 the mandatory row
            // and part 3 the column names plus data. A '#' inside a data value stays in part 3.
            string[] DevicePart = str.Split(new char[] { '#' }, 4);

            // Runs before ProcessDataPart and sets m_ProjectName, which is copied to the model at
            // the end.
            ProcessFirstPart(DevicePart[1]);

            m_MandatoryRow = "#" + DevicePart[2];

            ProcessDataPart(DevicePart[3], DevicePart[2]);

            m_Model.ProjectName = m_ProjectName;
        }

        //Parsing
        public void ProcessFirstPart(string str)
        {
            int rows = getNumberOfRows(str);

            string[] subDevArray = new string[rows];
            subDevArray = str.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Line i+1 is read because line 0 is the rest of the "#Engineering-Data-Exchange"
            // line. Fewer lines than rows throws IndexOutOfRange.
            for(int i = 0; i < rows; i++) {
                string[] Assignments = subDevArray[i+1].Split(';');

                if (Assignments[0].Contains("PROJECT_NAME")) {
                    m_ProjectName = Assignments[1];
                } else if (Assignments[0].Contains("VERSION_OF_REFERENCEFILE") && Assignments[1] != "") {
                    try
                    {
                        // double.Parse uses the invariant culture, so the decimal separator is a dot
                        // on every machine.
                        m_Model.VersionOfReference = double.Parse(Assignments[1], CultureInfo.InvariantCulture);
                    }
                    catch(FormatException)
                    {
                        throw;
                    }

                }
            }
        }

        public void ProcessDataPart(string str, string mandator)
        {

            int rows = getNumberOfRows(str);    //How many rows does this array have
            string[] dev = new string[rows];    //Create a new array with this number of rows
            // Split gives an array of its own, so the array allocated on the line above is
            // discarded.
            dev = str.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);

            // Line 0 of this part holds the column names, which become SDNames for each row.
            m_DescriptionRow = "#" + dev[0] + "\r\n";

            for (int i = 0; i < dev.Length-1; i++)
            {
                // Blank lines are skipped, so a trailing newline produces no empty row.
                if ((dev[i+1]).Count() != 0) 
                {
                    string[] Assignments = dev[i+1].Split(';');

                    string[] MandatoryAssignments = mandator.Split(';');

                    // string.Replace returns a new string, so this line leaves dev[0] unchanged.
                    dev[0].Replace("  ", string.Empty);
                    string[] SDNames = dev[0].Split(';');
                    ProcessRow(Assignments, SDNames, MandatoryAssignments);
                }
            }
        }
    }
}
