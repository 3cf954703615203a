/*
 * Holds the KBUS settings for a group of data points. The class is bound to KbusProtocol.Key and
 * reports KbusDataPointParameters as the parameter type it matches. It adds one boolean definition
 * that defaults to false and carries the same hidden, build-ignored, user-editable and rebuild
 * flags as the other KBUS parameter classes.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using System;

	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure.Document;
	using SolutionModel;

	public class KbusGroupParameters : GroupParameters
	{
		#region public members

		public override Protocol DefiningProtocol => KbusProtocol.Key;

		public override Type MatchParameterType => typeof(KbusDataPointParameters);

		#endregion public members

		#region properties

		[ItemDefinition]
		[Definition(typeof(KbusGroupParameters))]
		public static readonly PropertyDefinitionBase<bool> AppendTerminalDiagnosticsProperty =
			PropertyDefinitions.DefineSimple("Group.Kbus.AppendTerminalDiagnostics",
											 false,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		#endregion properties
	}
}
