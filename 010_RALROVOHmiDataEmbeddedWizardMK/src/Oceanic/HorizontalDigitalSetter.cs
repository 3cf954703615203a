/*
 * Value gadget that only passes the HorizontalDigitalSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class HorizontalDigitalSetter : ValueGadget
{
    public HorizontalDigitalSetter() : base((int) GadgetId.HorizontalDigitalSetter)
    {
    }
}
