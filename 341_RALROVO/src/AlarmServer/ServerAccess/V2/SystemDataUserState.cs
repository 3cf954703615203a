/*
 * Bundles a caller's user state with the requested system data type and an extra parameter string,
 * passing the original state to the base wrapper unchanged.
 */
using RALROVO.Core.RemoteAccess;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
	internal class SystemDataUserState : TransferUserStateWrapper
	{
		public SystemDataType DataType;

		public string AdditionalParameter;

		public SystemDataUserState(SystemDataType type, string additionalParams, object userState)
		: base(userState)
		{
			DataType = type;
			AdditionalParameter = additionalParams;
		}
	}
}
