/*
 * Holds one analog button as a text and a numeric value and persists both as elements in one XML
 * namespace. ReadFrom falls back to an empty string and 0.0 when an element is absent, and WriteTo
 * passes those same values as its defaults. The element names "text" and "value" must stay
 * identical in both methods, or saved buttons read back as defaults.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Description of AnalogButton.
    /// </summary>
    [SerializationGuid("A50C7CBE-938C-48BD-84C7-333330A2BB62")]
    public struct AnalogButton : IRalrovoSerializable
    {
        /// <summary>
        /// AnalogButtons uses the same namespace string for its list of buttons.
        /// </summary>
        private const string XmlNamespace = "http://dev.vendor.example/scada/basic-props";

         public string Text;
         public double Value;

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "ab"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            this.Text =
                StringHelper.InternSafe(
                    reader.ReadValueAsElement(XmlNamespace,
                    "text", string.Empty));
            this.Value =
                reader.ReadValueAsElement(XmlNamespace,
                "value", 0.0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(XmlNamespace,
                "text", this.Text, String.Empty);
            writer.WriteValueAsElement(XmlNamespace,
                "value", this.Value, 0.0);
        }

        #endregion
    }
}
