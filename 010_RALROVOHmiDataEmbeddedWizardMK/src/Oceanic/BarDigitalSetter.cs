/*
 * Value gadget that only passes the BarDigitalSetter gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class BarDigitalSetter : ValueGadget
{
    public BarDigitalSetter() : base((int) GadgetId.BarDigitalSetter)
    {
    }
}
