using System;

namespace RALROVO.StatServer.Shared
{
	/// <summary>
	/// The statistics message operation means how the received statistics value should be
	/// composited with an examined statistics slot.
	/// </summary>
	public enum MessageOperation : uint // MUST MATCH with native definition in protocol
	{
		/// <summary>
		/// Minimum, e.g. "min. duration of X handling".
		/// </summary>
		MIN = 0,
		/// <summary>
		/// Maximum, e.g. "max. duration of X handling".
		/// </summary>
		MAX = 1,
		/// <summary>
		/// Rate in time interval, e.g. "duration of X handling in time interval A-B".
		/// </summary>
		RATE = 2,
		/// <summary>
		/// Increment, e.g. "transmitted amount of X handling".
		/// </summary>
		INCREMENT = 3,
		/// <summary>
		/// Set actual(single value), e.g. "foobar = 666".
		/// </summary>
		SET_ACTUAL = 4,
		/// <summary>
		/// Number of unique values assigned to the key. e.g.  "Number of unique logins".
		/// </summary>
		RATE_UNIQUE = 5,
		/// <summary>
		/// Maximum value assigned to the key. e.g.  "Maximal number of concurrent operations".
		/// </summary>
		RATE_MAX = 6,
		/// <summary>
		/// Average value assigned to the key. e.g.  "Average response time".
		/// </summary>
		RATE_AVERAGE = 7,
		/// <summary>
		/// Median value assigned to the key. e.g.  "Median response time".
		/// </summary>
		RATE_MEDIAN = 8,
		/// <summary>
		/// Weighted average value of the key. e.g. "weighted average response time".
		/// </summary>
		RATE_WEIGHTEDAVERAGE = 9
	}

	/// <summary>
	/// Various protocol versions.
	/// </summary>
	public enum ProtocolVersion : uint
	{
		/// <summary>
		/// Monitoring examinations, context data with Initialization examinations.
		/// </summary>
		VERSION_ONE = 1,
		/// <summary>
		/// Addition monitoring of received and transmitted data.
		/// </summary>
		VERSION_TWO = 2,
		/// <summary>
		/// Addition of various derived examination values support.
		/// </summary>
		VERSION_THREE = 3,
		/// <summary>
		/// Addition of monitoring for unique, maximum, average, median, weighted average and such.
		/// </summary>
		VERSION_FOUR = 4
	}

	/// <summary>
	/// The unit used to measure examination data
	/// </summary>
	public enum Units : int // MUST MATCH WITH OTHER DEFINITIONS
	{
		/// <summary>
		/// No unit. Simple request.
		/// </summary>
		req = 0,
		/// <summary>
		/// Time consuming examination. Speed examination.
		/// </summary>
		ms = 1,
		/// <summary>
		/// Data size examination. Memory examination
		/// </summary>
		kB = 2,



		/// <summary>
		/// Unique values are counted - i.e. the responsibility of the measured component is to provide "identifiers" of values.
		/// </summary>
		unique = 3
  }

}
