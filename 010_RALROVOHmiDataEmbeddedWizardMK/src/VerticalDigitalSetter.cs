/*
 * Declares a gadget whose layout comes wholly from ValueGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class VerticalDigitalSetter : ValueGadget
    {
        public VerticalDigitalSetter() : base(14)
        {
        }
    }
}
