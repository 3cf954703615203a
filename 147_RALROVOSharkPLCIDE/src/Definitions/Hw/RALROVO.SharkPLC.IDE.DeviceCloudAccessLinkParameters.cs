/*
 * Adds three string settings (channel id, user and password) to the TCP link parameters of a
 * device. Each is stored through a static property definition that the instance accessors read and
 * write. The link reports CloudAccessLinkProtocol.Key as its defining protocol, and equality
 * extends the base comparison with the three strings.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.TemplateSolution;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw {
    /// <summary>
    /// Parameters for cloud access link based device relationship.
    /// </summary>
    public class DeviceCloudAccessLinkParameters : DeviceTcpLinkParameters, IEquatable<DeviceCloudAccessLinkParameters> {
        /// <summary>
        /// Property definition for the channel id. The user and password definitions below are
        /// declared the same way, with null for both middle arguments and the same three flags, so
        /// they differ only by name.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(DeviceCloudAccessLinkParameters))]
        public static readonly PropertyDefinitionBase<string> ChannelIdProperty = PropertyDefinitions.DefineAggregable<string>(
            "Device.CloudAccessLink.ChannelId",
            null,
            null,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        [ItemDefinition()]
        [Definition(typeof(DeviceCloudAccessLinkParameters))]
        public static readonly PropertyDefinitionBase<string> UserProperty = PropertyDefinitions.DefineAggregable<string>(
            "Device.CloudAccessLink.User",
            null,
            null,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        [ItemDefinition()]
        [Definition(typeof(DeviceCloudAccessLinkParameters))]
        public static readonly PropertyDefinitionBase<string> PasswordProperty = PropertyDefinitions.DefineAggregable<string>(
            "Device.CloudAccessLink.Password",
            null,
            null,
            PropertyFlags.NonCopyable |
            PropertyFlags.LocalConfigurationDependent |
            PropertyFlags.HardwareTargetDependent);

        /// <summary>
        /// The three accessors keep no field of their own. Each value lives wherever its property
        /// definition keeps it for this instance, so reading the property and calling
        /// ChannelIdProperty.Get(this) return the same value.
        /// </summary>
        public string ChannelId {
            get {
                return ChannelIdProperty.Get(this);
            }
            set {
                ChannelIdProperty.Set(this, value);
            }
        }

        public string User {
            get {
                return UserProperty.Get(this);
            }
            set {
                UserProperty.Set(this, value);
            }
        }

        public string Password {
            get {
                return PasswordProperty.Get(this);
            }
            set {
                PasswordProperty.Set(this, value);
            }
        }

        /// <summary>
        /// Set at construction and never reassigned in this class, so DefiningProtocol yields
        /// CloudAccessLinkProtocol.Key for every instance.
        /// </summary>
        private Protocol m_DefiningProtocol = CloudAccessLinkProtocol.Key;
        public override Protocol DefiningProtocol { get { return m_DefiningProtocol; } }

        /// <summary>
        /// Returns false for null, then requires base.Equals before comparing channel id, user and
        /// password with ordinal string equality; two null strings count as equal. The other
        /// object's values are read through the property definitions, which return the same values
        /// as its accessors.
        /// </summary>
        public bool Equals(DeviceCloudAccessLinkParameters obj) {
            return obj != null
                && base.Equals(obj)
                && this.ChannelId == ChannelIdProperty.Get(obj)
                
                && this.User == UserProperty.Get(obj)
                && this.Password == PasswordProperty.Get(obj)
                ;
        }
    }
}
