/*
 * Models an image element: a source URI plus a Stretch mode added to the shared element data. The
 * constructor sets Stretch to DEFAULT_Stretch, and ReadFrom and WriteTo extend the base
 * serialization with the stretch and source attributes.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("05117999-3B9D-49CA-87F9-6A7577A3719F")]
    public class Image : HmiElement
    {
        public const string XML_ELEMENT_image = "image";

        public const string XML_ATTRIBUTE_source = "source";
        public const string XML_ATTRIBUTE_stretch = "stretch";

        public Uri Source { get; set; } //source
        public Stretch Stretch { get; set; } // stretching

        /// <summary>
        /// Never assigned, so it holds default(Stretch), the enum's zero value. The constructor and
        /// ReadFrom both use it.
        /// </summary>
        private static readonly Stretch DEFAULT_Stretch;

        /// <summary>
        /// Constructor
        /// </summary>
        public Image()
        {
            InitializeDefaultValues();
        }

        private void InitializeDefaultValues()
        {
            Stretch = DEFAULT_Stretch;
        }

        public override string DefaultName { get { return XML_ELEMENT_image; } }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Base data is read first; Source is read with no default argument.
            Stretch = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_stretch, DEFAULT_Stretch);
            Source = reader.ReadValueAsAttribute<Uri>(Index.XML_NAMESPACE, XML_ATTRIBUTE_source);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_stretch, Stretch);
            // Source is written only when set, so a null URI leaves out the attribute, while
            // Stretch is always written.
            if (Source != null)
            {
                writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_source, Source);
            }
        }
       
    }
}
