/*
 * Second part of PiranhaDataPointParameters, declaring the three byte definitions its accessors
 * use, each registered for that type, flagged SerializeNotBrowsable and defaulting to 0.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    partial class PiranhaDataPointParameters
    {
        /// <summary>
        /// Backs DataOffset; as a byte it holds 0–255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte>
            DataOffsetProperty = PropertyDefinitions.DefineSimple<byte>(
                "DataPoint.Piranha.DataOffset",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Backs BitOffset, stored under the key "DataPoint.Piranha.BitOffset".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte>
            BitOffsetProperty = PropertyDefinitions.DefineSimple<byte>(
                "DataPoint.Piranha.BitOffset",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Backs ByteCount; a new data point starts with a count of 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte>
            ByteCountProperty = PropertyDefinitions.DefineSimple<byte>(
                "DataPoint.Piranha.ByteCount",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);
    }
}
