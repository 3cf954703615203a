/*
 * Exposes the context menu adapter that an object provides, read-only.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IJanusContextMenuProvider
	{
		JanusContextMenuAdapter Adapter{get;}
	}
}
