using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	/// <summary>
	/// The result of one read: value or error text, validity and time.
	/// </summary>
	public struct GetValueItem
	{
		/// <summary>
		/// If <b>false</b> then communication error has occured.
		/// </summary>
		public bool ValidValue;
		/// <summary>
		/// If <b>true</b> then communication error has occured and ValueText contains the error message.
		/// </summary>
		public bool ComError;
		/// <summary>
		/// Timestamp of read operation.
		/// </summary>
		public DateTime Timestamp;
		/// <summary>
		/// Value. If communication error has occured, then it contains error message.
		/// </summary>
		public object Value;

		public override string ToString()
		{
			// Shows the value and timestamp only; ComError is not included.
			return String.Format("valid:{0} [TS:{1}] Value:{2}", ValidValue, Timestamp, Value);
		}
	}
}
