namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum StopBits
	{
		/// <summary>
		/// None is 0, and OnePointFive comes last at 3.
		/// </summary>
		None = 0,
		One,
		Two,
		OnePointFive,
		// the IDE's (419) name
		ONESTOPBIT = One
	}
}
