/*
 * Button that only passes the PrimaryButton gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class PrimaryButton : ValueSizeButtonTypeAndDataGadget
{
    public PrimaryButton() : base((int) GadgetId.PrimaryButton)
    {
    }
}
