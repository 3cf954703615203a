using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Asks the operator for a single-precision floating-point number and writes it to the
    /// variable.
    /// </summary>
    [SerializationGuid("E54178D6-BB74-4A69-AF87-5FD71741BBCB")]
    public class TextInputRealSetValueAction : TextInputSetValueAction<float>
    {
        public const string XML_ELEMENT_textInputRealSetValueAction = "textInputRealSetValueAction";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_textInputRealSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
