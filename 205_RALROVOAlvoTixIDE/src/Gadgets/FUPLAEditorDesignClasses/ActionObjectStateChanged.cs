/*
 * Callback type that receives one Go action object whose state changed.
 */
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
	public delegate void ActionObjectStateChanged(IGoActionObject obj);
}
