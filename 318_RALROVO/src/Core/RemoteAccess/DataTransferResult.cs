/*
 * Outcome passed to completion handlers. On success, Data holds the reader's return value or the
 * buffered body bytes. On failure, Error is set, Data is null, and Cancelled tells whether the
 * progress callback stopped the transfer.
 */
using System;

namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Result of completed data transfer
	/// </summary>
	public struct DataTransferResult
	{
		// Completion state:
		public bool Cancelled;
		public System.Exception Error;

		// Extra data fields in struct:
		public object Data;
		public DataIdentification DataIdentification;

		public DataTransferResult(bool cancelled, Exception error, object data, DataIdentification dataIdentification)
			:
			this()
		{
			Cancelled = cancelled;
			Error = error;
			this.Data = data;
			this.DataIdentification = dataIdentification;
		}
	}
}
