/*
 * A value gadget written with type code 6 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class CircleDigitalSetter : ValueGadget
    {
        public CircleDigitalSetter() : base(type: 6)
        {
        }
    }
}
