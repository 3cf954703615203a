/*
 * Holds two on/off flags, Schemas and Variables, that persist as child elements in the shared HMI
 * namespace. HmiSettings reads and writes this object as its nested handlers element through the
 * same IRalrovoSerializable contract.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel
{
    [SerializationGuid("AB505B66-53CE-47F0-89E5-386666AE94AB")]
    public class HmiHandlers : IRalrovoSerializable
    {
        private const string XML_NAMESPACE = "http://dev.example/shark-hmi";

        public bool Schemas { get; set; }
        public bool Variables { get; set; }

        #region IRalrovoSerializable members

        /// <summary>
        /// Gets the default XML name.
        /// </summary>
        public string DefaultName
        {
            // Matches the handlers element name that HmiSettings uses when it nests this object.
            get { return "handlers"; }
        }

        /// <summary>
        /// Gets the unique identifier of the serialization type.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Reads the element from the provided reader.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFrom(IReader reader)
		{
            // A missing schemas or variables element reads as false, not as an error.
            this.Schemas = reader.ReadValueAsElement(XML_NAMESPACE, "schemas", false);
            this.Variables = reader.ReadValueAsElement(XML_NAMESPACE, "variables", false);
        }

        /// <summary>
        /// Writes the element to the provided writer.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(IWriter writer)
        {
            // Element names must match the literals in ReadFrom, because any mismatch makes a
            // reloaded flag come back false.
            writer.WriteValueAsElement(XML_NAMESPACE, "schemas", this.Schemas);
            writer.WriteValueAsElement(XML_NAMESPACE, "variables", this.Variables);
        }

        #endregion
    }
}
