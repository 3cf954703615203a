/*
 * Pairs a deserialized request with the server credentials it carries, so callers can read both
 * from one value.
 */
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Persistence
{
	public struct DeserializerResult<T>
	{
		public T Request;
		public RALROVO.Core.Access.Client.ServerCredentials Credentials;
		public static DeserializerResult<T> CreateDeserializerResult( T deserialized )
		{
			var res = new DeserializerResult<T> { Request = deserialized };
			// Credentials are copied only when the request derives from RequestBase; any other
			// type leaves Credentials at its default.
			var reqBase = deserialized as RequestBase;
			if( reqBase != null )
				res.Credentials = reqBase.Credentials;
			return res;
		}
	}
}
