/*
 * Marks serializable visual property sets that report which standard visual type they are.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public interface IStandardVisualProperties : IRalrovoSerializable
    {
        StandardVisualPropertyType PropertyType { get; }
    }
}
