/*
 * A value gadget written with type code 8 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class AnalogClock16 : ValueGadget
    {
        public AnalogClock16() : base(type: 8)
        {
        }
    }
}
