/*
 * Error categories numbered from 0, so Unknown is the default value.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	public enum RcLinkErrorCodes
	{
		Unknown,
		NoResponse,
		BadResponse,
		ProtocolFault,
		WrongId,
		UnsupportedInterfaceType,
		ParsingError
	}
}
