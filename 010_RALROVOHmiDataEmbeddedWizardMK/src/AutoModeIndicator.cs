/*
 * A value gadget written with type code 2 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class AutoModeIndicator : ValueGadget
    {
        public AutoModeIndicator() : base(type: 2)
        {
        }
    }
}
