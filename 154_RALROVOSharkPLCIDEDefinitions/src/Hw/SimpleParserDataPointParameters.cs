/*
 * Declares the per-data-point settings of the simple parser protocol as static property
 * definitions, each registered against this class through the ItemDefinition and Definition
 * attributes. Each key is a dotted name under "DataPoint.SimpleParser.", and most definitions
 * carry a default. DefiningProtocol links this parameter set to the protocol singleton.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class SimpleParserDataPointParameters : DataPointParameters
  {
    /// <summary>
    /// Returns the shared singleton, so reference comparison against SimpleParserProtocol.Key
    /// matches.
    /// </summary>
    public override Protocol DefiningProtocol => SimpleParserProtocol.Key;

    #region Properties

        /// <summary>
        /// Defaults to the String parser type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<VariableParserType> VariableParserTypeProperty =
            PropertyDefinitions.DefineSimple<VariableParserType>("DataPoint.SimpleParser.VariableParserType", VariableParserType.String);

        /// <summary>
        /// Declared with no explicit default, unlike the other settings here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> FormatStringProperty =
          PropertyDefinitions.DefineSimple<string>("DataPoint.SimpleParser.FormatString");

        /// <summary>
        /// As a ushort, the data offset ranges from 0 to 65535 and defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty =
          PropertyDefinitions.DefineSimple("DataPoint.SimpleParser.DataOffset", (ushort)0);

        /// <summary>
        /// As a byte, the bit offset ranges from 0 to 255 and defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
          PropertyDefinitions.DefineSimple("DataPoint.SimpleParser.BitOffset", (byte)0);

        /// <summary>
        /// Stored as a plain int rather than an enum, with a literal integer default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty =
          PropertyDefinitions.DefineSimple("DataPoint.SimpleParser.ByteOrder", 12345678);

        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> ByteCountProperty =
          PropertyDefinitions.DefineSimple("DataPoint.SimpleParser.ByteCount", (ushort)0);
        /// <summary>
        /// Defaults to 0, like the other offset and count settings.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> WriteOffsetGapProperty =
          PropertyDefinitions.DefineSimple("DataPoint.SimpleParser.WriteOffsetGap", (ushort)0);
        #endregion
    }

}
