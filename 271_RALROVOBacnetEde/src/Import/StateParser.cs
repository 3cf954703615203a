using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Bacnet.Ede.Import
{
    public class StateParser {
        public StateParser(string txt, Model model) {
            //Sets the model and the text to the given one
            m_Model = model;
            m_Text = txt;
            //starts the parsing
            Parse();
        }

        private Model m_Model;
        private string m_Text;

        public void Parse() {
            //Splitts the string that has been given to the constructor into a string
            //This is in accordance to the guidlines
            string[] lines = m_Text.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);
            //Get first two lines
            string firstTwoLines = lines[0] + "\r\n" + lines[1] + "\r\n";
            //Determine if the first two lines are matching
            if(!(lines[0].Contains("State Text Reference") && lines[1].Contains("Reference Number")))
            {
                return;
            }
            //Generate all entries
            for (int i = 2; i < lines.Length; i++) 
            {
                string[] subSubDevice = lines[i].Split(';');
                // Column 0 is the reference id, kept as a string; the remaining columns are the
                // state texts, and empty ones are kept.
                string id = subSubDevice[0];
                IList<string> field = new List<string>();
                for(int j = 1; j < subSubDevice.Count(); j++) {
                    field.Add(subSubDevice[j]);
                }
                State newState = new State(id, field);
                var existingElement = m_Model.SearchForState(id);
                if(existingElement != null)
                {
                    bool isEqual = false;
                    // Despite its name, isEqual becomes true when the states differ, either in
                    // count or in any text.
                    if(newState.States.Count() != existingElement.States.Count())
                    {
                        isEqual = true;
                    }
                    if(isEqual == false)
                    {
                        for(int k = 0; k < newState.States.Count(); k++)
                        {
                            if(newState.States.ElementAt(k) != existingElement.States.ElementAt(k))
                            {
                                isEqual = true;
                                break;
                            }
                        }
                    }
                    if(isEqual == true)
                    {
                        // A mismatch clears all states and stops the import. An identical
                        // duplicate is passed on to AddStateFromData.
                        m_Model.ClearStates();  //reset the model if the element is not matching in text info
                        return;
                    }   
                }
                m_Model.AddStateFromData(id, field);
            }
        }
    }
}
