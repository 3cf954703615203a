using System.Globalization;

namespace RALROVO.Bacnet.Ede
{
    /// <summary>
    /// Class which is to be used to represent the the Units
    /// </summary>
    public class Unit
    {
        //Represents the id of the Unit
        public uint Id {get;set;}
        //Represents the Description / Name of the Unit with which it is represented in the GUI
        public string Description {get;set;}
        //Constructor
        public Unit(uint id, string description)
        {
            Id = id;
            // Id is unsigned; the unit parser turns a non-numeric code into 0.
            Description = description;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Id:{0}, Description: {1}", Id, Description);
        }
    }
}
