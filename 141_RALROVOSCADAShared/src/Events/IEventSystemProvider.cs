using RALROVO.Core.Globalization.Texts;
using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Events
{
	/// <summary>
	/// Provides a connection between the provided Events and the RALROVO SCADA kernel.
	/// </summary>
	public interface IEventSystemProvider
	{
		/// <summary>
		/// Passes the most recent event to the provider.
		/// </summary>
		void AddNewEvent(Guid projectId, EventRecord record);

		/// <summary>
		/// Obtains event history records.
		/// </summary>
		/// <param name="culture">Culture to format texts.</param>
		Task<EventHistory> GetEventHistoryAsync(GetEventHistoryFilter filter, string culture, int offset, int count, bool estimateRemainingCount);
	}
}
