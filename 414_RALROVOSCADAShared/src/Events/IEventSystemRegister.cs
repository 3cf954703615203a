/*
 * Registers event system providers under descriptors and accepts new events, project-wide or for
 * one data point, through record factory delegates that report success as a bool. Modifiers can
 * change each record before it is written. Providers store records and return history pages chosen
 * by offset and count.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Events
{
	public interface IEventSystemRegister
	{
		void Add(EventSystemDescriptor descriptor, IEventSystemProvider provider);

		bool AddNewEvent(Guid projectId, Func<EventRecord> recordCreator);

		bool AddNewEventOfDatapoint(Guid projectId, Guid datapointId, Func<EventRecord> recordCreator);

		void AddModifier(IEventRecordModifier eventRecordModifier);
    }

	public interface IEventSystemProvider : IDisposable
	{
		void AddNewEvent(Guid projectId, EventRecord record);
		Task<EventHistory> GetEventHistoryAsync(GetEventHistoryFilter filter, string culture, int offset, int count, bool estimateRemainingCount);
    }

	public interface IEventRecordModifier
	{
		void ModifyRecord_BeforeWrite(EventRecord recordToModify);
    }
}
