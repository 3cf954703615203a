using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede
{
    /// <summary>
    /// Class which is to be used to represent the the States
    /// </summary>
    public class State
    {
        //Represents the id of the State
        public string Id {get;set;}
        //A List of Strings which are the states
        public IList<string> States {get;set;}
        //Constructor
        public State(string id, IList<string> field)
        {
            // Copying into a new list means later changes to the caller's list do not reach this
            // State. A null field gives an empty States list.
            States = new List<string>();
            //Sets the list of State and the Id of the state to the given values
            Id = id;
            if(field != null)
            {
                for(int i = 0; i < field.Count; i ++)
                {
                    States.Add(field[i]);
                }
            }
        }
    }
}
