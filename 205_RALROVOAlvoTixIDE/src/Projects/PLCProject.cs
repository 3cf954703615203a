namespace RALROVO.AlvoTix.IDE.Projects
{
	// Delegates for supporting the SolutionExplorer
	public delegate void ProjectRenamedDelegate(PLCProject project);
	/// <summary>
	/// Raised after a project save so the Solution Explorer can refresh.
	/// </summary>
	public delegate void ProjectSavedDelegate(PLCProject saved_project);
	public delegate void SolutionRenamedDelegate(PLCProjectSolution solution);
}
