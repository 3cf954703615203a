/*
 * Declares the configurable per-datapoint settings for the PlatformIO protocol: where a value sits
 * in a buffer, how many bytes it spans, their order, a write gap and two bit masks. Each one is a
 * static property definition tagged with ItemDefinition and Definition, and every one carries both
 * the Configurable and ImageSupport flags. Their labels, hints and grid order are set in
 * PlatformIOMetadata.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class PlatformIODataPointParameters : DataPointParameters
	{
		/// <summary>
		/// Reports PlatformIOProtocol.Key as the protocol these parameters are defined for.
		/// </summary>
		public override Protocol DefiningProtocol => PlatformIOProtocol.Key;

		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty = PropertyDefinitions.DefineSimple<ushort>(
			"DataPoint.PlatformIO.DataOffset",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);
		
		/// <summary>
		/// Stored as a byte, so the bit offset can range from 0 to 255; no narrower limit is set
		/// here.
		/// </summary>
		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<byte> BitOffsetProperty = PropertyDefinitions.DefineSimple<byte>(
			"DataPoint.PlatformIO.BitOffset",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);
		
		/// <summary>
		/// Held as an int with the nonzero default 12345678, unlike every other property here,
		/// which defaults to 0.
		/// </summary>
		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<int> ByteOrderProperty = PropertyDefinitions.DefineSimple<int>(
			"DataPoint.PlatformIO.ByteOrder",
			12345678,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);

		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<ushort> ByteCountProperty = PropertyDefinitions.DefineSimple<ushort>(
			"DataPoint.PlatformIO.ByteCount",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);

		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<ushort> WriteOffsetGapProperty = PropertyDefinitions.DefineSimple<ushort>(
			"DataPoint.PlatformIO.WriteOffsetGap",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);
		
		/// <summary>
		/// Both masks are 32-bit unsigned values defaulting to 0; the metadata labels them as hex.
		/// </summary>
		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<uint> AndMaskProperty = PropertyDefinitions.DefineSimple<uint>(
			"DataPoint.PlatformIO.AndMask",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);
		
		[ItemDefinition, Definition(typeof (PlatformIODataPointParameters))]
		public static readonly PropertyDefinitionBase<uint> OrMaskProperty = PropertyDefinitions.DefineSimple<uint>(
			"DataPoint.PlatformIO.OrMask",
			0,
			flags: PropertyFlags.Configurable | PropertyFlags.ImageSupport);
	}
}
