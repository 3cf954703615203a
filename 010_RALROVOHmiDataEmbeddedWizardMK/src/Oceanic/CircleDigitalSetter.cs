/*
 * Value gadget that only passes the CircleDigitalSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class CircleDigitalSetter : ValueGadget
{
    public CircleDigitalSetter() : base((int) GadgetId.CircleDigitalSetter)
    {
    }
}
