/*
 * A value, size and button-content gadget written with type code 4.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Button : ValueSizeButtonTypeAndDataGadget
    {
        public Button() : base(type: 4)
        {
        }
    }
}
