/*
 * Declares the Piranha device parameter set: a DeviceParameters subclass bound to
 * PiranhaProtocol.Key, plus static property definitions, each registered for this type through
 * ItemDefinition and Definition attributes. The class has no fields or instance accessors of its
 * own, so its values are read and written through these definitions, as the data-point class does
 * with its Get and Set calls. Every definition except GroupResponseDelayProperty is flagged
 * SerializeNotBrowsable; that one uses Serialize. All keys share the "Device.Piranha." prefix.
 */
using System;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class PiranhaDeviceParameters:DeviceParameters
    {
        /// <summary>
        /// Returns PiranhaProtocol.Key, the same key the data-point and group parameter classes
        /// return.
        /// </summary>
        public override Protocol DefiningProtocol
        {
            get { return PiranhaProtocol.Key; }
        }

        public PiranhaDeviceParameters()
        {
        }

        /// <summary>
        /// Device function, defaulting to PiranhaDeviceFunction.InputOutput; the generic type is
        /// inferred from that default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<PiranhaDeviceFunction>
            FunctionProperty = PropertyDefinitions.DefineSimple(
                "Device.Piranha.Function",
                PiranhaDeviceFunction.InputOutput,
                flags: PropertyFlags.SerializeNotBrowsable);
        
        /// <summary>
        /// Reference to the item this device is connected to; the null default means a new device
        /// has no reference set.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<ItemReference>
            ConnectedToDeviceProperty = PropertyDefinitions.DefineSimple<ItemReference>(
                "Device.Piranha.ConnectedToDevice",
                null,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Port number on the connected device; unlike the other numeric definitions here, it
        /// defaults to 1 rather than 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte>
            ConnectedToDevicePortProperty = PropertyDefinitions.DefineSimple<byte>(
                "Device.Piranha.ConnectedToDevicePort",
                0x01,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Bus count held as a byte, so it is limited to 0–255; defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte>
            NumberOfBusesProperty = PropertyDefinitions.DefineSimple<byte>(
                "Device.Piranha.NumberOfBuses",
                0x00,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Initial configuration size as an unsigned 32-bit value defaulting to 0; callers refer to
        /// it as InitialConfigurationSize, without the Property suffix.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint>
            InitialConfigurationSize = PropertyDefinitions.DefineSimple<uint>(
                "Device.Piranha.InitialConfigurationSize",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Input data area size as a ushort (0–65535), defaulting to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            DataInAreaSizeProperty = PropertyDefinitions.DefineSimple<ushort>(
                "Device.Piranha.DataInAreaSize",
                0x0000,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Output counterpart of DataInAreaSizeProperty, with the same range and zero default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            DataOutAreaSizeProperty = PropertyDefinitions.DefineSimple<ushort>(
                "Device.Piranha.DataOutAreaSize",
                0x0000,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Selected timers as an int array; the default is an empty array, not null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<int[]> SelectedTimersProperty =
            PropertyDefinitions.DefineSimple<int[]>(
                "Device.Piranha.SelectedTimers",
                new int[0],
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Fixed-position flag, false by default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<bool>
            FixedPositionProperty = PropertyDefinitions.DefineSimple<bool>(
              "Device.Piranha.FixedPosition",
              false,             
              flags: PropertyFlags.SerializeNotBrowsable);


        /// <summary>
        /// Device position on the bus, stored under the key "Device.Piranha.DevicePositionOnBus",
        /// which differs from the field name; default 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint>
            PositionOnBusProperty = PropertyDefinitions.DefineSimple<uint>(
                "Device.Piranha.DevicePositionOnBus",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Separate definition for a calculated bus position, kept apart from PositionOnBusProperty
        /// so the two values can differ; default 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint>
            CalculatedPositionOnBusProperty = PropertyDefinitions.DefineSimple<uint>(
                "Device.Piranha.CalculatedDevicePositionOnBus",
                0,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Calculated PiranhaIniLin content, defaulting to PiranhaIniLin.DoNothing.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<PiranhaIniLin>
            CalculatedIniLinContentProperty = PropertyDefinitions.DefineSimple<PiranhaIniLin>(
                "Device.Piranha.CalculatedIniLin",
                PiranhaIniLin.DoNothing,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Identification number as a uint, default 0x00000000.
        /// </summary>
        [ItemDefinition]        
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint>
            IdentificationNumberProperty = PropertyDefinitions.DefineSimple<uint>(
                "Device.Piranha.IdentificationNumber",
                0x00000000,
                flags: PropertyFlags.SerializeNotBrowsable );

        /// <summary>
        /// Security level, defaulting to Security.Full; the type is inferred from that default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<Security>
            DeviceSecurityProperty = PropertyDefinitions.DefineSimple(
                "Device.Piranha.Security",
                Security.Full,
                flags: PropertyFlags.SerializeNotBrowsable );

        /// <summary>
        /// Wait-for-synchro flag, false by default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<bool>
            WaitForSynchroProperty = PropertyDefinitions.DefineSimple<bool>(
                "Device.Piranha.WaitForSynchro",
                false,
                flags: PropertyFlags.SerializeNotBrowsable );

        /// <summary>
        /// Synchronization delay; default(TimeSpan) is a zero-length span.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan>
            SynchronizationDelayProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
                "Device.Piranha.SynchronizationDelay",
                default(TimeSpan),
                flags: PropertyFlags.SerializeNotBrowsable );

        /// <summary>
        /// Group-request reply flag, false by default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<bool>
            ReplyForGroupRequestProperty = PropertyDefinitions.DefineSimple<bool>(
                "Device.Piranha.ReplyForGroupRequest",
                false,
                flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Baudrate, defaulting to PiranhaBaudrate.Speed_10MHz.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<PiranhaBaudrate>
            BaudrateProperty = PropertyDefinitions.DefineSimple<PiranhaBaudrate>(
                "Device.Piranha.Baudrate",
                PiranhaBaudrate.Speed_10MHz,
                flags: PropertyFlags.SerializeNotBrowsable);
        
        /// <summary>
        /// Red-LED debug flag, false by default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<bool>
            RedLedsDebugProperty = PropertyDefinitions.DefineSimple<bool>(
              "Device.Piranha.RedLedsDebug",
              false,             
              flags: PropertyFlags.SerializeNotBrowsable);

        /// <summary>
        /// Group response delay, zero by default; it is the only definition in this class flagged
        /// Serialize instead of SerializeNotBrowsable, so it differs from the rest in its flags
        /// alone.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PiranhaDeviceParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan>
            GroupResponseDelayProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
                "Device.Piranha.GroupResponseDelay",
                default(TimeSpan),
                flags: PropertyFlags.Serialize);
    }
}
