/*
 * Declares a gadget whose serialized layout comes entirely from ValueGadget.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class RoomTemperatureIndicator : ValueGadget
    {
        public RoomTemperatureIndicator() : base(17)
        {
        }
    }
}
