/*
 * EnOcean actions; Immediately has the value 11, after a gap.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
	public enum EnoceanAction
	{
		Event = 1,
		RemoteProcedureCall = 2,
		Immediately = 11
	}
}
