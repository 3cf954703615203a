/*
 * Value gadget that only passes the VerticalDigitalSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class VerticalDigitalSetter : ValueGadget
{
    public VerticalDigitalSetter() : base((int) GadgetId.VerticalDigitalSetter)
    {
    }
}
