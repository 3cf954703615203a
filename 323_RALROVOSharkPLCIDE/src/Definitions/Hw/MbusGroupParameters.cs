/*
 * Declares the Mbus settings for a group. The telegram number, response timeout and response
 * structure are not new definitions but the same objects from MbusDataPointParameters, registered
 * a second time for this type. MatchParameterType reports MbusDataPointParameters as the data
 * point parameter type that goes with this group.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;
	using RALROVO.SharkPLC.IDE.Definitions.Nodes;
	using RALROVO.SharkPLC.IDE.Definitions.Properties;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	public class MbusGroupParameters : GroupParameters
	{
		[ItemDefinition]
		[Definition( typeof( MbusGroupParameters ) )]
		public static readonly PropertyDefinitionBase< byte > TelegramNoProperty =
			MbusDataPointParameters.TelegramNoProperty;
		[ItemDefinition]
		[Definition( typeof( MbusGroupParameters ) )]
		public static readonly PropertyDefinitionBase< TimeSpan > ResponseTimeoutProperty =
			MbusDataPointParameters.ResponseTimeoutProperty;
		[ItemDefinition]
		[Definition( typeof( MbusGroupParameters ) )]
		public static readonly PropertyDefinitionBase< MbusCommunicationType > ResponseStructureProperty =
			MbusDataPointParameters.ResponseStructureProperty;
		/// <summary>
		/// This is the only definition created here; it defaults to true, and its third argument is
		/// a lambda that returns false for any input.
		/// </summary>
		[ItemDefinition]
		[Definition( typeof( MbusGroupParameters ) )]
		public static readonly PropertyDefinitionBase< bool > UseOffsetForValuesProperty =
			PropertyDefinitions.DefineSimple(
				"Group.Mbus.UseOffsetForValues",
				true, x => false);

		public override Protocol DefiningProtocol
		{
			get
			{
				return MbusProtocol.Key;
			}
		}

		public override Type MatchParameterType
		{
			get { return typeof( MbusDataPointParameters ); }
		}
	}
}
