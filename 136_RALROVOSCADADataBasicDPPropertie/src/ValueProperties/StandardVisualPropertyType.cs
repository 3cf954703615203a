/*
 * Kinds of standard visual property: analog, graph or alarm.
 */
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	public enum StandardVisualPropertyType
	{
		Analog,
		Graph,
		Alarm
	}
}
