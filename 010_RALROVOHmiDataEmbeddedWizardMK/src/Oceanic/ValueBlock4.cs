/*
 * Gadget that only passes the ValueBlock4 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class ValueBlock4 : ValueAlignFormatGadget
{
    public ValueBlock4() : base((int) GadgetId.ValueBlock4)
    {
    }
}
