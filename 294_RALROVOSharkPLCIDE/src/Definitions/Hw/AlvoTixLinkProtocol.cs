/*
 * Defines the AlvoTix Link communication protocol and the parameter sets it attaches to devices,
 * data points and groups in the hardware model, along with the property-grid metadata that labels
 * them. Each setting is a static PropertyDefinitionBase created through PropertyDefinitions and
 * tagged with ItemDefinition and Definition attributes that name its owner type. The CLR
 * properties shown read and write through these definitions instead of backing fields. Every
 * parameter class points back to the protocol through DefiningProtocol, which returns the shared
 * AlvoTixLinkProtocol.Key instance. AlvoTixLinkMetadata pairs each property with a translated
 * display name and grid order, and each parameter type with a group heading.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Property-grid labels, ordering and group names for the AlvoTix Link parameter types.
    /// </summary>
    internal class AlvoTixLinkMetadata
    {
        /// <summary>
        /// Grid label for the data point's variable GUID; order 0 puts it first in its group, and
        /// it stays writable on prototyped items.
        /// </summary>
        [ItemDefinition]

        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CommUidMetadata = MetadataDefinition.Create(
            AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty,
            MetadataProperties.DisplayName, GT._("GUID"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true
            );


        /// <summary>
        /// Username and Password share the device-parameter group, with orders 0 and 1, so the user
        /// name is shown above the password.
        /// </summary>
        [ItemDefinition]

        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UsernameMetadata = MetadataDefinition.Create(
            AlvoTixLinkDeviceParameters.UsernameProperty,
            MetadataProperties.DisplayName, GT._("User Name"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        [ItemDefinition]

        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PasswordMetadata = MetadataDefinition.Create(
            AlvoTixLinkDeviceParameters.PasswordProperty,
            MetadataProperties.DisplayName, GT._("Password"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        /// <summary>
        /// The two protocol timing settings are ordered 1 and 2 within the protocol group, so the
        /// maximum telegram duration comes before the pause.
        /// </summary>
        [ItemDefinition]

        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MaxTlgDurationMetadata = MetadataDefinition.Create(
            AlvoTixLinkProtocol.MaxTelegramDurationProperty,
            MetadataProperties.DisplayName, GT._("Max. Telegram Duration"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        [ItemDefinition]

        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PauseBetweenTelgsMetadata = MetadataDefinition.Create(
            AlvoTixLinkProtocol.PauseBetweenTelegramsProperty,
            MetadataProperties.DisplayName, GT._("Pause Between Telegrams"),
            MetadataProperties.PropertyGridOrder, 2,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        /// <summary>
        /// Type-level entries are keyed by the parameter class rather than a property; they give
        /// the heading under which that class's properties are grouped in the property grid.
        /// </summary>
        [ItemDefinition]

        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create(
            typeof(AlvoTixLinkDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("AlvoTix Link Device Parameters")
            );

        [ItemDefinition]

        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create(
            typeof(AlvoTixLinkDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("AlvoTix Link Data Point Parameters")
            );
        [ItemDefinition]

        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata3 = MetadataDefinition.Create(
            typeof(AlvoTixLinkGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("AlvoTix Link Group Parameters")
            );

        [ItemDefinition]

        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata4 = MetadataDefinition.Create(
            typeof(AlvoTixLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("AlvoTix Link Protocol Parameters")
            );
    }

    public class AlvoTixLinkProtocol : Protocol
    {
        /// <summary>
        /// Aggregable, with default(TimeSpan), which is zero. The flags make it assignable in the
        /// IDE, kept per variant, saved with the project and writable as a parameter.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationProperty = PropertyDefinitions.DefineAggregable<TimeSpan>("CommProtocol.AlvoTixLink.MaxTelegramDuration", default,
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        /// <summary>
        /// Uses the same flags and zero default as the maximum telegram duration.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> PauseBetweenTelegramsProperty = PropertyDefinitions.DefineAggregable<TimeSpan>("CommProtocol.AlvoTixLink.PauseBetweenTelegrams", default,
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        /// <summary>
        /// Fixed identity strings that every instance returns.
        /// </summary>
        public override string Kind => "communication";
        public override string Name => "AlvoTix Link";
        /// <summary>
        /// Shared instance that each parameter class's DefiningProtocol returns and that the menu
        /// predicates compare a channel's CommunicationProtocol against.
        /// </summary>
        public static readonly Protocol Key = new AlvoTixLinkProtocol();

        /// <summary>
        /// Returns the field directly; the only listed co-protocol is TcpLinkProtocol.Key.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        /// <summary>
        /// An instance field, filled at construction, so building Key reads TcpLinkProtocol.Key
        /// during this class's static initialization.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] {
            TcpLinkProtocol.Key
        };
    }

    /// <summary>
    /// Login credentials for a AlvoTix Link device, stored per variant and persisted with the
    /// project.
    /// </summary>
    public class AlvoTixLinkDeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Aggregable string with a non-empty default user name; it uses the same persistence flags
        /// as the protocol timings.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkDeviceParameters))]
        public static readonly PropertyDefinitionBase<string> UsernameProperty = PropertyDefinitions.DefineAggregable<string>("Device.AlvoTixLink.Username", "admin",
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        /// <summary>
        /// Both accessors delegate to UsernameProperty on this object, so the value is held
        /// wherever the property definition keeps it, not in a field of this class.
        /// </summary>
        public string Username
        {
            get => UsernameProperty.Get(this);
            set => UsernameProperty.Set(this, value);
        }

        /// <summary>
        /// Also has a non-empty built-in default, so a new device starts with preset credentials
        /// rather than blank ones.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkDeviceParameters))]
        public static readonly PropertyDefinitionBase<string> PasswordProperty = PropertyDefinitions.DefineAggregable<string>("Device.AlvoTixLink.Password", "rw",
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        public string Password
        {
            get => PasswordProperty.Get(this);
            set => PasswordProperty.Set(this, value);
        }

        /// <summary>
        /// Links device parameters to the AlvoTix Link protocol through the shared Key instance.
        /// </summary>
        public override Protocol DefiningProtocol => AlvoTixLinkProtocol.Key;
    }

    public class AlvoTixLinkDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// Declared with DefineSimple, unlike the aggregable device and protocol settings; the
        /// default is Guid.Empty until a variable is assigned.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkDataPointParameters))]
        public static readonly PropertyDefinitionBase<Guid> GuidOfSplcVariableProperty = PropertyDefinitions.DefineSimple<Guid>("Datapoint.AlvoTixLink.GuidOfSplcVariable", Guid.Empty,
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        /// <summary>
        /// The full name of the variable the GUID was taken from (the hardware editor's column beside the
        /// GUID), set with it when a variable is chosen.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlvoTixLinkDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> FullNameOfSplcVariableProperty = PropertyDefinitions.DefineSimple<string>("Datapoint.AlvoTixLink.FullNameOfSplcVariable", "",
            null, PropertyFlags.IdeAssignable | PropertyFlags.VariantSpecific | PropertyFlags.PersistentProperty | PropertyFlags.WriteableParameter);

        /// <summary>
        /// In this class, only the GUID gets a CLR wrapper; the full name is reached through
        /// FullNameOfSplcVariableProperty itself.
        /// </summary>
        public Guid GuidOfSplcVariable
        {
            get => GuidOfSplcVariableProperty.Get(this);
            set => GuidOfSplcVariableProperty.Set(this, value);
        }

        /// <summary>
        /// Ties data point parameters to the same protocol instance as the device parameters.
        /// </summary>
        public override Protocol DefiningProtocol => AlvoTixLinkProtocol.Key;
    }

    /// <summary>
    /// Groups carry no settings of their own and are matched to AlvoTix Link data point parameters.
    /// </summary>
    public class AlvoTixLinkGroupParameters : GroupParameters
    {
        /// <summary>
        /// Defines no properties of its own; it only names its protocol.
        /// </summary>
        public override Protocol DefiningProtocol => AlvoTixLinkProtocol.Key;

        /// <summary>
        /// The data point parameter type that groups are matched against.
        /// </summary>
        public override Type MatchParameterType => typeof(AlvoTixLinkDataPointParameters);
    }
}
