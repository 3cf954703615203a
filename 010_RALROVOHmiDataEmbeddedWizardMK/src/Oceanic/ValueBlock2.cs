/*
 * Gadget that only passes the ValueBlock2 gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class ValueBlock2 : ValueAlignFormatGadget
{
    public ValueBlock2() : base((int) GadgetId.ValueBlock2)
    {
    }
}
