/*
 * Declares five typed parameter definitions, each a string key with a default value, created once
 * as static readonly fields. Unlike the string categories used for the PlatformIO properties, the
 * Definition tag here is the class's own Type.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// The class inherits from Parameters, but the definitions are static, so they belong to the
    /// type rather than to any instance.
    /// </summary>
    public class PlatformIoAssignablePropertyParameters : Parameters
    {
        [ItemDefinition]
        [Definition(typeof(PlatformIoAssignablePropertyParameters))]
        public static readonly PropertyDefinitionBase<bool> GlobalParameter = PropertyDefinitions.DefineSimple<bool>(
            "PlatformIoAssignableParameters.GlobalParameter",
            false);

        /// <summary>
        /// Register is a ushort (0 to 65535), while Offset and ByteCount are uint, so an offset or
        /// a count can exceed the range of a register number.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIoAssignablePropertyParameters))]
        public static readonly PropertyDefinitionBase<ushort> Register = PropertyDefinitions.DefineSimple<ushort>(
            "PlatformIoAssignableParameters.Register",
            0);

        [ItemDefinition]
        [Definition(typeof(PlatformIoAssignablePropertyParameters))]
        public static readonly PropertyDefinitionBase<uint> Offset = PropertyDefinitions.DefineSimple<uint>(
            "PlatformIoAssignableParameters.Offset",
            0);

        [ItemDefinition]
        [Definition(typeof(PlatformIoAssignablePropertyParameters))]
        public static readonly PropertyDefinitionBase<uint> ByteCount = PropertyDefinitions.DefineSimple<uint>(
            "PlatformIoAssignableParameters.ByteCount",
            0);

        /// <summary>
        /// A byte value from 0 to 255, defaulting to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIoAssignablePropertyParameters))]
        public static readonly PropertyDefinitionBase<byte> ShiftValue = PropertyDefinitions.DefineSimple<byte>("PlatformIoAssignableParameters.ShiftValue", 0);
    }
}
