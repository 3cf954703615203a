using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// ISharkHmi CoF for DATA_INPUT sub elements. Contains the base functionality of all the DATA_INPUT sub control elements 
    /// </summary>
    /// <typeparam name="T">The type of the value to be changed</typeparam>
    public abstract class InputSetValueAction<T> : SetValueAction<T>, IInputSetValueAction
    {
        /// <summary>
        /// Backing field for Title; ReadFrom assigns it directly, so the value read from the file
        /// bypasses the property setter.
        /// </summary>
        private string m_Title;
        /// <summary>
        /// XML attribute name to read or write the title information from/to XML serialization file 
        /// </summary>
        public const string XML_ATTRIBUTE_title = "title";

        /// <summary>
        /// Gets or sets the title of this object displayed in an input field component. Used for labelling.
        /// </summary>
        public string Title
        {
            get => m_Title;
            set => m_Title = value;
        }

        /// <inheritdoc />
        public override bool HasExportableValue => false;


        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // The base attributes are written first, and ReadFrom reads them first too, so both
            // sides keep the same order.
            base.WriteTo(writer);
            // The title is written even when it is null.
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_title, Title);
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // When the attribute is absent, Title becomes null.
            m_Title = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_title, default(string));
        }
    }
}
