/*
 * Value gadget that only passes the RoomTemperatureIndicator gadget id to its base.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class RoomTemperatureIndicator : ValueGadget
{
    public RoomTemperatureIndicator() : base((int) GadgetId.RoomTemperatureIndicator)
    {
    }
}
