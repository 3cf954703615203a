/*
 * Holds the KBUS settings for a single data point. The class reports KbusProtocol.Key as its
 * defining protocol and registers four static property definitions through
 * PropertyDefinitions.DefineSimple. Each definition carries ItemDefinition and Definition
 * attributes naming this class, and all four use the same flags: hidden, ignored by build,
 * editable by the user, and affecting rebuild.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure.Document;
	using SolutionModel;

	public class KbusDataPointParameters : DataPointParameters
	{
		#region public members

		/// <summary>
		/// KbusGroupParameters names this type as its MatchParameterType, so this override is what
		/// ties a KBUS data point to the KBUS group and device settings.
		/// </summary>
		public override Protocol DefiningProtocol => KbusProtocol.Key;

		#endregion public members

		#region properties

		[ItemDefinition]
		[Definition(typeof(KbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<byte> DataOffsetProperty =
			PropertyDefinitions.DefineSimple("DataPoint.Kbus.DataOffset",
											 (byte)0.0f,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
			PropertyDefinitions.DefineSimple("DataPoint.Kbus.BitOffset",
											 (byte)0.0f,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<int> ByteOrderProperty =
			PropertyDefinitions.DefineSimple("DataPoint.Kbus.ByteOrder",
											 12345678,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDataPointParameters))]
		public static readonly PropertyDefinitionBase<byte> ByteCountProperty =
			PropertyDefinitions.DefineSimple("DataPoint.Kbus.ByteCount",
											 (byte)0.0f,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		#endregion properties
	}
}
