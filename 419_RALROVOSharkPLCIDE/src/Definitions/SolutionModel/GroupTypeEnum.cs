namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public enum GroupTypeEnum
	{
		/// <summary>
		/// Direction of a group of data points.
		/// </summary>
		ReadOnly = 0,
		WriteOnly = 1,
	}
}
