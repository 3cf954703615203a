/*
 * Declares the EnOcean settings that each data point carries: which RPS button is meant, where the
 * value sits in the telegram data (byte offset, bit offset, byte count, byte order) and a write
 * offset gap. Each setting is a static property definition built with
 * PropertyDefinitions.DefineSimple from a string key, a default value, null and the same three
 * flags. Its ItemDefinition and Definition attributes tie it to this class. DefiningProtocol links
 * the class to the EnOcean protocol, and EnoceanMetadata supplies the display names and grid
 * order.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Adds the EnOcean fields on top of the common DataPointParameters;
    /// EnoceanGroupParameters.MatchParameterType names this class.
    /// </summary>
    public class EnoceanDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// The default is ButtonA1 rather than the enum's default value.
        /// </summary>
        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<EnoceanRpsButton> RpsButtonProperty = PropertyDefinitions.DefineSimple<EnoceanRpsButton>("DataPoint.Enocean.RpsButton",
                EnoceanRpsButton.ButtonA1, null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty = PropertyDefinitions.DefineSimple<ushort>("DataPoint.Enocean.DataOffset",
                default(ushort), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty = PropertyDefinitions.DefineSimple<byte>("DataPoint.Enocean.BitOffset",
                default(byte), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        /// <summary>
        /// Unlike the neighbouring offset and count settings, which default to zero, this one
        /// defaults to the literal 12345678.
        /// </summary>
        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty = PropertyDefinitions.DefineSimple<int>("DataPoint.Enocean.ByteOrder",
                12345678, null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> ByteCountProperty = PropertyDefinitions.DefineSimple<ushort>("DataPoint.Enocean.ByteCount",
                default(ushort), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);


        [ItemDefinition, Definition(typeof(EnoceanDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> WriteOffsetGapProperty = PropertyDefinitions.DefineSimple<ushort>("DataPoint.Enocean.WriteOffsetGap",
                default(ushort), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);



        public override Protocol DefiningProtocol
            => EnoceanProtocol.Key;
    }
}
