/*
 * Setter that only passes the HorizontalAnalogSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class HorizontalAnalogSetter : ValueMinMaxDisplayIconsGadget
{
    public HorizontalAnalogSetter() : base((int) GadgetId.HorizontalAnalogSetter)
    {
    }
}
