/*
 * Declares a gadget whose serialized layout comes entirely from ValueAlignFormatGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ValueBlock2 : ValueAlignFormatGadget
    {
        public ValueBlock2() : base(27)
        {
        }
    }
}
