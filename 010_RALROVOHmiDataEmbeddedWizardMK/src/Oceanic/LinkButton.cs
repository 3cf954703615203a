/*
 * Button that only passes the LinkButton gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class LinkButton : PageIdSizeButtonTypeAndDataGadget
{
    public LinkButton() : base((int) GadgetId.LinkButton)
    {
    }
}
