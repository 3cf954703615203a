/*
 * Binds the generic set-value action to sbyte, so values are converted to and persisted as signed
 * 8-bit integers under "sIntSetValueAction".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("088BB33A-A030-4751-974F-A3D32FD7E516")]
    public class SintSetValueAction : SetValueAction<sbyte>
    {
        public const string XML_ELEMENT_SintSetValueAction = "sIntSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_SintSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
