/*
 * Declares the per-device Mbus settings as static property definitions, registered on
 * MbusDeviceParameters through its attributes. The type has no instance wrapper properties, so
 * callers read and write each setting through the definition's Get and Set, passing the parameters
 * object. DefiningProtocol returns MbusProtocol.Key, the same singleton that the data point and
 * group parameter types return.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using System;

	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;

	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.Nodes;
	using RALROVO.SharkPLC.ExecutableImage;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;
	using RALROVO.SharkPLC.IDE.Definitions.Properties;

	public class MbusDeviceParameters : DeviceParameters
	{
		public override Protocol DefiningProtocol
		{
			get
			{
				return MbusProtocol.Key;
			}
		}

		/// <summary>
		/// The primary address, secondary address and use-secondary flag are all made with
		/// DefineAggregable, with defaults of 0, 0 and false.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> PrimaryMeterAddressProperty = PropertyDefinitions.DefineAggregable(
			"Device.Mbus.PrimaryAddress",
			( byte ) 0);

		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<UInt32> SecondaryMeterAddressProperty = PropertyDefinitions.DefineAggregable(
			"Device.Mbus.SecondaryAddress",
			( ( UInt32 ) 0 ) );

		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<bool> UseSecondaryAddressProperty = PropertyDefinitions.DefineAggregable(
			"Device.Mbus.UseSecondaryAddress",
			false );

		/// <summary>
		/// Manufacturer, Version and ReadTimeout pass only a key to DefineSimple&lt;T&gt;, so no
		/// default is given here.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> ManufacturerProperty = PropertyDefinitions.DefineSimple<string>(
			"Device.Mbus.Manufacturer");

		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> VersionProperty = PropertyDefinitions.DefineSimple<byte>(
			"Device.Mbus.Version");

		/// <summary>
		/// The medium defaults to MbusMediumType.Other.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<MbusMediumType> MediumProperty = PropertyDefinitions.DefineSimple(
			"Device.Mbus.Medium",
			MbusMediumType.Other);

		/// <summary>
		/// This device-level timeout is a separate definition from
		/// MbusProtocol.ReadTimeoutProperty, which defaults to 1500 ms.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<TimeSpan> ReadTimeoutProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
			"Device.Mbus.ReadTimeout");

		/// <summary>
		/// Kept at run time only (neither saved nor copied), so this binding belongs to deployment rather than to the edited
		/// configuration. Default null.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusDeviceParameters))]
		public static readonly PropertyDefinitionBase< DeviceAddress > DeviceAddressBindingProperty = PropertyDefinitions.DefineSimple<DeviceAddress>(
			"Device.Mbus.DeployDeviceAddressBinding",
			null,
			null,
			PropertyFlags.CategoryLocal);
	}
}
