/*
 * Binds the generic set-value action to byte, so values are converted to and persisted as unsigned
 * 8-bit integers under "uSintSetValueAction".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("78C7CB8D-5056-4C1B-A842-13C7EF5BD23C")]
    public class UsintSetValueAction : SetValueAction<byte>
    {
        public const string XML_ELEMENT_uSintSetValueAction = "uSintSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_uSintSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
