using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Alarms
{
	/// <summary>
	/// Registers alarm history providers keyed by descriptor.
	/// </summary>
	public interface IAlarmHistoryRegister
	{
		/// <summary>Adds new provider of alarms history for specified descriptor.</summary>
		void Add(AlarmHistoryDescriptor descriptor, IAlarmHistoryProvider provider);
	}

	public interface IAlarmHistoryProvider
	{
		/// <summary>Allows to remove data points to which the user has no access rights.</summary>
		/// <param name="rightsTable">User rights table of effective rights to use.</param>
		/// <param name="dataPoints">Original datapoint list.</param>
		/// <returns>Result list containing only datapoints with effective READ rights for alarms history for this user.</returns>
		DataPoint[] FilterOutDataPointsForHistory(GenericEffectiveRightsTable rightsTable, DataPoint[] dataPoints);

		/// <summary>
		/// valueOffset and valueCount page the result; the returned NextValueOffset continues from
		/// there.
		/// </summary>
		Task<AlarmHistory> GetAlarmHistoryAsync(Guid projectId, DataPoint[] dataPoints, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);
	}
}
