/*
 * Button that only passes the SecondaryButton gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class SecondaryButton : ValueSizeButtonTypeAndDataGadget
{
    public SecondaryButton() : base((int) GadgetId.SecondaryButton)
    {
    }
}
