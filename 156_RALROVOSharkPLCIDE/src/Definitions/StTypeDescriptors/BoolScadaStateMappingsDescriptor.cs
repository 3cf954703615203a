/*
 * Builds default SCADA state mappings for boolean types by wrapping each of the base descriptor's
 * default state mappings in a ScadaStateMapping, with no alarm flag set here. The explicit
 * interface method receives no type argument, so it asks for the mappings of ElementaryType.Bool.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	using System.Linq;
	using RALROVO.SharkPLC.Compiler.STLib;
	using RALROVO.SharkPLC.Compiler.Utilities;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	
	/// <summary>
	/// Provides default state mappings for compiler <see cref="bool"/> types.
	/// </summary>
	public class BoolScadaStateMappingsDescriptor : BoolTypeDescriptor, IStTypeScadaStateMappingsDescriptor
	{
		#region IStTypeScadaStateMappingsDescriptor Members

		public StateMappings<ScadaStateMapping> GetDefaultScadaStateMappings(Type type)
		{
			return new StateMappings<ScadaStateMapping>
				(
				StateMappingType.Value,
				GetDefaultStateMappings(type)
					.Select(mapping => new ScadaStateMapping(mapping))
					.ToArray()
				);
		}

		StateMappings<ScadaStateMapping> IScadaStateMappingsDescriptor.GetDefaultScadaStateMappings()
		{
			return new StateMappings<ScadaStateMapping>
				(
				StateMappingType.Value,
				GetDefaultStateMappings(ElementaryType.Bool)
					.Select(mapping => new ScadaStateMapping(mapping))
					.ToArray()
				);
		}
		#endregion
	}
}
