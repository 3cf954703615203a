/*
 * Declares a gadget with exactly the layout of ValueAlignFormatGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ValueBlock4 : ValueAlignFormatGadget
    {
        public ValueBlock4() : base(25)
        {
        }
    }
}
