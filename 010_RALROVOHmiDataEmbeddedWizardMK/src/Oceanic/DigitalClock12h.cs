/*
 * Value gadget that only passes the DigitalClock12h gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class DigitalClock12h : ValueGadget
{
    public DigitalClock12h() : base((int) GadgetId.DigitalClock12h)
    {
    }
}
