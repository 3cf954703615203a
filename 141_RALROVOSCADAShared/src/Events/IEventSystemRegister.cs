using System;

namespace RALROVO.SCADA.Shared.Events
{
	/// <summary>
	/// Servers as the SCADA events registration interface.
	/// </summary>
	public interface IEventSystemRegister
	{
		/// <summary>
		/// Adds a record to the event system of SCADA.
		/// </summary>
		bool AddNewEvent(Guid projectId, Func<EventRecord> recordCreator);

		/// <summary>
		/// Registers an event provider for history displaying of SCADA events.
		/// </summary>
		void Add(EventSystemDescriptor descriptor, IEventSystemProvider provider);
	}
}
