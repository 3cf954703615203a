/*
 * Declares the solution's cloud access networking settings as static property definitions: an
 * enable flag, the channel list, the relay server host and port, an SSL flag and a timeout. The
 * class keeps no instance fields of its own. Values are read and written through these
 * definitions, as CloudAccessHelpers does when it writes them to the cloudAccess XML element and
 * reads them back. All six definitions share the same three flags.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {

    public sealed class CloudAccessNetworkingParameters : Parameters {
        
                                            
        /// <summary>
        /// Declared with false and a delegate that yields false. UpdateCloudAccessParameters sets
        /// it to false when the document has no enabled attribute.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<bool> Enable = PropertyDefinitions.DefineSimple<bool>(
            "CloudAccessNetworkingParameters.Enable",
            false,
            _ => false,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// Typed as IEnumerable, so any sequence can be stored. The XML reader stores an array, and
        /// the writer emits no channel items when the value is null.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<IEnumerable<CloudAccessChannelParameters>> Channels = PropertyDefinitions.DefineSimple<IEnumerable<CloudAccessChannelParameters>>(
            "CloudAccessNetworkingParameters.Channels",
            null,
            null,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// Its delegate yields the same host as the fixed URI that UpdateCloudAccessParameters uses
        /// when the document has no usable url.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<string> Server = PropertyDefinitions.DefineSimple<string>(
            "CloudAccessNetworkingParameters.Server",
            null,
            _ => "cloudaccess.relayhost.example",
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// Its delegate yields 23010, the same port the XML reader uses when the url gives none.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<ushort> Port = PropertyDefinitions.DefineSimple<ushort>(
            "CloudAccessNetworkingParameters.Port",
            0,
            _ => 23010,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// Its name string ends in SslEnabled while the field is called SslEnable. The XML writer
        /// turns it into the tcps or tcp scheme.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<bool> SslEnable = PropertyDefinitions.DefineSimple<bool>(
            "CloudAccessNetworkingParameters.SslEnabled",
            false,
            _ => true,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// Its delegate yields 30 seconds, which the XML writer stores as the timeout attribute
        /// 30000.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CloudAccessNetworkingParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> Timeout = PropertyDefinitions.DefineSimple<TimeSpan>(
            "CloudAccessNetworkingParameters.Timeout",
            default,
            _ => TimeSpan.FromSeconds(30),
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

    }
}
