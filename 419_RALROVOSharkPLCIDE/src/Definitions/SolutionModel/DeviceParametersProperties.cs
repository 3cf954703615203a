/*
 * Defines one style property for any DeviceParameters item, a flag that controls whether link
 * protocol parameters are shown.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;



namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DeviceParametersProperties
    {
        /// <summary>
        /// Defaults to true with no factory; only the Style flag is set, with no Value or export
        /// flags.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DeviceParameters))]
        public static readonly PropertyDefinitionBase<bool> ShowLinkProtocolParameters = PropertyDefinitions.DefineSimple(
            "Device.ShowLinkProtocolParameters",
                    true,
                    null,
                    PropertyFlags.Style);
    }
}
