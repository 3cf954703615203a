/*
 * A value gadget written with type code 10 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class DigitalClock12h : ValueGadget
    {
        public DigitalClock12h() : base(type: 10)
        {
        }
    }
}
