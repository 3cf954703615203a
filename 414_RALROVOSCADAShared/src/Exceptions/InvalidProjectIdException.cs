/*
 * Signals an argument error tied to a project identifier, and keeps the offending Guid in a public
 * read-only field for handlers.
 */
using System;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Exceptions
{
	public class InvalidProjectIdException : ArgumentException
	{
		public readonly Guid ProjectId;

		public InvalidProjectIdException(Guid projectId, string message)
			: this(projectId, message, null)
		{ }
		public InvalidProjectIdException(Guid projectId, string message, Exception innerException)
			: base(message, innerException)
		{
			ProjectId = projectId;
		}
	}
}
