using System;
using System.Globalization;

namespace RALROVO.Bacnet.Ede
{
    /// <summary>
    /// Class which is to be used to represent the the object types
    /// </summary>
    public class ObjType
    {
        //Code of Object Type
        public int Id {get; set;}
        //Description of the Code
        public string Description {get;set;}

        //Constructor
        public ObjType(int id, string description)
        {
            //Set id and description to the values given
            Id = id;
            // No check is made on the code, so several ObjType entries may share the same Id.
            Description = description;
        }

        //ToString used by the dynamic list
        public override string ToString()
        {
            // With Id 8 and Description "Device" this gives "Id:8, Desc:Device".
            return string.Format(CultureInfo.InvariantCulture, "Id:{0}, Desc:{1}", Id, Description);
        }

    }
}
