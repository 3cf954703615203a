using System;
using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede.Import {
    public class SDParamsManager {
        private List<SDParamDefinition> m_List;

        public SDParamsManager(string data, Model model) {
            //Initialise the list
            m_List = new List<SDParamDefinition>();
            //And start to fill it
            CreateList(data);

            // This replaces the model's parameter list with the one built here.
            model.SDlist = this.m_List;
        }

        public void CreateList(string data) {
            //Splitting the data in order to assign values
            string[] lines = data.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < lines.Length; i++) {
                var fLine = new List<string>();

                // Each line is expected to hold "name;...;/type". Empty lines are skipped by the split;
                // a non-empty line without '/' throws IndexOutOfRange.
                string[] sublines = lines[i].Split('/');
                string parType = sublines[1];


                string[] firstLine = sublines[0].Split(';');
                for(int j = 0; j < firstLine.Length; j++) {
                    fLine.Add(firstLine[j]);
                }
                //Creating the parameter definitions
                this.m_List.Add(new SDParamDefinition(fLine[0], true, (SDParamDefinition.ParamType)Enum.Parse(typeof(SDParamDefinition.ParamType), parType)));
            }
        }

        public SDParamDefinition SearchForParam(string name) {
            //Seach for a parameter definition with a given name
            //Return null if none found, the definition if found
            foreach(var param in m_List)
            {
                // Exact ordinal comparison; the first match wins and null means not found.
                if(param.Name == name)
                {
                    return param;
                }
            }
            return null;
        }
    }
}
