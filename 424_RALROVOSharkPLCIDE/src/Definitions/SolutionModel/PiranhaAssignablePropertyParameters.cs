/*
 * Defines a Parameters subtype with three persisted, controller-independent, public definitions,
 * each attributed to this type: an offset and a byte count as int, and a shift value as byte.
 * Instances fit PrototypeAssignableProperty.AssignedParameters, which is typed as Parameters.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class PiranhaAssignablePropertyParameters : Parameters
    {
        /// <summary>
        /// No type argument is given, so the compiler infers int from the literal 0, matching the
        /// declared PropertyDefinitionBase&lt;int&gt;. A literal of another type would change the
        /// inferred definition type.
        /// </summary>
        [DefinitionAttribute(typeof(PiranhaAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> Offset = PropertyDefinitions.DefineSimple(
            "PiranhaAssignableParameters.Offset",
            0,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        [DefinitionAttribute(typeof(PiranhaAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> ByteCount = PropertyDefinitions.DefineSimple(
            "PiranhaAssignableParameters.ByteCount",
            0,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        [DefinitionAttribute(typeof(PiranhaAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<byte> ShiftValue = PropertyDefinitions.DefineSimple<byte>(
            "PiranhaAssignableParameters.ShiftValue",
            0,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);
    }
}
