namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public enum GroupTypeEnum
	{
		/// <summary>
		/// Direction of a group of data points.
		/// </summary>
		ReadOnly = 0,
		WriteOnly = 1,
		// The processor-template groups of 424's generic parser editors (a text formatter's group, a
		// library of names, JSON string and key mappings), which no other part names; new values
		Text = 2,
		Library = 3,
		StringMapping = 4,
		KeyMapping = 5,
	}
}
