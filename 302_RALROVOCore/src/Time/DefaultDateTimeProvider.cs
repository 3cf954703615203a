/*
 * Supplies the system clock's current UTC time through the IDateTimeProvider abstraction.
 */
using System;

namespace RALROVO.Core.Time
{
	public class DefaultDateTimeProvider : IDateTimeProvider
	{
		public DateTime UtcNow { get { return DateTime.UtcNow; } }
	}
}
