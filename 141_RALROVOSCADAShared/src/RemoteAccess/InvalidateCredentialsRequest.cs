/*
 * Adds no fields, so it serializes as the base credentials and culture only.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "invalidateCredentialsRequest")]
	public class InvalidateCredentialsRequest : RequestBase
	{
	}
}
