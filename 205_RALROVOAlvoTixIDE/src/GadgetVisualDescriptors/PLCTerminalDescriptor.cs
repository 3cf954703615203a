namespace RALROVO.AlvoTix.IDE.GadgetVisualDescriptors
{
	/// <summary>
	/// One terminal of a box as drawn: its id (the terminal's name) and text, its number (inputs,
	/// parameters, then outputs, from 1), the side it sits on and whether it shows at first.
	/// </summary>
	public class PLCTerminalDescriptor
	{
		public string t_id;
		public string text;
		public int number;
		public RALROVO.AlvoTix.IDE.Gadgets.Side side;
		public bool initialTerminalVisibility;
	}
}
