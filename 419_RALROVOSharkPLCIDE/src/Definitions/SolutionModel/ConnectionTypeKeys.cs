/*
 * String keys identifying the TCP, serial and proxy connection types.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class ConnectionTypeKeys
	{
		public const string Tcp = "Tcp";
		public const string Serial = "Serial";
		public const string Proxy = "Proxy";
	}
}
