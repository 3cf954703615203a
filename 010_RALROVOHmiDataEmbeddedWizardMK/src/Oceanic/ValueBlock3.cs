/*
 * Gadget that only passes the ValueBlock3 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class ValueBlock3 : ValueAlignFormatGadget
{
    public ValueBlock3() : base((int) GadgetId.ValueBlock3)
    {
    }
}
