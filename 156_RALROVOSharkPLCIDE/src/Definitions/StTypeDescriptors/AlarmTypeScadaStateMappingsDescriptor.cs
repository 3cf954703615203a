/*
 * Builds default SCADA state mappings for alarm types by taking the base descriptor's default
 * state mappings, wrapping each in a ScadaStateMapping and marking those whose value is 1280 or
 * 1792 as alarm states. The explicit interface method takes no type, so it passes a null type
 * instead.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	using System.Linq;
	using RALROVO.SharkPLC.Compiler.STLib;
	using RALROVO.SharkPLC.Compiler.Utilities;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	
	/// <summary>
	/// Provides default state mappings for compiler alarm types.
	/// </summary>
	public class AlarmTypeScadaStateMappingsDescriptor : AlarmTypeDescriptor, IStTypeScadaStateMappingsDescriptor
	{
		#region IStTypeScadaStateMappingsDescriptor Members

		public StateMappings<ScadaStateMapping> GetDefaultScadaStateMappings(Type type)
		{
			return new StateMappings<ScadaStateMapping>
				(
				StateMappingType.Value,
				GetDefaultStateMappings(type)
					.Select(mapping =>
						new ScadaStateMapping(mapping)
						{
							IsAlarmState = mapping.Value == 1280 || mapping.Value == 1792
						}
					)
					.ToArray()
				);
		}

		StateMappings<ScadaStateMapping> IScadaStateMappingsDescriptor.GetDefaultScadaStateMappings()
		{
			return new StateMappings<ScadaStateMapping>
				(
				StateMappingType.Value,
				GetDefaultStateMappings((Compiler.STLib.Type)null)
					.Select(mapping =>
						new ScadaStateMapping(mapping)
						{
							IsAlarmState = mapping.Value == 1280 || mapping.Value == 1792
						}
					)
					.ToArray()
				);
		}
		#endregion
	}
}
