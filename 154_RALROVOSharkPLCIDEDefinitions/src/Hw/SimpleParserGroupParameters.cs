/*
 * Declares the group-level simple parser settings as registered property definitions. They are
 * four key strings, a command index and an only-listen flag. MatchParameterType pairs these groups
 * with SimpleParserDataPointParameters.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class SimpleParserGroupParameters : GroupParameters
  {
    public override Protocol DefiningProtocol => SimpleParserProtocol.Key;

    /// <summary>
    /// Names the data point parameter type that belongs with this group type, here the simple
    /// parser data point settings.
    /// </summary>
    public override Type MatchParameterType => typeof(SimpleParserDataPointParameters);

    #region Properties
    
    /// <summary>
    /// Key1 to Key4 share one pattern: a string under "Group.SimpleParser." with no explicit
    /// default.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(SimpleParserGroupParameters))]
    public static readonly PropertyDefinitionBase<string> Key1ValueProperty =
      PropertyDefinitions.DefineSimple<string>("Group.SimpleParser.Key1Value");

        [ItemDefinition]
        [Definition(typeof(SimpleParserGroupParameters))]
        public static readonly PropertyDefinitionBase<string> Key2ValueProperty =
          PropertyDefinitions.DefineSimple<string>("Group.SimpleParser.Key2Value");

        [ItemDefinition]
        [Definition(typeof(SimpleParserGroupParameters))]
        public static readonly PropertyDefinitionBase<string> Key3ValueProperty =
          PropertyDefinitions.DefineSimple<string>("Group.SimpleParser.Key3Value");

        [ItemDefinition]
        [Definition(typeof(SimpleParserGroupParameters))]
        public static readonly PropertyDefinitionBase<string> Key4ValueProperty =
          PropertyDefinitions.DefineSimple<string>("Group.SimpleParser.Key4Value");

        /// <summary>
        /// Unsigned, so it cannot hold a negative index; defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserGroupParameters))]
        public static readonly PropertyDefinitionBase<uint> CommandIndexProperty =
          PropertyDefinitions.DefineSimple("Group.SimpleParser.CommandIndex", (uint)0);

        /// <summary>
        /// Defaults to false.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserGroupParameters))]
        public static readonly PropertyDefinitionBase<bool> OnlyListenProperty =
          PropertyDefinitions.DefineSimple("Group.SimpleParser.OnlyListen", (bool)false);

        #endregion
    }

}
