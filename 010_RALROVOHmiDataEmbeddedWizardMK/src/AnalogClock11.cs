/*
 * A value gadget written with type code 7 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class AnalogClock11 : ValueGadget
    {
        public AnalogClock11() : base(type: 7)
        {
        }
    }
}
