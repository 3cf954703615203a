/*
 * Exception that passes a message and an optional inner exception straight to Exception.
 */
using System;

namespace RALROVO.Service.Shared
{
	public class InvalidSettingsException : Exception
	{
		public InvalidSettingsException(string message, Exception innerException = null)
			: base(message, innerException)
		{ }
	}
}
