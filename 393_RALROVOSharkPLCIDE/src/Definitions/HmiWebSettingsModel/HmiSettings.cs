/*
 * Holds the HMI project settings (culture, default user, nested capabilities and handlers, and a
 * list of file names) and round-trips them as XML through the RALROVO serializer. Export wraps the
 * stream in a RalrovoXmlSerializer and writes this object as the root element, which then calls
 * WriteTo. ReadFrom fills every property, using defaults for the culture and user and removing
 * duplicate file names. On write, each optional part is emitted only when it is non-null.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel
{
    /// <summary>
    /// Encapsulates handling of HMI project settings.
    /// </summary>
    [SerializationGuid("CDA34769-9070-4CA8-9F65-30A6C104D8F1")]
    public class HmiSettings : IRalrovoSerializable
    {
        #region private fields and constants

        /// <summary>
        /// This namespace is shared with HmiCapabilities and HmiHandlers, so the whole settings
        /// document uses one namespace.
        /// </summary>
        private const string XML_NAMESPACE = "http://dev.example/shark-hmi";

        private const string XML_ELEMENT_Culture = "culture";

        private const string XML_ELEMENT_DefaultUser = "defaultUser";

        /// <summary>
        /// These two element names match the DefaultName values of HmiCapabilities and HmiHandlers.
        /// </summary>
        private const string XML_ELEMENT_Capabilities = "capabilities";
        private const string XML_ELEMENT_Handlers = "handlers";

        private const string XML_ELEMENT_Files = "files";
        private const string XML_ELEMENT_Files_item = "file";

        #endregion

        #region public members

        /// <summary>
        /// Gets or sets the requested culture
        /// </summary>
        public string Culture { get; set; }

        public string DefaultUser { get; set; }
        public HmiCapabilities Capabilities { get; set; }
        public HmiHandlers Handlers { get; set; }

        /// <summary>
        /// After ReadFrom this holds an array with no duplicates, and it stays null until it is
        /// read or assigned.
        /// </summary>
        public IEnumerable<string> FileNames { get; set; }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public HmiSettings()
        {
        }

        /// <summary>
        /// Exports the content of this <see cref="HmiSettings"/> instance to the specified stream.
        /// </summary>
        /// <param name="stream"></param>
        public void Export(Stream stream)
        {
            // The serializer writes directly into the caller's stream, and the stream is not
            // disposed here.
            RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(stream, null);
            // Writes the root element hmiSettings, which makes the serializer call WriteTo on this
            // instance.
            serializer.WriteRoot(XML_NAMESPACE, this.DefaultName, this);
        }

        #endregion

        #region IRalrovoSerializable members

        /// <summary>
        /// Gets the default XML name.
        /// </summary>
        public string DefaultName
        {
            get { return "hmiSettings"; }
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
            // A missing culture element becomes "en" and a missing defaultUser becomes "Visitor".
            this.Culture = reader.ReadValueAsElement(XML_NAMESPACE, XML_ELEMENT_Culture, "en");
            this.DefaultUser = reader.ReadValueAsElement(XML_NAMESPACE, XML_ELEMENT_DefaultUser, "Visitor");
            // The nested capabilities and handlers objects are read through their own ReadFrom
            // methods.
            this.Capabilities = reader.ReadObject<HmiCapabilities>(XML_NAMESPACE, XML_ELEMENT_Capabilities);
            this.Handlers = reader.ReadObject<HmiHandlers>(XML_NAMESPACE, XML_ELEMENT_Handlers);

            {
                // Duplicate file names are dropped, keeping the first of each, and ToArray fixes
                // the result so the files are enumerated only once; for example, a, b, a reads as
                // [a, b].
                this.FileNames = reader.ReadListOfValues<string>(XML_NAMESPACE, XML_ELEMENT_Files, XML_ELEMENT_Files_item).Distinct().ToArray();
            }
        }

        /// <summary>
        /// Writes the element to the provided writer.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ELEMENT_Culture, this.Culture);
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ELEMENT_DefaultUser, this.DefaultUser);
            // When Capabilities or Handlers is null its element is skipped, and reading the file
            // back then goes through ReadObject with no element present.
            if (this.Capabilities != null)
            {
                writer.WriteObject(XML_NAMESPACE, XML_ELEMENT_Capabilities, this.Capabilities);
            }
            if (this.Handlers != null)
            {
                writer.WriteObject(XML_NAMESPACE, XML_ELEMENT_Handlers, this.Handlers);
            }
            if (this.FileNames != null)
            {
                // Duplicates are removed again on write, because the caller may have assigned a
                // list that still contains them.
                writer.WriteListOfValues(XML_NAMESPACE, XML_ELEMENT_Files, XML_ELEMENT_Files_item, this.FileNames.Distinct());
            }
        }

        #endregion
    }
}
