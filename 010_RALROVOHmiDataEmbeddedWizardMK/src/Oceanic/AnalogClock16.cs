/*
 * Value gadget that only passes the AnalogClock16 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class AnalogClock16 : ValueGadget
{
    public AnalogClock16() : base((int) GadgetId.AnalogClock16)
    {
    }
}
