namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// sscp variable.
    /// </summary>
    /// <remarks>
    /// <para>Real time variable, part of a <see cref="Connection"/>.</para>
    /// </remarks>
    [SerializationGuid("3FCDC20E-51F3-4523-9BE0-BCF4E8AF6663")]
    public class Variable : IRalrovoSerializable
    {
        /// <summary>
        /// Every attribute is read and written in this namespace. Changing it makes existing files
        /// load with default values.
        /// </summary>
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
        public const string XML_ELEMENT_variable = "sscpVariable";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_uId = "uId";
        public const string XML_ATTRIBUTE_length = "length";
        public const string XML_ATTRIBUTE_offset = "offset";
        public const string XML_ATTRIBUTE_type = "type";

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the UId.
        /// </summary>
        public uint UId
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public int Length 
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        public int Offset
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public byte Type
        {
            get; 
            set; 
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public string DefaultName => XML_ELEMENT_variable;

        /// <summary>
        /// Gets the type identifier of this HMI <see cref="Variable" />.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                // The id comes from the SerializationGuid attribute on the runtime type. It must
                // stay the same for stored files to map back to this class.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Reads the Variable from <see cref="IReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="IReader" />.</param>
        public void ReadFrom(IReader reader)
        {
            // Each missing attribute falls back to a default: an empty name, and zero for uId,
            // length, offset and type. A file without them therefore loads as a blank variable
            // rather than failing.
            this.Name = reader.ReadValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_name, string.Empty);
            this.UId = reader.ReadValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_uId, 0U);
            this.Length = reader.ReadValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_length, 0);
            this.Offset = reader.ReadValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_offset, 0);
            this.Type = reader.ReadValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_type, (byte)0);
        }

        /// <summary>
        /// Writes the Variable to <see cref="IWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="IWriter" />.</param>
        public void WriteTo(IWriter writer)
        {
            // These attribute names must match the ones read in ReadFrom, or the value is lost on
            // reload.
            writer.WriteValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_name, this.Name);
            writer.WriteValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_uId, this.UId);
            writer.WriteValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_length, this.Length);
            writer.WriteValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_offset, this.Offset);
            writer.WriteValueAsAttribute(Variable.XML_NAMESPACE, Variable.XML_ATTRIBUTE_type, this.Type);
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        public Variable()
        {
        }

        #endregion
    }
}
