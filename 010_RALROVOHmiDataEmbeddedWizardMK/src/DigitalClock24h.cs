/*
 * A value gadget written with type code 9 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class DigitalClock24h : ValueGadget
    {
        public DigitalClock24h() : base(type: 9)
        {
        }
    }
}
