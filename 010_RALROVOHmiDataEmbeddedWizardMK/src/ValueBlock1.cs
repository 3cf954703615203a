/*
 * Declares a gadget whose layout comes wholly from ValueAlignFormatGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ValueBlock1 : ValueAlignFormatGadget
    {
        public ValueBlock1() : base(28)
        {
        }
    }
}
