/*
 * Picks the visual element that should receive a given view input event.
 */
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IInputMultiplexor
	{
		IPLCVisualBase ResolveInputTarget(GoView view, GoInputEventArgs args);
	}
}
