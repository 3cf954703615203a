/*
 * Pairs a request Uri with the caller's user-state wrapper, so a transfer can be addressed and its
 * result matched back as one value. Empty holds both as null and marks a slot that carries no
 * request.
 */
using System;

namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Structure encapsulates informatin about uri and XML ID, so we can present this info as single object
	/// </summary>
	public struct DataIdentification
	{
		public Uri Uri;
		public TransferUserStateWrapper UserStateWrapper;

		public DataIdentification(Uri uri, TransferUserStateWrapper userStateWrapper)
		{
			this.Uri = uri;
			this.UserStateWrapper = userStateWrapper;
		}

		// A constant - there is a void supplied in place of this structure
		internal readonly static DataIdentification Empty = new DataIdentification(null, null);
	}
}
