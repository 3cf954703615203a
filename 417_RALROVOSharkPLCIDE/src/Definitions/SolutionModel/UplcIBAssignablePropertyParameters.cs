/*
 * Declares five public, read-write, attribute-persisted property definitions (channel, register,
 * offset, byte count and shift) that place one assignable hardware property inside a module's
 * register map, plus extension setters that reach these values through a prototype property's
 * AssignedParameters. InternalBusSetupImageHelpers.CreateModuleInitialConfiguration reads the same
 * definitions during deploy to pack each property value into a 16-bit register word.
 */
using static RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class UplcIBAssignablePropertyParameters : Parameters
    {
        public UplcIBAssignablePropertyParameters() { }

        #region Channel Address

        /// <summary>
        /// Channel address, an int defaulting to 0; together with Register it forms the grouping
        /// key Channel * 64 + Register and selects the outer dictionary entry of the packed
        /// configuration.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(UplcIBAssignablePropertyParameters))]
        public static readonly
        PropertyDefinitionBase<int> Channel = DefineSimple<int>(
            "UplcIBAssignablePropertyParameters.Channel", 0, null,
            PropertyFlags.Public | PropertyFlags.ReadWrite | PropertyFlags.PersistableAsAttribute);

        #endregion

        #region Address Register

        /// <summary>
        /// Register number within the channel, a byte defaulting to 0; it is the inner dictionary
        /// key whose 16-bit word receives the property's bytes by OR.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(UplcIBAssignablePropertyParameters))]
        public static readonly
        PropertyDefinitionBase<byte> Register = DefineSimple<byte>(
            "UplcIBAssignablePropertyParameters.Register", 0, null,
            PropertyFlags.Public | PropertyFlags.ReadWrite | PropertyFlags.PersistableAsAttribute);

        #endregion

        #region Packages Offset

        /// <summary>
        /// Byte position in the 16-bit register word where the property's lowest byte lands; only
        /// positions 0 and 1 fall inside the word, because higher ones are cut off by the ushort
        /// cast when packing.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(UplcIBAssignablePropertyParameters))]
        public static readonly
        PropertyDefinitionBase<byte> Offset = DefineSimple<byte>(
            "UplcIBAssignablePropertyParameters.Offset", 0, null,
            PropertyFlags.Public | PropertyFlags.ReadWrite | PropertyFlags.PersistableAsAttribute);

        #endregion

        #region Byte Count

        /// <summary>
        /// Number of low bytes of the shifted value copied into the register; with 0 nothing is
        /// copied and the register keeps its existing bits.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(UplcIBAssignablePropertyParameters))]
        public static readonly
        PropertyDefinitionBase<byte> ByteCount = DefineSimple<byte>(
            "UplcIBAssignablePropertyParameters.ByteCount", 0, null,
            PropertyFlags.Public | PropertyFlags.ReadWrite | PropertyFlags.PersistableAsAttribute);

        #endregion

        #region Shift Value

        /// <summary>
        /// Left bit shift applied to the encoded value before its bytes are split out, e.g. a true
        /// bool with ShiftValue 3 becomes 0x08.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(UplcIBAssignablePropertyParameters))]
        public static readonly
        PropertyDefinitionBase<byte> ShiftValue = DefineSimple<byte>(
            "UplcIBAssignablePropertyParameters.ShiftValue", 0, null,
            PropertyFlags.Public | PropertyFlags.ReadWrite | PropertyFlags.PersistableAsAttribute);

        #endregion
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// (written from its caller, the assigned-property editor): a prototype property's register placement
    /// set on its UPLC internal bus parameters (its AssignedParameters), each field by its setter.
    /// </summary>
    public static class UplcIBAssignablePropertyExtensions
    {
        /// <summary>
        /// Returns null when the assigned parameters are of another type, since the cast uses as.
        /// </summary>
        static UplcIBAssignablePropertyParameters Parameters(PrototypeAssignableProperty property)
            => PrototypeAssignableProperty.AssignedParameters.Get(property) as UplcIBAssignablePropertyParameters;

        public static void SetChanel(this PrototypeAssignableProperty property, int value) => UplcIBAssignablePropertyParameters.Channel.Set(Parameters(property), value);
        public static void SetRegister(this PrototypeAssignableProperty property, byte value) => UplcIBAssignablePropertyParameters.Register.Set(Parameters(property), value);
        public static void SetOffset(this PrototypeAssignableProperty property, byte value) => UplcIBAssignablePropertyParameters.Offset.Set(Parameters(property), value);
        public static void SetByteCount(this PrototypeAssignableProperty property, byte value) => UplcIBAssignablePropertyParameters.ByteCount.Set(Parameters(property), value);
        public static void SetShift(this PrototypeAssignableProperty property, byte value) => UplcIBAssignablePropertyParameters.ShiftValue.Set(Parameters(property), value);
    }
}
