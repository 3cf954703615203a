using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor
{
    /// <summary>
    /// Serves to store information about a variable.
    /// This class holds the GUID and the name of a variable.
    /// </summary>
    class ItemInfo
    {
        /// <summary>
        /// The Unique ID of the structure holding the variable.
        /// </summary>
        public Guid GUID;

        /// <summary>
        /// Gets the name of the variable.
        /// </summary>
        public string Name;

        /// <summary>
        /// Constructs a new instance of the <see cref="T:RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor.ItemInfo"/> class with the GUID and the name of the variable.
        /// </summary>
        /// <param name="guid">The GUID of the structure containing the variable.</param>
        /// <param name="name">The name of the variable.</param>
        public ItemInfo(Guid guid, string name)
        {
            // Both values are stored as given; an empty GUID or a null name is not rejected here.
            GUID = guid;
            Name = name;
        }

        /// <summary>
        /// Returns the <see cref="P:RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor.ItemInfo.Name"/> property.
        /// </summary>
        public override string ToString()
        {
            // The list box shows each item through this text, so a null name shows as an empty
            // entry.
            return Name;
        }
    }
}
