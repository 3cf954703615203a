namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	using RALROVO.SharkPLC.Compiler.STLib;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	
	/// <summary>
	/// Provides default state mappings for compiler <see cref="EnumeratedType"/> types.
	/// </summary>
	public class EnumeratedTypeScadaStateMappingsDescriptor : IStTypeScadaStateMappingsDescriptor
	{
		#region IStTypeScadaStateMappingsDescriptor Members

		/// <summary>
		/// Any enumerated type is accepted, whatever its declared values are.
		/// </summary>
		public bool Match(Type type)
		{
			return (type is EnumeratedType);
		}
		#endregion
	}
}
