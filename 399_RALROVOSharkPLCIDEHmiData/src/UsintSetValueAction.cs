/*
 * Closes the plain set-value action over byte, without text-input bounds, under its own GUID and
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("78C7CB8D-5056-4C1B-A842-13C7EF5BD23C")]
    public class UsintSetValueAction : SetValueAction<byte>
    {
        public const string XML_ELEMENT_uSintSetValueAction = "uSintSetValueAction";

        public override string DefaultName => XML_ELEMENT_uSintSetValueAction;
    }
}
