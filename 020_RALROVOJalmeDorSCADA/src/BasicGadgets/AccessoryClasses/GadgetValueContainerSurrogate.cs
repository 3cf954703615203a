/*
 * Declares an empty class; ImageGadget.GetValueList returns one new instance of it.
 */
namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	public class GadgetValueContainerSurrogate
	{
	}
}
