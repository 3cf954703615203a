/*
 * Declares a button gadget whose layout comes wholly from PageIdSizeButtonTypeAndDataGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class LinkButton : PageIdSizeButtonTypeAndDataGadget
    {
        public LinkButton() : base(3)
        {
        }
    }
}
