/*
 * Empty abstract type declared for the polymorphic specific alarm settings.
 */
namespace RALROVO.SCADA.Shared
{
    public abstract class AmAbstractAlarmSettingsData
    {
    }
}
