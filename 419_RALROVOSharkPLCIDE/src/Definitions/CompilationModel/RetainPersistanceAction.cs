namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	/// <summary>
	/// For post-compilation steps determines action required to retain persistence: 
	/// Unknown - no information,
	/// NotRequired - not required, because not changed
	/// DoClear - required to clear persistence data deployed on controller
	/// </summary>
	public enum RetainPersistanceAction
	{
		/// <summary>
		/// Unknown comes first, so a default value means no information.
		/// </summary>
		Unknown, NotRequired, DoClear
	}
}
