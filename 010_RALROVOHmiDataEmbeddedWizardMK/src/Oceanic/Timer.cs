/*
 * Gadget that only passes the Timer gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class Timer : ValueMaxIncrementByGadget
{
    public Timer() : base((int) GadgetId.Timer)
    {
    }
}
