/*
 * Declares a gadget whose serialized layout comes entirely from ValueGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class HorizontalDigitalSetter : ValueGadget
    {
        public HorizontalDigitalSetter() : base(15)
        {
        }
    }
}
