/*
 * Defines two terminal item properties: a stored, aggregable device id and a get-only property
 * computed from the assigned platform.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class TerminalProperties_Configuration
    {
        [ItemDefinition]
        [Definition("terminal")]
        public static readonly PropertyDefinitionBase<string> DeviceId = PropertyDefinitions.DefineAggregable<string>("Terminal.Configuration.DeviceId");

        [ItemDefinition]
        [Definition("terminal")]
        public static readonly PropertyDefinitionBase<string> PlatformAndDeviceId = PropertyDefinitions.DefineGet<string>("Terminal.Configuration.PlatformAndDeviceId", x =>
        {
            // Looks up the platform through the current TerminalPlatformsManager. Because x is
            // cast with as, an argument that is not an Item is passed on as null.
            ITerminalPlatform platform = TerminalPlatformsManager.Current.GetTerminalPlatform(x as Item);

            // When no platform is found, a translated "Unknown platform" text is returned instead
            // of a name, so the property always yields a string.
            if (platform != null)
            {
                return platform.Name;
            }

            return GT._("Unknown platform");
        });
    }
}
