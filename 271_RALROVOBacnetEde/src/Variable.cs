using System.Collections.Generic;



namespace RALROVO.Bacnet.Ede {
    /// <summary>
    /// A variable which is a sub device of a device.
    /// Variables are gathered in a list
    /// </summary>
    public class Variable {

        //State of the current Variable, also managed in Model
        public State State {
            get;
            set;
        }
        //Unit of the Variable can be null as it's not mandatory
        public Unit Unit {
            get;
            set;
        }
        //Dictionary of the Paramaters, is filled in the GUI
        public Dictionary<string, SDParameter> Params {
            get;
            private set;
        }

        //Constructor
        public Variable(Unit unit, State state) {
            //Sets Unit and State to the values that are given
            Unit = unit;
            // Unit may be null, since a unit is optional; State is not checked either.
            State = state;
            //Initializes the dictionary
            this.Params = new Dictionary<string, SDParameter>();
        }

        //Adds a parameter to the dictionary the ParameterName is used
        //as the key of the dictionary
        public void AddParameter(SDParameter parameter) {
            // The key is the definition name, so adding a second parameter with the same name
            // replaces the first instead of throwing. Definition must be set beforehand.
            this.Params[parameter.Definition.Name] = parameter;
        }
    }
}
