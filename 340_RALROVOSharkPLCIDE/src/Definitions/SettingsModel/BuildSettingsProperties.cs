/*
 * Declares two boolean build settings on the Settings definition. Each is registered with
 * DefineSimple using a key string, a default of false, a predicate that accepts any object, and
 * flags marking it available and changeable.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SettingsModel
{
    public static class BuildSettingsProperties
    {

        [Definition(typeof(Settings))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> ChangedUidWarning = PropertyDefinitions.DefineSimple<bool>(
            "Settings.Build.ChangedUidWarning",
            false,
            obj => true,
            PropertyFlags.Available | PropertyFlags.Changeable); // NoUidChange has no bit left, nothing reads it


        [Definition(typeof(Settings))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> UnmappedDatapointWarning = PropertyDefinitions.DefineSimple<bool>(
            "Settings.Build.UnmappedDatapointWarning",
            false,
            obj => true,
            PropertyFlags.Available | PropertyFlags.Changeable); // NoUidChange has no bit left, nothing reads it
    }
}
