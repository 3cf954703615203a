/*
 * A value gadget written with type code 5 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class BarDigitalSetter : ValueGadget
    {
        public BarDigitalSetter() : base(type: 5)
        {
        }
    }
}
