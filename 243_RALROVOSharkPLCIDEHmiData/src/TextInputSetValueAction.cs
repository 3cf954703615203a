/*
 * Set-value action that adds a title attribute and turns off persistence of the value itself by
 * overriding HasExportableValue to false. Only the inherited action data, the variable reference,
 * the confirmation message and the title reach the file.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("9845BC81-2328-49D4-A966-05754D378DCB")]
    public class TextInputSetValueAction<T> : SetValueAction<T>, ITextInputSetValueAction
    {
        public const string XML_ELEMENT_textInputSetValueAction = "textInputSetValueAction";
        public const string XML_ATTRIBUTE_title = "title";


        private string m_Title;

        #region ITextInputSetValueAction Members

        public string Title
        {
            get => m_Title;
            set => m_Title = value;
        }

        #endregion ITextInputSetValueAction Members

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_textInputSetValueAction;

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<string>(HmiNamespace.NAMESPACE, TextInputSetValueAction<T>.XML_ATTRIBUTE_title, Title);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Assigns the backing field directly, and a missing title reads as null.
            m_Title = reader.ReadValueAsAttribute<string>(HmiNamespace.NAMESPACE, TextInputSetValueAction<T>.XML_ATTRIBUTE_title, null);
        }

        /// <summary>
        /// Makes SetValueAction skip the value attribute in both ReadFrom and WriteTo.
        /// </summary>
        public override bool HasExportableValue => false;

        #endregion IRalrovoSerializable Members
    }
}
