/*
 * Declares a button gadget whose layout comes wholly from ValueSizeButtonTypeAndDataGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class PushButton : ValueSizeButtonTypeAndDataGadget
    {
        public PushButton() : base(43)
        {
        }
    }
}
