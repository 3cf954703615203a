/*
 * Declares a gadget whose layout comes wholly from ValueMinMaxDisplayIconsGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class HorizontalAnalogSetter : ValueMinMaxDisplayIconsGadget
    {
        public HorizontalAnalogSetter() : base(13)
        {
        }
    }
}
