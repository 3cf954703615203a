/*
 * Text-input action typed to string, so SetValue converts input to string. Because the base
 * disables HasExportableValue, only the title and the inherited attributes are saved, under
 * "textInputStringSetValueAction".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Asks the operator for a string.
    /// </summary>
    [SerializationGuid("E54178D6-BB74-4A69-AF87-5FD71741BBCB")]
    public class TextInputStringSetValueAction : TextInputSetValueAction<string>
    {
        public const string XML_ELEMENT_textInputStringSetValueAction = "textInputStringSetValueAction";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_textInputStringSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
