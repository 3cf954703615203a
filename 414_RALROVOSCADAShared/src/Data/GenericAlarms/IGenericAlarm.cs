/*
 * A serializable alarm test that reports whether a data point is active, along with its alarm
 * text.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data.GenericAlarms
{
	public interface IGenericAlarm : IRalrovoSerializable
	{
		bool IsActive(DataPoint dataPoint, out string alarmText);
	}
}
