/*
 * Pairs a system data type and one parameter string with a caller's user state, which is handed to
 * the TransferUserStateWrapper base constructor.
 */
using System;
using RALROVO.Core.RemoteAccess;
using RALROVO.AlarmServer.Shared;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
	// only used internally

	class SystemDataUserState : TransferUserStateWrapper
	{
		public SystemDataType DataType;
		public string AdditionalParameter;

		public SystemDataUserState( SystemDataType type, string additionalParams, Object userState )
			: base( userState )
		{
			this.DataType = type;
			this.AdditionalParameter = additionalParams;
		}
	}
}
