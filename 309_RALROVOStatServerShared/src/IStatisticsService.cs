namespace RALROVO.StatServer.Shared
{
	/// <summary>
	/// C# interface for the statistics service for DLL-based service implementation technology.
	/// </summary>
	public interface IStatisticsService
	{
		/// <summary>
		/// Gets the current statistics client information.
		/// This interface is intended to be used when an actual statistics client is needed, e.g. when establishing
		/// connection to another service and the caller wants also to use the connecting service as a monitored Statistics
		/// &amp; Customizing Server client itself. In such case passing the returned client information to the connecting
		/// service might be a relevant solution. Note that this interface is actually more relevant for the intermediate
		/// services (i.e.client&amp;server services with multiple tiers) as statistics clients, because of the condition
		/// that "the connecting service" must be able to evaluate the client information and actually work as a Statistics
		/// &amp; Customizing Server client, e.g. configured accordingly.
		/// </summary>
		/// <returns>The current statistics client information.</returns>
		StatisticsClientInfo GetCurrentClientInfo();

		/// <summary>
		/// Allows to send "primitive" "actual" statistics value(s) directly.
		/// Note that the Statistics &amp; Customizing Server notation of
		/// "actual" value means totally different thing (value) than is meant
		/// by the value of this interface method argument. The method argument
		/// is but a simple number, for example a result of some measurement,
		/// being assigned to certain key(that must be unique).
		/// Please, use this method wisely, i.e.consider costs (bandwith, scalability ...) vs.importance.
		/// To minimize costs, set value for each key just once, e.g. in a constructor.
		/// Technical details:
		/// - for one concrete key this method could be called multiple times
		/// - calls are non-blocking
		/// - statistics will not be sent until the client wants to send it e.g. after ecceeding a certain threshould
		/// - the next call will replace/overwrite the already stored value
		/// - if there shouldn't be enough time to sent stats data before terminating the application, call the method "CreateIfAbsent" to ensure sending remaining data.
		/// </summary>
		/// <param name="key">The key(e.g. of a measured thing) to which the value belongs</param>
		/// <param name="value">The value</param>
		/// <param name="unit">One of several units (if any).
		///	SCS understands some basic units having custom semantic and will display them accordingly.
		///	Supported units:
		///	- req= requests
		///	- ms= milisecond
		///	- KB= kilobytes
		///	- unique= SCS counts the number of different values assigned to the key
		///	Any other unit-like strings will be handled as a plain text no matter how they are spelled.</param>
		void SendActualServiceValue(string key, double value, string unit = null);
	}
}
