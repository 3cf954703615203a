/*
 * Button that only passes the PushSecondaryButton gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class SecondaryPushButton : ValueSizeButtonTypeAndDataGadget
{
    public SecondaryPushButton() : base((int) GadgetId.PushSecondaryButton)
    {
    }
}
