using System;
using System.Linq;

namespace RALROVO.Bacnet.Ede.Import
{
    public class ObjTypeParser {
        public ObjTypeParser(string txt, Model model) {
            //Sets the model and the text to the given one
            m_Model = model;
            m_Txt = txt;
            //starts the parsing
            Parse();
        }

        private Model m_Model;
        private string m_Txt;

        public void Parse() {
            //Splitts the string that has been given to the constructor into a string
            //This is in accordance to the guidlines
            string[] lines = m_Txt.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);
            //Reconstruct the first two lines for later use
            string firstTwoLines = lines[0] + "\r\n" + lines[1] +"\r\n";
            //This is the original order of code -> desc
            if( !firstTwoLines.Equals("Encoding of BACnet Object Types;\r\nObject Type;Code\r\n")
                    && !firstTwoLines.Equals("Encoding of BACnet Object Types;\r\nCode;Object Type;\r\n")  )
            {
                return;
            }
            int flip = 0;
            //Split the second line at the Colon character to determine, which on is description and code
            //and reconstruct the formatting of the first two lines
            string[] descrLine = lines[1].Split(';');
            // flip selects the column order: 0 means code first, 1 means the description comes
            // first.
            if(descrLine[1].Contains("Code"))
            {
                //reversed order
                firstTwoLines = lines[0] + "\r\n" + descrLine[1] + ";" + descrLine[0] + "\r\n";
                flip = 1;
            }
            //Split every element from row three and put it into the dynamic list.
            //StringSplitOptions.RemoveEmptyEntries also prevents Exceptions when there
            //are empty lines
            for (int i = 2; i < lines.Length; i++) 
            {
                // RemoveEmptyEntries also moves columns left, so an empty first field puts the
                // description into the code slot.
                string[] subSubDevice = lines[i].Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                if(subSubDevice == null || subSubDevice.Length < 2)
                {
                    // Only one non-empty field remains for a single-value line, so
                    // such a line is skipped.
                    continue;
                }
                int code = 0;
                //There are some files which have values without numerical entries. This is
                //to avoid that
                try
                {
                    // A row with a non-numeric code is skipped.
                    code = Convert.ToInt32(subSubDevice[flip]);
                }
                catch(FormatException){ continue; }




                var existingElement = m_Model.SearchForObjType(code);
                if( existingElement != null                             //if an element with the id exists
                        && existingElement.Description != subSubDevice[1-flip]  //and the desc are not matching
                )
                {
                    // A code already present with a different description clears every object type
                    // and stops, so earlier rows from this file are lost as well.
                    m_Model.clearObjTypes(); //reset the model if the element is not matching in text info
                    return;
                }
                //add to the model. Flip is because some files have a flipped order
                m_Model.AddObjTypeFromData(code, subSubDevice[1 - flip]);
            }
        }
    }
}
