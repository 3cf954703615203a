using System;
using System.Linq;

namespace RALROVO.Bacnet.Ede.Import {

    public class UnitParser {

        public UnitParser(string txt, Model model) {
            //Sets the model and the text to the given one
            m_Model = model;
            m_Txt = txt;
            //starts the parsing
            Parse();
        }

        //private variables
        private Model m_Model;
        private string m_Txt;
        private void Parse() {
            //Splitts the string that has been given to the constructor into a string
            //This is in accordance to the guidlines
            string[] lines = m_Txt.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);
            //Get the first two lines and check if they are accurate
            string firstTwoLines = lines[0] + "\r\n" + lines[1] +"\r\n";
            // An exact match is required, including the leading '#' on both lines and CRLF
            // joining.
            if(!firstTwoLines.Equals("#Encoding of BACnet Engineering Units;\r\n#Code;Unit Text\r\n")) 
            {
                Console.Error.WriteLine("Corrupted First two lines");
                return;
            }
            //Split every element from row two (wo counting from 0) and put it into the dynamic list.
            for (int i = 2; i < lines.Length -1; i++) 
            {
                string[] subSubDevice = lines[i].Split(';');

                uint code = 0;
                //There are some files which have values without numerical entries. This is
                //to avoid that
                try 
                {
                    // A non-numeric or empty code becomes 0. A line without ';' throws on
                    // subSubDevice[1].
                    code = Convert.ToUInt32(subSubDevice[0]);
                }
                catch(FormatException){}
                var unit = new Unit(code, subSubDevice[1]);
                var existingElement = m_Model.SearchForUnit(code);
                if(existingElement != null
                        && existingElement.Description != subSubDevice[1])
                {
                    // A clash of descriptions clears all units and stops; earlier units from this
                    // file are removed too.
                    m_Model.ClearUnits(); //reset the model if the element is not matching in text info
                    return;
                }
                //Add the unit to the m_Model
                m_Model.AddUnit(unit);
            }

        }
    }
}
