/*
 * Lets a runtime object look up an inspected value by data id.
 */
namespace RALROVO.SCADA.Shared.Runtime
{
    public interface IScadaInspectorTarget
    {
        bool TryGetValue(string dataId, out InspectedValue value);
    }
}
