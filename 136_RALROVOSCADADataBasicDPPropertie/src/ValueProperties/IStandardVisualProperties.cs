/*
 * Serializable visual-property contract whose only addition is reporting which
 * StandardVisualPropertyType it is.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	public interface IStandardVisualProperties : IRalrovoSerializable
	{
		/// <summary>
		/// Typ vizualizační property
		/// </summary>
		StandardVisualPropertyType PropertyType { get; }
	}
}
