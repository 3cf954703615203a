/*
 * Declares the EnOcean settings kept per group: an action, a telegram type and an RPS subtype.
 * Each defaults to its enum's default value and carries the same three flags as the other EnOcean
 * parameters. DefiningProtocol binds the class to EnOcean, and MatchParameterType names
 * EnoceanDataPointParameters as the parameter type paired with these groups.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class EnoceanGroupParameters : GroupParameters
    {
        [ItemDefinition, Definition(typeof(EnoceanGroupParameters))]
        public static readonly PropertyDefinitionBase<EnoceanAction> ActionProperty = PropertyDefinitions.DefineSimple<EnoceanAction>("DataPoint.Enocean.Action",
                default(EnoceanAction), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        [ItemDefinition, Definition(typeof(EnoceanGroupParameters))]
        public static readonly PropertyDefinitionBase<EnoceanTelegramType> TelegramTypeProperty = PropertyDefinitions.DefineSimple<EnoceanTelegramType>("DataPoint.Enocean.TelegramType",
                default(EnoceanTelegramType), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        /// <summary>
        /// This key uses the "Group." prefix, unlike the two keys above, which use "DataPoint.".
        /// </summary>
        [ItemDefinition, Definition(typeof(EnoceanGroupParameters))]
        public static readonly PropertyDefinitionBase<EnoceanRpsType> RpsTypeProperty = PropertyDefinitions.DefineSimple<EnoceanRpsType>("Group.Enocean.RpsType",
                default(EnoceanRpsType), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);



        public override Protocol DefiningProtocol
            => EnoceanProtocol.Key;

        /// <summary>
        /// Pairs this group class with the data point parameter class, which holds the byte offsets
        /// and the RPS button.
        /// </summary>
        public override System.Type MatchParameterType
            => typeof(EnoceanDataPointParameters);
    }
}
