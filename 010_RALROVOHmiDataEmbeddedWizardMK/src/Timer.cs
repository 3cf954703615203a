/*
 * Declares a gadget whose serialized layout comes entirely from ValueMaxIncrementByGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Timer : ValueMaxIncrementByGadget
    {
        public Timer() : base(24)
        {
        }
    }
}
