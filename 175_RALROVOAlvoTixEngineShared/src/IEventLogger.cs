/*
 * Declares a logger contract: facility and level settings, two line-writing overloads, and a flush
 * to disk.
 */
namespace RALROVO.AlvoTix.Engine.Shared
{
	public interface IEventLogger
	{
		long LogFacilities
		{
			get;
			set;
		}

		int LogLevel
		{
			get;
			set;
		}

		void WriteLineToBuffer(string message);

		void WriteLineToBuffer(int severity, int facility, string message);

		void FlushToDisk();

	}
}
