namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// A group of ports joined by links, which decides whether another port may join.
	/// </summary>
	public abstract class PLCPortGroup
	{
		public abstract bool CanBeConected(PLCVisualPortBase p1, PLCVisualPortBase p2);
	}
}
