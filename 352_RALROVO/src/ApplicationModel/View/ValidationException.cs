/*
 * Exception type carrying only a message, passed to the Exception base.
 */
using System;

namespace RALROVO.ApplicationModel.View
{
	public class ValidationException : Exception
	{
		public ValidationException(string msg) : base(msg)
		{
		}
	}
}
