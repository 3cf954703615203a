/*
 * Declares a gadget whose serialized layout comes entirely from ValueMinMaxDisplayIconsGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class VerticalAnalogSetter : ValueMinMaxDisplayIconsGadget
    {
        public VerticalAnalogSetter() : base(12)
        {
        }
    }
}
