/*
 * Value gadget that only passes the DigitalClock24h gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class DigitalClock24h : ValueGadget
{
    public DigitalClock24h() : base((int) GadgetId.DigitalClock24h)
    {
    }
}
