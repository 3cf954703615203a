using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
	/// <summary>
	/// A text on the schema that reacts to a click itself (the tools leave its click to it).
	/// </summary>
	public class PLCActiveLabel : GoText
	{
	}
}
