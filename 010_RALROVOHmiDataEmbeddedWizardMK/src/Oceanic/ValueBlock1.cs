/*
 * Gadget that only passes the ValueBlock1 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class ValueBlock1 : ValueAlignFormatGadget
{
    public ValueBlock1() : base((int) GadgetId.ValueBlock1)
    {
    }
}
