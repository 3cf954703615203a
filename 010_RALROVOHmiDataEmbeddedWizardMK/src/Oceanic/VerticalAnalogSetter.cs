/*
 * Setter that only passes the VerticalAnalogSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class VerticalAnalogSetter : ValueMinMaxDisplayIconsGadget
{
    public VerticalAnalogSetter() : base((int) GadgetId.VerticalAnalogSetter)
    {
    }
}
