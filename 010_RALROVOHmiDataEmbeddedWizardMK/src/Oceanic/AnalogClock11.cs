/*
 * Value gadget that only passes the AnalogClock11 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class AnalogClock11 : ValueGadget
{
    public AnalogClock11() : base((int) GadgetId.AnalogClock11)
    {
    }
}
