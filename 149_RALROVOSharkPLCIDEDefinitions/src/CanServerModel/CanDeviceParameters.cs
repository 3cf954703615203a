/*
 * Declares the settings a CAN server device carries, as static property definitions with a string
 * key and a default. Every definition uses the same Scoped, Dependency and Visible flags.
 * DefiningProtocol links these parameters to the CAN server protocol. FenteVoMetadata refers to
 * these same fields to give each one a label and a place in the property grid.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CanServerModel;

public class CanDeviceParameters : DeviceParameters
{
    /// <summary>
    /// Key is one static instance, so every CanDeviceParameters object returns the same Protocol
    /// object here.
    /// </summary>
    public override Protocol DefiningProtocol => CanServerProtocol.Key;

    /// <summary>
    /// The string key, not the field name, is what the property is registered under. With no value
    /// set, the device type is FenteVoCan.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<CanDeviceType> DeviceType = 
        PropertyDefinitions.DefineAggregable(
            "ServerDevice.Can.DeviceType",
            defaultValue: CanDeviceType.FenteVoCan,
            flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);

    /// <summary>
    /// With no value set, the device mode is Receiving.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<CanDeviceMode> DeviceMode =
        PropertyDefinitions.DefineAggregable(
            "ServerDevice.Can.DeviceMode",
            defaultValue: CanDeviceMode.Receiving,
            flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);

    /// <summary>
    /// The key string ends in DataLen, not DataLength, so any lookup by string must use that
    /// spelling. The default is 8, and this definition puts no limit on the byte value beyond its 0
    /// to 255 type range.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<byte> DataLength =
        PropertyDefinitions.DefineAggregable(
            "ServerDevice.Can.DataLen",
            defaultValue: (byte)8,
            flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);

    /// <summary>
    /// The FenteVo_ addresses and module type are kept even when DeviceType is not FenteVo.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<byte> FenteVo_DestinationAddr = 
        PropertyDefinitions.DefineAggregable(
            "ServerDevice.Can.FenteVo_DestinationAddr",
            defaultValue: (byte)0x21,
            flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);

    /// <summary>
    /// This has its own default, separate from the destination address default above.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<byte> FenteVo_SourceAddr = 
        PropertyDefinitions.DefineAggregable(
            "ServerDevice.Can.FenteVo_SourceAddr", 
            defaultValue: (byte)0x42, 
            flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);



    /// <summary>
    /// The module type comes from the FenteVoCanAddressParameters enum in the executable image
    /// driver namespace, and its default is Controller.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanDeviceParameters))]
    public static readonly PropertyDefinitionBase<FenteVoCanAddressParameters.ModuleType> FenteVo_Module =
        PropertyDefinitions.DefineAggregable(
             "ServerDevice.Can.FenteVo_Module",
             defaultValue: FenteVoCanAddressParameters.ModuleType.Controller,
             flags: PropertyFlags.Scoped | PropertyFlags.Dependency | PropertyFlags.Visible);




}
