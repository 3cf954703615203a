/*
 * Button that only passes the PushPrimaryButton gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class PrimaryPushButton : ValueSizeButtonTypeAndDataGadget
{
    public PrimaryPushButton() : base((int) GadgetId.PushPrimaryButton)
    {
    }
}
