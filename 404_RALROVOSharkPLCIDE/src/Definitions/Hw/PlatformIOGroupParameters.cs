using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// PlatformIOGroupParameters class.
    /// </summary>
    public class PlatformIOGroupParameters : GroupParameters
    {
        /// <summary>
        /// PlatformIO 1-Wire command property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> OneWireCommandProperty =
            PropertyDefinitions.DefineSimple<UInt16>("Group.PlatformIO.OneWireCommand", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO I2C register property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> I2CRegisterProperty =
            PropertyDefinitions.DefineSimple<UInt16>("Group.PlatformIO.I2CRegister", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO Start number of GPIO pin (use depends on group type - GPIO, I2C, 1-Wire).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> GPIOStartNumberProperty =
            PropertyDefinitions.DefineSimple<UInt16>("Group.PlatformIO.GPIOStartNumber", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO command or register length property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<byte> CommandOrRegisterLengthProperty =
            PropertyDefinitions.DefineSimple<byte>("Group.PlatformIO.CommandOrRegisterLength", 1,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO data length property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> LengthProperty =
            PropertyDefinitions.DefineSimple<UInt16>("Group.PlatformIO.Length", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO enable broadcast.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<bool> BroadcastMessage =
            PropertyDefinitions.DefineSimple("Group.PlatformIO.Broadcast", false,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO read before write.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<bool> ReadBeforeWrite =
            PropertyDefinitions.DefineSimple("Group.PlatformIO.ReadBeforeWrite", false,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO status bit of the 1-Wire device.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> StatusBit =
            PropertyDefinitions.DefineSimple<UInt16>("Group.PlatformIO.StatusBit", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// Specifies the 1-Wire's slave device status bit polarity. By default it is set to inverted which means true value means binary zero.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<StatusBitPolarity> StatusBitPolarity =
            PropertyDefinitions.DefineSimple("Group.PlatformIO.StatusBitPolarity",
                ExecutableImage.Communications.Drivers.Client.PlatformIO.StatusBitPolarity.ActiveLow,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO Enable Crc Check.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<bool> EnableCrcCheck =
            PropertyDefinitions.DefineSimple("Group.PlatformIO.EnableCrcCheck", false,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO Used Crc Algorithm.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<CrcAlgorithm> UsedCrcAlgorithm =
            PropertyDefinitions.DefineSimple<CrcAlgorithm>("Group.PlatformIO.UsedCrcAlgorithm", CrcAlgorithm.OneWire,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO Crc Offset.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt32> CrcOffset =
            PropertyDefinitions.DefineSimple<UInt32>("Group.PlatformIO.CrcOffset", 0,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO input filter mask values. 
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<string> InputFilterMaskProperty =
            PropertyDefinitions.DefineSimple<string>("Group.PlatformIO.InputFilterMaskProperty", null,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// PlatformIO Expected mask values. 
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PlatformIOGroupParameters))]
        public static readonly PropertyDefinitionBase<string> InputExpectedMaskProperty =
            PropertyDefinitions.DefineSimple<string>("Group.PlatformIO.InputExpectedMaskProperty", null,
                null, PropertyFlags.ItemSourceProperty | PropertyFlags.NotSerialized |
                PropertyFlags.Collectable | PropertyFlags.Generable | PropertyFlags.ChannelSourceProperty);

        /// <summary>
        /// Overriden. Data point parameters type matching this group parameters class.
        /// </summary>
        public override Type MatchParameterType => typeof(PlatformIODataPointParameters);

        /// <summary>
        /// Connection protocol defining this group parameters class.
        /// </summary>
        public override Protocol DefiningProtocol => PlatformIOProtocol.Key;
    } // class PlatformIOGroupParameters
}
