/*
 * Declares the Mbus settings a data point carries. Each setting is a static property definition
 * that the ItemDefinition and Definition attributes attach to this type. The instance properties
 * read and write through those definitions on the current object. The three internal definitions
 * keyed under "Group.Mbus" are reused as the very same objects by MbusGroupParameters, so a data
 * point and a group share their key, default and flags. DefiningProtocol ties the type to the
 * MbusProtocol.Key singleton.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;
	using RALROVO.SharkPLC.IDE.Definitions.Nodes;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	public class MbusDataPointParameters : DataPointParameters
	{
		/// <summary>
		/// Telegram number with a default of 0, flagged Aggregable on top of the default flags,
		/// like the response structure below.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(MbusDataPointParameters))]
		internal static readonly PropertyDefinitionBase<byte> TelegramNoProperty =
			PropertyDefinitions.DefineSimple(
				"Group.Mbus.TelegramNo",
				( byte ) 0,
				null,
				PropertyFlags.Default | PropertyFlags.Aggregable);
		/// <summary>
		/// Made with DefineAggregable rather than DefineSimple, so no flags are passed here; the
		/// default timeout is 1500 ms.
		/// </summary>
		[ItemDefinition]
		[Definition( typeof( MbusDataPointParameters ) )]
		internal static readonly PropertyDefinitionBase< TimeSpan > ResponseTimeoutProperty =
			PropertyDefinitions.DefineAggregable(
				"Group.Mbus.ResponseTimeout",
				TimeSpan.FromMilliseconds(1500));
		/// <summary>
		/// Default VariableStructure (the plain REQ_UD2/RSP_UD read); flagged Aggregable like TelegramNoProperty.
		/// </summary>
		[ItemDefinition]
		[Definition( typeof( MbusDataPointParameters ) )]
		internal static readonly PropertyDefinitionBase< MbusCommunicationType > ResponseStructureProperty =
			PropertyDefinitions.DefineSimple(
				"Group.Mbus.ResponseStructure",
				MbusCommunicationType.VariableStructure,
				null,
				PropertyFlags.Default | PropertyFlags.Aggregable);
		/// <summary>
		/// The default is the text "FF"; it is kept as a string and is not parsed in this type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(MbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<string> DifVifProperty =
			PropertyDefinitions.DefineSimple(
				"Datapoint.Mbus.DifVif",
				"FF");
		/// <summary>
		/// The offset is stored as a byte with a default of 0, which is narrower than the Offset
		/// wrapper below.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(MbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<byte> OffsetProperty =
			PropertyDefinitions.DefineSimple(
				"Datapoint.Mbus.Offset",
				( byte ) 0);
		[ItemDefinition]
		[Definition(typeof(MbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<bool> SignedValueProperty =
			PropertyDefinitions.DefineSimple(
				"DataPoint.Mbus.SignedValue",
				false);
		[ItemDefinition]
		[Definition(typeof(MbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<bool> ParseVifProperty =
			PropertyDefinitions.DefineSimple(
				"DataPoint.Mbus.ParseVif",
				false);

		public string MbusDifvif
		{
			get { return DifVifProperty.Get(this); }
			set { DifVifProperty.Set(this, value); }
		}
		/// <summary>
		/// The definition stores a byte, so the getter only ever yields 0 to 255 even though this
		/// property is UInt16; the setter narrows the value with a cast before storing.
		/// </summary>
		public UInt16 Offset
		{
			get { return OffsetProperty.Get(this); }
			set { OffsetProperty.Set(this, ( byte ) value); }
		}
		public bool SignedValue
		{
			get { return SignedValueProperty.Get(this); }
			set { SignedValueProperty.Set(this, value); }
		}
		public bool ParseVif
		{
			get { return ParseVifProperty.Get(this); }
			set { ParseVifProperty.Set(this, value); }
		}

		public override Protocol DefiningProtocol
		{
			get
			{
				return MbusProtocol.Key;
			}
		}
	}
}
