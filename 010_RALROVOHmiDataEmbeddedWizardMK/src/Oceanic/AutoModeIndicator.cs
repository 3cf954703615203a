/*
 * Value gadget that only passes the AutoMode gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class AutoModeIndicator : ValueGadget
{
    public AutoModeIndicator() : base((int) GadgetId.AutoMode)
    {
    }
}
