namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// None is 0. The other members follow in declaration order.
	/// </summary>
	public enum Parity
	{
		None = 0,
		Odd,
		Even,
		Mark,
		Space,
		// the IDE's (419) name
		NOPARITY = None
	}
}
