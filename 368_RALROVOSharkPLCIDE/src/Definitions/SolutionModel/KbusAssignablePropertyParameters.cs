/*
 * Declares five byte-valued property definitions that a parameters object can carry. Each is a
 * static field created once through PropertyDefinitions.DefineSimple, with a string key and a
 * default of 0. The ItemDefinition and Definition attributes tie each field to this class, so the
 * definitions are found through the attributes rather than by being called directly.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Adds no instance state to Parameters, only the static definitions below. Each key is
    /// prefixed with the class name so it stays distinct from other definitions. As bytes, all five
    /// values lie between 0 and 255.
    /// </summary>
    public class KbusAssignablePropertyParameters : Parameters
    {
        /// Channel

        [ItemDefinition]
        [Definition(new[] { typeof(KbusAssignablePropertyParameters) })]
        public static readonly PropertyDefinitionBase<byte> Channel = PropertyDefinitions.DefineSimple<byte>(
            "KbusAssignablePropertyParameters.Channel",
            0);

        /// Register

        [ItemDefinition]
        [Definition(new[] { typeof(KbusAssignablePropertyParameters) })]
        public static readonly PropertyDefinitionBase<byte> Register = PropertyDefinitions.DefineSimple<byte>(
            "KbusAssignablePropertyParameters.Register",
            0);

        /// Offset

        [ItemDefinition]
        [Definition(new[] { typeof(KbusAssignablePropertyParameters) })]
        public static readonly PropertyDefinitionBase<byte> Offset = PropertyDefinitions.DefineSimple<byte>(
            "KbusAssignablePropertyParameters.Offset",
            0);

        /// ByteCount

        [ItemDefinition]
        [Definition(new[] { typeof(KbusAssignablePropertyParameters) })]
        public static readonly PropertyDefinitionBase<byte> ByteCount = PropertyDefinitions.DefineSimple<byte>(
            "KbusAssignablePropertyParameters.ByteCount",
            0);

        /// ShiftValue

        [ItemDefinition]
        [Definition(new[] { typeof(KbusAssignablePropertyParameters) })]
        public static readonly PropertyDefinitionBase<byte> ShiftValue = PropertyDefinitions.DefineSimple<byte>(
            "KbusAssignablePropertyParameters.ShiftValue",
            0);
    }
}
