using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {
    public sealed class CloudAccessWebParameters : Parameters {
        /// <summary>
        /// UpdateCloudAccessParameters resets it to false when the document has no web item that
        /// could be read to the end.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessWebParameters))]
        public static readonly PropertyDefinitionBase<bool> CloudAccessWebEnabled = PropertyDefinitions.DefineSimple<bool>(
            "CloudAccessWebParameters.CloudAccessWebEnabled",
            false,
            _ => false,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// The three string settings are declared with null and a delegate that yields an empty
        /// string; the XML reader also resets them to empty strings when no web item is found.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessWebParameters))]
        public static readonly PropertyDefinitionBase<string> ChannelId = PropertyDefinitions.DefineSimple<string>(
            "CloudAccessWebParameters.ChannelId",
            null,
            _ => "",
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        [ItemDefinition()]
        [Definition(typeof(CloudAccessWebParameters))]
        public static readonly PropertyDefinitionBase<string> User = PropertyDefinitions.DefineSimple<string>(
            "CloudAccessWebParameters.User",
            null,
            _ => "",
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        [ItemDefinition()]
        [Definition(typeof(CloudAccessWebParameters))]
        public static readonly PropertyDefinitionBase<string> Password = PropertyDefinitions.DefineSimple<string>(
            "CloudAccessWebParameters.Password",
            null,
            _ => "",
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);
    }
}
