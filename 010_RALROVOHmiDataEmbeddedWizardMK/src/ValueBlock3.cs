/*
 * Declares a ValueAlignFormatGadget variant that adds no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ValueBlock3 : ValueAlignFormatGadget
    {
        public ValueBlock3() : base(26)
        {
        }
    }
}
