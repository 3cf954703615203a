using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel
{
    /// <summary>
    /// This class defines mapping of a masked UINT variable value to a menu item display value 
    /// </summary>
    public class MaskStateMapping : IRalrovoSerializable
    {
        /// <summary>
        /// Every attribute name is qualified by this namespace, so changing it stops existing
        /// project files from being read.
        /// </summary>
        private const string NamespaceUri = "http://dev.example/xml/esglcd";

        /// <summary>
        /// AND mask is applied to variable value before comparison with NOP mask value.
        /// </summary>
        public UInt64 AndMask { get; set; } = 0;

        /// <summary>
        /// Value that the masked variable value is compared with.
        /// By default NopMask equals 0 and AndMask equals 0.
        /// </summary>
        public UInt64 NopMask { get; set; } = 0;

        /// <summary>
        /// Text to display on menu item display.
        /// The NULL value means any text. In this case a text from a property editor will be used.
        /// </summary>
        public string Text { get; set; } = null;

        /// <summary>
        /// Tells if this state corresponds to a variable value that is not in list of defines states.
        /// </summary>
        public bool IsUnknownValue { get; set; } = false;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Set this property to true if a menu item display should be enabled when a variable is not mapped.
        /// </summary>
        public bool IsDefaultState { get; set; } = false;

        /// <summary>
        /// Returns default name "mapping".
        /// </summary>
        public string DefaultName { get { return "mapping"; } }

        /// <summary>
        /// Read all properties from attributes of the specified reader.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // Missing mask attributes read as 0, so an old entry gets AndMask 0 and NopMask 0; any
            // value masked with 0 gives 0 and matches.
            AndMask = reader.ReadValueAsAttribute<UInt64>(NamespaceUri, "andMask", 0);
            NopMask = reader.ReadValueAsAttribute<UInt64>(NamespaceUri, "nopMask", 0);

            Text = reader.ReadValueAsAttribute<string>(NamespaceUri, "text", null);

            IsUnknownValue = reader.ReadValueAsAttribute<bool>(NamespaceUri, "isUnknownValue", false);
            IsDefaultState = reader.ReadValueAsAttribute<bool>(NamespaceUri, "isDefaultState", false);
        }

        /// <summary>
        /// Write all properties to attributes of the specified writer.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<UInt64>(NamespaceUri, "andMask", this.AndMask);
            writer.WriteValueAsAttribute<UInt64>(NamespaceUri, "nopMask", this.NopMask);

            // Text is written without a default, so a null Text relies on the writer's handling of
            // null; ReadFrom reads a missing attribute back as null, meaning the property editor
            // text is used.
            writer.WriteValueAsAttribute<string>(NamespaceUri, "text", this.Text);

            // The extra false argument is a default: a flag equal to it can be left out of the
            // file, and ReadFrom restores false when the attribute is absent, so the round trip
            // keeps the value.
            writer.WriteValueAsAttribute<bool>(NamespaceUri, "isUnknownValue", this.IsUnknownValue, false);
            writer.WriteValueAsAttribute<bool>(NamespaceUri, "isDefaultState", this.IsDefaultState, false);
        }
    }
}
