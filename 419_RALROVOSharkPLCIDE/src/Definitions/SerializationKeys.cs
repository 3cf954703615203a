/*
 * Holds the default namespace URI constant used by IDE serialization.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class SerializationKeys
	{
		public const string DefaultNamespace = "http://ide.example/shark-ide-2";
	}
}
