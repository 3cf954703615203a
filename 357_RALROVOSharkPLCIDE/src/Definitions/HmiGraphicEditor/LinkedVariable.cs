using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Represents a HMI Object link to a variable.
    /// </summary>
    public class LinkedVariable : ILinkedVariable
    {
        /// <summary>
        /// Gets or sets the name of the <see cref="LinkedVariable"/>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="PropertyDefinition"/> to which this <see cref="LinkedVariable"/> is assigned.
        /// </summary>
        public PropertyDefinitionBase Property { get; set; }

        /// <summary>
        /// Indicates wether this <see cref="LinkedVariable"/> writes the value to the PLC.
        /// </summary>
        public bool IsWrite { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="HmiLinkBase"/> to which this <see cref="LinkedVariable"/> belongs.
        /// </summary>
        public HmiLinkBase HmiLinkBase { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="System.Uri"/> the variable is linked to.
        /// </summary>
        public System.Uri Uri { get; set; }

        public HmiOffsetData OffsetData { get; set; }

        public uint HistoryId { get; set; }

        /// <summary>
        /// Uses the property's own name as the link name; property must not be null here, because
        /// its Name is read before the other constructor runs.
        /// </summary>
        public LinkedVariable(PropertyDefinitionBase property, HmiLinkBase link, bool isWrite = false)
          :
          this(property, property.Name, link, isWrite)
        {
        }

        /// <summary>
        /// Stores the arguments as given, with no null checks; Uri, OffsetData and HistoryId stay
        /// at their defaults until set.
        /// </summary>
        public LinkedVariable(PropertyDefinitionBase property, String name, HmiLinkBase link, bool isWrite = false)
        {
            this.Name = name;
            this.Property = property;
            this.HmiLinkBase = link;
            this.IsWrite = isWrite;
        }
    }
}
