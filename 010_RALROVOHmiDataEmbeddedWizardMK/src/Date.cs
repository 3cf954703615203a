/*
 * A value gadget written with type code 11 and no fields of its own.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Date : ValueGadget
    {
        public Date() : base(type: 11)
        {
        }
    }
}
