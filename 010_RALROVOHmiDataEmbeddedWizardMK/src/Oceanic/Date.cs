/*
 * Value gadget that only passes the Date gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class Date : ValueGadget
{
    public Date() : base((int) GadgetId.Date)
    {
    }
}
